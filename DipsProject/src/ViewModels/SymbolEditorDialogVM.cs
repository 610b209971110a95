/*
 * Lets the user pick a symbol for each allocated item name and can push those choices into the
 * stored symbol defaults. Construction builds one SymbolItemVM per name. Each item's settings come
 * from the supplied legend symbols, then the stored defaults, then a random style and color.
 * GetUpdatedLegendSymbols reads the items back in the same order. The Defaults command opens a
 * defaults dialog. That dialog either writes the edited symbols into a copy of the full default
 * list at the positions in symbolIndices and saves it, or resets the stored defaults and rebuilds
 * every item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public class SymbolEditorDialogVM : DialogViewModelBase, IResizableDialogViewModel
{
    private readonly Func<SymbolicSettings> getDefaultSymbolSettings;
    private readonly List<string> allocatedItems;
    private readonly List<SymbolDisplaySetting> legendSymbols;
    private readonly IStreamDefaultsProvider<SymbolicSettings> symbolicDefaultsProvider;
    private readonly List<SymbolDisplaySetting> fullSymbolList;
    private readonly List<int> symbolIndices;
    private SymbolItemVM selectedSymbolItem;
    /// <summary>
    /// Obtained at construction through a messenger request; the Response comes from whichever
    /// recipient handles DialogLauncherRequestMessage.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
    
    public SymbolEditorDialogVM(List<string> allocatedItems, List<SymbolDisplaySetting> legendSymbols, Func<SymbolicSettings> getDefaultSymbolSettings, IStreamDefaultsProvider<SymbolicSettings> symbolicDefaultsProvider, List<SymbolDisplaySetting> fullSymbolList = null, List<int> symbolIndices = null)
    {
        IconName = DipsIconLibraryMap.PresetSymbolic.Name;
        this.getDefaultSymbolSettings = getDefaultSymbolSettings;
        this.allocatedItems = allocatedItems;
        this.legendSymbols = legendSymbols;
        this.symbolicDefaultsProvider = symbolicDefaultsProvider;
        // Missing lists become empty. In that case no index is replaced when saving defaults, and
        // an empty list is saved.
        this.fullSymbolList = fullSymbolList ?? new();
        this.symbolIndices = symbolIndices ?? new();
        SymbolItems = new ObservableCollection<SymbolItemVM>();
        InitializeSymbolItems();
        SelectedSymbolItem = SymbolItems.FirstOrDefault();
        DefaultsCommand = new RelayCommand(ShowDefaultsDialog);
    }

    private void InitializeSymbolItems()
    {
        SymbolItems.Clear();
        var symbolicSymbols = symbolicDefaultsProvider.Defaults().LegendSymbols;
        // Fill mode and scale come from the first stored default and apply to every default or
        // random symbol. With no defaults, symbols are filled and the scale is 1. Legend symbols
        // keep their own values.
        var isFill = symbolicSymbols.FirstOrDefault()?.IsFill ?? true;
        var symbolScale = symbolicSymbols.FirstOrDefault()?.SymbolScale ?? 1;
        var rand = new Random();
        for (var i = 0; i < allocatedItems.Count; i++)
        {
            var itemName = allocatedItems[i];
            SymbolDisplaySetting symbolSettings;
            // A legend entry counts only if it exists for this index and is not NoSymbol.
            // Otherwise the stored default at the same index is tried.
            if (i < legendSymbols.Count && legendSymbols[i].SymbolStyle != eSymbolStyle.NoSymbol)
            {
                symbolSettings = legendSymbols[i];
            }
            else if (i < symbolicSymbols.Count && symbolicSymbols[i].SymbolStyle != eSymbolStyle.NoSymbol)
            {
                var defaultVal = symbolicSymbols[i];
                symbolSettings = new SymbolDisplaySetting
                {
                    SymbolStyle = defaultVal.SymbolStyle,
                    BorderColor = defaultVal.BorderColor,
                    IsFill = isFill,
                    FillColor = defaultVal.FillColor,
                    SymbolScale = symbolScale,
                };
            }
            else
            {
                var z = new byte[3];
                rand.NextBytes(z);
                var borderColor = System.Drawing.Color.FromArgb(255, z[0], z[1], z[2]);
                // The first byte also picks the style as an index below NoSymbol's value, so
                // NoSymbol itself is never chosen. Border and fill share the same random opaque
                // color.
                var symbolStyle = z[0] % (int)eSymbolStyle.NoSymbol;
                symbolSettings = new SymbolDisplaySetting
                {
                    SymbolStyle = (eSymbolStyle)symbolStyle,
                    BorderColor = borderColor,
                    IsFill = isFill,
                    FillColor = borderColor,
                    SymbolScale = symbolScale,
                };
            }
            SymbolItems.Add(new SymbolItemVM(itemName, symbolSettings));
        }
    }

    public ICommand DefaultsCommand { get; }

    private void ShowDefaultsDialog()
    {
        var defaultsDialog = new DefaultsDlgVM(null);
        dialogLauncher.ShowDialog(defaultsDialog);
        // DialogResult is read as soon as ShowDialog returns, so the dialog must have closed by
        // then.
        if (defaultsDialog.DialogResult)
        {
            if (defaultsDialog.SetProgramDefaults)
            {
                // Create a copy of the full symbol list and update the legend symbols
                var updatedFullList = new List<SymbolDisplaySetting>(fullSymbolList);
                var updatedLegendSymbols = GetUpdatedLegendSymbols();
                
                // Update the symbols in the shared structure based on their specific indices
                for (var i = 0; i < symbolIndices.Count && i < updatedLegendSymbols.Count; i++)
                {
                    // The loop stops at the shorter of symbolIndices and the edited list, and
                    // indices outside the full list are skipped. For example, indices [4, 7] with
                    // two edited symbols and ten defaults replace entries 4 and 7.
                    var symbolIndex = symbolIndices[i];
                    if (symbolIndex >= 0 && symbolIndex < updatedFullList.Count)
                    {
                        updatedFullList[symbolIndex] = updatedLegendSymbols[i];
                    }
                }
                
                // Save the complete updated list to defaults
                var symbolSettings = getDefaultSymbolSettings();
                // Only the legend symbols are replaced on the settings from
                // getDefaultSymbolSettings. The items shown in this dialog are left as they are.
                symbolSettings.LegendSymbols = updatedFullList;
                symbolicDefaultsProvider.SaveDefaultsToFile(symbolSettings);
            }
            else if (defaultsDialog.RestoreOriginal)
            {
                symbolicDefaultsProvider.ResetDefaultsToProgramDefaults();
                RebuildSymbolItems();
            }
        }
    }

    private void RebuildSymbolItems()
    {
        // Clears the caller's legend list so InitializeSymbolItems falls back to the freshly reset
        // defaults, or to random symbols beyond them. The first item is then reselected.
        legendSymbols.Clear();
        InitializeSymbolItems();
        SelectedSymbolItem = SymbolItems.FirstOrDefault();
    }

    public override string DefaultTitle => "Symbol Editor";
    public bool isResizable => true;
    public double DialogWidth => 600;
    public double DialogHeight => 500;

    public ObservableCollection<SymbolItemVM> SymbolItems { get; }

    public IEnumerable<SymbolStyleVM> SymbolStyles => EnumViewModel<eSymbolStyle, SymbolStyleVM>.AllOptions;

    public SymbolItemVM SelectedSymbolItem
    {
        get => selectedSymbolItem;
        set => SetProperty(ref selectedSymbolItem, value);
    }

    public List<SymbolDisplaySetting> GetUpdatedLegendSymbols()
    {
        // Returns one setting per item, in allocatedItems order, reflecting the user's edits.
        return SymbolItems.Select(item => item.GetModel()).ToList();
    }

    public override object ViewModel => this;
}

public class SymbolItemVM : ObservableObject
{
    public SymbolItemVM(string itemName, SymbolDisplaySetting symbolDisplaySetting)
    {
        ItemName = itemName;
        symbolDisplaySettingVM = new SymbolDisplaySettingVM(symbolDisplaySetting);
        // Any change inside the wrapped settings is raised as a change of symbolDisplaySettingVM
        // itself, so bindings through this item refresh.
        symbolDisplaySettingVM.PropertyChanged += (s, e) => OnPropertyChanged(nameof(symbolDisplaySettingVM));
    }
    public string ItemName { get; }
    public SymbolDisplaySettingVM symbolDisplaySettingVM { get; }
    
    public SymbolDisplaySetting GetModel()
    {
        return symbolDisplaySettingVM.GetModel();
    }
}
