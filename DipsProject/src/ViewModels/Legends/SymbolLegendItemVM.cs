/*
 * Holds one row of a symbol legend: its symbol settings, text and category, an optional count and
 * bin value, a header flag, and an order index that code holding the row can reassign.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
namespace DipsProject.ViewModels.Legends;

public class SymbolLegendItemVM : ObservableObject
{
    /// <summary>
    /// orderIndex is clamped to the int range and truncated toward zero, so null gives 0, 3.7 gives
    /// 3 and 1e12 gives int.MaxValue.
    /// </summary>
    public SymbolLegendItemVM(SymbolDisplaySetting symbolInfo, string displayText, LegendItemCategory category, int? quantity = null, double? binValue = null, bool isHeader = false, double? orderIndex = null)
    {
        SymbolInfo = symbolInfo;
        DisplayText = displayText;
        Category = category;
        Quantity = quantity;
        BinValue = binValue;
        IsHeader = isHeader;
        // The sorting pass sets the final order; a given index only places the row before it runs.
        OrderIndex = (int)Math.Clamp(orderIndex ?? 0, int.MinValue, int.MaxValue);
    }

    public SymbolDisplaySetting SymbolInfo { get; }
    public string DisplayText { get; }
    public LegendItemCategory Category { get; }
    public int? Quantity { get; }
    public double? BinValue { get; }
    public int OrderIndex { get; set; }
    public bool IsHeader { get; }

    // Computed properties for display
    public string QuantityText => Quantity.HasValue ? $"{Quantity.Value}" : string.Empty;
    /// <summary>
    /// Both display members follow Quantity: without a quantity the text is empty and ShowQuantity
    /// is false.
    /// </summary>
    public bool ShowQuantity => Quantity.HasValue;
}
