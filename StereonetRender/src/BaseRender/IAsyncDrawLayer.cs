namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Interface for async draw layers that generate content asynchronously.
    /// Used by "last is master" logic in SkiaRenderer2D to ensure only one async
    /// operation is in progress, and for progress dialog management.
    /// </summary>
    public interface IAsyncDrawLayer<TDrawContext> : IDrawLayer<TDrawContext>
        where TDrawContext : BaseRenderContext
    {
        /// <summary>
        /// Gets the progress message to display while this async layer is generating.
        /// </summary>
        string AsyncProgressMessage { get; }

        /// <summary>
        /// Whether the progress dialog should be shown while this layer generates.
        /// Override in concrete implementations to control dialog visibility.
        /// </summary>
        bool ShouldShowProgressDialog();
    }
}
