/*
 * Holds the highlight and box-selection parts of the control, along with the size constants that
 * set how large the stereonet is inside each layer. RectangleOnCanvasDragOperation is a drag
 * action that owns a rectangle on a canvas and removes it when execution ends. The region struct
 * decides whether an entity lies in a small area by handing a HighlightBitmapDrawContext and the
 * entity to SelectionHelper. HighlightBitmapDrawContext wraps a PointSelectionDrawContextBuilder
 * that draws into a WriteableBitmap's back buffer. BuildContext locks that bitmap and
 * TearDownContext unlocks it, so every BuildContext call must be matched by one TearDownContext
 * call.
 */
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;
using StereonetRender;
using DipsStereonet;
using DipsData.BearingData;

namespace StereonetWPF
{
    public partial class StereonetUserControl : UserControl
    {
        private const int highlightPointSize = 8;
        /// <summary>
        /// Public copy of the highlight point size; it holds the same value, 8, as the private
        /// constant above.
        /// </summary>
        public const int HighlightPointSize = 8;


        /// <summary>
        /// Created in the constructor and registered with MouseDragHelper; it keeps the control so
        /// it can reach it during a drag.
        /// </summary>
        private readonly RectangleOnCanvasDragOperation selectionBoxHelper;

        /// <summary>
        /// Fraction passed to full-resolution layers and to ImageCoordsToLogical, so both use the
        /// same stereonet size.
        /// </summary>
        public const float        StereonetToDrawableRatio = .25f;
        /// <summary>
        /// Scale for layers that don't need full resolution; for example, a 400x300 control gets a
        /// 120x90 layer, which is then centred.
        /// </summary>
        private const        float ReducedResolutionRatio    = .30f;

        private partial class RectangleOnCanvasDragOperation : IMouseDragAction
        {
            private readonly System.Windows.Shapes.Rectangle selectionRectangle;
            private readonly Canvas                          canvasDestination;


            private Point       mouseDownStart;
            /// <summary>
            /// Cleared by HandleExecutionEnd, which ends the drag whatever state it is in.
            /// </summary>
            private bool        _isDragActive;
            private StereonetUserControl cntrl;

            public RectangleOnCanvasDragOperation(
                Canvas canvasDestination,
                System.Windows.Shapes.Rectangle selectionRectangle,
                StereonetUserControl cntrl)
            {
                this.selectionRectangle = selectionRectangle;
                this.canvasDestination  = canvasDestination;
                this.cntrl = cntrl;
            }

            /// <summary>
            /// Clears the active flag and takes the selection rectangle off the canvas, ending the
            /// drag without a mouse event.
            /// </summary>
            public void HandleExecutionEnd()
            {
                this._isDragActive = false;
                canvasDestination.Children.Remove(selectionRectangle);
            }
        }
        /// <summary>
        /// Region check bound to one HighlightBitmapDrawContext; the context value is only stored
        /// and handed back unchanged by GetContext.
        /// </summary>
        private readonly struct ASelectionRegionWhichIsActuallyAnIttyBittyScreenWhichIsDrawnToToFigureOutIfAThingIsInsideThatRegion<TContext> : IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, TContext>
        {
            private readonly HighlightBitmapDrawContext highlight;
            private readonly TContext context;

            public ASelectionRegionWhichIsActuallyAnIttyBittyScreenWhichIsDrawnToToFigureOutIfAThingIsInsideThatRegion(HighlightBitmapDrawContext highlight, TContext ToPassThrough)
            {
                this.highlight = highlight;
                this.context   = ToPassThrough;
            }

            public PointRegion GetRegion()
            {
                // The point size comes from the draw context's Width, and the position from its
                // XPos and YPos.
                return new PointRegion() { PointSize = highlight.Width, X = highlight.XPos, Y = highlight.YPos };
            }

            public bool IsEntityInRegion(IDrawableEntity<SKRenderContext> ToCheck)
            {
                // Membership is decided by SelectionHelper using the highlight draw context, not
                // by any geometry computed here.
                return SelectionHelper.IsEntitySelected(highlight, ToCheck);
            }

            public TContext GetContext()
            {
                return context;
            }
        }


        /// <summary>
        /// Rebuilt on every render-size change from the new width, height and
        /// StereonetToDrawableRatio.
        /// </summary>
        private ImageCoordsToLogical imageCoordsToLogical;

        /// <summary>
        /// Render size truncated to int; it stays 0 until the first size change, and
        /// ResolveDrawLayers skips drawing while it is 0.
        /// </summary>
        private int width;
        private int height;


        private class HighlightBitmapDrawContext : ISelectionDrawContextBuilder<SKRenderContext>
        {
            private readonly PointSelectionDrawContextBuilder core;
            private readonly System.Windows.Media.Imaging.WriteableBitmap writeableBitmap;

            public HighlightBitmapDrawContext(
                int layerWidth,
                int layerHeight,
                float stereoNetSizeAsRatioOfImageSize,
                Func<TrendPlunge, Vector2D> projectionFunction,
                int selectionX, int selectiony, int selectionWidth, int selectionHight,
                eVectorMode VectorMode)
            {
                // Bgra32 at 96 DPI gives one bitmap pixel per device-independent unit; the builder
                // below is handed this bitmap's BackBuffer to draw into.
                this.writeableBitmap =
                    new System.Windows.Media.Imaging.WriteableBitmap(
                        layerWidth,
                        layerHeight,
                        96,
                        96,
                        System.Windows.Media.PixelFormats.Bgra32,
                        null);
                this.core                      =
                    new PointSelectionDrawContextBuilder(
                        layerWidth,
                        layerHeight,
                        stereoNetSizeAsRatioOfImageSize,
                        writeableBitmap.BackBuffer,
                        projectionFunction,
                    VectorMode,
                        selectionX,
                        selectiony,
                        selectionWidth,
                        selectionHight);
            }

            public int XPos => core.XPos;
            public int YPos => core.YPos;
            public int Width => core.Width;


            public SKRenderContext BuildContext()
            {
                // Lock reserves the back buffer for writing until TearDownContext unlocks it.
                writeableBitmap.Lock();

                return core.BuildContext();
            }

            public void TearDownContext(
                SKRenderContext context)
            {
                core.TearDownContext(context);
                var w = (int)writeableBitmap.Width;
                var h = (int)writeableBitmap.Height;
                // The whole bitmap is marked dirty before Unlock, so WPF copies the full back
                // buffer to the front buffer.
                writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, w, h));
                writeableBitmap.Unlock();
            }

            public bool IsSelected()
            {
                return core.IsSelected();
            }

            public void SetPosition(int x, int y)
            {
                core.SetPosition(x, y);
            }
        }
    }
}
