namespace LORRAVIA
{
    /// <summary>
    /// Token that may be provided to a function that needs to be cancelled asynchronously. The user calls 
    /// <see cref="RequestCancellation"/>, which the executing thread executing should periodically check using <see cref="IsCancellationRequested"/>.
    /// When the Executing thread(s) observes a cancellation request, it should stop whatever it's doing and invoke status return "cancelled"
    /// if applicable.
    /// </summary>
    public class LORRAVIACancellationToken
    {
        /// <summary>
        /// A plain bool with no lock or volatile. The flag only ever goes from false to true, and
        /// no method resets it, so a token cannot be reused after cancellation.
        /// </summary>
        private bool _cancellationRequested = false;

        /// <summary>
        /// Request the executing thread stop what it's doing and return
        /// <seealso cref="FileOperationEvaluationResult.cancelled"/>.
        /// </summary>
        public void RequestCancellation()
        {
            // Nothing is interrupted here. Work stops only when the executing code next polls
            // IsCancellationRequested.
            _cancellationRequested = true;
        }

        /// <summary>
        /// Return true when the executing thread(s) observes a 
        /// call to <seealso cref="RequestCancellation"/>.
        /// </summary>
        public bool IsCancellationRequested()
        {
            // Once this returns true it returns true for the rest of the token's life.
            return _cancellationRequested;
        }
    }

    /// <summary>
    /// Extension to <seealso cref="LORRAVIACancellationToken"/>.
    /// </summary>
    public static class LORRAVIACancellationTokenExtension
    {
        /// <summary>
        /// A safe wrapper around <seealso cref="LORRAVIACancellationToken.IsCancellationRequested"/> to
        /// also handle the case when the provided <paramref name="token"/> is null.
        /// </summary>
        /// <returns></returns>
        public static bool NullSafeCancellationRequested(this LORRAVIACancellationToken token)
        {
            // Lets callers pass null to mean "not cancellable".
            if(token == null)
            {
                // A missing token never reports cancellation.
                return false;
            }
            return token.IsCancellationRequested();
        }
    }
}
