/*
 * Keeps a set of drawable entities and draws them in ascending DrawingLayer order with a
 * caller-supplied draw action. On adding, the layer subscribes to the DirtyState that the supplied
 * function returns for that entity, so any entity becoming dirty marks the whole layer dirty;
 * removing or clearing unsubscribes. DoDraw wraps each entity in a clip push and pop when it asks
 * for clipping, then marks the layer clean.
 */
namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Represents an individual draw layer for redering on a given draw context with given draw entities, sorted by the entity draw layer.
    /// </summary>
    /// <typeparam name="TDrawContext">The type of context used during rendering, which must derive from <see cref="BaseRenderContext"/>.</typeparam>
    /// <typeparam name="TEntType">The type of entity being managed, which must implement <see cref="IDrawableEntity{TDrawContext}"/>.</typeparam>
    public class EntLayer<TDrawContext, TEntType> : IEntDrawLayer<TDrawContext, TEntType>, IDrawLayer<TDrawContext>
        where TDrawContext : BaseRenderContext
        where TEntType : IDrawableEntity<TDrawContext>
    {

        private readonly HashSet<TEntType> entsInternal = new HashSet<TEntType>();

        protected readonly Action<TEntType, TDrawContext> drawAction;
        private readonly Func<TEntType, DirtyState> getEntDirtyState;

        protected readonly DirtyState.Driver dirtyDriver = new DirtyState.Driver();

        public EntLayer(Action<TEntType, TDrawContext> drawAction, Func<TEntType, DirtyState> getEntDirtyState, bool needsFullResolution = false)
        {
            this.drawAction = drawAction;
            this.getEntDirtyState = getEntDirtyState;
            this.NeedsFullResolution = needsFullResolution;
        }

        public bool NeedsFullResolution { get; }

        public virtual void AddEntity(TEntType entToAdd)
        {
            // HashSet.Add returns false for a duplicate, which keeps an entity from subscribing
            // twice and skips a needless dirty pass.
            bool wasAdded = this.entsInternal.Add(entToAdd);

            if (wasAdded)
            {
                this.getEntDirtyState(entToAdd).BecameDirty += this.PassDirtyState;
                this.PassDirtyState();
            }
        }

        public void AddEntities(IEnumerable<TEntType> entsToAdd)
        {
            foreach (var entToAdd in entsToAdd)
            {
                this.entsInternal.Add(entToAdd);
                this.getEntDirtyState(entToAdd).BecameDirty += this.PassDirtyState;
            }

            // Marks the layer dirty once for the whole batch, including when the batch is empty.
            this.PassDirtyState();
        }

        public void RemoveEntity(TEntType entToRemove)
        {
            if (entToRemove == null) return;

            // Removing a handler that is not attached is a no-op, so an entity not in the set only
            // causes the layer to be marked dirty.
            this.getEntDirtyState(entToRemove).BecameDirty -= this.PassDirtyState;
            this.entsInternal.Remove(entToRemove);
            this.PassDirtyState();
        }

        public void Clear()
        {
            foreach (var ent in this.entsInternal)
            {
                this.getEntDirtyState(ent).BecameDirty -= this.PassDirtyState;
            }

            this.entsInternal.Clear();
            this.PassDirtyState();
        }

        public virtual void DoDraw(TDrawContext context)
        {
            // OrderBy is stable, so entities sharing a DrawingLayer keep the HashSet's enumeration
            // order, which is not defined.
            foreach (var drawEnt in this.entsInternal.OrderBy(x => x.DrawingLayer))
            {
                bool doClipping = drawEnt.NeedsClipping;

                if (doClipping) context.PushStereonetClip();

                this.drawAction(drawEnt, context);

                if (doClipping) context.PopStereonetClip();
            }

            // MakeClean raises no event, so the next change to any entity raises BecameDirty
            // again.
            this.dirtyDriver.MakeClean();
        }

        /// <summary>
        /// A named method so the delegate created for -= compares equal to the one added by +=,
        /// which lets unsubscription work.
        /// </summary>
        private void PassDirtyState()
        {
            this.dirtyDriver.MakeDirty();
        }

        public IEnumerable<TEntType> Ents => this.entsInternal;

        public DirtyState LayerDirtyState => this.dirtyDriver.DirtyState;
    }
}
