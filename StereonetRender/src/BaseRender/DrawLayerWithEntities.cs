namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents a drawing layer that manages drawable entities and supports suppression of drawing operations.
    /// </summary>
    /// <remarks>This class encapsulates a layer specific to its draw context where its drawable entities are handled. 
    /// The protected "sub-layer" is responsible for the drawing of entities, whether they are highlighted, selected or base entities</remarks> 
    public class DrawLayerWithEntities<TDrawContext> : IDrawLayerWithEntities<TDrawContext>, ISuppressable
        where TDrawContext : BaseRenderContext
    {

        /// <summary>
        /// Wraps a single entity layer with no highlight or selection overlay.
        /// </summary>
        public DrawLayerWithEntities(IEntDrawLayer<TDrawContext, IDrawableEntity<TDrawContext>> mainSubLayer)
        {
            this.mainSubLayer = mainSubLayer;
        }

        public IEntDrawLayer<TDrawContext, IDrawableEntity<TDrawContext>> mainSubLayer { get; }

        public void AddEntity(IDrawableEntity<TDrawContext> entToAdd)
        {
            this.mainSubLayer.AddEntity(entToAdd);
        }

        public void AddEntities(IEnumerable<IDrawableEntity<TDrawContext>> entsToAdd)
        {
            foreach (var entToAdd in entsToAdd)
            {
                this.AddEntity(entToAdd);
            }
        }

        public void RemoveEntity(IDrawableEntity<TDrawContext> entToRemove)
        {
            if (entToRemove is null) return;

            this.mainSubLayer.RemoveEntity(entToRemove);
        }

        public void Clear()
        {
            this.mainSubLayer.Clear();
        }

        public IDisposable AcquireSuppressionToken()
        {
            // Only the main sub-layer has a dirty state to suppress here.
            return new MultiSuppressionToken([this.mainSubLayer.LayerDirtyState]);
        }
    }
}
