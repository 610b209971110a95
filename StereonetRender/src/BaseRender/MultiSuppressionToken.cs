using System;
using System.Collections.Generic;

namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Convenience container to group multiple suppression tokens together into a
    /// multi token for ease of disposal.
    /// </summary>
    public class MultiSuppressionToken : IDisposable
    {
        /// <summary>
        /// Takes a token from each layer in order; the constructor throws on a null entry, and
        /// tokens already taken are then not disposed.
        /// </summary>
        public MultiSuppressionToken(params ISuppressable[] others)
        {
            foreach (var other in others)
                otherTokens.Add(other!.AcquireSuppressionToken());            
        }

        private readonly List<IDisposable> otherTokens = new();

        /// <summary>
        /// Tokens are released in acquisition order; no guard stops a second Dispose from releasing
        /// them again.
        /// </summary>
        public void Dispose()
        {
            foreach (var token in otherTokens)
                token.Dispose();
        }
    }
}
