namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents a draw layer that manages drawable entities, including support for highlight and selection functionality. 
    /// </summary>
    /// <remarks>This class extends the standard drawing layer by providing additional sub-layers for
    /// handling highlighted and selectable entities. It is designed for scenarios where interactive elements need to be
    /// visually emphasized or selectable within a rendering context. The draw layer ensures that entities are appropriately
    /// added to their respective sub-layers based on their capabilities, such as being highlightable or selectable. <br/>
    /// 
    /// NOTE: Generally it is far cheaper to render entities multiple times through multiple draw layers in different colors
    /// (and perhaps with different lie weights) than it is to re-draw the entire layer with the desired colors. Thus, this 
    /// kind of draw layer is limited to automatically rendering the highlight layer and the selection layer over the top, 
    /// where the draw layer can specify a color as well as line weight, but not multiple colors or line weights. For 
    /// maximum flexibility, simply write your own draw layer addition and removal code
    /// </remarks>

    public class DrawLayerWithEntitiesAndSelection<TDrawContext> : IDrawLayerWithEntities<TDrawContext>, ISuppressable
        where TDrawContext : BaseRenderContext
    {
        /// <summary>
        /// Each sub-layer keeps its own dirty state, so the highlight and selection overlays can
        /// redraw without the main layer.
        /// </summary>
        public readonly IEntDrawLayer<TDrawContext, IHighlightableEnt<TDrawContext>> highlightSubLayer;
        public readonly IEntDrawLayer<TDrawContext, ISelectableEnt<TDrawContext>> selectionSubLayer;

        public DrawLayerWithEntitiesAndSelection(IEntDrawLayer<TDrawContext, IDrawableEntity<TDrawContext>> mainSubLayer, 
                                                 IEntDrawLayer<TDrawContext, IHighlightableEnt<TDrawContext>> highlightSubLayer, 
                                                 IEntDrawLayer<TDrawContext, ISelectableEnt<TDrawContext>> selectionSubLayer)
        {
            this.mainSubLayer = mainSubLayer;
            this.highlightSubLayer = highlightSubLayer;
            this.selectionSubLayer = selectionSubLayer;
        }

        public IEntDrawLayer<TDrawContext, IDrawableEntity<TDrawContext>> mainSubLayer { get; }

        /// <summary>
        /// The entity always goes in the main layer, and also in the highlight and selection layers
        /// for each of those interfaces it implements.
        /// </summary>
        public void AddEntity(IDrawableEntity<TDrawContext> entToAdd)
        {
            this.mainSubLayer.AddEntity(entToAdd);

            if (entToAdd is IHighlightableEnt<TDrawContext> highlightableEntToAdd)
            {
                this.highlightSubLayer.AddEntity(highlightableEntToAdd);
            }

            if (entToAdd is ISelectableEnt<TDrawContext> selectableEntToAdd)
            {
                this.selectionSubLayer.AddEntity(selectableEntToAdd);
            }
        }

        public void AddEntities(IEnumerable<IDrawableEntity<TDrawContext>> entsToAdd)
        {
            foreach (var entToAdd in entsToAdd)
            {
                this.AddEntity(entToAdd);
            }
        }

        /// <summary>
        /// A null entity is ignored rather than passed on to the sub-layers.
        /// </summary>
        public void RemoveEntity(IDrawableEntity<TDrawContext> entToRemove)
        {
            if (entToRemove is null) return;

            this.mainSubLayer.RemoveEntity(entToRemove);

            if (entToRemove is IHighlightableEnt<TDrawContext> highlightableEntToRemove)
            {
                this.highlightSubLayer.RemoveEntity(highlightableEntToRemove);
            }

            if (entToRemove is ISelectableEnt<TDrawContext> selectableEntToRemove)
            {
                this.selectionSubLayer.RemoveEntity(selectableEntToRemove);
            }
        }

        public void Clear()
        {
            this.mainSubLayer.Clear();
            this.highlightSubLayer.Clear();
            this.selectionSubLayer.Clear();
        }

        /// <summary>
        /// Suppresses all three sub-layers together, so a batch of adds or removes raises at most
        /// one event per sub-layer when it ends.
        /// </summary>
        public IDisposable AcquireSuppressionToken()
        {
            return new MultiSuppressionToken([this.mainSubLayer.LayerDirtyState,
                                              this.highlightSubLayer.LayerDirtyState,
                                              this.selectionSubLayer.LayerDirtyState]);
        }
    }
}
