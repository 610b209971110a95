/*
 * Base class for stereonet overlays that draw a kinematic analysis. It owns a slope plane entity
 * built from the given plane, plus visibility toggles and styles. Its sealed draw pass calls the
 * subclass hooks for construction lines, critical-zone highlight and critical-zone outline, in
 * that order and each gated by its flag, then draws the slope plane over them. Subclasses supply
 * the geometry and should build their paints through the Typical...FromSettings helpers so the
 * current formats and colours are used. Each public setter goes through
 * DirtyState.SetPropertyAndNotifyDirtyIfNotEqual with drawableDirtyDriver.
 */
using System;
using DipsData;
using DipsData.FeatureAnalysis;
using DipsStereonet;
using SkiaSharp;
using System.Drawing;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities
{
    public abstract class SKKinematicAnalysisEntity : SKEntityBase
    {
        /// <summary>
        /// Created once in the constructor and never replaced; only its LineFormat changes, and
        /// that is reassigned on every draw.
        /// </summary>
        protected readonly SKPlaneEntity slopePlane;

        private LineFormat constructionLineFormat;
        /// <summary>
        /// Protected so subclasses can read the slope style; the public setter keeps it in step
        /// with the dirty state.
        /// </summary>
        protected LineFormat slopePlaneLineFormat;

        private Boolean isVisible = true;

        private Boolean showSlopePlane = true;
        private Boolean showConstructionLines = true;
        private Boolean showCriticalZoneHighlight = true;
        private Boolean showCriticalZoneOutline = true;

        /// <summary>
        /// Not set by the constructor, so the highlight fills use the default Color until a caller
        /// assigns these.
        /// </summary>
        private Color highlightPrimaryColor;
        private Color highlightSecondaryColor;

        private LineFormat criticalZoneOutlineLineFormat;

        public SKKinematicAnalysisEntity(Plane p, LineFormat slopePlaneLineFormat, LineFormat constructionLineFormat, LineFormat criticalZoneOutlineLineFormat)
        {
            this.constructionLineFormat = constructionLineFormat;
            this.criticalZoneOutlineLineFormat = criticalZoneOutlineLineFormat;
            this.slopePlaneLineFormat = slopePlaneLineFormat;
            // The format passed here is only used until the first draw, because DrawEntSK
            // reassigns the plane's LineFormat each time.
            this.slopePlane = new SKPlaneEntity(p, slopePlaneLineFormat, eDrawingLayer.KinematicAnalysisOverlay) { IsVisible = true };
        }

        public override eDrawingLayer DrawingLayer { get; } = eDrawingLayer.KinematicAnalysisOverlay;

        protected abstract void DrawConstruction(SKRenderContext context);

        protected abstract void DrawCriticalZoneHighlight(SKRenderContext context);
        protected abstract void DrawCriticalZoneOutline(SKRenderContext context);

        /// <summary>
        /// Sealed so subclasses cannot change the layer order, only what each hook draws.
        /// </summary>
        protected sealed override void DrawEntSK(SKRenderContext context)
        {
            if (showConstructionLines)
            {
                DrawConstruction(context);
            }

            if (showCriticalZoneHighlight)
            {
                DrawCriticalZoneHighlight(context);
            }


            if (showCriticalZoneOutline)
            {
                DrawCriticalZoneOutline(context);
            }

            // The slope plane is drawn last so it sits over the highlight. If only construction
            // lines are on, it is drawn in the construction format so it looks like one of them.
            // Example: ShowSlopePlane false and ShowConstructionLines true gives
            // constructionLineFormat; both false skips the plane entirely.
            if (showSlopePlane || showConstructionLines)
            {
                slopePlane.LineFormat = showSlopePlane ? slopePlaneLineFormat : constructionLineFormat;
                slopePlane.DrawEnt(context);
            }
        }

        protected SKPaint TypicalConstructionSKPaintFromSettings(SKRenderContext context)
        {
            return SKPaintHelper.GetLinePaint(context, constructionLineFormat);
        }
        protected SKPaint TypicalCriticalZonePrimaryHighlightSKPaintFromSettings(SKRenderContext context)
        {
            // Uses the Color overload, so the fill is always antialiased.
            return SKPaintHelper.GetFillPaint(highlightPrimaryColor);
        }
        protected SKPaint TypicalCriticalZoneSecondaryHighlightSKPaintFromSettings(SKRenderContext context)
        {
            return SKPaintHelper.GetFillPaint(highlightSecondaryColor);
        }
        protected SKPaint TypicalCriticalZoneOutlineSKPaintFromSettings(SKRenderContext context)
        {
            return SKPaintHelper.GetLinePaint(context, criticalZoneOutlineLineFormat);
        }


        public override bool IsVisible
        {
            get => isVisible;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref isVisible, value, drawableDirtyDriver);
        }
        public Boolean ShowSlopePlane
        {
            get => showSlopePlane;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref showSlopePlane, value, drawableDirtyDriver);
        }
        public Boolean ShowConstructionLines
        {
            get => showConstructionLines;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref showConstructionLines, value, drawableDirtyDriver);
        }
        public Boolean ShowCriticalZoneHighlight
        {
            get => showCriticalZoneHighlight;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref showCriticalZoneHighlight, value, drawableDirtyDriver);
        }
        public Boolean ShowCriticalZoneOutline
        {
            get => showCriticalZoneOutline;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref showCriticalZoneOutline, value, drawableDirtyDriver);
        }

        public LineFormat ConstructionLineFormat
        {
            get => constructionLineFormat;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref constructionLineFormat, value, drawableDirtyDriver);
        }

        public LineFormat SlopePlaneLineFormat
        {
            get => slopePlaneLineFormat;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref slopePlaneLineFormat, value, drawableDirtyDriver);
        }

        public Color HighlightPrimaryColor
        {
            get => highlightPrimaryColor;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref highlightPrimaryColor, value, drawableDirtyDriver);
        }
        public Color HighlightSecondaryColor
        {
            get => highlightSecondaryColor;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref highlightSecondaryColor, value, drawableDirtyDriver);
        }


        public LineFormat CriticalZoneOutlineLineFormat
        {
            get => criticalZoneOutlineLineFormat;
            set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref criticalZoneOutlineLineFormat, value, drawableDirtyDriver);
        }
    }
}
