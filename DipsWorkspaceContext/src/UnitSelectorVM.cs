/*
 * Exposes the current project's unit setting as a pair of opposite metric and imperial flags plus
 * a display label, for data binding. Both flags read and write IsMetric on a shared units object.
 * When the active project changes to a Project, the view model switches to that project's units
 * object, moves its change subscription across, and re-raises notifications. Any change reported
 * by the units object itself triggers the same refresh.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsProject;
using LORRAVIA.CommonCode;

namespace DipsWorkspaceContext;

public class UnitSelectorVM : ObservableObject, IListenForChangeProjects
{
    public UnitSelectorVM(DipsUnitsVM dipsUnitsVM, IRaiseProjectChanged raiseProject)
    {
        unitsVM = dipsUnitsVM;
        raiseProject.ActiveProjectChanged += OnActiveProjectChanged;
        unitsVM.PropertyChanged += OnUnitsVMPropertyChanged;
    }

    public DipsUnitsVM unitsVM { get; private set; }

    public string unitsString => unitsVM.IsMetric ? "Metric" : "Imperial";

    public bool metricUnits
    {
        get => unitsVM.IsMetric;
        set
        {
            // SetProperty writes through the lambda and raises metricUnits only if the value
            // differs, so setting true while already metric raises nothing further.
            if (SetProperty(unitsVM.IsMetric, value, unitsVM, (m, v) => m.IsMetric = v))
            {
                OnPropertyChanged(nameof(imperialUnits));
                OnPropertyChanged(nameof(unitsString));
            }
        }
    }

    public bool imperialUnits
    {
        get => !unitsVM.IsMetric;
        set
        {
            // The value is inverted before storing, so imperialUnits = true stores IsMetric =
            // false.
            if (SetProperty(unitsVM.IsMetric, !value, unitsVM, (m, v) => m.IsMetric = v))
            {
                OnPropertyChanged(nameof(metricUnits));
                OnPropertyChanged(nameof(unitsString));
            }
        }
    }

    private void UpdateUnitsVM(DipsUnitsVM dipsUnitsVM)
    {
        // Detaching first stops a replaced units object from still refreshing this view model.
        unitsVM.PropertyChanged -= OnUnitsVMPropertyChanged;
        unitsVM = dipsUnitsVM;
        unitsVM.PropertyChanged += OnUnitsVMPropertyChanged;
        OnRaiseAlUnits();
    }

    private void OnUnitsVMPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnRaiseAlUnits();
    }

    private void OnRaiseAlUnits()
    {
        OnPropertyChanged(nameof(metricUnits));
        OnPropertyChanged(nameof(imperialUnits));
        OnPropertyChanged(nameof(unitsString));
        // An empty property name tells bindings that every property may have changed.
        OnPropertyChanged(string.Empty);
    }

    public void OnActiveProjectChanged(object? sender, IProject newProject)
    {
        // Other IProject types leave the current units object in place.
        if (((object)newProject) is Project newDipsProject)
        {
            UpdateUnitsVM(newDipsProject.UnitsVM);
        }
    }
}
