using System;

namespace PrideNex
{
    /// <summary>
    /// A failed call to the PrideNex Api or to its token server.
    /// </summary>
    public class PrideNexException : Exception
    {
        public PrideNexException(string message) : base(message)
        { }

        public PrideNexException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
