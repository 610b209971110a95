/*
 * Backs a resizable project summary dialog that edits a ProjectSummary copy built from the API
 * summary and hands the edits back as a new API object through ToAPIClass. The Defaults command
 * either restores program defaults into a fresh copy or saves the current author and company as
 * the stored defaults.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using DipsAPI;

namespace DipsProject.ViewModels;

public class ProjectSummaryDialogVM : DialogViewModelBase, IResizableDialogViewModel
{
    public bool isResizable => true;
    public double DialogWidth => 475;
    public double DialogHeight => 375;

    ProjectSummary projectSummary;
    readonly IStreamDefaultsProvider<DipsAPI.ProjectSummary> defaultsProvider;

    public ProjectSummaryDialogVM(DipsAPI.ProjectSummary projectSummary,
        IStreamDefaultsProvider<DipsAPI.ProjectSummary> defaultsProvider)
    {
        this.ProjectSummary = ProjectSummary.FromAPIClass(projectSummary);
        
        this.defaultsProvider = defaultsProvider;
        dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
        DefaultsCommand = new RelayCommand(Defaults);

        showHelpButton = true;
    }

    public ProjectSummary ProjectSummary
    {
        get => projectSummary;
        // Raises change notification so the view rebinds when Defaults swaps in a whole new
        // object.
        private set
        {
            projectSummary = value;
            OnPropertyChanged(nameof(ProjectSummary));
        }
    }

    public override string DefaultTitle => "Project Summary";
    IDialogLauncher? dialogLauncher { get; }
    public ICommand DefaultsCommand { get; }

    void Defaults()
    {
        var vm = new DefaultsDlgVM(null);
        dialogLauncher?.ShowDialog(vm, true, false);

        if (vm.DialogResult)
        {
            // Restoring resets the stored defaults and replaces the edited copy, so any edits made
            // so far are discarded.
            if (vm.RestoreOriginal)
            {
                defaultsProvider.ResetDefaultsToProgramDefaults();
                this.ProjectSummary = ProjectSummary.FromAPIClass(defaultsProvider.Defaults());
            }
            else
            {
                //can't save with a Display Name attribute, so convert old class to new
                var projectSummaryDefaults = new DipsAPI.ProjectSummary
                {
                    Author = projectSummary.Author,
                    Company = projectSummary.Company,
                };
                // Only Author and Company go into the saved defaults; the other fields of the
                // saved object stay unset.
                defaultsProvider.SaveDefaultsToFile(projectSummaryDefaults);
            }
        }
    }

    public DipsAPI.ProjectSummary ToAPIClass()
    {
        // Converts whichever copy is current, so a restore made through Defaults is reflected
        // here.
        return ProjectSummary.ToAPIClass(projectSummary);
    }
}
