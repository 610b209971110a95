/*
 * Draws a set of poles and tests each one against a predicate. Critical poles can get their own
 * icon, colours and size, and non-critical poles can be hidden. During the same pass, entries
 * implementing IWeightedQuantity are counted and their quantities summed. The totals are stored
 * and passed to a callback after every draw. Critical style setters notify both the
 * critical-settings driver and the drawable driver. The two filter toggles notify only the
 * drawable driver.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using StereonetRender.BaseRender;

namespace StereonetRender.SKRender.SKEntities;

public class SKConditionalStyleMultiPoleEntity : SKMultiPoleEntity
{
    private readonly Func<TrendPlunge, bool> isCriticalPredicate;
    /// <summary>
    /// Only the four critical style setters notify this driver. ShowOnlyCriticals and
    /// HighlightCriticalVectors do not.
    /// </summary>
    private readonly DirtyState.Driver criticalSettingsDirtyDriver = new();

    private SKPoleEntity.SKPoleIcon criticalIcon;
    private Color criticalColor;
    private Color criticalColorFill;
    private float criticalSize;
    private bool showOnlyCriticals;
    private bool highlightCriticalVectors;

    // Stored totals from last DrawEnt – useful if listeners need polled access too
    private int lastComputedCount;
    /// <summary>
    /// These hold the totals from the most recent draw, are overwritten on every draw, and stay
    /// zero until the first one.
    /// </summary>
    private double lastComputedUnweighted;
    private double lastComputedWeighted;

    public SKConditionalStyleMultiPoleEntity(IEnumerable<TrendPlunge> intersections,
        Func<TrendPlunge, bool> isCriticalPredicate, eDrawingLayer drawingLayer)
        : base(intersections, drawingLayer)
    {
        this.isCriticalPredicate = isCriticalPredicate;
    }

    public SKPoleEntity.SKPoleIcon CriticalIcon
    {
        get => criticalIcon;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref criticalIcon, value, criticalSettingsDirtyDriver,
            drawableDirtyDriver);
    }

    public Color CriticalColor
    {
        get => criticalColor;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref criticalColor, value, criticalSettingsDirtyDriver,
            drawableDirtyDriver);
    }

    public Color CriticalColorFill
    {
        get => criticalColorFill;

        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref criticalColorFill, value, criticalSettingsDirtyDriver,
            drawableDirtyDriver);
    }

    public float CriticalSize
    {
        get => criticalSize;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref criticalSize, value, criticalSettingsDirtyDriver,
            drawableDirtyDriver);
    }

    public bool ShowOnlyCriticals
    {
        get => showOnlyCriticals;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref showOnlyCriticals, value, drawableDirtyDriver);
    }

    public bool HighlightCriticalVectors
    {
        get => highlightCriticalVectors;
        set => DirtyState.SetPropertyAndNotifyDirtyIfNotEqual(ref highlightCriticalVectors, value, drawableDirtyDriver);
    }

    // --- Derived count event (set by owner) ---
    /// <summary>
    ///     Fired whenever DrawEnt + totals refresh completes (count, unweighted, weighted).
    ///     Set this property directly to register a listener.
    /// </summary>
    public Action<int, double, double> TotalsComputedCallback { get; set; }

    /// <summary>
    /// The callback is a single delegate property, so assigning it replaces any earlier listener
    /// rather than adding one.
    /// </summary>
    protected override void DrawEntSK(SKRenderContext context)
    {
        var computedTotalSelectedCount = 0;
        double computedTotalUnweightedQuantity = 0;
        double computedTotalWeightedQuantity = 0;

        foreach (var tpData in Entity)
        {
            // Accumulate counts/quantities
            if (tpData is IWeightedQuantity weightedQuantityTp)
            {
                // Totals are accumulated before filtering, so weighted poles hidden by
                // ShowOnlyCriticals still count. Entries that are not IWeightedQuantity are drawn
                // but never counted.
                computedTotalSelectedCount++;
                computedTotalUnweightedQuantity += weightedQuantityTp.Quantity;
                computedTotalWeightedQuantity += weightedQuantityTp.GetQuantity(true);
            }

            // The predicate runs for every entry on every draw, even when neither critical option
            // is on.
            var isCritical = isCriticalPredicate(tpData);

            // Filter
            if (showOnlyCriticals && !isCritical)
                continue;

            // Style
            var useCritical = isCritical && highlightCriticalVectors;
            // Critical styling needs both flags. For example, ShowOnlyCriticals on with
            // HighlightCriticalVectors off shows only critical poles, drawn in the normal style.
            var currentIcon = useCritical ? CriticalIcon : Icon;
            var currentColor = useCritical ? CriticalColor : Color;
            var currentColorFill = useCritical ? CriticalColorFill : ColorFill;
            var currentSize = useCritical ? CriticalSize : Size;

            // Only the projected position uses the result of EnsureBearingValidRange. The
            // predicate and the totals saw the unmodified tpData.
            var clampedTp = TrendPlunge.EnsureBearingValidRange(tpData, false);

            var renderPosition = context.projectionFunction.Invoke(clampedTp).ToSKPoint();
            // The icon size goes through the canvas matrix, so icons keep their on-screen size
            // under zoom.
            var thickness = context.canvas.TotalMatrix.GetThicknessFromScale(currentSize);

            currentIcon.DrawIcon(
                context.canvas,
                renderPosition,
                currentColor.ToSKColor(),
                currentColorFill.ToSKColor(),
                thickness);
        }

        // Update stored (polled) values
        lastComputedCount = computedTotalSelectedCount;
        // The callback below fires on every draw, even when no entries exist, in which case it
        // reports (0, 0, 0).
        lastComputedUnweighted = computedTotalUnweightedQuantity;
        lastComputedWeighted = computedTotalWeightedQuantity;

        // Fire event listener
        TotalsComputedCallback?.Invoke(
            computedTotalSelectedCount,
            computedTotalUnweightedQuantity,
            computedTotalWeightedQuantity);
    }
}
