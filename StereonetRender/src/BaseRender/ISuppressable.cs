namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents an object that can have its updates suppressed and later resumed.
    /// </summary>
    /// <remarks>Implementations of this interface allow temporary suspension of certain actions or
    /// notifications until suppression is explicitly ended. This is useful in scenarios where performance or control
    /// over update timing is required, such as batching changes or avoiding unnecessary processing during intermediate
    /// states.</remarks>
    public interface ISuppressable
    {
        /// <summary>
        /// Creates a token that suppresses actions or notifications until the token is released.
        /// </summary>
        /// <remarks>Use this method to temporarily suspress certain behaviors within a scope, such as during a batch
        /// operation or transaction. Actions or notifications will resume once the returned token is disposed or released.
        /// </remarks>
        /// <returns>An <see cref="IDisposable"/> instance representing the suppression token. Disposing the returned object
        /// re-enables the suppressed actions or notifications.</returns>
        public IDisposable AcquireSuppressionToken();
    }
}
