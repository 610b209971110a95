/*
 * Keeps a grid-ready copy of the engine's unfiltered poles. Each pole is wrapped in a PoleDataVM
 * and turned into an ExpandoObject row using the current columns and units, and two dictionaries
 * map poles to rows and rows back to poles. Changes to the engine's pole provider or set
 * associations, unit messages and filter changes each trigger either a row rebuild or property
 * notifications. Filtering is done by callbacks that the grid side assigns; until they are set,
 * the filtered getters fall back to unfiltered rows or return null. Consumers learn of each
 * rebuild through ProcessedDataUpdated.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CSharpFunctionalExtensions;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsProject.DataDescriptors;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using System.Collections;
using System.Collections.ObjectModel;
using System.Dynamic;

namespace DipsProject;

public partial class ProcessedDataVM : ObservableObject, IRegisterMessages, IProvideProcessedDipsData, IPolesProvider, IProvideColumnData, IRaiseFilterChanged {
  private readonly DipsEngine dipsEngine;

  public ProcessedDataColumnCollectionViewModel ColumnsViewModel { get; }

  public ObservableCollection<FormattingRule> FormattingRules { get; } = [];

  public IMessenger messenger { get; set; }
  private IProvideDipsUnits pdu { get; }

  public bool UseFormattingRulesInsteadOfFilter { get; set; }

  /// <summary>
  /// Setting AppliedFilter writes into this shared state. The ValueChanged handler hooked in the
  /// constructor then raises the property notifications and AppliedFilterChanged.
  /// </summary>
  private readonly SettableState<ProtoReference<DataFilter>> appliedFilter;

  public event Action<ProtoReference<DataFilter>?>? AppliedFilterChanged;
  public ProtoReference<DataFilter>? AppliedFilter {
    get => appliedFilter.Value;
    set => appliedFilter.SetState(value)
      .Do();
  }
  /// <summary>
  /// Gives an empty string rather than null when no filter is applied, so a grid binding always
  /// receives text.
  /// </summary>
  public string AppliedFilterStringForGrid => AppliedFilter?.Value().FilterString ?? string.Empty;

  public string ViewingText {
    get {
      if (AppliedFilter == null) {
        return "Unfiltered Data";
      }
      return AppliedFilter.Value().FilterString;
    }
  }
  /// <summary>
  /// True with an applied filter, or in highlight mode with at least one rule. In highlight mode,
  /// clearing the filter empties the rules, so this becomes false.
  /// </summary>
  public bool IsFiltered => AppliedFilter != null || (UseFormattingRulesInsteadOfFilter && FormattingRules.Count > 0);

  [ObservableProperty]
  private IList? listSource;

  /// <summary>
  /// This list and the two caches below are replaced together in StoreComputedData. ExpandoObject
  /// keys compare by reference, so lookups only succeed with row instances from the latest rebuild.
  /// </summary>
  private List<PoleWithExtraData> lastDataComputed = new();
  private Dictionary<PoleWithExtraData, ExpandoObject> _poleToRowCache = new();
  private Dictionary<ExpandoObject, PoleWithExtraData> _rowToPoleCache = new();
  private IList<ExpandoObject> gridData { get; set; } = new List<ExpandoObject>();

  public ProcessedDataVM(
    IMessenger m,
    IProvideDipsUnits pdu,
    DynamicValue<eOrientationConvention> reportingConvention,
    SettableState<ProtoReference<DataFilter>> appliedFilter,
    DipsEngine dipsEngine
  ) {
    // Rebuilds a formatter for each unit kind from the units held by the UnitsChangedMessage
    // value, so columns format with the current units.
    var unitFormatters = DynamicValue.DynamicValueFromMessage(m, new UnitsChangedMessage(pdu))
      .Map(x => x.pdu as DipsUnitsVM)
      .Map(b => new AllUnitFormatters() {
        Length = DataFormats.DataFormatterFromEngineeringUnit(b.length),
        Angle = DataFormats.DataFormatterFromEngineeringUnit(b.angle),
        Area = DataFormats.DataFormatterFromEngineeringUnit(b.CurrentUnitsCollection.area),
        Volume = DataFormats.DataFormatterFromEngineeringUnit(b.CurrentUnitsCollection.volume),
        Force = DataFormats.DataFormatterFromEngineeringUnit(b.CurrentUnitsCollection.force),
        Pressure = DataFormats.DataFormatterFromEngineeringUnit(b.CurrentUnitsCollection.pressure)
      });

    // The last argument tells the columns whether the engine currently has any sets.
    this.ColumnsViewModel = new(reportingConvention, unitFormatters, dipsEngine.unfilteredSetListCV.Map(x => x.Any()));
    this.messenger = m;
    this.pdu = pdu;

    this.dipsEngine = dipsEngine;
    // A new pole provider triggers a full rebuild. A set-association change patches the set cells
    // and then also triggers a full rebuild.
    this.dipsEngine.unfilteredPolesProviderCV.ValueChanged += UpdateData;
    this.dipsEngine.unfilteredSetAssociationCV.ValueChanged += this.UpdateSetAssociations;

    this.appliedFilter = appliedFilter;
    this.appliedFilter.ValueChanged += OnAppliedFilterChanged;

    // Register message handling
    RegisterMessages(m);

    // Immediately update data so we don't observe an empty/stale state at construction time
    UpdateData(this.dipsEngine.unfilteredPolesProviderCV.Value);
  }

  public void RegisterMessages(IMessenger m) {
    // A null messenger skips registration, so this view model then never reacts to unit or
    // filter-edit messages.
    m?.Register<UnitsChangedMessage>(this, (r, a) => ReceiveUnitsChangedMessage(a));
    m?.Register<DataFilterChangedMessage>(this, (r, b) => ReceiveDataFilterChangedMessage(b));
  }

  private void ReceiveUnitsChangedMessage(UnitsChangedMessage m) {
    // A unit change rebuilds the rows with the new formatting but does not refresh the custom
    // columns.
    UpdatedFromUnits(this.dipsEngine.unfilteredPolesProviderCV.Value);
  }

  private void ReceiveDataFilterChangedMessage(DataFilterChangedMessage m) {
    // Every filter's edit is sent; only the applied one's changes what this data shows.
    if (Equals(m.Value, AppliedFilter)) {
      OnAppliedFilterChanged(m.Value);
    }
  }

  private void OnAppliedFilterChanged(ProtoReference<DataFilter>? filter) {
    OnPropertyChanged(nameof(AppliedFilter));
    OnPropertyChanged(nameof(AppliedFilterStringForGrid));
    OnPropertyChanged(nameof(ViewingText));

    // In highlight mode the filter string becomes one Highlight rule that replaces any earlier
    // rules, so rows are marked instead of hidden. A null filter leaves no rules.
    if (this.UseFormattingRulesInsteadOfFilter) {
      this.FormattingRules.Clear();
      if (filter != null) {
        this.FormattingRules.Add(new FormattingRule(filter.Value().FilterString, FormattingType.Highlight));
      }
    }
    // IsFiltered also counts the highlight rules, so it is raised once they are in place.
    OnPropertyChanged(nameof(IsFiltered));

    // External listeners run last, after the notifications above have been raised.
    this.AppliedFilterChanged?.Invoke(filter);
  }

  public Action<IReadOnlyList<PoleWithExtraData>> GridSelectionChangedCallback { get; set; }
  public Action<IReadOnlyList<PoleWithExtraData>> RequestGridSelectionCallback { get; set; }

  // Compute runs can overlap, so two runs must not rebuild the row caches at the same time.
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  private void StoreComputedData(IPolesProvider polesProvider) {
    // Takes a snapshot of the poles, so later row lookups refer to this list and not to the live
    // provider.
    this.lastDataComputed = polesProvider.GetAllPoles().ToList();

    IList<IColumnVM> columns = ColumnsViewModel.Columns;
    _poleToRowCache.Clear();
    _rowToPoleCache.Clear();
    // Each pole becomes one row built with the current columns, and both caches are filled in the
    // same pass. For example, three distinct poles give three rows and three entries in each
    // cache.
    gridData = lastDataComputed.Select(x => {
      ExpandoObject row = PoleDataVM.ConvertToExpandoObject(new PoleDataVM(pdu, x), columns, pdu);
      _poleToRowCache[x] = row;
      _rowToPoleCache[row] = x;
      return row;
    }).ToList();
  }

  public IList GetData() {
    // Returns the stored list itself, not a copy, so callers share the rows that the caches point
    // to.
    return (IList)this.gridData;
  }

  /// <summary>
  /// Gets the data that the user has filtered based on the DataGridControl4's filter
  /// </summary>
  public IList GetDataFiltered() {
    // The grid's filtered view is used only while a filter is applied. Without one, or before the
    // callback is set, the unfiltered rows are returned.
    if (AppliedFilter != null && GetFilteredData != null) {
      return GetFilteredData?.Invoke();
    }
    return GetData();
  }
  /// <summary>
  /// Gets the data that the user has filtered based on a predefined filter string
  /// </summary>
  public IList GetDataFiltered(string filterString) {
    // The callback applies the string to the unfiltered rows. The result is null when no callback
    // has been assigned.
    return GetFilteredDataFromFilterString?.Invoke(filterString, GetData());
  }

  public Func<ExpandoObject, bool> GetEvaluator(string filterString) {
    // Null when the grid has not supplied an evaluator factory.
    return GetIsInFilterString?.Invoke(filterString);
  }
  
  public IEnumerable<IPlanarInfo> GetUnfilteredProcessedPoles() {
    return ToPlanarInfos(GetData());
  }

  public IEnumerable<IPlanarInfo> GetFilteredProcessedPoles() {
    return ToPlanarInfos(GetDataFiltered());
  }
  
  public IEnumerable<IPlanarInfo> GetFilteredProcessedPoles(string filterString) {
    return ToPlanarInfos(GetDataFiltered(filterString));
  }

  /// <summary>
  /// Each row stores its PoleDataVM under ORIGINAL_ITEM, and that object is what gets returned.
  /// Entries that are not string-keyed dictionaries are skipped, and a null list gives null.
  /// </summary>
  private static IEnumerable<IPlanarInfo> ToPlanarInfos(IList gridData) {
    if (gridData == null) {
      return null;
    }

    return gridData.OfType<IDictionary<string, object>>().Select(x => (PoleDataVM)x[PoleDataVM.ORIGINAL_ITEM]);
  }

  public Func<IList> GetFilteredData { get; set; }
  public Func<string, IList, IList> GetFilteredDataFromFilterString { get; set; }
  public Func<string, Func<ExpandoObject, bool>> GetIsInFilterString { get; set; }

  public Action<IProvideProcessedDipsData> ProcessedDataUpdated { get; set; }

  public void ProcessedDataIsUpdated() {
    this.ProcessedDataUpdated?.Invoke(this);
  }

  public IEnumerable<PoleWithExtraData>? GetAllPoles() {
    IList gridData = GetDataFiltered();
    if (gridData == null) {
      return null;
    }

    // Unwraps each filtered row to the PlanarInfo of its PoleDataVM and copies the result into a
    // list, so a later rebuild does not change what the caller holds.
    return gridData.OfType<IDictionary<string, object>>().Select(x => ((PoleDataVM)x[PoleDataVM.ORIGINAL_ITEM]).PlanarInfo).ToList();
  }

  public ExpandoObject? GetGridRowFromPole(PoleWithExtraData pole) {
    // Null for any pole that was not part of the latest rebuild.
    return _poleToRowCache.TryGetValue(pole, out ExpandoObject? row) ? row : null;
  }

  public PoleWithExtraData? GetPoleFromGridRow(ExpandoObject row) {
    return _rowToPoleCache.TryGetValue(row, out PoleWithExtraData? pole) ? pole : null;
  }

  protected void UpdateData(IPolesProvider polesProvider) {
    // Columns must be refreshed first, because StoreComputedData builds each row from
    // ColumnsViewModel.Columns.
    RefreshColumns(polesProvider);
    this.StoreComputedData(polesProvider);
    // Assigning ListSource raises a change notification, so a bound grid reloads the new rows.
    this.ListSource = GetData();
    ProcessedDataIsUpdated();
  }

  protected void UpdatedFromUnits(IPolesProvider polesProvider) {
    this.StoreComputedData(polesProvider);
    this.ListSource = GetData();
    ProcessedDataIsUpdated();
  }

  protected void UpdateSetAssociations(SetAssociations setAssociations) {
    // Writes each pole's set and its set-name cell in place. The full rebuild at the end then
    // regenerates every row from the provider anyway.
    foreach (IDictionary<string, object> row in this.gridData) {
      PoleWithExtraData pole = (row[PoleDataVM.ORIGINAL_ITEM] as PoleDataVM).PlanarInfo;

      var setNameColumn = this.ColumnsViewModel.SetNameColumn;
      string columnName = setNameColumn.FieldName;
      // The set association is looked up per pole and its first item taken; a pole with no set
      // association gets no set.
      Set set = setAssociations.GetSetAssociation((row[PoleDataVM.ORIGINAL_ITEM] as PoleDataVM).PlanarInfo).Map(x => x.Item1).GetValueOrDefault();
      pole.Set = set;
      row[columnName] = ColumnsViewModel.SetNameColumn.GetDataFromPole(pole);
    }

    // Rebuilding replaces every row object, so rows held from before this call no longer resolve
    // through the caches.
    this.UpdateData(this.dipsEngine.unfilteredPolesProviderCV.Value);
  }

  public IList<IColumnVM> GetColumns() {
    return ColumnsViewModel.Columns;
  }

  protected void RefreshColumns(IPolesProvider polesProvider) {

    // Only an UnfilteredPolesProvider supplies custom columns; any other provider leaves the
    // columns as they are. Items that are not FullDataFormat are passed on as null.
    IEnumerable<object> customColumns = (polesProvider as UnfilteredPolesProvider)?.GetColumns();
    if (customColumns != null) {
      this.ColumnsViewModel.SetCustomColumnModels(customColumns.Select(x => x as FullDataFormat));
    }
  }

  public IColumnVM GetColumnFromHeader(string header) {
    // Compares against the header without its unit and takes the first match. Gives null when
    // nothing matches or when Columns is null.
    return this.ColumnsViewModel.Columns?.FirstOrDefault(x => Equals(x.HeaderNoUnit, header));
  }

  public IColumnVM GetColumnFromDescriptor(DataDescriptor descriptor) {
    return this.ColumnsViewModel.Columns?.FirstOrDefault(x => Equals(x.UnitType.Descriptor, descriptor));
  }

  public IColumnVM<T> GetColumnFromDescriptor<T>(DataDescriptor descriptor) {
    // Also gives null when the matching column does not implement IColumnVM<T>.
    return this.ColumnsViewModel.Columns?.FirstOrDefault(x => Equals(x.UnitType.Descriptor, descriptor)) as IColumnVM<T>;
  }

  public IList<IColumnVM> GetCustomColumns() {
    return this.ColumnsViewModel.GetCustomColumns().ToList();
  }
}
