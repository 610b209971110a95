/*
 * Edits a list of orientation data sets in a dialog: it keeps one selected set, adds and deletes
 * sets, and checks every set before OK may close the dialog. The dialog launcher comes from a
 * messenger request sent in the constructor, and it shows all error messages. Changing the
 * selection saves the tab state of the old set before the switch and restores the new set's
 * afterwards. OkayAction first requires names that are unique ignoring case. For each set it then
 * checks required values and runs the validator on the built model only when nothing is missing.
 * Any failure shows one combined message and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.DataDescriptors;
using DipsProject.Validators;
using Newtonsoft.Json;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.Messaging;

namespace DipsProject.ViewModels;

public partial class OrientationDataDialogVM : DialogViewModelBase, IResizableDialogViewModel
{
    /// <summary>
    /// Called once for each new data set to supply its starting data.
    /// </summary>
    private readonly Func<DipsAPI.OrientationDataSet> defaultProvider;
    private IDialogLauncher dialogLauncher { get; }
    public IList<OrientationDataSetVM> orientationDataSets { get; }

    private OrientationDataSetVM? selectedDataSet;

    //The dialog title
    public override string DefaultTitle => "Orientation Data";

    
    public OrientationDataDialogVM(
        IList<OrientationDataSetVM> orientationDataSets, 
        Func<DipsAPI.OrientationDataSet> defaultProvider)
    {
        this.defaultProvider = defaultProvider;
        this.orientationDataSets = orientationDataSets;
        // The launcher is the Response to a request sent through the default messenger, so a
        // handler must answer that request before this dialog is built.
        this.dialogLauncher = CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        SelectedDataSet = orientationDataSets.FirstOrDefault();
        // An empty list gets one new default set, so the dialog always opens with a selection.
        if (SelectedDataSet == null)
        {
            AddDataSet();
        }
    }

    public OrientationDataSetVM? SelectedDataSet
    {
        get { return selectedDataSet; }
        set
        {
            // Assigning the same instance again does nothing, so tab state is neither saved nor
            // restored.
            if (selectedDataSet != value)
            {
                // Save the tab selection from the previous data set before switching
                selectedDataSet?.SaveTabSelection();

                selectedDataSet = value;
                OnPropertyChanged(nameof(SelectedDataSet));
                OnPropertyChanged(nameof(HasSelectedDataSet));

                // Restore the tab selection for the newly selected data set
                value?.RestoreTabSelection();
            }
        }
    }

    public bool HasSelectedDataSet => this.selectedDataSet is not null;

    public override void OkayAction()
    {
        // Validate name uniqueness
        if (!AreNamesUnique([.. orientationDataSets.Select(x => x.Name)]))
        {
            this.dialogLauncher.ShowErrorMessageBox($"{DefaultTitle}", "Data set names must be unique");
            return;
        }

        var errors = new List<string>();
        // Validate each data set using its own validator
        foreach (var dataSet in orientationDataSets)
        {
            var nullValidationErrors = dataSet.ValidateNullRequiredData();
            if (nullValidationErrors.Any())
            {
                errors.Add(dataSet.Name + ":" + Environment.NewLine + string.Join(Environment.NewLine, nullValidationErrors));
            }
            else
            {
                var model = dataSet.GetModel();
                var validationResult = OrientationDataSetValidator.Instance.Validate(model);
                if (!validationResult.IsValid)
                {
                    errors.Add(dataSet.Name + ":" + Environment.NewLine + validationResult.ToString());
                }
            }
        }

        if (errors.Any())
        {
            this.dialogLauncher.ShowErrorMessageBox($"{DefaultTitle}", string.Join("\n", errors));
            return;
        }

        base.OkayAction();
    }

    [RelayCommand]
    private void AddDataSet()
    {
        var newDataSet = new OrientationDataSetVM(defaultProvider(), () => this.orientationDataSets);
        // The default name is checked against the names already in the list, before the new set is
        // added.
        newDataSet.Name = NameGenerationHelper.GetNextUniqueDefaultName("Data set", this.orientationDataSets.Select(x => x.Name));
        this.orientationDataSets.Add(newDataSet);
        SelectedDataSet = newDataSet;
        // RelayCommand generates DeleteDataSetCommand from DeleteDataSet; this notification makes
        // the UI ask again whether delete can run.
        DeleteDataSetCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void DeleteDataSet()
    {
        if (SelectedDataSet != null)
        {
            var idx = this.orientationDataSets.IndexOf(SelectedDataSet);
            var the = SelectedDataSet;
            this.orientationDataSets.Remove(the);
            // The set before the deleted one becomes selected: deleting index 2 selects index 1,
            // deleting index 0 selects the new index 0, and an empty list leaves nothing selected.
            SelectedDataSet = this.orientationDataSets.Any()? this.orientationDataSets.ElementAt(Math.Max(0, idx-1)) : null;
        }
    }

    public static bool AreNamesUnique(IList<string> names)
    {
        // Compares the count of names with the count of distinct lowercased names; ["A","a","B"]
        // gives 3 against 2, so the result is false. Null names all count as one distinct value.
        return names.Count == names.Select(x => x?.ToLower()).Distinct().Count();
    }

    public bool isResizable => true;

    public double DialogWidth => 870;

    public double DialogHeight => 600;
}
