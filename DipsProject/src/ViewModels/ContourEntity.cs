/*
 * Computes and publishes the contour overlay for a stereonet as a view model. The overlay is one
 * of pole vector density, intersection vector density or an interpolated numeric data column. The
 * constructor subscribes to the settable states and dynamic inputs, and each relevant change runs
 * Recompute. Recompute fills cachedContourResults on a BackgroundWorker, and its completion raises
 * ContourResults, ContourLevels and ContourInterpolator so bindings re-read them. ContourLevels
 * then turns the cached bin values into display levels using the active type's ContourOptions. Two
 * dialog commands edit the settings and options through SetState(...).Do(), so edits go through
 * the supplied operation and undo managers rather than being assigned directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.BinningStrategy;
using DipsData.IntersectionData;
using DipsProject.Commands;
using LORRAVIA.CommonCode;
using eVectorMode = DipsAPI.eVectorMode;
using CSharpFunctionalExtensions;

namespace DipsProject.ViewModels
{
    public partial class ContourEntity : ObservableObject, IVisibilityObject, IDisposable
    {
        #region CONSTANTS

        /// <summary>
        /// Density results are fractions, so they are multiplied by this value to get display
        /// percent: 0.01 becomes 1. Quantitative values are never scaled.
        /// </summary>
        public const double BIN_SCALING_VALUE = 100.0;

        #endregion

        #region PRIVATE FIELDS

        /// <summary>
        /// Built from the operation and undo managers and used to create both dialog commands. It
        /// is disposed in Dispose.
        /// </summary>
        private readonly CommandBuilder _commandBuilder;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Stores each state and attaches its ValueChanged handler before the first Recompute. The
        /// dialog commands capture the DV parameters directly, not the fields.
        /// </summary>
        public ContourEntity(
                DynamicValue<IPolesProvider> polesDV,
                DynamicValue<IIntersectionsProvider<DipsData.BearingData.Planar>> intersectionsDV,
                DynamicValue<ComputeIntersections> intersectionsComputeDV,
                DynamicValue<eVectorMode> vectorModeDV,
                DynamicValue<bool> weightedDV,
                SettableState<VectorDensityContourSettings> poleVectorDensityContourSettingsDV,
                SettableState<VectorDensityContourSettings> intersectionVectorDensityContourSettingsDV,
                SettableState<QuantitativeContourSettings> quantitativeContourSettingsDV,
                SettableState<DipsAPI.eContourType> contourTypeDV,
                SettableState<ContourOptions> poleVectorDensityContourOptionsDV,
                SettableState<ContourOptions> intersectionVectorDensityContourOptionsDV,
                SettableState<ContourOptions> quantitativeContourOptionsDV,
                SettableState<bool> isVisible,
                ProcessedDataVM processedData,
                IOperationManager operationManager,
                IUndoRedoManager undoRedoManager)
        {
            _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

            #region Setup SettableStates

            this.isVisible = isVisible;
            // Only relays the change to bindings. Visibility never triggers a recompute.
            this.isVisible.ValueChanged += OnIsVisibleChanged;

            // Each tracker is built with delayFirstCall: true and calls back on input changes. The
            // callbacks recompute only when the matching contour type is active.
            polesDVT = new DynamicValueTracker<IPolesProvider>(polesDV, x => OnPolesChanged(), delayFirstCall: true);
            intersectionsDTV = new DynamicValueTracker<IIntersectionsProvider<Planar>>(intersectionsDV, x => OnIntersectionsInputChanged(), delayFirstCall: true);
            // A vector mode change goes to the pole density and quantitative handlers. Each
            // handler returns early unless its type is the active one.
            vectorModeDVT = new DynamicValueTracker<eVectorMode>(vectorModeDV, x =>
            {
                OnPoleVectorDensityResultsChanged();
                OnQuantitativeResultsChanged();
            }, delayFirstCall: true);
            // Weighting feeds every contour type's quantities, so all three handlers are notified.
            // At most the active one recomputes.
            weightedDVT = new DynamicValueTracker<bool>(weightedDV, x =>
            {
                OnPoleVectorDensityResultsChanged();
                OnIntersectionsInputChanged();
                OnQuantitativeResultsChanged();
            }, delayFirstCall: true);

            this.poleVectorDensityContourSettings = poleVectorDensityContourSettingsDV;
            this.poleVectorDensityContourSettings.ValueChanged += OnPoleVectorDensityContourSettingsChanged;

            this.intersectionVectorDensityContourSettings = intersectionVectorDensityContourSettingsDV;
            this.intersectionVectorDensityContourSettings.ValueChanged += OnIntersectionVectorDensityContourSettingsChanged;

            this.quantitativeContourSettings = quantitativeContourSettingsDV;
            this.quantitativeContourSettings.ValueChanged += OnQuantitativeContourSettingsChanged;

            this.contourType = contourTypeDV;
            this.contourType.ValueChanged += OnContourTypeChanged;

            this.poleVectorDensityContourOptions = poleVectorDensityContourOptionsDV;
            this.poleVectorDensityContourOptions.ValueChanged += OnPoleVectorDensityContourOptionsChanged;

            this.intersectionVectorDensityContourOptions = intersectionVectorDensityContourOptionsDV;
            this.intersectionVectorDensityContourOptions.ValueChanged += OnIntersectionVectorDensityContourOptionsChanged;

            this.quantitativeContourOptions = quantitativeContourOptionsDV;
            this.quantitativeContourOptions.ValueChanged += OnQuantitativeContourOptionsChanged;

            this.processedData = processedData;

            this.intersectionsComputeDV = intersectionsComputeDV;

            #endregion

            // Fills the cache once at construction, using whatever the trackers hold at that
            // moment.
            Recompute();

            // The dialog launcher is requested once here through the default messenger. Both
            // commands reuse it.
            var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

            EditContoursCommand = _commandBuilder.CreateCommand("Edit contour data", complete =>
            {
                // The dialog starts from the current state values and processedData. It edits
                // copies, and nothing is written back until it closes with a true DialogResult.
                var dialogVM = new ContourDataDialogVM(
                    contourTypeDV.Value,
                    poleVectorDensityContourSettingsDV.Value,
                    intersectionVectorDensityContourSettingsDV.Value,
                    quantitativeContourSettingsDV.Value,
                    processedData
                );
                dialogVM.Closing += (o, e) =>
                {
                    if (dialogVM.DialogResult)
                    {
                        // The four SetState calls are joined with Append into one operation
                        // renamed "Edit contour data" before Do runs it. Each changed state then
                        // fires its own ValueChanged handler.
                        contourTypeDV.SetState(dialogVM.ContourType)
                            .Append(poleVectorDensityContourSettingsDV.SetState(dialogVM.PoleVectorDensityVM.GetModel()))
                            .Append(intersectionVectorDensityContourSettingsDV.SetState(dialogVM.IntersectionVectorDensityVM.GetModel()))
                            .Append(quantitativeContourSettingsDV.SetState(dialogVM.QuantitativeVM.GetModel()))
                            .Rename("Edit contour data")
                            .Do();
                    }
                    // Runs on both accept and cancel, so the command always ends its operation.
                    complete();
                };
                dialogLauncher.ShowDialog(dialogVM);
            });

            EditContourOptionsCommand = _commandBuilder.CreateCommand("Contour options", complete =>
            {
                SettableState<ContourOptions> options;
                // The options edited are those of the contour type active when the command runs.
                // An enum value outside the three cases throws.
                switch (contourTypeDV.Value)
                {
                    default: throw new NotImplementedException();
                    case eContourType.PoleVectorDensity:
                        options = poleVectorDensityContourOptionsDV;
                        break;
                    case eContourType.IntersectionVectorDensity:
                        options = intersectionVectorDensityContourOptionsDV;
                        break;
                    case eContourType.QuantitativeContour:
                        options = quantitativeContourOptionsDV;
                        break;
                }
                var dialogVM = new ContourOptionsDialogVM(options.Value);
                dialogVM.Closing += (o, e) =>
                {
                    if (dialogVM.DialogResult)
                    {
                        // Writing the options fires the matching On…ContourOptionsChanged handler.
                        // That handler raises ActiveContourOptions and ContourInterpolator but
                        // does not recompute bins.
                        options.SetState(dialogVM.ContourOptionsVM.GetModel())
                            .Do();
                    }
                    complete();
                };
                dialogLauncher.ShowDialog(dialogVM);
            });
        }

        #endregion

        #region IVisibilityObject

        public string Name => "Contours";

        private readonly SettableState<bool> isVisible;

        /// <summary>
        /// Fires after any SetState on the visibility state, including the one made by the
        /// IsVisible setter.
        /// </summary>
        private void OnIsVisibleChanged(bool isVisible)
        {
            OnPropertyChanged(nameof(IsVisible));
        }

        public bool IsVisible
        {
            get => this.isVisible.Value;
            // Assignment goes through SetState(...).Do() rather than storing the value, so the
            // view never writes the state directly.
            set => this.isVisible.SetState(value).Do();
        }

        #endregion

        #region Contour Type

        public readonly SettableState<eContourType> contourType;

        /// <summary>
        /// Pairs each eContourType with its display text for the contour type picker. ContourTypes
        /// exposes these options through the base class's AllOptions.
        /// </summary>
        public class ContourTypeVM : EnumViewModel<eContourType, ContourTypeVM>
        {
            #region ENUM OPTIONS

            public static readonly ContourTypeVM PoleVectorDensity = new(eContourType.PoleVectorDensity, "Pole vector density");
            public static readonly ContourTypeVM IntersectionVectorDensity = new(eContourType.IntersectionVectorDensity, "Intersection vector density");
            public static readonly ContourTypeVM Quantitative = new(eContourType.QuantitativeContour, "Quantitative data column");

            #endregion

            protected ContourTypeVM(eContourType enumValue, string displayName)
                : base(enumValue, displayName) { }

            protected override ContourTypeVM convertToSelf() => this;
        }

        public eContourType ContourType => contourType.Value;

        public IEnumerable<ContourTypeVM> ContourTypes => ContourTypeVM.AllOptions;

        /// <summary>
        /// A type switch changes which options, column and result set apply. All the dependent
        /// properties are announced, and the bins are recomputed for the new type.
        /// </summary>
        private void OnContourTypeChanged(eContourType contourType)
        {
            OnPropertyChanged(nameof(ContourType));
            OnPropertyChanged(nameof(SelectedContourType));
            OnPropertyChanged(nameof(ActiveContourOptions));
            OnPropertyChanged(nameof(IsQuantitative));
            OnPropertyChanged(nameof(SelectedColumn));

            Recompute();
        }

        public ContourTypeVM SelectedContourType
        {
            get => ContourTypeVM.FromEnumValue(this.contourType.Value);
            set
            {
                // Skips SetState when the picked type is already current, so reselecting the same
                // entry creates no operation.
                if (this.contourType.Value != value.enumValue)
                {
                    this.contourType.SetState(value.enumValue).Do();
                }
            }
        }

        #endregion

        #region Contour options

        private void OnPolesChanged()
        {
            OnPoleVectorDensityResultsChanged();
            OnQuantitativeResultsChanged();
        }

        /// <summary>
        /// Only columns that pass ColumnHelpers.IsColumnNumeric are listed, since
        /// GetQuantitativeValues reads only double or int data.
        /// </summary>
        public IEnumerable<IColumnVM> NumericColumns =>
            processedData.GetColumns().Where(ColumnHelpers.IsColumnNumeric);

        public bool IsQuantitative => ContourType == eContourType.QuantitativeContour;

        public IColumnVM SelectedColumn
        {
            get
            {
                // Returns null outside quantitative mode, or when the settings hold no column
                // descriptor. GetQuantitativeValues treats a null column as having no samples.
                if (ContourType != eContourType.QuantitativeContour ||
                    !this.quantitativeContourSettings.Value.SelectedColumn.HasValue)
                    return null;

                return this.processedData.GetColumnFromDescriptor(this.quantitativeContourSettings.Value.SelectedColumn.Value);
            }
            set
            {
                if (ContourType != eContourType.QuantitativeContour)
                    return;

                // A null selection is ignored, so the stored column cannot be cleared from here.
                if (value == null)
                    return;

                // The settings are read, changed and assigned back through the
                // QuantitativeContourSettings setter. That write raises
                // OnQuantitativeContourSettingsChanged, which recomputes the bins.
                var settings = QuantitativeContourSettings;
                settings.SelectedColumn = value.UnitType.Descriptor;
                QuantitativeContourSettings = settings;
            }
        }

        public ContourOptions ActiveContourOptions
        {
            get
            {
                // Picks the options of the active type. Any other enum value throws, as the
                // options command also does.
                switch (ContourType)
                {
                    case eContourType.PoleVectorDensity:
                        return PoleVectorDensityContourOptions;
                    case eContourType.IntersectionVectorDensity:
                        return IntersectionVectorDensityContourOptions;
                    case eContourType.QuantitativeContour:
                        return QuantitativeContourOptions;
                    default: throw new NotImplementedException();
                }
            }
        }

        public ContourLevels ContourLevels
        {
            get
            {
                //this was causing crash when there was no contour data
                var values = ContourResults.Item1.ToList().Where(x => !double.IsNaN(x.Item2)).ToList();
                // Make sure values have values before continuing
                if (!values.Any())
                    return new ContourLevels();

                // Convert to display coords
                double minDataValue = values.Min(x => x.Item2) * (IsQuantitative ? 1 : BIN_SCALING_VALUE);
                double maxDataValue = values.Max(x => x.Item2) * (IsQuantitative ? 1 : BIN_SCALING_VALUE);

                return GenerateContourLevels(
                    minDataValue,
                    maxDataValue);
            }
        }

        /// <summary>
        /// Generates contour levels for display
        /// </summary>
        /// <param name="minDataValue">In display values</param>
        /// <param name="maxDataValue">In display values</param>
        private ContourLevels GenerateContourLevels(double minDataValue, double maxDataValue)
        {
            // Intervals sets how many evenly spaced levels are made. A custom range replaces the
            // data extremes only when ApplyCustomRange is true.
            var intervals = ActiveContourOptions.Intervals;
            var customContourLimits = ActiveContourOptions.CustomRange?.ApplyCustomRange == true;

            var minDisplayValue = customContourLimits ? ActiveContourOptions.CustomRange.Min : minDataValue;
            var maxDisplayValue = customContourLimits ? ActiveContourOptions.CustomRange.Max : maxDataValue;

            List<double> levels = new List<double>();
            // Levels start at the minimum and step by (max − min) / intervals, never reaching the
            // maximum. With intervals 4, min 0 and max 8 the levels are 0, 2, 4 and 6. With
            // intervals 0 the list stays empty and levels.Max() throws.
            for (int i = 0; i < intervals; ++i)
            {
                levels.Add(minDisplayValue + (maxDisplayValue - minDisplayValue) * i / intervals);
            }
            // minLevel is the lower display bound and maxLevel the highest generated level.
            // maxDisplayValue is passed on separately, so in the 0..8 example maxLevel is 6 and
            // maxDisplayValue is 8.
            var minLevel = minDisplayValue;
            var maxLevel = levels.Max();

            if (customContourLimits)
            {
                // Take a custom range 1..5 with 4 intervals: the levels are 1, 2, 3 and 4. Data
                // reaching 8 exceeds 4, so 5, the range maximum, is appended.
                if (maxDataValue > levels.Max())
                {
                    levels.Add(ActiveContourOptions.CustomRange.Max);
                }

                // In the same 1..5 example, data going down to 0 lies below level 1, so a level of
                // 0 is inserted at the front.
                if (minDataValue < levels.Min())
                {
                    levels.Insert(0, 0);
                }
            }

            return new ContourLevels(levels, minLevel, maxLevel, maxDisplayValue);
        }
        /// <summary>
        /// Returns the cached tuple without computing. It changes only when a background compute
        /// finishes and the ContourResults notification is raised.
        /// </summary>
        public (IEnumerable<(int, double)> values, ISphericalBinningStrategy<int> strategy) ContourResults => cachedContourResults;

        // Empty until the first background compute ends, as the legend reads it on construction.
        private (IEnumerable<(int, double)> values, ISphericalBinningStrategy<int> strategy) cachedContourResults = ([], binningStrategy);

        private readonly ProcessedDataVM processedData;

        #endregion

        #region Vector Density

        public readonly SettableState<VectorDensityContourSettings> poleVectorDensityContourSettings;

        private void OnPoleVectorDensityContourSettingsChanged(VectorDensityContourSettings settings)
        {
            OnPropertyChanged(nameof(PoleVectorDensityContourSettings));
            OnPoleVectorDensityResultsChanged();
        }

        public VectorDensityContourSettings PoleVectorDensityContourSettings
        {
            get => this.poleVectorDensityContourSettings.Value;
            set => this.poleVectorDensityContourSettings.SetState(value).Do();
        }

        public readonly SettableState<VectorDensityContourSettings> intersectionVectorDensityContourSettings;

        private void OnIntersectionVectorDensityContourSettingsChanged(VectorDensityContourSettings settings)
        {
            OnPropertyChanged(nameof(IntersectionVectorDensityContourSettings));
            OnIntersectionsInputChanged();
        }

        public VectorDensityContourSettings IntersectionVectorDensityContourSettings
        {
            get => this.intersectionVectorDensityContourSettings.Value;
            set => this.intersectionVectorDensityContourSettings.SetState(value).Do();
        }

        #endregion

        #region Quantitative

        public readonly SettableState<QuantitativeContourSettings> quantitativeContourSettings;

        private void OnQuantitativeContourSettingsChanged(QuantitativeContourSettings settings)
        {
            OnPropertyChanged(nameof(QuantitativeContourSettings));
            OnPropertyChanged(nameof(SelectedColumn));
            OnQuantitativeResultsChanged();
        }

        public QuantitativeContourSettings QuantitativeContourSettings
        {
            get => this.quantitativeContourSettings.Value;
            set => this.quantitativeContourSettings.SetState(value).Do();
        }

        #endregion

        #region ContourOptions

        public readonly SettableState<ContourOptions> poleVectorDensityContourOptions;

        private void OnPoleVectorDensityContourOptionsChanged(ContourOptions options)
        {
            OnPropertyChanged(nameof(ActiveContourOptions));
            OnPropertyChanged("ContourInterpolator");
        }

        public ContourOptions PoleVectorDensityContourOptions
        {
            get => this.poleVectorDensityContourOptions.Value;
            set => this.poleVectorDensityContourOptions.SetState(value).Do();
        }

        public readonly SettableState<ContourOptions> intersectionVectorDensityContourOptions;

        private void OnIntersectionVectorDensityContourOptionsChanged(ContourOptions options)
        {
            OnPropertyChanged(nameof(ActiveContourOptions));
            OnPropertyChanged("ContourInterpolator");
        }

        public ContourOptions IntersectionVectorDensityContourOptions
        {
            get => this.intersectionVectorDensityContourOptions.Value;
            set => this.intersectionVectorDensityContourOptions.SetState(value).Do();
        }

        public readonly SettableState<ContourOptions> quantitativeContourOptions;

        private void OnQuantitativeContourOptionsChanged(ContourOptions options)
        {
            OnPropertyChanged(nameof(ActiveContourOptions));
            OnPropertyChanged("ContourInterpolator");
        }

        public ContourOptions QuantitativeContourOptions
        {
            get => this.quantitativeContourOptions.Value;
            set => this.quantitativeContourOptions.SetState(value).Do();
        }

        #endregion

        #region Commands

        public IRelayCommand EditContoursCommand { get; }

        public IRelayCommand EditContourOptionsCommand { get; }


        #endregion

        #region Compute

        /// <summary>
        /// A single static strategy used by every compute path and by the initial empty cache, so
        /// all results share the same bin ids.
        /// </summary>
        private static readonly PolarBinningStrategy binningStrategy = new PolarBinningStrategy(0, 360, 90);

        private readonly DynamicValue<ComputeIntersections> intersectionsComputeDV;
        /// <summary>
        /// Set when an intersection compute starts and cleared by any worker completion. While it
        /// is set, intersection input changes are dropped.
        /// </summary>
        private bool isIntersectionBinsComputing = false;


        private readonly DynamicValueTracker<IPolesProvider> polesDVT;
        private readonly DynamicValueTracker<IIntersectionsProvider<DipsData.BearingData.Planar>> intersectionsDTV;
        private readonly DynamicValueTracker<eVectorMode> vectorModeDVT;
        private readonly DynamicValueTracker<bool> weightedDVT;

        private void OnPoleVectorDensityResultsChanged()
        {
            if (ContourType == eContourType.PoleVectorDensity)
            {
                Recompute();
            }
        }

        /// <summary>
        /// Intersection changes that arrive during a running intersection compute are ignored, not
        /// queued.
        /// </summary>
        private void OnIntersectionsInputChanged()
        {
            if (ContourType == eContourType.IntersectionVectorDensity)
            {
                if (this.isIntersectionBinsComputing)
                    return;

                Recompute();
            }
        }

        private void OnQuantitativeResultsChanged()
        {
            if (ContourType == eContourType.QuantitativeContour)
            {
                Recompute();
            }
        }

        /// <summary>
        /// Runs on a worker thread. The result replaces the cached tuple in a single field
        /// assignment.
        /// </summary>
        private void OnComputeContourResultsDoWork(object sender, DoWorkEventArgs args)
        {
            cachedContourResults = ComputeContourResults();
        }

        #endregion


        /// <summary>
        /// Detaches the eight ValueChanged handlers attached in the constructor and disposes the
        /// command builder.
        /// </summary>
        public void Dispose()
        {
            isVisible.ValueChanged -= OnIsVisibleChanged;
            poleVectorDensityContourSettings.ValueChanged -= OnPoleVectorDensityContourSettingsChanged;
            intersectionVectorDensityContourSettings.ValueChanged -= OnIntersectionVectorDensityContourSettingsChanged;
            quantitativeContourSettings.ValueChanged -= OnQuantitativeContourSettingsChanged;
            contourType.ValueChanged -= OnContourTypeChanged;
            poleVectorDensityContourOptions.ValueChanged -= OnPoleVectorDensityContourOptionsChanged;
            intersectionVectorDensityContourOptions.ValueChanged -= OnIntersectionVectorDensityContourOptionsChanged;
            quantitativeContourOptions.ValueChanged -= OnQuantitativeContourOptionsChanged;
            _commandBuilder.Dispose();
        }


        /// <summary>
        /// Computes the active contour type's bin values in the background. While intersection bins are
        /// being computed, further intersection changes are ignored; once the results are in, the
        /// results, levels and interpolator are announced.
        /// </summary>
        private void Recompute()
        {
            // The flag is raised only for the intersection type, before the worker starts, so
            // intersection changes during the run return early.
            if (ContourType == eContourType.IntersectionVectorDensity)
                this.isIntersectionBinsComputing = true;

            var worker = new BackgroundWorker();
            worker.DoWork += OnComputeContourResultsDoWork;
            // BackgroundWorker raises this through the synchronization context captured at
            // RunWorkerAsync. With a UI context, these notifications arrive on that thread.
            worker.RunWorkerCompleted += (_, _) =>
            {
                this.isIntersectionBinsComputing = false;
                OnPropertyChanged(nameof(ContourResults));
                OnPropertyChanged(nameof(ContourLevels));
                OnPropertyChanged("ContourInterpolator");
            };
            // Each call starts a new worker. Workers are not cancelled, and each completed worker
            // overwrites the cache and raises the notifications.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The bin values of the active contour type over the shared binning strategy.
        /// </summary>
        private (IEnumerable<(int, double)> values, ISphericalBinningStrategy<int> strategy) ComputeContourResults()
        {
            // Reads the trackers' current values at compute time, on the worker thread.
            bool weighted = weightedDVT.ValueToTrack;
            switch (ContourType)
            {
                case eContourType.PoleVectorDensity:
                {
                    // Dip mode uses each pole's dip vector, and any other mode uses its pole
                    // vector. Each vector carries the pole's weighted or unweighted quantity.
                    bool dipVectors = vectorModeDVT.ValueToTrack == eVectorMode.Dip;
                    var vectors = polesDVT.ValueToTrack.GetAllPoles()
                        .Select(p => (dipVectors ? p.GetDipVector3D() : p.GetPoleVector3D(), p.GetQuantity(weighted)))
                        .ToList();
                    return (GetVectorDensities(vectors, PoleVectorDensityContourSettings), binningStrategy);
                }
                case eContourType.IntersectionVectorDensity:
                {
                    // Choose keeps only the intersections that have a value before they become
                    // vectors with quantities.
                    var vectors = intersectionsDTV.ValueToTrack.GetAllIntersections().Choose()
                        .Select(i => (i.GetVector3D(), i.GetQuantity(weighted)))
                        .ToList();
                    return (GetVectorDensities(vectors, IntersectionVectorDensityContourSettings), binningStrategy);
                }
                case eContourType.QuantitativeContour:
                    return (GetQuantitativeValues(), binningStrategy);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Density at each bin centre as a fraction of the total per 1% of the hemisphere, so uniform data
        /// give 0.01 everywhere (1% once scaled for display). Vectors are axial: a vector and its reverse
        /// count alike. Schmidt counts the vectors inside a counting cone covering the count circle size
        /// of the hemisphere; Fisher weighs every vector by a kernel of the same effective size.
        /// </summary>
        private static IEnumerable<(int, double)> GetVectorDensities(IList<(Vector3D Vector, double Quantity)> vectors, VectorDensityContourSettings settings)
        {
            // Every bin receives an entry, even when the input is empty or the settings make
            // density meaningless.
            var bins = binningStrategy.GetAllBins().ToList();
            var results = new (int, double)[bins.Count];
            double total = vectors.Sum(v => v.Quantity);
            double areaFraction = settings.CountCircleSizePercent / 100.0;
            // No total quantity, or a count circle of 0% or less, gives a result of 0 in every bin
            // rather than a division by zero.
            if (total <= 0 || areaFraction <= 0)
            {
                for (int i = 0; i < bins.Count; i++)
                    results[i] = (bins[i], 0.0);
                return results;
            }

            // A cone of half-angle a about an axis and its reverse covers 1 - cos(a) of the hemisphere.
            double cosCone = 1.0 - areaFraction;
            // A count circle of 1% gives kappa 100. The Fisher weight exp(100·(cos − 1)) then
            // falls to 1/e at cos 0.99, which is the edge of the Schmidt cone.
            double kappa = 1.0 / areaFraction;
            bool fisher = settings.DensityDistribution == eDensityDistribution.Fisher;
            // Vectors are normalised once so the dot product with a bin centre is a cosine. The
            // quantity stays as each vector's weight.
            var units = vectors.Select(v => (v.Vector.Normalize(), v.Quantity)).ToList();

            System.Threading.Tasks.Parallel.For(0, bins.Count, i =>
            {
                Vector3D centre = binningStrategy.GetBinCenter(bins[i]).GetVector3D();
                double sum = 0;
                foreach (var (vector, quantity) in units)
                {
                    // Taking the absolute value makes a vector and its reverse equally close to a
                    // bin centre.
                    double cos = Math.Abs(centre.Dot(vector));
                    if (fisher)
                        sum += quantity * Math.Exp(kappa * (cos - 1.0));
                    else if (cos >= cosCone)
                        sum += quantity;
                }
                // Example: 200 vectors of quantity 1 and a 1% count circle, with 3 vectors in the
                // cone. The bin gets 3 / (200·0.01)·0.01 = 0.015, which displays as 1.5. Each
                // index is written by one iteration only, so the parallel loop needs no lock.
                results[i] = (bins[i], sum / (total * areaFraction) * 0.01);
            });
            return results;
        }

        /// <summary>
        /// The selected column's values interpolated by inverse distance at each bin centre, from the
        /// poles within the local angle of it; bins with no pole that near, or no numeric column chosen,
        /// are NaN.
        /// </summary>
        private IEnumerable<(int, double)> GetQuantitativeValues()
        {
            // Output order follows GetAllBins, and each bin gets one entry.
            var bins = binningStrategy.GetAllBins().ToList();
            var results = new (int, double)[bins.Count];
            IColumnVM column = SelectedColumn;
            var samples = new List<(Vector3D Vector, double Value)>();
            if (column != null)
            {
                // Only poles of type PoleWithExtraData are read for column data. The other poles
                // contribute nothing.
                foreach (var pole in polesDVT.ValueToTrack.GetAllPoles().OfType<PoleWithExtraData>())
                {
                    // Double and int cell values are accepted, and anything else becomes null. NaN
                    // values are then dropped below.
                    double? value = column.GetDataFromPole(pole) switch
                    {
                        double d => d,
                        int n => n,
                        _ => null
                    };
                    if (value is double v && !double.IsNaN(v))
                        samples.Add((pole.GetPoleVector3D().Normalize(), v));
                }
            }

            // A pole counts for a bin only when its axial angle to the bin centre is within
            // LocalAngle, which means a cosine of at least cosLocal.
            double cosLocal = Math.Cos(QuantitativeContourSettings.LocalAngle.AngleRadians);
            System.Threading.Tasks.Parallel.For(0, bins.Count, i =>
            {
                Vector3D centre = binningStrategy.GetBinCenter(bins[i]).GetVector3D();
                double weightSum = 0, valueSum = 0;
                foreach (var (vector, value) in samples)
                {
                    // The absolute value makes the comparison axial. Clamping to 1 keeps rounding
                    // error from giving Acos an argument above 1, which would return NaN.
                    double cos = Math.Min(1.0, Math.Abs(centre.Dot(vector)));
                    if (cos < cosLocal)
                        continue;
                    double angle = Math.Acos(cos);
                    // Inverse-distance weights grow without bound near zero. A pole within 1e-9
                    // rad of the centre ends the loop, and the bin takes that pole's value.
                    if (angle < 1e-9)
                    {
                        // A pole at the centre gives its own value.
                        weightSum = double.PositiveInfinity;
                        valueSum = value;
                        break;
                    }
                    // The weight is the inverse square of the angle. Poles at 0.1 and 0.2 rad
                    // holding 10 and 20 get weights 100 and 25, giving (1000 + 500) / 125 = 12.
                    double w = 1.0 / (angle * angle);
                    weightSum += w;
                    valueSum += w * value;
                }
                // Infinity marks the coincident-pole case, where the bin takes that pole's value.
                // A zero weight sum means no pole was in range, so the bin is NaN, which
                // ContourLevels filters out.
                results[i] = (bins[i], double.IsPositiveInfinity(weightSum) ? valueSum : weightSum > 0 ? valueSum / weightSum : double.NaN);
            });
            return results;
        }
    }
}
