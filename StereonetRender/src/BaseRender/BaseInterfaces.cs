using System;
using System.Collections.Generic;
using StereonetRender.SKRender;
using StereonetRender.SKRender.SKEntities;
using CSharpFunctionalExtensions;
using System.ComponentModel;


namespace StereonetRender.BaseRender
{

    public interface IDrawLayer<TDrawContext> :IDrawLayerBase where TDrawContext : BaseRenderContext
    {
        void DoDraw(TDrawContext context);
        DirtyState LayerDirtyState { get; }
    }
    public interface IDrawLayerBase
    {
        bool NeedsFullResolution { get; }
    }

    public interface IEntDrawLayer<TDrawContext, TEntType> : IDrawLayer<TDrawContext> where TDrawContext : BaseRenderContext
    {
        void AddEntity(TEntType entToAdd);
        void AddEntities(IEnumerable<TEntType> entsToAdd);
        void RemoveEntity(TEntType entToRemove);
        void Clear();
        /// <summary>
        /// Enumeration order is relied on as draw order by hit testing, last being topmost.
        /// </summary>
        IEnumerable<TEntType> Ents { get; }
    }
    public interface IDrawLayerWithEntities<TDrawContext> : ISuppressable where TDrawContext : BaseRenderContext
    {
        void AddEntity(IDrawableEntity<TDrawContext> entToAdd);
        void AddEntities(IEnumerable<IDrawableEntity<TDrawContext>> entsToAdd);
        void RemoveEntity(IDrawableEntity<TDrawContext> entToRemove);
        void Clear();
        IEntDrawLayer<TDrawContext, IDrawableEntity<TDrawContext>> mainSubLayer { get; }
    }

    public interface IDrawableEntity<in TDrawContext> where TDrawContext : BaseRenderContext
    {
        void DrawEnt(TDrawContext context);
        DirtyState DrawableIsDirty { get; }
        bool NeedsClipping { get; }
        /// <summary>
        /// Bucket that decides draw order between entity groups; higher enum values draw later.
        /// </summary>
        eDrawingLayer DrawingLayer { get; }
    }

    public interface ISelectableEnt<in TDrawContext> : IHighlightableEnt<TDrawContext>, IDrawableEntity<TDrawContext> where TDrawContext : BaseRenderContext
    {
        bool IsSelected { get; set; }
        void DrawSelected(TDrawContext context);
        DirtyState SelectionIsDirty { get; }
    }

    public interface IHighlightableEnt<in TDrawContext> : IDrawableEntity<TDrawContext> where TDrawContext : BaseRenderContext
    {
        bool IsHighlight { get; set; }
        void DrawHighlight(TDrawContext context);
        DirtyState HighlightIsDirty { get; }
    }

    public interface IStereonetPosition<in TDrawContext, out TPoint>  where TDrawContext : BaseRenderContext 
    {
        TPoint GetPosition(TDrawContext context);
    }

    public interface IPositionEntity<TDrawContext, TPoint> where TDrawContext : BaseRenderContext
    {
        IStereonetPosition<TDrawContext, TPoint> Position { get; set; }
    }

    public interface IEntitySummaryIcon<in TLegendSummaryContext>
    {
        void DrawEntitySummaryIcon (TLegendSummaryContext context);
        DirtyState SummaryIconIsDirty { get; }
    }

    public interface IEntityHasSummaryIcon<TSummaryIcon, in TLegendSummaryContext> where TSummaryIcon: IEntitySummaryIcon<TLegendSummaryContext>
    {
        TSummaryIcon BuildSummaryIconFromEnt();
        void ApplySummaryIconState(TSummaryIcon summaryIcon);
    }
   
    public interface IIconEnt<TIcon>
    {
        IEnumerable<TIcon> AllowedIcons { get; }
        TIcon Icon { get; set; }
    }

    public interface ISizeEnt
    {
        float Size { get; set; }

    }

    public interface IVisibilityEnt 
    {
        bool IsVisible {  get; set; }
    }
    public interface IColorEnt
    {
        System.Drawing.Color Color { get; set; }
    }
    public interface IColorFilledEnt
    {
        System.Drawing.Color ColorFill { get; set; }
    }

    public interface IEntityWithData<TEntityData>
    {
        public TEntityData Entity { get; set; }
    }

    public interface IDrawContextBuilder<TDrawContext> where TDrawContext : BaseRenderContext
    {
        TDrawContext BuildContext();

        void TearDownContext(TDrawContext context);
    }

    public interface ISelectionDrawContextBuilder<TDrawContext> :IDrawContextBuilder<TDrawContext> where TDrawContext : BaseRenderContext
    {
        bool IsSelected();
        void SetPosition(int x, int y);
    }

    public interface ISuppressable
    {
        /// <summary>
        /// The returned token is disposed to end suppression.
        /// </summary>
        IDisposable AcquireSuppressionToken();
        
    }

  public interface IResolvedDrawLayer : IDisposable
    {
        void Draw();
    }

    public interface ICoordinateFrame<T1, T2>
    {
        /// <summary>
        /// The two methods are expected to be inverses of each other.
        /// </summary>
        T2 T1ToT2(T1 value);
        T1 T2ToT1(T2 value);
    }


    public interface IIsEntityInsideRegion<in TEntity, out TRegion, out TInsidednessContext>
    {
        TRegion GetRegion();
        TInsidednessContext GetContext();
        bool IsEntityInRegion(TEntity ToCheck);
    }

    public class StereonetEntInRegionViewModel<TEntity, TRegion, TMode,TInsidednessContext> : INotifyPropertyChanged
    {
        private Maybe<IIsEntityInsideRegion<TEntity, TRegion, TInsidednessContext>> _regionSource;
        private Action<Maybe<IIsEntityInsideRegion<TEntity, TRegion, TInsidednessContext>>> _regionChanged;

        public Maybe<IIsEntityInsideRegion<TEntity, TRegion, TInsidednessContext>> RegionSource
        {
            get { return _regionSource; }
            // Setting always notifies RegionChanged listeners, even when the new value equals the
            // old one.
            set
            {
                _regionSource = value;
                _regionChanged?.Invoke(_regionSource);
            }
        }

        private TMode _mode;

        public TMode Mode
        {
            get { return _mode; }
            // PropertyChanged is raised on every set, even when the value is unchanged.
            set
            {
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }
        /// <summary>
        /// Subscribing immediately invokes the handler with the current RegionSource, so late
        /// subscribers start in sync.
        /// </summary>
        public event Action<Maybe<IIsEntityInsideRegion<TEntity, TRegion, TInsidednessContext>>> RegionChanged
        {
            add
            {
                _regionChanged += value;
                value?.Invoke(RegionSource);
            }
            remove
            {
                _regionChanged -= value;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        }
    }

    /// <summary>
    /// Canonical interface for all 2D selectable views (single-entity, multi-entity, collection, grid demo).
    /// Every 2D view that participates in selection must implement this interface.
    /// View-to-business entity mapping is handled automatically by
    /// <see cref="SelectionManager2D"/> resolvers.
    /// </summary>
    public interface ISelectableEntity2DView
    {
        /// <summary>
        /// Returns all <see cref="IDrawableEntity{T}"/> instances that this view wraps.
        /// Used by <see cref="SelectionManager2D"/> for hit testing and registration.
        /// </summary>
        IEnumerable<IDrawableEntity<SKRenderContext>> GetSelectableEntities();

        /// <summary>
        /// Called by the SelectionManager when selection state changes.
        /// For collection views, <paramref name="businessEntity"/> indicates the specific entity that was clicked.
        /// </summary>
        void OnEntitySelected(bool isSelected, object businessEntity = null, IDrawableEntity<SKRenderContext> drawableEntity = null);

        /// <summary>
        /// The business entity this view wraps. For collection views, returns the collection object (e.g., IProjectData, List&lt;TEntity&gt;).
        /// For regular views, returns the wrapped TEntity.
        /// </summary>
        object BusinessEntity { get; }
    }

    /// <summary>
    /// Specialization of <see cref="ISelectableEntity2DView"/> for views that support hover highlighting.
    /// </summary>
    public interface IHoverableEntity2DView : ISelectableEntity2DView
    {
        /// <summary>
        /// Called when hover state changes for this view.
        /// </summary>
        void OnEntityHovered(bool isHovered, IDrawableEntity<SKRenderContext> hoveredEntity);

        /// <summary>
        /// Builds the tooltip text to display when hovering over the given entity.
        /// Returns null if the entity does not support a tooltip or cannot resolve its source entity.
        /// </summary>
        string BuildTooltipText(IDrawableEntity<SKRenderContext> hoveredEntity);
    }

    /// <summary>
    /// Interface for selectable views that manage a collection of business entities.
    /// Uses TypeBasedCollectionResolver for selection routing.
    ///
    /// Collection views (like DecimatingView2D) internally decimate collections for performance
    /// while the resolver maps back to real business entities for selection and highlighting.
    /// </summary>
    public interface ISelectableCollectionView2D : ISelectableEntity2DView
    {
        /// <summary>
        /// The type of business entity this collection view manages (e.g., typeof(ProjectPoleEntry)).
        /// Used by TypeBasedCollectionResolver to claim entities of this type.
        /// </summary>
        Type ManagedEntityType { get; }

        /// <summary>
        /// Check if this view manages a specific business entity.
        /// For collection views (like DecimatingView2D), typically returns false so it doesn't block resolution.
        /// The resolver registered for this view's type handles actual business entity routing.
        /// </summary>
        bool OwnsEntity(object businessEntity);

        /// <summary>
        /// Get all currently selected business entities in this collection view.
        /// Used when showing Selection Panel to ask the view which entities are selected.
        /// Returns full business collection if "select all" state.
        /// </summary>
        IEnumerable<object> GetSelectedBusinessEntities();

        /// <summary>
        /// Perform hit testing using the standard IIsEntityInsideRegion approach.
        /// Returns the business entity and drawable entity closest to the hit point.
        ///
        /// Collection views search their decimated points and return the actual business entity
        /// and original drawable entity that was hit.
        /// Returns (null, null) if nothing was hit.
        /// </summary>
        (object businessEntity, IDrawableEntity<SKRenderContext> drawableEntity) HitTest<TContext>(IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, TContext> region);

        /// <summary>
        /// Programmatically select the specified business entities for highlighting in the rebuild,
        /// and call OnEntitySelected(true).
        ///
        /// Collection views override this to mark pre-selected business entities in their decimated entities,
        /// then call OnEntitySelected(true) to mark itself selected.
        ///
        /// Regular views just call OnEntitySelected(true).
        /// </summary>
        void SelectBusinessEntities(IEnumerable<object> businessEntities);
    }

    /// <summary>
    /// Canonical interface for hover-capable collection views (e.g., DecimatingView2DWithHover).
    /// Collection views that also support mouse-over highlighting only need to implement this;
    /// it extends both <see cref="IHoverableEntity2DView"/> and <see cref="ISelectableCollectionView2D"/>.
    /// </summary>
    public interface IHoverableCollectionView2D : IHoverableEntity2DView, ISelectableCollectionView2D
    {
        /// <summary>
        /// Programmatically hover the specified business entity for highlighting in the rebuild.
        /// Collection views override this to mark the pre-hovered business entity in their decimated entities,
        /// then call OnEntityHovered(true) to mark itself hovered.
        ///
        /// Regular views just call OnEntityHovered(true) without marking the entity.
        /// </summary>
        void HoverBusinessEntity(object businessEntity, IDrawableEntity<SKRenderContext> drawableEntity);
    }

    /// <summary>
    /// Interface for business entity resolvers that handle different selection routing strategies.
    /// </summary>
    public interface IBusinessEntityResolver
    {
        /// <summary>
        /// Attempt to resolve the view that should handle selection for the given business entity.
        /// Returns null if this resolver doesn't handle the entity.
        /// </summary>
        ISelectableEntity2DView ResolveView(object businessEntity);

        /// <summary>
        /// Get all currently selected business entities managed by this resolver.
        /// </summary>
        IEnumerable<object> GetSelectedBusinessEntities();
    }
}
