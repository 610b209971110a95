/*
 * Drives the test hole page of the RSLog import wizard: it loads test holes from the RSLog web
 * service or from a JSON file, shows them as a checklist, and turns checked holes into orientation
 * data sets. Both Update methods clear TestHoleList, add every hole as checked, and record whether
 * the project is metric. That metric flag later picks the unit labels and the formatter units.
 * Filtering happens in the view, which listens to OnApplyFilter and supplies GetFilteredData, so
 * select/unselect and data set creation act only on visible rows. Each row reports tick changes
 * back so Finish tracks the checked discontinuity total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using DipsAPI;
using DipsAPI.CoreTypes;
using EngineeringUnits.Units;
using LORRAVIA.CommonCode;

namespace DipsProject.ImportRSLog
{
    public partial class ImportRSLogTestHoleSelectionVM
       : ObservableObject
       , IWizardPageBase
       , IWizardFinish
    {
        /// <summary>
        /// Cleared at the start of each Update call, so a failed load leaves it empty rather than
        /// holding the previous project's holes.
        /// </summary>
        public ObservableCollection<TestHoleChecklistItemVM> TestHoleList
           { get; private set; } 
             = new ObservableCollection<TestHoleChecklistItemVM>();

        /// <summary>
        /// Backing value for ShowOnlyTestHolesWithDiscontinuities; it starts as true.
        /// </summary>
        public bool _showOnlyTestHolesWithDiscontinuities = true;
        /// <summary>
        /// Metric until a project loads; only a successful Update call overwrites it.
        /// </summary>
        private bool _isMetric = true;

        public ImportRSLogTestHoleSelectionVM()
        {
            
        }

        #region ICollectionView 



        /// <summary>
        /// A real change notifies bindings and then fires OnApplyFilter; assigning the current
        /// value does nothing.
        /// </summary>
        public bool ShowOnlyTestHolesWithDiscontinuities
        {
            get => _showOnlyTestHolesWithDiscontinuities;
            set
            {
                if(_showOnlyTestHolesWithDiscontinuities != value)
                {
                    _showOnlyTestHolesWithDiscontinuities = value;

                    this.OnPropertyChanged(nameof(ShowOnlyTestHolesWithDiscontinuities));

                    OnApplyFilter?.Invoke();
                }
            }
        }

        #endregion

        /// <summary>
        /// With no subscriber, a filter flag change only updates the bound property.
        /// </summary>
        public event System.Action OnApplyFilter;

        /// <summary>
        /// Supplies the rows currently visible after filtering; SelectAll, UnselectAll and
        /// CreateOrientationDataSets read these instead of TestHoleList.
        /// </summary>
        public Func<IList> GetFilteredData { get; set; }

        #region Select All/Unselect All StuffStuff

        [RelayCommand]
        public void SelectAll()
        {
            // An unset delegate or null result changes nothing; rows hidden by the filter keep
            // their current tick.
            foreach (var testHole in GetFilteredData?.Invoke()?.OfType<TestHoleChecklistItemVM>() ?? Enumerable.Empty<TestHoleChecklistItemVM>())
            {
                testHole.IsChecked = true;
            }

            // Raised once after the batch, in addition to the CanFinish notice that each row's
            // tick change already triggers.
            OnPropertyChanged(nameof(TestHoleList));
            OnPropertyChanged(nameof(CanFinish));
        }

        [RelayCommand]
        public void UnselectAll()
        {
            foreach (var testHole in GetFilteredData?.Invoke()?.OfType<TestHoleChecklistItemVM>() ?? Enumerable.Empty<TestHoleChecklistItemVM>())
            {
                testHole.IsChecked = false;
            }

            OnPropertyChanged(nameof(TestHoleList));
            OnPropertyChanged(nameof(CanFinish));
        }

        #endregion

        public void OnFinish(System.ComponentModel.CancelEventArgs e) => DidFinish = true;
        public bool DidFinish { get; set; } = false;

        public bool UpdateTestHoleListFromWeb(string rsLogServer, RSLogLogin login, RSLogProject project)
        {
            this.TestHoleList.Clear();

            // Failures show a message box and return false, leaving _isMetric unchanged.
            if (login == null || project == null)
            {
                _dialogLauncher.ShowErrorMessageBox("Import RSLog", $"Null login and/or project response");
                return false;
            }

            IList<RSLogTestHole> holes;
            try
            {
                // Blocks until the asynchronous request completes; any exception from it ends in
                // the single generic error below.
                holes = RSLogAPIClient.RequestTestHoleList(rsLogServer, login.TokenType, login.AccessToken, project.Id).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                _dialogLauncher.ShowErrorMessageBox("Import RSLog", $"Could not obtain test hole list.");
                return false;
            }

            // An empty result also counts as failure, so true means at least one row was added.
            if (holes == null || !holes.Any()) 
            {
                _dialogLauncher.ShowErrorMessageBox("Import RSLog", $"No test holes defined.");
                return false;
            }

            foreach (var hole in holes)
            {
                var listItem = new TestHoleChecklistItemVM(hole, isChecked: true);
                // Forwards each row's IsChecked change as a CanFinish change, so Finish follows
                // individual ticks.
                listItem.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(TestHoleChecklistItemVM.IsChecked))
                    {
                        OnPropertyChanged(nameof(CanFinish));
                    }
                };

                TestHoleList.Add(listItem);
            }

            _isMetric = project.IsMetric;

            // Needed because rows were added already checked, which can enable Finish without any
            // tick change.
            OnPropertyChanged(nameof(CanFinish));
            return true;

        }

        public bool UpdateTestHoleListFromFile(string filename, RSLogProject project)
        {
            this.TestHoleList.Clear();

            if (project == null)
            {
                _dialogLauncher.ShowErrorMessageBox("Import RSLog", $"No project selected.");
                return false;
            }

            IList<RSLogTestHole> holes;
            try
            {
                // Reads the file as a JSON token array, picks the token for the project's Id and
                // parses its test holes; an exception from any step ends in the format error.
                holes = ImportRSLog.ParseTestHoleList(ImportRSLog.GetParentTokenFromProjectID(ImportRSLog.ReadJSONParseTokenArray(filename), project.Id));
            }
            catch (Exception)
            {
                _dialogLauncher.ShowErrorMessageBox("Import RSLog", $"Unexpected file format encountered. Could not obtain test hole list.");
                return false;
            }

            if (holes == null || !holes.Any()) 
            {
                _dialogLauncher.ShowErrorMessageBox("Import RSLog", $"No test holes defined.");
                return false;
            }

            foreach (var hole in holes)
            {
                var listItem = new TestHoleChecklistItemVM(hole, isChecked: true);
                listItem.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(TestHoleChecklistItemVM.IsChecked))
                    {
                        OnPropertyChanged(nameof(CanFinish));
                    }
                };

                TestHoleList.Add(listItem);
            }


            _isMetric = project.IsMetric;
            

            OnPropertyChanged(nameof(CanFinish));
            return true;
        }
        /// <summary>
        /// Meter for metric projects and foot otherwise; used for the column header labels.
        /// </summary>
        private LengthUnit _lengthUnit => _isMetric ? LengthUnit.Meter : LengthUnit.Foot;

        private string CreateLabelWithLengthUnit(string name)
        {
            return LORRAVIA.CommonCode.LabelHelper.CreateLabelWithUnit(name, _lengthUnit.Unit.ToString(), false);
        }

        /// <summary>
        /// Each header passes its name and the current length unit to LabelHelper, so the text
        /// depends on the last loaded project's units.
        /// </summary>
        public string DepthHeader => CreateLabelWithLengthUnit("Depth");
        public string GroundwaterDepthHeader => CreateLabelWithLengthUnit("Groundwater Depth");
        public string ElevationHeader => CreateLabelWithLengthUnit("Elevation");
        public string XHeader => CreateLabelWithLengthUnit("X");
        public string YHeader => CreateLabelWithLengthUnit("Y");

        /// <summary>
        /// Builds one data set per checked, visible hole. Returns false with the partial list when
        /// GetFilteredData is unset, a linear hole lacks its trend/plunge or another hole usable
        /// survey data, so one bad hole aborts the whole import.
        /// </summary>
        public bool CreateOrientationDataSets(out List<OrientationDataSet> orientationDataSets)
        {
            // Same metric choice as the headers; this single formatter instance is later shared by
            // all unit properties of every data set.
            var dataFormatter = _isMetric ? new DataFormatter("m") : new DataFormatter("ft");

            orientationDataSets = new List<OrientationDataSet>();
            // Only checked rows among the visible ones are exported; a checked row hidden by the
            // filter is left out.
            var selectedTestHoleList = GetFilteredData
                ?.Invoke()
                .OfType<TestHoleChecklistItemVM>()
                .Where(x => x.IsChecked)
                .ToList();

            // Reached when GetFilteredData is unset; the out list is then empty.
            if (selectedTestHoleList == null) return false; // error

            orientationDataSets.Capacity = selectedTestHoleList.Count();

            foreach (var testHoleListItem in selectedTestHoleList)
            {
                var testHole = testHoleListItem.TestHole;
                // Missing easting, northing, longitude, latitude or elevation become 0 instead of
                // failing; one elevation feeds both positions. Discontinuities use
                // strike/dip-right while the hole orientation uses trend/plunge.
                var dataSet = new OrientationDataSet
                {
                    Name = testHole.Name,
                    DiscontinuityOrientationConvention = eOrientationConvention.StrikeRightDipOrientation,
                    LocalPosition = new(testHole.Easting.GetValueOrDefault(), testHole.Northing.GetValueOrDefault(), testHole.Elevation.GetValueOrDefault()),
                    GlobalPosition = new(testHole.Longitude.GetValueOrDefault(), testHole.Latitude.GetValueOrDefault(), testHole.Elevation.GetValueOrDefault()),
                    DiscontinuityList = new(),
                    DiscontinuityExtraColumns = new(),
                    SurveyList = new(),
                    SurveyExtraColumns = new(),
                };

                // setup stereonet display setting defaults
                dataSet.Orient1 = AngleData.FromRadians(0);
                // Checked only for linear holes, the only ones that use these values.
                if (testHole.IsLinear && (testHole.Trend == null || testHole.Plunge == null)) return false;
                // A linear hole takes one trend/plunge pair, so trend 90 and plunge 60 become
                // Orient2 90° and Orient3 60°, plus its total depth.
                if (testHole.IsLinear)
                {
                    dataSet.OrientationDataType = eOrientationDataType.LinearBoreholeTeleviewer;
                    dataSet.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
                    dataSet.Orient2 = AngleData.FromDegrees(testHole.Trend.Value);
                    dataSet.Orient3 = AngleData.FromDegrees(testHole.Plunge.Value);
                    dataSet.Depth = testHole.Depth.GetValueOrDefault();
                }
                else
                {
                    dataSet.OrientationDataType = eOrientationDataType.CurvedBoreholeTeleviewer;
                    dataSet.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
                    // A curved hole is desurveyed linearly between stations taken from the first
                    // survey flagged as a verticality log. A hole without such a survey ends the
                    // export.
                    dataSet.DeSurveyOption = eDeSurveryOption.LinearAtSegmentEnds;

                    if(testHole.Surveys == null) return false;
                    var verticalitySurvey = testHole.Surveys.FirstOrDefault(x => x.IsVerticalityLog);
                    if (verticalitySurvey == null || verticalitySurvey.Data?.DataObjects == null) return false;
                    foreach (var verticalityDataObject in verticalitySurvey.Data.DataObjects)
                    {
                        // Missing fields abort; values are parsed with the invariant culture and
                        // double.Parse throws on non-numeric text.
                        if (verticalityDataObject.Distance == null || verticalityDataObject.Trend == null || verticalityDataObject.Plunge == null) return false;
                        // For example, Distance "12.5", Trend "45" and Plunge "80" become a
                        // station at 12.5 with trend 45° and plunge 80°.
                        var survey = new DipsAPI.SurveyData
                        {
                            Distance = double.Parse(verticalityDataObject.Distance, CultureInfo.InvariantCulture),
                            Orientation = DipsAPI.TrendPlunge.FromDegreeTrendPlunge(double.Parse(verticalityDataObject.Trend, CultureInfo.InvariantCulture), double.Parse(verticalityDataObject.Plunge, CultureInfo.InvariantCulture))
                        };
                        dataSet.SurveyList.Add(survey);
                    }
                }
                // Declination is set to zero for every data set, whatever the hole type.
                dataSet.Declination = AngleData.FromDegrees(0);

                // create data formats
                string jrcName = "JRC-RMR76";
                // The seven columns are added in the order that the RawData keys 0 to 6 below
                // refer to; reordering these blocks would put values under the wrong headers.
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(jrcName), eDataType.Double),
                    Format = new DataFormatter()
                });

                var defectType = "Defect Type";
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(defectType), eDataType.String),
                    Format = new DataFormatter()
                });

                var shape = "Shape";
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(shape), eDataType.String),
                    Format = new DataFormatter()
                });

                var roughness = "Roughness";
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(roughness), eDataType.String),
                    Format = new DataFormatter()
                });

                var infillType = "Infill Type";
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(infillType), eDataType.String),
                    Format = new DataFormatter()
                });

                var infillCharacter = "Infill Character";
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(infillCharacter), eDataType.String),
                    Format = new DataFormatter()
                });

                var infillThickness = "Infill Thickness";
                dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat
                {
                    Descriptor = new(new(infillThickness), eDataType.String),
                    Format = new DataFormatter()
                });

                // setup discontinuities
                if(testHole.Discontinuities != null)
                {
                    foreach(var discontinuity in testHole.Discontinuities)
                    {
                        // Depth becomes the distance along the hole and alpha/beta the two
                        // orientation angles; missing values turn into 0 and 0°. Each entry has
                        // quantity 1.
                        var datum = new DipsAPI.DiscontinuityData
                        {
                            Distance = discontinuity.Depth.GetValueOrDefault(),
                            Orientation1 = AngleData.FromDegrees(discontinuity.Alpha.GetValueOrDefault()),
                            Orientation2 = AngleData.FromDegrees(discontinuity.Beta.GetValueOrDefault()),
                            Quantity = 1,
                            ExtraData = new()
                            {
                                RawData = new()
                                {
                                    { 0, discontinuity.JconRMR76 },
                                    { 1, discontinuity.DefectType },
                                    { 2, discontinuity.Shape },
                                    { 3, discontinuity.Roughness },
                                    { 4, discontinuity.InfillType },
                                    { 5, discontinuity.InfillCharacter },
                                    { 6, discontinuity.InfillThickness },
                                }
                            }
                        };
                        dataSet.DiscontinuityList.Add(datum);
                    }
                }

                // set all measurement units to the same
                dataSet.TraverseElevationUnit = dataFormatter;
                dataSet.TraverseDepthUnit = dataFormatter;
                dataSet.TraverseXYZUnit = dataFormatter;
                dataSet.SurveyDistanceUnit = dataFormatter;
                dataSet.DiscontinuityDistanceUnit = dataFormatter;
                dataSet.DiscontinuityXYZUnit = dataFormatter;
                dataSet.DiscontinuityPersistenceUnit = dataFormatter;

                // Added only after every check on this hole passes, so an aborting hole is never
                // half included.
                orientationDataSets.Add(dataSet);
            }

            return true;
        }

        public string Description => "Select test hole(s) to import";
        public string Header => "Test Holes";

        public bool CanBack => true;
        public bool CanCancel => true;
        /// <summary>
        /// Sums over checked rows in the whole list, including rows hidden by the filter. Two
        /// checked holes with 0 and 3 discontinuities give 3, which enables Finish.
        /// </summary>
        public bool CanFinish => TestHoleList.Where(static x => x.IsChecked).Sum(x => x.DiscontinuityCount) > 0;
        /// <summary>
        /// Next is always disabled and hidden; CanGoForward simply mirrors CanFinish.
        /// </summary>
        public bool CanNext => false;
        public bool ShowBack => true;
        public bool ShowCancel => true;
        public bool ShowFinish => true;
        public bool ShowNext => false;
        public bool CanGoForward => CanFinish;
        public object GoToPage { get; }

        /// <summary>
        /// Obtained once at construction by sending a request message through the default
        /// messenger; field initializers run before the constructor body.
        /// </summary>
        private IDialogLauncher _dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
    }
}
