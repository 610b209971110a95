namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Provides helper extension methods for determining if an entity is selected within a draw context.
    /// </summary>
    public static class SelectionHelper
    {
        /// <summary>
        /// Determines whether the specified drawable entity is currently selected within the given selection draw context.
        /// </summary>
        /// <typeparam name="TDrawContext">The type of the draw context used for rendering, which must derive from <see cref="BaseRenderContext"/>.</typeparam>
        /// <param name="selectionDrawContext">The selection draw context builder responsible for constructing and managing the draw context used during selection operations.</param>
        /// <param name="ent">The drawable entity to check for selection within the provided draw context.</param>
        /// <returns><see langword="true"/> if the specified entity is selected; otherwise, <see langword="false"/>.</returns>
        public static bool IsEntitySelected<TDrawContext>(this ISelectionDrawContextBuilder<TDrawContext> selectionDrawContext, IDrawableEntity<TDrawContext> ent)
            where TDrawContext : BaseRenderContext
        {
            // Selection is tested by drawing the entity into a context built for hit testing, then
            // asking the builder for the result. The context is torn down before the result is
            // returned.
            var context = selectionDrawContext.BuildContext();
            ent.DrawEnt(context);
            bool isSelected = selectionDrawContext.IsSelected();
            selectionDrawContext.TearDownContext(context);
            return isSelected;
        }
    }
}
