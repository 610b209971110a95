/*
 * Lists the symbol styles as shared instances, each pairing an eSymbolStyle value with the label
 * shown to the user. There are eleven fields, from Square through Circle plus None.
 */
using DipsAPI;

namespace DipsProject;

public class SymbolStyleVM : EnumViewModel<eSymbolStyle, SymbolStyleVM>
{
    /// <summary>
    /// The constructor is public, unlike the one in TrendLabelModeVM, so instances beyond the
    /// static fields can be created.
    /// </summary>
    public SymbolStyleVM(eSymbolStyle enumValue, string displayName) : base(enumValue, displayName)
    {
    }

    /// <summary>
    /// Returns the instance itself, typed as SymbolStyleVM.
    /// </summary>
    protected override SymbolStyleVM convertToSelf() => this;

    public static readonly SymbolStyleVM Square = new SymbolStyleVM(eSymbolStyle.Square, "Square");
    public static readonly SymbolStyleVM Diamond = new SymbolStyleVM(eSymbolStyle.Diamond, "Diamond");
    public static readonly SymbolStyleVM TriangleUp = new SymbolStyleVM(eSymbolStyle.TriangleUp, "Triangle Up");
    public static readonly SymbolStyleVM TriangleDown = new SymbolStyleVM(eSymbolStyle.TriangleDown, "Triangle Down");
    public static readonly SymbolStyleVM TriangleLeft = new SymbolStyleVM(eSymbolStyle.TriangleLeft, "Triangle Left");
    public static readonly SymbolStyleVM TriangleRight = new SymbolStyleVM(eSymbolStyle.TriangleRight, "Triangle Right");
    public static readonly SymbolStyleVM CrossVertical = new SymbolStyleVM(eSymbolStyle.CrossVertical, "Cross Vertical");
    public static readonly SymbolStyleVM CrossDiagonal = new SymbolStyleVM(eSymbolStyle.CrossDiagonal, "Cross Diagonal");
    public static readonly SymbolStyleVM Asterisk = new SymbolStyleVM(eSymbolStyle.Asterisk, "Asterisk");
    public static readonly SymbolStyleVM Circle = new SymbolStyleVM(eSymbolStyle.Circle, "Circle");
    /// <summary>
    /// The enum member is NoSymbol, but the label shown is None.
    /// </summary>
    public static readonly SymbolStyleVM None = new SymbolStyleVM(eSymbolStyle.NoSymbol, "None");
}
