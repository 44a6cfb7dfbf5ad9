// A plain stand-in for the PrideNex Api server: starts ApiServer on 127.0.0.1 with the port given
// as its argument and the client from its App.config, and runs until it is stopped.
using System;
using System.Configuration;
using System.Threading;

namespace PrideNexServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var server = new ApiServer(port,
                ConfigurationManager.AppSettings["ClientId"],
                ConfigurationManager.AppSettings["ClientSecret"],
                int.Parse(ConfigurationManager.AppSettings["TokenLifetimeSeconds"]));
            server.Start();
            Console.WriteLine($"PrideNex stand-in listening on http://127.0.0.1:{port}/ (token endpoint {ApiServer.TokenPath})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
