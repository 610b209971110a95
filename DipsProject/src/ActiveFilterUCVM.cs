/*
 * Keeps a list of the active project's data filters and tracks which filter the active Dips
 * document has applied, for binding in a view. The constructor fills the list and hooks the
 * current document's applied-filter source, then subscribes to project and document changes, which
 * re-run the same two update methods. Add, remove and edit events from the project's filter
 * manager are applied to FilterItems by index. SelectedFilter is worked out from the applied
 * filter each time it is read, and setting it writes back to that same source.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject;

public class ActiveFilterUCVM : ObservableObject
{
	readonly IRaiseProjectChanged raiseProject;
	readonly IRaiseDocumentViewChanged raiseDocumentView;
	public ObservableCollection<DataFilterProtoReferenceWrapper> FilterItems { get; } = [];
	/// <summary>
	/// Manager whose filter events are currently subscribed, kept so that exactly those handlers
	/// can be detached when the project changes.
	/// </summary>
	private DataFilterManager? dataFilterManager;
	/// <summary>
	/// Applied-filter source of the active Dips document; null while the active view is not a
	/// DipsDocumentViewModel.
	/// </summary>
	private IRaiseFilterChanged? raiseFilter;

	public ActiveFilterUCVM(IRaiseProjectChanged raiseProject, IRaiseDocumentViewChanged raiseDocumentView)
	{
		// The update methods use only their arguments and the dataFilterManager and raiseFilter
		// fields, so they can run before the readonly fields below are assigned.
		UpdateFilterList(raiseProject.ActiveProject);
		UpdateSelectedFilter(raiseDocumentView.ActiveDocumentView);

		this.raiseProject = raiseProject;
		raiseProject.ActiveProjectChanged += OnActiveProjectChanged;

		this.raiseDocumentView = raiseDocumentView;
		raiseDocumentView.ActiveDocumentViewChanged += OnActiveDocumentViewChanged;
	}

	/// <summary>
	/// Subscribers get the filter value resolved from its reference, or null when no reference was
	/// passed.
	/// </summary>
	public event Action<DataFilter?>? ActiveFilterChanged;

	private void OnActiveFilterChanged(ProtoReference<DataFilter?>? filter)
	{
		RaiseFilterPropertyChanges();
		// Does nothing if nothing has subscribed to ActiveFilterChanged.
		ActiveFilterChanged?.Invoke(filter?.Value());
	}

	private void OnFilterAdded(ITrackableSetItem<DataFilter?> dataFilter, int index)
	{
		// Inserting at the position the ordered set reports keeps FilterItems in the set's order,
		// which the remove and edit handlers rely on when they address items by index.
		this.FilterItems.Insert(index, new DataFilterProtoReferenceWrapper(dataFilter.GetProtoReference()));
		OnPropertyChanged(nameof(AnyFilterItems));
	}

	private void OnFilterRemoved(ITrackableSetItem<DataFilter?> dataFilter, int index)
	{
		this.FilterItems.RemoveAt(index);
		OnPropertyChanged(nameof(AnyFilterItems));
	}

	private void OnFilterEdited(ITrackableSetItem<DataFilter?> dataFilter, int index)
	{
		// Only the reference on the existing wrapper is replaced, which raises Name and
		// FilterString changes on that item; SelectedFilter is refreshed in case the edited filter
		// is the applied one.
		this.FilterItems[index].DataFilterRef = dataFilter.GetProtoReference();
		OnPropertyChanged(nameof(FilterItems));
		this.RaiseFilterPropertyChanges();
	}

	private void UpdateFilterList(IProject? activeProject)
	{
		if (this.dataFilterManager != null)
		{
			this.dataFilterManager.DataFilters.OrderedAdded -= this.OnFilterAdded;
			this.dataFilterManager.DataFilters.OrderedRemoved -= this.OnFilterRemoved;
			this.dataFilterManager.DataFilters.OrderedEdited -= this.OnFilterEdited;
		}
		if (activeProject is Project project)
		{
			this.dataFilterManager = project.dataFilterManager;
			// The list starts as a snapshot of the tracked filters, and later changes arrive only
			// through the indexed events subscribed after it.
			this.FilterItems.Clear();
			foreach (var filter in this.dataFilterManager.DataFilters.GetAllTrackedStates)
			{
				this.FilterItems.Add(new DataFilterProtoReferenceWrapper(filter.GetProtoReference()));
			}
			this.dataFilterManager.DataFilters.OrderedAdded += this.OnFilterAdded;
			this.dataFilterManager.DataFilters.OrderedRemoved += this.OnFilterRemoved;
			this.dataFilterManager.DataFilters.OrderedEdited += this.OnFilterEdited;
		}
		else
		{
			this.FilterItems.Clear();
		}
	}

	private void UpdateSelectedFilter(IDocumentViewModel? activeDocumentVM)
	{
		if (activeDocumentVM is DipsDocumentViewModel dipsDocument)
		{
			if (this.raiseFilter != null)
				this.raiseFilter.AppliedFilterChanged -= OnActiveFilterChanged;

			this.raiseFilter = dipsDocument.processedDataVM;
			this.raiseFilter.AppliedFilterChanged += OnActiveFilterChanged;
		}
		else
		{
			// A non-Dips document detaches the old handler and clears the reference.
			if (this.raiseFilter != null)
				this.raiseFilter.AppliedFilterChanged -= OnActiveFilterChanged;
			this.raiseFilter = null;
		}
	}

	private void OnActiveProjectChanged(object? sender, IProject? activeProject)
	{
		UpdateFilterList(activeProject);
		// Clear and Add on FilterItems do not raise AnyFilterItems themselves, so it is raised
		// here after a project switch.
		OnPropertyChanged(nameof(AnyFilterItems));
		RaiseFilterPropertyChanges();
	}

	private void OnActiveDocumentViewChanged(object? sender, IDocumentViewModel? activeDocumentVM)
	{
		this.UpdateSelectedFilter(activeDocumentVM);
		this.RaiseFilterPropertyChanges();
	}

	public DataFilterProtoReferenceWrapper? SelectedFilter
	{
		// The selection is the first wrapper whose reference equals the applied filter under
		// object.Equals; it is null when there is no document source or no match.
		get => this.FilterItems.FirstOrDefault(x => object.Equals(x.DataFilterRef, raiseFilter?.AppliedFilter));
		set
		{
			// A null value is ignored, so clearing the selection in the view leaves the applied
			// filter unchanged, and with no document source the setter does nothing.
			if (this.raiseFilter != null && value is not null)
			{
				this.raiseFilter.AppliedFilter = value.DataFilterRef;
			}
		}
	}

	private void RaiseFilterPropertyChanges()
	{
		OnPropertyChanged(nameof(SelectedFilter));
		// filterText is computed from SelectedFilter, so both are raised together.
		OnPropertyChanged(nameof(filterText));
	}

	public string filterText => SelectedFilter is not null ? SelectedFilter.FilterString : "Unfiltered data";

	public bool AnyFilterItems => FilterItems.Count > 0;

	public IRelayCommand ClearFilterCommand { get; set; }
	public IRelayCommand EditFiltersCommand { get; set; }

}

/// <summary>
/// Holds a filter reference for binding; Name and FilterString are read through the reference each
/// time, so the setter raises both.
/// </summary>
public class DataFilterProtoReferenceWrapper(ProtoReference<DataFilter?> dataFilterRef) : ObservableObject
{
	private ProtoReference<DataFilter?> dataFilterRef = dataFilterRef;
	public ProtoReference<DataFilter?> DataFilterRef
	{
		get => dataFilterRef;
		set
		{
			dataFilterRef = value;
			OnPropertyChanged(nameof(Name));
			OnPropertyChanged(nameof(FilterString));
		}
	}

	public string Name => dataFilterRef.Value().Name;
	public string FilterString => dataFilterRef.Value().FilterString;
}
