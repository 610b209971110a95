/*
 * Backs a dialog that edits an ordered list of colors, one numbered row per color, where each row
 * also keeps a default color. Rows can be added or deleted, and deleting renumbers the rows that
 * remain. On OK the colors are validated in row order, and an error box is shown if they fail. The
 * defaults command appears only when a callback is supplied, and it passes the user's choice to
 * that callback.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FluentValidation;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

public partial class CustomColorsDialogVM : DialogViewModelBase, IResizableDialogViewModel
{
    public partial class ColorIntervalVM(int interval, Color color, Color? defaultColor = null) : ObservableObject
    {
        [ObservableProperty] private int interval = interval;
        [ObservableProperty] private Color color = color;
        /// <summary>
        /// This is fixed when the row is created. If no default is passed, the row's starting color
        /// is used, so a row added later defaults to black.
        /// </summary>
        public Color DefaultColor { get; } = defaultColor ?? color;
    }

    private readonly Action<bool> _onDefaultsAction;
    private readonly AbstractValidator<List<Color>> validator;

    public CustomColorsDialogVM(IList<Color> colors,
            AbstractValidator<List<Color>> validator,
            string columnHeader = "Interval",
            bool allowAddDeleteRows = true,
            IList<Color> defaultColors = null,
            Action<bool> onDefaultsAction = null) //action that operates on whether to restore original colors
    {
        // When no separate defaults are given, each row's default is its own starting color.
        var defaults = defaultColors ?? colors;
        ColorList = new ObservableCollection<ColorIntervalVM>(
            colors.Select((color, index) => 
                    new ColorIntervalVM(index + 1, color, defaults[index])));
        this.validator = validator;
        ColumnHeader = columnHeader;
        AllowAddDeleteRows = allowAddDeleteRows;
        _onDefaultsAction = onDefaultsAction;
        ShowDefaultsButton = onDefaultsAction is not null;
        showHelpButton = true;
    }

    /// <summary>
    /// This is resolved through the messenger as the object is created, before the constructor body
    /// runs.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher =
        WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

    public override string DefaultTitle => "Custom Colors";

    public ObservableCollection<ColorIntervalVM> ColorList { get; }
    public string ColumnHeader { get; }
    public bool AllowAddDeleteRows { get; }
    public bool ShowDefaultsButton { get; }

    [RelayCommand]
    public void AddRow()
    {
        // A new row is numbered one past the current count, so a fourth row added after three gets
        // 4.
        ColorList.Add(new ColorIntervalVM(ColorList.Count + 1, Color.Black));
    }

    [RelayCommand]
    public void DeleteRows()
    {
        // Removing from the highest index down keeps the lower indices valid. For example, with
        // {1, 3} selected in five rows, index 3 is removed first, then index 1.
        foreach (var index in SelectedRows.OrderByDescending(x => x).ToList())
            ColorList.RemoveAt(index);

        //reset the intervals
        for (var i = 0; i < ColorList.Count; i++)
            ColorList[i].Interval = i + 1;
    }

    private ObservableCollection<int> _selectedRows = new();

    public ObservableCollection<int> SelectedRows
    {
        get => _selectedRows;
        set
        {
            SetProperty(ref _selectedRows, value);
            OnPropertyChanged(nameof(CanExecuteCommands));
        }
    }

    public bool CanExecuteCommands => SelectedRows.Any();
    public bool isResizable => true;
    public double DialogWidth => 300;
    public double DialogHeight => 400;

    [RelayCommand]
    private void Defaults()
    {
        if(_onDefaultsAction is null)
            return;
        var vm = new DefaultsDlgVM();
        dialogLauncher.ShowDialog(vm, true, false);
        if (!vm.DialogResult)
            return;
        // The callback receives true when the user chose to restore the original colors and false
        // otherwise. Cancelling returns earlier without calling it.
        if (vm.RestoreOriginal)
        {
            _onDefaultsAction.Invoke(true);
        }
        else
        {
            _onDefaultsAction.Invoke(false);   
        }
    }

    public override void OkayAction()
    {
        var validationResult = validator.Validate(ColorList.Select(x => x.Color).ToList());
        if(validationResult.IsValid)
            base.OkayAction();
        else
            dialogLauncher.ShowErrorMessageBox(DefaultTitle,validationResult.ToString());
    }
}
