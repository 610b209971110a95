/*
 * Hosts a stack of render layers inside a WPF user control. The layers are rebuilt on a size
 * change, on a change to DrawLayers, AsyncDrawRunner, StereographicProjection or VectorMode, and
 * whenever the bound layer collection raises CollectionChanged. ResolveDrawLayers disposes
 * everything built before, then creates one WPFDrawLayer bitmap per IDrawLayerBase, wraps it for
 * async or sync drawing, draws it, and stacks the results in a fresh Canvas inside LayerHolder.
 * The constructor registers the selection-box drag action with MouseDragHelper. The handle,
 * mouse-position and panning properties are plain GetValue/SetValue wrappers for binding.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CSharpFunctionalExtensions;
using DipsData;
using DipsData.BearingData;
using DipsStereonet;
using StereonetRender.BaseRender;
using SKRender = StereonetRender.SKRender;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace StereonetWPF
{
    public partial class StereonetUserControl : UserControl
    {
        #region Constructors

        public StereonetUserControl()
        {
            InitializeComponent();

            // Creates the selection manager that the SelectionManager2D property exposes.
            _selectionManager2D = new SelectionManager2D();

            // MouseDragHelper must exist before the selection-box action is registered with it
            // below.
            MouseDragHelper = new MouseDragActionDriver(this);

            // The selection box has a PapayaWhip outline and a translucent fill (alpha 55 of 255).
            selectionBoxHelper = new(
                MouseInteractionHelper,
                new Rectangle
                {
                    Stroke = new SolidColorBrush(Colors.PapayaWhip),
                    Fill = new SolidColorBrush(Color.FromArgb(55, 255, 210, 156)),
                    StrokeThickness = 1.0f
                }
                , this);
            MouseDragHelper.AddMouseDragAction(selectionBoxHelper);

            MouseRightButtonUp += OnMouseRightButtonUp;
        }

        #endregion

        private readonly SelectionManager2D _selectionManager2D;
        public SelectionManager2D SelectionManager2D => _selectionManager2D;

        private readonly MouseDragActionDriver MouseDragHelper;

        /// <summary>
        /// Every size change truncates the new size, recreates the coordinate converter and
        /// rebuilds all layers from scratch, so each resize costs a full redraw.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Work out the new values.
            width = (int)RenderSize.Width;
            height = (int)RenderSize.Height;
            imageCoordsToLogical = new ImageCoordsToLogical(width, height, StereonetToDrawableRatio);

            // Resize, regen and redraw.
            ResolveDrawLayers();
        }

        /// <summary>
        /// Disposes the diagnostics view models first, then the layers, then detaches all visuals;
        /// afterwards layers and LayerDiagnosticInfo are both empty.
        /// </summary>
        public void DisposeAllLayers()
        {
            foreach (var searchDiagInfo in LayerDiagnosticInfo)
            {
                searchDiagInfo.Dispose();
            }
            LayerDiagnosticInfo.Clear();

            foreach (var layer in layers)
            {
                layer.Dispose();
            }

            layers.Clear();
            LayerHolder.Children.Clear();
        }

        /// <summary>
        /// One entry per layer in DrawLayers order, which is also the order in which their bitmaps
        /// are stacked on the canvas.
        /// </summary>
        private readonly List<IResolvedDrawLayer> layers = new();

        /// <summary>
        /// Filled with one view model per ResolvedDrawLayer during each rebuild, and emptied by
        /// DisposeAllLayers.
        /// </summary>
        public ObservableCollection<LayerDiagnosticsViewModel>
            LayerDiagnosticInfo { get; } = new();

        /// <summary>
        /// Full teardown and rebuild: nothing from a previous call is reused, and every layer is
        /// redrawn.
        /// </summary>
        private void ResolveDrawLayers()
        {
            // Ignore these.  This is frankly due to the fact that we get "called" incredibly early by WPF
            if (width == 0 || height == 0)
            {
                return;
            }

            LayerHolder.Children.Clear();
            // The new canvas is only attached to LayerHolder once every layer has been added to
            // it.
            var groupOfDrawableLayers = new Canvas();
            DisposeAllLayers();

            // A null DrawLayers is treated as no layers; the property has no default value.
            foreach (var drawLayerBase in DrawLayers ?? Array.Empty<IDrawLayerBase>())
            {
                int layerWidth;
                int layerHeight;
                float layerStereoRatio;
                // Full-resolution layers match the control's size and use the shared stereonet
                // ratio.
                if (drawLayerBase.NeedsFullResolution)
                {
                    layerWidth = width;
                    layerHeight = height;
                    layerStereoRatio = StereonetToDrawableRatio;
                }
                else
                {
                    // Math.Max stops a tiny control from giving a zero-sized bitmap; for example,
                    // width 2 gives (int)0.6 = 0, which is raised to 1.
                    layerWidth = Math.Max(1, (int)(width * ReducedResolutionRatio));
                    layerHeight = Math.Max(1, (int)(height * ReducedResolutionRatio));
                    // 0.25 / 0.30 ≈ 0.833 of the layer's size; for example, 0.833 × 0.3 × width =
                    // 0.25 × width, the same as a full-resolution layer.
                    layerStereoRatio = .25f/ReducedResolutionRatio;
                }


                // Uses the current StereographicProjection's T2ToT1, which is why changing that
                // property triggers a rebuild.
                var newResolvedDrawLayer = new WPFDrawLayer(
                    layerWidth,
                    layerHeight,
                    layerStereoRatio,
                    StereographicProjection.T2ToT1,
                    VectorMode);

                // Check if we need to center the reduced-resolution layer
                if (!drawLayerBase.NeedsFullResolution)
                {
                    // With a 400x300 control and a 120x90 layer, the layer's left edge is at 140
                    // and its top at 105.
                    double topLeftX = (width  - layerWidth)  / 2.0;
                    double topLeftY = (height - layerHeight) / 2.0;

                    Canvas.SetLeft(newResolvedDrawLayer, topLeftX);
                    Canvas.SetTop(newResolvedDrawLayer, topLeftY);
                }

                IResolvedDrawLayer newLayer;
                // The async wrapper is used only when the layer supports async drawing and
                // AsyncDrawRunner is set; otherwise the synchronous wrapper is used.
                if (drawLayerBase is IAsyncDrawLayer<SKRender.SKRenderContext> asyncLayer&&
                    AsyncDrawRunner != null)
                {
                    newLayer = new AsyncResolvedDrawLayer<SKRender.SKRenderContext>(newResolvedDrawLayer, asyncLayer, AsyncDrawRunner);
                }
                else
                {
                    newLayer   = new ResolvedDrawLayer<SKRender.SKRenderContext>(newResolvedDrawLayer,
                        drawLayerBase as IDrawLayer<SKRender.SKRenderContext>);
                }

                layers.Add(newLayer);
                // Diagnostics are added only for layers that are ResolvedDrawLayer instances.
                if (newLayer is ResolvedDrawLayer<SKRender.SKRenderContext> tNewLayer)
                {
                    LayerDiagnosticInfo.Add(new LayerDiagnosticsViewModel(tNewLayer));
                }

                // Each layer is drawn as soon as it is built, before its bitmap joins the canvas.
                newLayer.Draw();

                // It's simplest to just keep a Z-Order & I can bind to the 'DrawLayers'
                groupOfDrawableLayers.Children.Add(newResolvedDrawLayer);
            }

            LayerHolder.Children.Add(groupOfDrawableLayers);
        }

        /// <summary>
        /// Registered with no default value, so DrawLayers is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty DrawLayersProperty = DependencyProperty.Register(
            nameof(DrawLayers),
            typeof(IEnumerable<IDrawLayerBase>),
            typeof(StereonetUserControl),
            new FrameworkPropertyMetadata
            {
                PropertyChangedCallback = DrawLayersChangedCallback
            }
        );

        public IEnumerable<IDrawLayerBase> DrawLayers
        {
            get => (IEnumerable<IDrawLayerBase>)GetValue(DrawLayersProperty);
            set => SetValue(DrawLayersProperty, value);
        }

        /// <summary>
        /// Moves the collection-changed subscription from the old collection to the new one.
        /// Replacing the property itself also triggers a rebuild here.
        /// </summary>
        private static void DrawLayersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only StereonetUserControl instances carry this property, so any other object is
            // ignored.
            if (d is not StereonetUserControl that)
            {
                return;
            }

            // Stop listening to the old layers.
            if (e.OldValue is INotifyCollectionChanged oldLayers)
            {
                // Without this, a replaced collection would keep triggering rebuilds of this
                // control.
                oldLayers.CollectionChanged -= that.NotifyDrawLayersCollectionChangedEventHandler;
            }

            // Start listening to the new layers.
            if (e.NewValue is INotifyCollectionChanged newLayers)
            {
                newLayers.CollectionChanged += that.NotifyDrawLayersCollectionChangedEventHandler;
            }

            that.ResolveDrawLayers();
        }


        /// <summary>
        /// Changing the runner triggers a rebuild, so async-capable layers are re-wrapped with the
        /// new runner or fall back to sync.
        /// </summary>
        public static readonly DependencyProperty AsyncDrawRunnerProperty = DependencyProperty.Register(
            nameof(AsyncDrawRunner),
            typeof(AsyncResolvedDrawLayer<SKRender.SKRenderContext>.RunWithProgressDelegate),
            typeof(StereonetUserControl),
            new FrameworkPropertyMetadata
            {
                PropertyChangedCallback = ReResolveRequiredCallback
            }
        );

        public AsyncResolvedDrawLayer<SKRender.SKRenderContext>.RunWithProgressDelegate AsyncDrawRunner
        {
            get => (AsyncResolvedDrawLayer<SKRender.SKRenderContext>.RunWithProgressDelegate)GetValue(AsyncDrawRunnerProperty);
            set => SetValue(AsyncDrawRunnerProperty, value);
        }

        /// <summary>
        /// Any kind of collection change triggers a full rebuild; the event arguments are ignored.
        /// </summary>
        private void NotifyDrawLayersCollectionChangedEventHandler
            (object sender, NotifyCollectionChangedEventArgs e)
        {
            ResolveDrawLayers();
        }

        public static readonly DependencyProperty StereographicProjectionProperty = DependencyProperty.Register(
            nameof(StereographicProjection),
            typeof(ICoordinateFrame<Vector2D, TrendPlunge>),
            typeof(StereonetUserControl),
            new FrameworkPropertyMetadata
            {
                PropertyChangedCallback = ReResolveRequiredCallback
            }
        );

        public ICoordinateFrame<Vector2D, TrendPlunge> StereographicProjection
        {
            get => (ICoordinateFrame<Vector2D, TrendPlunge>)GetValue(StereographicProjectionProperty);
            set => SetValue(StereographicProjectionProperty, value);
        }

        /// <summary>
        /// Shared callback for AsyncDrawRunner, StereographicProjection and VectorMode; each of
        /// them only needs a full rebuild.
        /// </summary>
        private static void ReResolveRequiredCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not StereonetUserControl that)
            {
                return;
            }

            that.ResolveDrawLayers();
        }

        /// <summary>
        /// Defaults to Pole; the value is passed to every WPFDrawLayer built in ResolveDrawLayers.
        /// </summary>
        public static readonly DependencyProperty VectorModeProperty = DependencyProperty.Register(
            nameof(VectorMode),
            typeof(eVectorMode),
            typeof(StereonetUserControl),
            new FrameworkPropertyMetadata
            {
                DefaultValue = eVectorMode.Pole,
                PropertyChangedCallback = ReResolveRequiredCallback
            }
        );

        public eVectorMode VectorMode
        {
            get => (eVectorMode)GetValue(VectorModeProperty);
            set => SetValue(VectorModeProperty, value);
        }

        /// <summary>
        /// The handle properties are registered without a default value, so each is null until set
        /// or bound.
        /// </summary>
        private static readonly DependencyProperty HighlightHandleProperty =
            DependencyProperty.Register(nameof(HighlightHandle), typeof(StereonetEntInRegionViewModel<
                    IDrawableEntity<SKRender.SKRenderContext>, PointRegion, IsInRegionEnabledMode, NoneContext>),
                typeof(StereonetUserControl), new FrameworkPropertyMetadata());

        /// <summary>
        /// Its type uses SelectionContext, whereas HighlightHandle and DownHandle use NoneContext.
        /// </summary>
        private static readonly DependencyProperty SelectionHandleProperty = DependencyProperty.Register(
            nameof(SelectionHandle),
            typeof(StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion,
                IsInRegionEnabledMode, SelectionContext>), typeof(StereonetUserControl),
            new FrameworkPropertyMetadata());

        private static readonly DependencyProperty DownHandleProperty = DependencyProperty.Register(
            nameof(DownHandle),
            typeof(
                StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion,
                    IsInRegionEnabledMode, NoneContext>), typeof(StereonetUserControl),
            new FrameworkPropertyMetadata());

        private static readonly DependencyProperty ContextMenuHandleProperty = DependencyProperty.Register(
            nameof(ContextMenuHandle),
            typeof(
                StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion,
                    IsInRegionEnabledMode, SelectionContext>), typeof(StereonetUserControl),
            new FrameworkPropertyMetadata());

        public StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
            , IsInRegionEnabledMode, NoneContext> HighlightHandle
        {
            get => (StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
                , IsInRegionEnabledMode, NoneContext>)GetValue(HighlightHandleProperty);
            set => SetValue(HighlightHandleProperty, value);
        }

        public StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
            , IsInRegionEnabledMode, SelectionContext> SelectionHandle
        {
            get => (StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
                , IsInRegionEnabledMode, SelectionContext>)GetValue(SelectionHandleProperty);
            set => SetValue(SelectionHandleProperty, value);
        }

        public StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
            , IsInRegionEnabledMode, NoneContext> DownHandle
        {
            get => (StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
                , IsInRegionEnabledMode, NoneContext>)GetValue(DownHandleProperty);
            set => SetValue(DownHandleProperty, value);
        }

        public StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
            , IsInRegionEnabledMode, SelectionContext> ContextMenuHandle
        {
            get => (StereonetEntInRegionViewModel<IDrawableEntity<SKRender.SKRenderContext>, PointRegion
                , IsInRegionEnabledMode, SelectionContext>)GetValue(ContextMenuHandleProperty);
            set => SetValue(ContextMenuHandleProperty, value);
        }

        private static readonly DependencyProperty MousePositionProperty = DependencyProperty.Register(
            nameof(MousePosition),
            typeof(Maybe<TrendPlunge>),
            typeof(StereonetUserControl),
            new FrameworkPropertyMetadata());

        private static readonly DependencyProperty MousePositionLogicalProperty = DependencyProperty.Register(
            nameof(MousePositionLogical),
            typeof(Maybe<Vector2D>),
            typeof(StereonetUserControl),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Defaults to false; the control's own code exposes it only for binding and never reads
        /// it.
        /// </summary>
        private static readonly DependencyProperty IsPanningProperty =
            DependencyProperty.Register(
                nameof(IsPanning),
                typeof(bool),
                typeof(StereonetUserControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false, like IsPanning.
        /// </summary>
        private static readonly DependencyProperty IsContextMenuOpenProperty =
            DependencyProperty.Register(
                nameof(IsContextMenuOpen),
                typeof(bool),
                typeof(StereonetUserControl),
                new PropertyMetadata(false));

        public Maybe<TrendPlunge> MousePosition
        {
            get => (Maybe<TrendPlunge>)GetValue(MousePositionProperty);
            set => SetValue(MousePositionProperty, value);
        }

        public Maybe<Vector2D> MousePositionLogical
        {
            get => (Maybe<Vector2D>)GetValue(MousePositionLogicalProperty);
            set => SetValue(MousePositionLogicalProperty, value);
        }

        public bool IsPanning
        {
            get => (bool)GetValue(IsPanningProperty);
            set => SetValue(IsPanningProperty, value);
        }

        public bool IsContextMenuOpen
        {
            get => (bool)GetValue(IsContextMenuOpenProperty);
            set => SetValue(IsContextMenuOpenProperty, value);
        }
    }
}
