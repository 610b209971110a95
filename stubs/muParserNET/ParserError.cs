// Stand-in for muParserNET's ParserError (the exception its Parser throws): written from the
// callers in this product, not from the library's source.
using System;

namespace muParserNET
{
    public class ParserError : Exception
    {
        public ParserError(string message, string token, int position) : base(message)
        {
            Token = token;
            Position = position;
        }

        /// <summary>The token the error was found at; empty when the error has none.</summary>
        public string Token { get; }

        public int Position { get; }
    }
}
