using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsStereonet;
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using Point = System.Windows.Point;

namespace StereonetWPF
{
    public partial class StereonetUserControl
    {
        /// <summary>
        /// Pick bitmap for point regions, kept while the size, projection and vector mode it was
        /// built for stay the same; each pick only moves its window.
        /// </summary>
        private HighlightBitmapDrawContext? pointPickContext;
        private (int, int, ICoordinateFrame<Vector2D, TrendPlunge>, eVectorMode) pointPickContextKey;

        private partial class RectangleOnCanvasDragOperation
        {
            /// <summary>
            /// A drag moving less than this many pixels in either direction ends as a click.
            /// </summary>
            private const double MinimumBoxSize = 2;

            private bool IsBoxSelection =>
                cntrl.SelectionHandle?.Mode?.Mode == IsInRegionEnabledMode.SelectionMode.Box;

            public void HandleStart(MouseButtonEventArgs e)
            {
                mouseDownStart = e.GetPosition(canvasDestination);
                _isDragActive = true;

                cntrl.UpdateMousePosition(e.GetPosition(cntrl));
                cntrl.RaisePointRegion(cntrl.DownHandle, e.GetPosition(cntrl), NoneContext.Instance);
            }

            /// <summary>
            /// Stretches the selection rectangle from the press point to the cursor; the rectangle
            /// is shown only when the selection handle asks for boxes.
            /// </summary>
            public void HandleDrag(MouseEventArgs e)
            {
                cntrl.UpdateMousePosition(e.GetPosition(cntrl));

                if (!_isDragActive || !IsBoxSelection)
                {
                    return;
                }

                var current = e.GetPosition(canvasDestination);
                if (!canvasDestination.Children.Contains(selectionRectangle))
                {
                    canvasDestination.Children.Add(selectionRectangle);
                }

                Canvas.SetLeft(selectionRectangle, Math.Min(mouseDownStart.X, current.X));
                Canvas.SetTop(selectionRectangle, Math.Min(mouseDownStart.Y, current.Y));
                selectionRectangle.Width = Math.Abs(current.X - mouseDownStart.X);
                selectionRectangle.Height = Math.Abs(current.Y - mouseDownStart.Y);
            }

            public void HandleMove(MouseEventArgs e)
            {
                var position = e.GetPosition(cntrl);
                cntrl.UpdateMousePosition(position);
                cntrl.HighlightAt(position);
            }

            /// <summary>
            /// Releasing the button selects: a dragged box when boxes are asked for, otherwise the
            /// point under the cursor. Shift or Ctrl adds to the selection.
            /// </summary>
            public void HandleGracefulEnd(MouseButtonEventArgs e)
            {
                if (!_isDragActive)
                {
                    return;
                }

                var end = e.GetPosition(canvasDestination);
                var boxWidth = Math.Abs(end.X - mouseDownStart.X);
                var boxHeight = Math.Abs(end.Y - mouseDownStart.Y);
                var isBox = IsBoxSelection && boxWidth >= MinimumBoxSize && boxHeight >= MinimumBoxSize;
                var isAdditive = (Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) != 0;

                HandleExecutionEnd();

                if (isBox)
                {
                    var topLeft = canvasDestination.TranslatePoint(
                        new Point(Math.Min(mouseDownStart.X, end.X), Math.Min(mouseDownStart.Y, end.Y)), cntrl);
                    cntrl.SelectInBox(topLeft, (int)boxWidth, (int)boxHeight, isAdditive);
                }
                else
                {
                    cntrl.SelectAt(canvasDestination.TranslatePoint(end, cntrl), isAdditive);
                }
            }
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);
            UpdateMousePosition(position);
            RaisePointRegion(ContextMenuHandle, position, new SelectionContext(false));
        }

        /// <summary>
        /// Publishes the cursor as logical net coordinates and as the bearing under it; both are
        /// empty until the control has a size and a projection.
        /// </summary>
        private void UpdateMousePosition(Point position)
        {
            if (imageCoordsToLogical is null || StereographicProjection is null)
            {
                MousePositionLogical = Maybe<Vector2D>.None;
                MousePosition = Maybe<TrendPlunge>.None;
                return;
            }

            var logical = imageCoordsToLogical.T1ToT2(new System.Drawing.PointF((float)position.X, (float)position.Y));
            MousePositionLogical = logical;
            MousePosition = StereographicProjection.T1ToT2(logical);
        }

        /// <summary>
        /// Hover: reports the point to the highlight handle and lets the selection manager
        /// highlight the topmost hoverable view under the cursor. Nothing is hovered while
        /// panning or while a context menu is open.
        /// </summary>
        private void HighlightAt(Point position)
        {
            if (IsPanning || IsContextMenuOpen)
            {
                return;
            }

            RaisePointRegion(HighlightHandle, position, NoneContext.Instance);

            var pickContext = GetPointPickContext(position);
            if (pickContext is null)
            {
                return;
            }

            var (view, drawable, _) = HitTest(
                new ASelectionRegionWhichIsActuallyAnIttyBittyScreenWhichIsDrawnToToFigureOutIfAThingIsInsideThatRegion<NoneContext>(
                    pickContext, NoneContext.Instance));

            var hoverable = view as IHoverableEntity2DView;
            _selectionManager2D.HandleEntityHover(hoverable, drawable, hoverable is not null && drawable is not null);

            var tooltip = hoverable is not null && drawable is not null ? hoverable.BuildTooltipText(drawable) : null;
            ToolTip = string.IsNullOrEmpty(tooltip) ? null : tooltip;
        }

        /// <summary>
        /// Click: reports the point to the selection handle and selects the topmost view under
        /// it through the selection manager. A click on nothing clears the selection unless it
        /// is additive.
        /// </summary>
        private void SelectAt(Point position, bool isAdditive)
        {
            var selectionContext = new SelectionContext(isAdditive);
            RaisePointRegion(SelectionHandle, position, selectionContext);

            var pickContext = GetPointPickContext(position);
            if (pickContext is null)
            {
                return;
            }

            var (view, drawable, businessEntity) = HitTest(
                new ASelectionRegionWhichIsActuallyAnIttyBittyScreenWhichIsDrawnToToFigureOutIfAThingIsInsideThatRegion<SelectionContext>(
                    pickContext, selectionContext));

            if (view is null)
            {
                if (!isAdditive)
                {
                    _selectionManager2D.ClearAllSelections();
                }
                return;
            }

            _selectionManager2D.HandleEntitySelection(view, isAdditive, businessEntity, drawable);
        }

        /// <summary>
        /// Box selection goes to the selection handle only, as a region whose pick window covers
        /// the dragged rectangle.
        /// </summary>
        private void SelectInBox(Point topLeft, int boxWidth, int boxHeight, bool isAdditive)
        {
            if (SelectionHandle is null || width == 0 || height == 0 || StereographicProjection is null)
            {
                return;
            }

            // The pick window ends at the given position, so its far corner is passed.
            var boxContext = new HighlightBitmapDrawContext(
                width, height, StereonetToDrawableRatio, StereographicProjection.T2ToT1,
                (int)topLeft.X + boxWidth, (int)topLeft.Y + boxHeight, boxWidth, boxHeight, VectorMode);

            SelectionHandle.RegionSource =
                Maybe<IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, SelectionContext>>.From(
                    new ASelectionRegionWhichIsActuallyAnIttyBittyScreenWhichIsDrawnToToFigureOutIfAThingIsInsideThatRegion<SelectionContext>(
                        boxContext, new SelectionContext(isAdditive)));
        }

        /// <summary>
        /// Hands a point region to a handle, unless the handle is missing or switched off.
        /// </summary>
        private void RaisePointRegion<TContext>(
            StereonetEntInRegionViewModel<IDrawableEntity<SKRenderContext>, PointRegion, IsInRegionEnabledMode, TContext>? handle,
            Point position,
            TContext context)
        {
            if (handle?.Mode is null || handle.Mode.Mode == IsInRegionEnabledMode.SelectionMode.None)
            {
                return;
            }

            var pickContext = GetPointPickContext(position);
            if (pickContext is null)
            {
                return;
            }

            handle.RegionSource =
                Maybe<IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, TContext>>.From(
                    new ASelectionRegionWhichIsActuallyAnIttyBittyScreenWhichIsDrawnToToFigureOutIfAThingIsInsideThatRegion<TContext>(
                        pickContext, context));
        }

        /// <summary>
        /// Walks the selection manager's hit-test order (topmost first) and returns the first view
        /// hit: collection views hit-test themselves, single entities are drawn into the pick
        /// window.
        /// </summary>
        private (ISelectableEntity2DView? view, IDrawableEntity<SKRenderContext>? drawable, object? businessEntity) HitTest<TContext>(
            IIsEntityInsideRegion<IDrawableEntity<SKRenderContext>, PointRegion, TContext> region)
        {
            foreach (var (entity, view) in _selectionManager2D.GetEntitiesForHitTesting())
            {
                if (entity is null)
                {
                    if (view is ISelectableCollectionView2D collectionView)
                    {
                        var (businessEntity, drawable) = collectionView.HitTest(region);
                        if (businessEntity is not null)
                        {
                            return (view, drawable, businessEntity);
                        }
                    }
                }
                else if (region.IsEntityInRegion(entity))
                {
                    return (view, entity, view.BusinessEntity);
                }
            }

            return (null, null, null);
        }

        /// <summary>
        /// The point pick window is HighlightPointSize square and centred on the cursor.
        /// </summary>
        private HighlightBitmapDrawContext? GetPointPickContext(Point position)
        {
            if (width == 0 || height == 0 || StereographicProjection is null)
            {
                return null;
            }

            // The pick window ends at the given position, so the centre plus half the window is
            // passed.
            var x = (int)position.X + highlightPointSize / 2;
            var y = (int)position.Y + highlightPointSize / 2;

            var key = (width, height, StereographicProjection, VectorMode);
            if (pointPickContext is null || !pointPickContextKey.Equals(key))
            {
                pointPickContext = new HighlightBitmapDrawContext(
                    width, height, StereonetToDrawableRatio, StereographicProjection.T2ToT1,
                    x, y, highlightPointSize, highlightPointSize, VectorMode);
                pointPickContextKey = key;
            }
            else
            {
                pointPickContext.SetPosition(x, y);
            }

            return pointPickContext;
        }
    }
}
