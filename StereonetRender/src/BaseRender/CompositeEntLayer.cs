namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents a specialized draw layer that manages the drawing of entities, including their highlighted and selected
    /// states.
    /// </summary>
    /// <remarks>CompositeDrawFilter extends the functionality of the standard DrawLayer by incorporating
    /// support for highlighting and selection states. It allows consumers to control the appearance of entities based on
    /// their state, making it suitable for applications that require dynamic visual feedback.
    /// 
    /// NOTE: This draw layer is just like an entity draw layer, except it contains extra 
    /// delegates for automatically rendering highlighted and/or selected entities. These extra 
    /// delegates are only called if the entity being rendered supports the highlight or 
    /// selectable interfaces, respectively
    /// 
    /// NOTE: Generally it is far cheaper to render entities multiple times through multiple 
    /// draw layers in different colors (and perhaps with different lie weights) than it is to 
    /// re-draw the entire layer with the desired colors. Thus, this kind of draw layer is 
    /// limited to automatically rendering the highlight layer and the selection layer over the
    /// top, where the draw layer can specify a color as well as line weight, but not multiple
    /// colors or line weights. For maximum flexibility, simply write your own draw layer 
    /// addition and removal code
    /// </remarks>
    public class CompositeEntLayer<TDrawContext, TEntType> : IEntDrawLayer<TDrawContext, TEntType>
        where TDrawContext : BaseRenderContext
        where TEntType : IDrawableEntity<TDrawContext>
    {
        private readonly HashSet<TEntType> entityListInternal = new HashSet<TEntType>();

        protected readonly Action<TEntType, TDrawContext> drawAction;
        protected readonly Action<TEntType, TDrawContext> drawHighlightAction;
        protected readonly Action<TEntType, TDrawContext> drawSelectionAction;

        protected readonly Func<TEntType, DirtyState> getDrawEntDirtyState;
        protected readonly Func<TEntType, DirtyState> getDrawHighlightEntDirtyState;
        /// <summary>
        /// Each entity can have up to three dirty states; the layer becomes dirty when any of them
        /// does.
        /// </summary>
        protected readonly Func<TEntType, DirtyState> getDrawSelectionEntDirtyState;

        protected readonly DirtyState.Driver dirtyDriver = new DirtyState.Driver();

        /*  drawAction is responsible for drawing the unhighlighted / unselected entity.
         *  drawHighlightAction is responsible for drawing the highlight drawing layer. It must asume that the canvas 
         *  is already in the correct state and contains the relevant draw commands for the entity. 
         *  
         *  drawSelectionAction follows the same rules as drawHighlightAction
         */
        public CompositeEntLayer(Action<TEntType, TDrawContext> drawAction,
                                 Func<TEntType, DirtyState> getDrawEntDirtyState,
                                 Action<TEntType, TDrawContext> drawHighlightAction,
                                 Func<TEntType, DirtyState> getDrawHighlightEntDirtyState,
                                 Action<TEntType, TDrawContext> drawSelectionAction,
                                 Func<TEntType, DirtyState> getDrawSelectionEntDirtyState,
                                 bool needsFullResolution = false)
        {
            this.drawAction = drawAction;
            this.drawHighlightAction = drawHighlightAction;
            this.drawSelectionAction = drawSelectionAction;

            this.getDrawEntDirtyState = getDrawEntDirtyState;
            this.getDrawHighlightEntDirtyState = getDrawHighlightEntDirtyState;
            this.getDrawSelectionEntDirtyState = getDrawSelectionEntDirtyState;

            this.NeedsFullResolution = needsFullResolution;
        }

        public bool NeedsFullResolution { get; }

        public DirtyState LayerDirtyState => this.dirtyDriver.DirtyState;

        public IEnumerable<TEntType> Ents => this.entityListInternal;

        public void AddEntity(TEntType entToAdd)
        {
            bool wasAdded = this.entityListInternal.Add(entToAdd);

            if (wasAdded)
            {
                // The highlight and selection states are subscribed only if the entity implements
                // those interfaces, and RemoveEntity and Clear keep the same test.
                getDrawEntDirtyState(entToAdd).BecameDirty += this.PassDirtyState;

                if (entToAdd is IHighlightableEnt<TDrawContext>)
                {
                    getDrawHighlightEntDirtyState(entToAdd).BecameDirty += this.PassDirtyState;
                }

                if (entToAdd is ISelectableEnt<TDrawContext>)
                {
                    getDrawSelectionEntDirtyState(entToAdd).BecameDirty += this.PassDirtyState;
                }

                this.PassDirtyState();
            }
        }

        public void AddEntities(IEnumerable<TEntType> entsToAdd)
        {
            foreach (var entToAdd in entsToAdd)
            {
                this.AddEntity(entToAdd);
            }
        }

        public void RemoveEntity(TEntType entToRemove)
        {
            if (entToRemove == null) return;

            getDrawEntDirtyState(entToRemove).BecameDirty -= this.PassDirtyState;

            if (entToRemove is IHighlightableEnt<TDrawContext>)
            {
                getDrawHighlightEntDirtyState(entToRemove).BecameDirty -= this.PassDirtyState;
            }

            if (entToRemove is ISelectableEnt<TDrawContext>)
            {
                getDrawSelectionEntDirtyState(entToRemove).BecameDirty -= this.PassDirtyState;
            }

            this.entityListInternal.Remove(entToRemove);
            this.PassDirtyState();
        }

        public void Clear()
        {
            foreach (var ent in this.entityListInternal)
            {
                getDrawEntDirtyState(ent).BecameDirty -= this.PassDirtyState;

                if (ent is IHighlightableEnt<TDrawContext>)
                {
                    getDrawHighlightEntDirtyState(ent).BecameDirty -= this.PassDirtyState;
                }

                if (ent is ISelectableEnt<TDrawContext>)
                {
                    getDrawSelectionEntDirtyState(ent).BecameDirty -= this.PassDirtyState;
                }
            }

            this.entityListInternal.Clear();
            this.PassDirtyState();
        }

        public virtual void DoDraw(TDrawContext context)
        {
            foreach (var drawEnt in this.entityListInternal.OrderBy(x => x.DrawingLayer))
            {
                bool doClipping = drawEnt.NeedsClipping;

                if (doClipping) context.PushStereonetClip();

                // The highlight and selection passes draw right after the base pass, inside the
                // same clip, so they overlay that entity before the next one draws.
                this.drawAction(drawEnt, context);

                if (drawEnt is IHighlightableEnt<TDrawContext>)
                {
                    this.drawHighlightAction(drawEnt, context);
                }

                if (drawEnt is ISelectableEnt<TDrawContext>)
                {
                    this.drawSelectionAction(drawEnt, context);
                }

                if (doClipping) context.PopStereonetClip();
            }

            this.dirtyDriver.MakeClean();
        }

        private void PassDirtyState()
        {
            this.dirtyDriver.MakeDirty();
        }
    }
}
