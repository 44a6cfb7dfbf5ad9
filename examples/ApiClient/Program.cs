/*
 * A console example that gets a client token for the "items" scope and builds an ItemsClient from
 * the configured server address. With that client it sends a GET, a POST and a PUT in turn,
 * printing each answer. Main returns 0 when all three calls succeed, and 1 after printing a
 * PrideNexException's message together with its inner exception's message. Any other exception is
 * not caught.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using PrideNex;
using PrideNex.ClientApi;

namespace ApiClient
{
    public class Item
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class Echo
    {
        public string Path { get; set; }
        public Dictionary<string, string> Query { get; set; }
    }

    /// <summary>
    /// A client of the "api/items" part of the PrideNex Api.
    /// </summary>
    public class ItemsClient : ApiClientBase
    {
        public ItemsClient(string baseServerUri, string accessToken) : base(baseServerUri, accessToken, "api")
        { }

        /// <summary>
        /// The GET answer is read as an Echo, which holds the path and query the server received.
        /// This lets the printout show whether "coffee &amp; tea" and "price desc" came back
        /// intact.
        /// </summary>
        public Echo Find(string name) => GetWebRequest<Echo>("items", new Dictionary<string, string> { { "name", name }, { "sort", "price desc" } });

        public Item Add(Item item) => PostWebRequest<Item, Item>("items", item);

        /// <summary>
        /// The name is escaped because it becomes part of the path; a name with a space would be
        /// sent as %20.
        /// </summary>
        public void Update(Item item) => PutWebRequest("items/" + Uri.EscapeDataString(item.Name), item);
    }

    /// <summary>
    /// Gets a client token, then calls GET, POST and PUT with it and prints the answers.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            try
            {
                var token = ClientAccessTokenSingleton.Instance.Token("items");
                // The "u" format prints the expiry in universal sortable form, ending in Z.
                Console.WriteLine($"Token for scope '{token.Scope}' expires at {token.ExpiresAt:u}");
                var client = new ItemsClient(ConfigurationManager.AppSettings["PrideNex.ApiServer"], token.AccessToken);

                Echo found = client.Find("coffee & tea");
                Console.WriteLine($"GET  {found.Path}: name = {found.Query["name"]}, sort = {found.Query["sort"]}");
                Item added = client.Add(new Item { Name = "Coffee", Price = 2.49m });
                Console.WriteLine($"POST answered: {added.Name} at {added.Price}");
                client.Update(new Item { Name = "Coffee", Price = 2.99m });
                Console.WriteLine("PUT  succeeded");
                return 0;
            }
            catch (PrideNexException e)
            {
                // The null-conditional operator prints nothing extra when there is no inner
                // exception.
                Console.WriteLine($"{e.Message} {e.InnerException?.Message}");
                return 1;
            }
        }
    }
}
