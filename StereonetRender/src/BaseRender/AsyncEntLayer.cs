namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents an individual draw layer for redering on a given draw context with given draw entities, sorted by the entity draw layer.
    /// This draw layer is special because it is intended for longer form rendering and supports asynchronous rendering with progress messages.
    /// </summary>
    /// <typeparam name="TDrawContext">The type of context used during rendering, which must derive from <see cref="BaseRenderContext"/>.</typeparam>
    /// <typeparam name="TEntType">The type of entity being managed, which must implement <see cref="IDrawableEntity{TDrawContext}"/>.</typeparam>
    public class AsyncEntLayer<TDrawContext, TEntType> : EntLayer<TDrawContext, TEntType>, IAsyncDrawLayer<TDrawContext>
        where TDrawContext : BaseRenderContext
        where TEntType : IDrawableEntity<TDrawContext>
    {

        private readonly string progressMessage;
        private readonly Func<bool> shouldShowProgress;


        /// <summary>
        /// Drawing is the same as EntLayer. This type only adds the message and the progress dialog
        /// decision for a caller that renders it asynchronously.
        /// </summary>
        public AsyncEntLayer(Action<TEntType, TDrawContext> drawAction, Func<TEntType, DirtyState> getEntDirtyState, string progressMessage, Func<bool> shouldShowProgress, bool needsFullResolution = false)
            : base(drawAction, getEntDirtyState, needsFullResolution)
        {
            this.progressMessage = progressMessage;
            this.shouldShowProgress = shouldShowProgress;
        }

        public string AsyncProgressMessage => this.progressMessage;

        public bool ShouldShowProgressDialog()
        {
            // Evaluated each time it is called, so the decision can depend on current conditions.
            return this.shouldShowProgress();
        }
    }
}
