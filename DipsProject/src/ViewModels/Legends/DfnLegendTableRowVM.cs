/*
 * Holds the bindable state of one legend table row: a row kind, three text cells and a swatch
 * color hex string, each raising change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DipsProject.ViewModels.Legends
{
    public enum DfnLegendRowKind
    {
        Normal,
        Group,
    }

    public partial class DfnLegendTableRowVM : ObservableObject
    {
        [ObservableProperty] private DfnLegendRowKind rowKind;
        [ObservableProperty] private string leftText = "";
        [ObservableProperty] private string midText = "";
        [ObservableProperty] private string rightText = "";
        /// <summary>
        /// Unlike the text cells, this has no initializer, so it starts null.
        /// </summary>
        [ObservableProperty] private string swatchColorHex;
    }
}
