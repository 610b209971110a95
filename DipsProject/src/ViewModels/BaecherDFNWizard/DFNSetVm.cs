/*
 * Holds the editable settings of one fracture set in the DFN wizard: data source, intensity
 * target, orientation, size, shape and the scanline intervals used for P10. Raw values live in the
 * public fields ending in Internal, and the matching UndoRedo properties wrap each user edit in a
 * do/undo pair on the shared undo manager. Each edit then re-runs the intensity or geometry
 * completeness check, refreshes the status glyphs and sets the parent's IsCachedDFNSetsDirty flag.
 * Scanline view models are rebuilt from the project's filtered pole data whenever the data source
 * changes, keeping prior intervals that still fit. CopyFromTemplate fills every field from a
 * stored realization template without going through undo. Size checks call a binary search for the
 * largest shape that fits the region.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.CodeView;
using DipsAPI;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using DipsComputeFlow;
using DipsComputeFlow.Data;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.Validators;
using DipsAPI.DipsModel;
using LDViewport;
using EngineeringUnits.Units;
using SetStatistics = DipsData.FeatureAnalysis.SetStatistics;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels.BaecherDFNWizard;

/// <summary>
/// The completeness flags behind the glyphs are cached, so any code that writes an Internal field
/// directly must also call UpdateGeometrySectionComplete or UpdateDataSourceSectionIsComplete, or
/// the glyph will show stale state.
/// </summary>
public class DFNSetVm : ObservableObject
{
    // P10/P32 dual radio groups use fixed indexes: measure 0=P10, 1=P32; stop 0=First, 1=Average, 2=All.
    public const int P10MeasureIndex = 0;
    /// <summary>
    /// These indexes must match the order in which the constructor adds "P10", "P32" and the three
    /// stop-condition names, because CopyFromTemplate maps enum values onto them.
    /// </summary>
    public const int P32MeasureIndex = 1;
    public const int StopConditionFirstIndex = 0;
    public const int StopConditionAverageIndex = 1;
    public const int StopConditionAllIndex = 2;

    /// <summary>
    /// Row-label suffixes appended to ratio and angle inputs by the label properties near the end
    /// of the class.
    /// </summary>
    private const string GeometryRatioSuffix = " (ratio)";
    private const string GeometryDegSuffix = " (°)";

    /// <summary>
    /// Shared with the wizard and other sets, so every undoable edit here lands in the same
    /// history.
    /// </summary>
    private DFNBaecherWizardVM.MyUndoRedoManager _undoRedo;
    private DFNVM _parentVM;
    private Project _project;

    public ObservableCollection<string> OrientationDistributions { get; } =
        new ObservableCollection<string>();
    /// <summary>
    /// Starts at 1, so a fresh set uses whatever orientation distribution sits at index 1 of the
    /// enum order used to fill OrientationDistributions.
    /// </summary>
    public int SelectedOrientationDistributionIndexInternal = 1;
    /// <summary>
    /// Chooses which of the two index fields below GetDataSourceFilterOrSetName reads: the filter
    /// index for Filter, the set index for ExistingSets.
    /// </summary>
    public DipsAPI.BaecherOptionsFilterMethod SelectedDataSourceInternal;
    public int SelectedDataSourceFilterIndexInternal;
    public int SelectedDataSourceSetIndexInternal;
    public int SelectedStopConditionIndexInternal;
    /// <summary>
    /// Display order for intensity measures: 0 = P10, 1 = P32.
    /// </summary>
    public int SelectedIntensityMeasureIndexInternal;
    public string NameInternal = "";
    public Color ColorInternal = Color.Magenta;
    private string _p32HintTextInDefineSection = "";
    private string _p32HintTextInPreviewSection = "";
    public bool ShowIntensitySectionError;
    public bool ShowGeometrySectionError;
    private bool _intensityComplete;
    private bool _geometryComplete;
    /// <summary>
    /// Orientation inputs start null, so a new set's geometry section is incomplete until the user
    /// enters values or applies project statistics.
    /// </summary>
    public double? OrientationNoiseInternal = null;
    public double? OrientationDipInternal = null;
    public double? OrientationDipDirectionInternal = null;
    public double? OrientationKInternal = null;
    public int SelectedSizeDistributionIndexInternal;
    public ObservableCollection<string> SizeDistributions { get; } = [];
    /// <summary>
    /// Default of four sides falls inside the 3 to 16 range that IsGeometrySectionComplete accepts.
    /// </summary>
    public int? ShapeNumberOfSidesInternal = 4;
    public int SelectedElongationDistributionIndexInternal;
    public ObservableCollection<string> ElongationDistributions { get; } = [];
    public double? ElongationMeanInternal = 1.0;
    public double? ElongationAngleInternal = 0;
    /// <summary>
    /// For non-constant elongation the minimum and maximum are offsets below and above the mean,
    /// not absolute ratios; CopyFromTemplate converts them that way.
    /// </summary>
    public double? ElongationMinimumInternal = null;
    public double? ElongationMaximumInternal = null;
    public int SelectedRotationDistributionIndexInternal = 1;
    public ObservableCollection<string> RotationDistributions { get; } = [];
    /// <summary>
    /// Rotation minimum and maximum are also offsets from the mean; IsRotationRelativeOffsetsValid
    /// requires mean plus maximum to stay at or below 360.
    /// </summary>
    public double? RotationMeanInternal = 180;
    public double? RotationMinimumInternal = 180;
    public double? RotationMaximumInternal = 180;
    /// <summary>
    /// Size inputs are unit-aware wrappers; validation reads their Meters value and converts to
    /// project units only for the region-cap comparison.
    /// </summary>
    public NullableLengthValueVM SizeMean { get; private set; }
    public NullableLengthValueVM SizeStandardDeviation { get; private set; }
    public NullableLengthValueVM SizeMinimum { get; private set; }
    public NullableLengthValueVM SizeMaximum { get; private set; }
    /// <summary>
    /// Re-raised by the UnitsChangedMessage handler so the header follows a change of project
    /// length unit.
    /// </summary>
    public string ScanlineLengthColumnHeader =>
        $"Length ({_project.UnitsVM.LengthUnitDefinition.Unit})";

    public IRelayCommand UseProjectOrientationStatisticsCommand { get; }

    public DFNSetVm(Project project, DFNVM parentVM, DFNBaecherWizardVM.MyUndoRedoManager undoRedo)
    {
        _project = project;
        _parentVM = parentVM;
        _undoRedo = undoRedo;

        // The names are added in the P10, P32 order that P10MeasureIndex and P32MeasureIndex
        // assume.
        IntensityMeasureNames = new ObservableCollection<string>();
        IntensityMeasureNames.Add("P10");
        IntensityMeasureNames.Add("P32");

        StopConditionOptionNames = new ObservableCollection<string>();
        StopConditionOptionNames.Add("First zone");
        StopConditionOptionNames.Add("Average of zones");
        StopConditionOptionNames.Add("All zones");

        // populate scanlines vm
        _updateScanlineVMsFromFilterOrSets(_project);

        // populate orientation distribution combobox
        foreach (var distribution in Enum.GetValues(typeof(DipsAPI.OrientationDistribution)))
        {
            var distName = DipsAPI.Orientation.Distribution2String((DipsAPI.OrientationDistribution)distribution);
            OrientationDistributions.Add(distName);
        }

        // populate size distribution combobox
        foreach (var distribution in Enum.GetValues(typeof(DipsAPI.SizeDistribution)))
        {
            var distName = DipsAPI.ShapeSize.Distribution2String((DipsAPI.SizeDistribution)distribution);
            SizeDistributions.Add(distName);
        }

        // populate shape distribution comboboxes
        foreach (var distribution in Enum.GetValues(typeof(DipsAPI.ShapeDistribution)))
        {
            var distName = DipsAPI.Elongation.Distribution2String((DipsAPI.ShapeDistribution)distribution);
            // Empty display names are skipped; indexes from these two combos are cast directly to
            // ShapeDistribution elsewhere, so list order and enum values must line up.
            if (distName.Length > 0)
            {
                ElongationDistributions.Add(distName);
                RotationDistributions.Add(distName);
            }
        }

        UseProjectOrientationStatisticsCommand = new RelayCommand(ApplyProjectOrientationStatistics);

        LengthUnit projectLengthUnit = _project.UnitsVM.length;
        SizeMean = new NullableLengthValueVM("Mean", null, projectLengthUnit, null);
        SizeStandardDeviation = new NullableLengthValueVM("Standard deviation", null, projectLengthUnit, null);
        // Only the relative minimum and maximum get a non-negative validator; mean and standard
        // deviation rely on the checks in IsGeometrySectionComplete.
        SizeMinimum = new NullableLengthValueVM("Rel. Minimum", null, projectLengthUnit,
            LengthNonNegativeValidator.Instance);
        SizeMaximum = new NullableLengthValueVM("Rel. Maximum", null, projectLengthUnit,
            LengthNonNegativeValidator.Instance);

        // Any change to a size value, whether typed in display units or set in meters, re-runs the
        // geometry check and invalidates the parent's cached sets. These edits do not go through
        // the undo manager here.
        void HookSizeChange(NullableLengthValueVM lvm)
        {
            lvm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(NullableLengthValueVM.Value)
                    || e.PropertyName == nameof(NullableLengthValueVM.Meters))
                {
                    UpdateGeometrySectionComplete();
                    _parentVM.IsCachedDFNSetsDirty = true;
                }
            };
        }
        HookSizeChange(SizeMean);
        HookSizeChange(SizeStandardDeviation);
        HookSizeChange(SizeMinimum);
        HookSizeChange(SizeMaximum);

        // Target must be greater than zero to count as set under this validator;
        // IsIntensitySectionComplete only asks IsSet.
        P32UserTargetVM = new InverseLengthValueVM("P32 Target", null, projectLengthUnit, LengthGreaterThanZeroValidator.Instance);
        P32UserTargetVM.PropertyChanged += (_, e) =>
        {
            // Suppressed while CopyFromTemplate loads the stored target; user edits reset the hint texts.
            if (_suppressP32UserTargetHook)
            {
                return;
            }

            if (e.PropertyName == nameof(NullableLengthValueVM.Value)
                || e.PropertyName == nameof(NullableLengthValueVM.Meters))
            {
                P32HintTextInDefineSection = "";
                P32HintTextInPreviewSection = "User-defined";
                UpdateDataSourceSectionIsComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }
        };
        // Read-only display of the P32 a realization reached; the P32RealizationReached setter
        // pushes new values into it.
        P32RealizationReachedVM = new InverseLengthValueVM("Simulated P32", 0, projectLengthUnit,
            LengthGreaterThanZeroValidator.Instance);

        // Both caches start from the default field values so the glyphs are correct before any
        // edit.
        UpdateDataSourceSectionIsComplete();
        UpdateGeometrySectionComplete();

        // Registered through the weak messenger, so this registration alone does not keep the set
        // alive. Only labels and scanline length displays are refreshed; stored values are in
        // meters and need no conversion.
        WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(this, (_, _) =>
        {
            OnPropertyChanged(nameof(ScanlineLengthColumnHeader));
            OnPropertyChanged(nameof(PreviewActualP10Header));
            OnPropertyChanged(nameof(PreviewSimulatedP10Header));
            OnPropertyChanged(nameof(PreviewActualP32Header));
            OnPropertyChanged(nameof(PreviewSimulatedP32Header));
            OnPropertyChanged(nameof(P32TargetRowLabel));
            NotifyGeometryRowLayoutPropertiesChanged();
            foreach (DFNScanlineVM sl in _scanlineVMs)
            {
                sl.NotifyLengthDisplayChanged();
            }
        });
    }

    /// <summary>
    /// Returns the selected filter or set name, or an empty string when the index is 0, out of
    /// range, or the method is neither Filter nor ExistingSets. For example, ExistingSets with set
    /// index 2 and three available sets returns the third name.
    /// </summary>
    private string GetDataSourceFilterOrSetName()
    {
        switch (SelectedDataSourceInternal)
        {
            case DipsAPI.BaecherOptionsFilterMethod.ExistingSets:
                if (SelectedDataSourceSetIndexInternal >= 0 &&
                    SelectedDataSourceSetIndexInternal < AvailableFractureSets.Count)
                {
                    if (SelectedDataSourceSetIndexInternal == 0)
                    {
                        return "";
                    }
                    return AvailableFractureSets[SelectedDataSourceSetIndexInternal];
                }
                return "";
            case DipsAPI.BaecherOptionsFilterMethod.Filter:
                if (SelectedDataSourceFilterIndexInternal >= 0 &&
                    SelectedDataSourceFilterIndexInternal < AvailableFractureFilters.Count)
                {
                    if (SelectedDataSourceFilterIndexInternal == 0)
                    {
                        return "";
                    }
                    return AvailableFractureFilters[SelectedDataSourceFilterIndexInternal];
                }
                return "";
            default:
                return "";
        }
    }

    private void ApplyProjectOrientationStatistics()
    {
        // Gathers every pole from every scanline that passes the current data source and region
        // box, flattening the per-scanline lists into one list of plain poles.
        List<Pole> poles = DFNTemplateEx
            .GetFilteredScanlinePoleData(
                _project,
                _parentVM.CreateAABBFromRegionData(),
                SelectedDataSourceInternal,
                GetDataSourceFilterOrSetName())
            .SelectMany(sp => sp.Item2)
            .ToList<PoleWithExtraData>()
            .Cast<Pole>()
            .ToList();

        // Fewer than two poles gives no usable statistics, so the command does nothing and records
        // no undo step.
        if (poles.Count < 2)
        {
            return;
        }

        // Each statistic may be absent independently; the command still applies whichever one is
        // present.
        Maybe<double> fisherK = SetStatistics.ComputeFisherK(poles, false);
        Maybe<TrendPlunge> meanPole = SetStatistics.ComputeMeanPolePlane(poles, false);

        if (meanPole.HasNoValue && fisherK.HasNoValue)
        {
            return;
        }

        // The four fields the command may change are captured before the command so undo restores
        // them exactly, including a null dip or K.
        int prevDist = SelectedOrientationDistributionIndexInternal;
        double? prevDip = OrientationDipInternal;
        double? prevDir = OrientationDipDirectionInternal;
        double? prevK = OrientationKInternal;

        _undoRedo.Command("Apply project orientation statistics", () =>
        {
            if (meanPole.HasValue)
            {
                // Converts the mean pole to dip and dip direction with the default orientation
                // convention, then clamps them into the ranges IsGeometrySectionComplete accepts,
                // so the applied values never fail the angle checks.
                var dd = SphericalConverter.ConvertFromTrendPlunge(meanPole.Value, default(DipsAPI.eOrientationConvention));
                double dipDeg = dd.Item1;
                double ddDeg = dd.Item2;
                OrientationDipDirectionInternal = DFNBaecherWizardVM.Clamp(ddDeg, 0, 360);
                OrientationDipInternal = DFNBaecherWizardVM.Clamp(dipDeg, 0, 90);
            }

            if (fisherK.HasValue)
            {
                OrientationKInternal = fisherK.Value;
                // Having a Fisher K switches the distribution to Fisher, so the K row becomes
                // visible and is validated.
                SelectedOrientationDistributionIndexInternal = (int)DipsAPI.OrientationDistribution.Fisher;
            }

            // The Internal fields were written directly, so bindings on the UndoRedo properties
            // and row layout have to be told explicitly.
            _notifyOrientationGeometryPropertiesChanged();
            NotifyGeometryRowLayoutPropertiesChanged();
            UpdateGeometrySectionComplete();
            _parentVM.IsCachedDFNSetsDirty = true;
        }, () =>
        {
            SelectedOrientationDistributionIndexInternal = prevDist;
            OrientationDipInternal = prevDip;
            OrientationDipDirectionInternal = prevDir;
            OrientationKInternal = prevK;

            _notifyOrientationGeometryPropertiesChanged();
            NotifyGeometryRowLayoutPropertiesChanged();
            UpdateGeometrySectionComplete();
            _parentVM.IsCachedDFNSetsDirty = true;
        });
    }

    /// <summary>
    /// Raises change events for every orientation binding, used after orientation fields are
    /// written directly rather than through their UndoRedo setters.
    /// </summary>
    private void _notifyOrientationGeometryPropertiesChanged()
    {
        OnPropertyChanged(nameof(SelectedOrientationDistributionIndexUndoRedo));
        OnPropertyChanged(nameof(OrientationDipUndoRedo));
        OnPropertyChanged(nameof(OrientationDipDirectionUndoRedo));
        OnPropertyChanged(nameof(OrientationKUndoRedo));
        OnPropertyChanged(nameof(OrientationNoiseUndoRedo));
        OnPropertyChanged(nameof(OrientationDistributionFieldsVisibility));
        OnPropertyChanged(nameof(OrientationNoiseRowVisibility));
        OnPropertyChanged(nameof(OrientationKRowVisibility));
    }

    /// <summary>
    /// P10 is complete when at least one scanline has an interval; P32 when the target has a value;
    /// any other index is never complete.
    /// </summary>
    public bool IsIntensitySectionComplete()
    {
        if (SelectedIntensityMeasureIndexInternal == 0)
        {
            return ScanlineVMsWithIntervals.Count > 0;
        }
        if (SelectedIntensityMeasureIndexInternal == 1)
        {
            return P32UserTargetVM.IsSet;
        }
        return false;
    }

    /// <summary>
    /// Checks orientation, then size, then the side count, then elongation and rotation, returning
    /// false at the first failure. A distribution with no case in a switch adds no check for that
    /// part.
    /// </summary>
    public bool IsGeometrySectionComplete()
    {
        DipsAPI.OrientationDistribution od = (DipsAPI.OrientationDistribution)SelectedOrientationDistributionIndexInternal;
        switch (od)
        {
            case DipsAPI.OrientationDistribution.Constant:
                if (!OrientationDipInternal.HasValue)
                {
                    return false;
                }

                if (!OrientationDipDirectionInternal.HasValue)
                {
                    return false;
                }

                if (!IsAngleInRange0To90(OrientationDipInternal))
                {
                    return false;
                }

                if (!IsAngleInRange0To360(OrientationDipDirectionInternal))
                {
                    return false;
                }

                break;

            case DipsAPI.OrientationDistribution.Fisher:
                if (!OrientationDipInternal.HasValue)
                {
                    return false;
                }

                if (!OrientationDipDirectionInternal.HasValue)
                {
                    return false;
                }

                // K of zero is accepted; only missing or negative values fail.
                if (!OrientationKInternal.HasValue || OrientationKInternal < 0)
                {
                    return false;
                }

                if (!IsAngleInRange0To90(OrientationDipInternal))
                {
                    return false;
                }

                if (!IsAngleInRange0To360(OrientationDipDirectionInternal))
                {
                    return false;
                }

                break;

            case DipsAPI.OrientationDistribution.Bootstrap:
                // The Bootstrap distribution checks only noise. Dip and dip direction are hidden
                // for it and are not checked.
                if (!OrientationNoiseInternal.HasValue || OrientationNoiseInternal < 0)
                {
                    return false;
                }

                break;
        }

        DipsAPI.SizeDistribution sd = (DipsAPI.SizeDistribution)SelectedSizeDistributionIndexInternal;
        switch (sd)
        {
            case DipsAPI.SizeDistribution.Constant:
                // Constant size needs only a mean, but that mean must be positive and fit the
                // region cap.
                if (!SizeMean.IsSet)
                {
                    return false;
                }

                if (!IsSizePositiveAndWithinRegion(SizeMean))
                {
                    return false;
                }

                break;

            case DipsAPI.SizeDistribution.Normal:
            case DipsAPI.SizeDistribution.Lognormal:
            case DipsAPI.SizeDistribution.Beta:
            case DipsAPI.SizeDistribution.Gamma:
                if (!SizeMean.IsSet)
                {
                    return false;
                }

                if (!SizeStandardDeviation.IsSet)
                {
                    return false;
                }

                if (!SizeMaximum.IsSet)
                {
                    return false;
                }

                if (!SizeMinimum.IsSet)
                {
                    return false;
                }

                if (!IsSizePositiveAndWithinRegion(SizeMean))
                {
                    return false;
                }

                // Standard deviation must be strictly positive for these four distributions, even
                // when SizeStandardDeviationEnabled greys the field out.
                if (!SizeStandardDeviation.Meters.HasValue || SizeStandardDeviation.Meters <= 0)
                {
                    return false;
                }

                if (!IsSizeRelativeOffsetsValid())
                {
                    return false;
                }

                break;

            case DipsAPI.SizeDistribution.Triangular:
            case DipsAPI.SizeDistribution.Exponential:
                if (!SizeMean.IsSet)
                {
                    return false;
                }

                if (!SizeMaximum.IsSet)
                {
                    return false;
                }

                if (!SizeMinimum.IsSet)
                {
                    return false;
                }

                if (!IsSizePositiveAndWithinRegion(SizeMean))
                {
                    return false;
                }

                if (!IsSizeRelativeOffsetsValid())
                {
                    return false;
                }

                break;
        }

        // Sides must lie between 3 and 16 inclusive; GetMaxFractureSizeForRegion uses the same
        // range before falling back to four.
        if (!ShapeNumberOfSidesInternal.HasValue
            || ShapeNumberOfSidesInternal < 3
            || ShapeNumberOfSidesInternal > 16)
        {
            return false;
        }

        DipsAPI.ShapeDistribution elongDist =
            (DipsAPI.ShapeDistribution)SelectedElongationDistributionIndexInternal;
        switch (elongDist)
        {
            case DipsAPI.ShapeDistribution.Constant:
                if (!ElongationMeanInternal.HasValue)
                {
                    return false;
                }

                if (!ElongationAngleInternal.HasValue)
                {
                    return false;
                }

                if (!ElongationMeanInternal.HasValue || ElongationMeanInternal <= 0)
                {
                    return false;
                }

                // Angles, including the elongation angle, are accepted from 0 to 360 inclusive.
                if (!IsAngleInRange0To360(ElongationAngleInternal))
                {
                    return false;
                }

                break;

            case DipsAPI.ShapeDistribution.Uniform:
                if (!ElongationMeanInternal.HasValue)
                {
                    return false;
                }

                if (!ElongationAngleInternal.HasValue)
                {
                    return false;
                }

                if (!ElongationMinimumInternal.HasValue)
                {
                    return false;
                }

                if (!ElongationMaximumInternal.HasValue)
                {
                    return false;
                }

                if (!ElongationMeanInternal.HasValue || ElongationMeanInternal <= 0)
                {
                    return false;
                }

                if (!IsAngleInRange0To360(ElongationAngleInternal))
                {
                    return false;
                }

                if (!IsElongationRelativeOffsetsValid())
                {
                    return false;
                }

                break;
        }

        DipsAPI.ShapeDistribution rotDist =
            (DipsAPI.ShapeDistribution)SelectedRotationDistributionIndexInternal;
        switch (rotDist)
        {
            case DipsAPI.ShapeDistribution.Constant:
                if (!RotationMeanInternal.HasValue)
                {
                    return false;
                }

                if (!IsAngleInRange0To360(RotationMeanInternal))
                {
                    return false;
                }

                break;

            case DipsAPI.ShapeDistribution.Uniform:
                if (!RotationMeanInternal.HasValue)
                {
                    return false;
                }

                if (!RotationMinimumInternal.HasValue)
                {
                    return false;
                }

                if (!RotationMaximumInternal.HasValue)
                {
                    return false;
                }

                if (!IsAngleInRange0To360(RotationMeanInternal))
                {
                    return false;
                }

                if (!IsRotationRelativeOffsetsValid())
                {
                    return false;
                }

                break;
        }

        return true;
    }

    /// <summary>
    /// Refreshes the cached geometry flag and the glyph bound to it; the intensity counterpart is
    /// UpdateDataSourceSectionIsComplete.
    /// </summary>
    public void UpdateGeometrySectionComplete()
    {
        _geometryComplete = IsGeometrySectionComplete();
        OnPropertyChanged(nameof(GeometrySectionGlyph));
    }

    #region multibind stuff

    /// <summary>
    /// Each UndoRedo property passes a do action and an undo action to the undo manager; the undo
    /// action writes the value captured before the edit and raises the same change notifications.
    /// </summary>
    public string NameUndoRedo
    {
        get
        {
            return NameInternal;
        }

        set
        {
            var prev = NameInternal;
            _undoRedo.Command("Change Name Internal",
                () => SetProperty(ref NameInternal, value, nameof(NameUndoRedo)),
                () => SetProperty(ref NameInternal, prev, nameof(NameUndoRedo)));
        }
    }

    public Color ColorUndoRedo
    {
        get
        {
            return ColorInternal;
        }

        set
        {
            var prev = ColorInternal;
            _undoRedo.Command("Change Set Color",
                () => { SetProperty(ref ColorInternal, value, nameof(ColorUndoRedo)); _parentVM.IsCachedDFNSetsDirty = true; },
                () => { SetProperty(ref ColorInternal, prev, nameof(ColorUndoRedo)); _parentVM.IsCachedDFNSetsDirty = true; });
        }
    }

    /// <summary>
    /// Changing the data source rebuilds the scanline list in both directions, so undo also
    /// restores the scanlines that match the earlier source.
    /// </summary>
    public DipsAPI.BaecherOptionsFilterMethod SelectedDataSourceUndoRedo
    {
        get
        {
            return SelectedDataSourceInternal;
        }

        set
        {
            var prev = SelectedDataSourceInternal;
            _undoRedo.Command("Change Data Source", () =>
            {
                base.SetProperty(ref SelectedDataSourceInternal, value, nameof(SelectedDataSourceUndoRedo));
                _updateScanlineVMsFromFilterOrSets(_project);
            }, () =>
            {
                base.SetProperty(ref SelectedDataSourceInternal, prev, nameof(SelectedDataSourceUndoRedo));
                _updateScanlineVMsFromFilterOrSets(_project);
            });
        }
    }

    /// <summary>
    /// Both lists are owned by the parent and shared by all sets; index 0 of each is the entry that
    /// GetDataSourceFilterOrSetName turns into an empty name.
    /// </summary>
    public ObservableCollection<string> AvailableFractureFilters => _parentVM.AvailableFractureFilters;
    public ObservableCollection<string> AvailableFractureSets => _parentVM.AvailableFractureSets;

    public int SelectedDataSourceFilterIndexUndoRedo
    {
        get
        {
            return SelectedDataSourceFilterIndexInternal;
        }

        set
        {
            var prev = SelectedDataSourceFilterIndexInternal;
            _undoRedo.Command("Change Data Source Filter",
                () =>
                {
                    base.SetProperty(ref SelectedDataSourceFilterIndexInternal, value, nameof(SelectedDataSourceFilterIndexUndoRedo));
                    _updateScanlineVMsFromFilterOrSets(_project);
                },
                () =>
                {
                    base.SetProperty(ref SelectedDataSourceFilterIndexInternal, prev, nameof(SelectedDataSourceFilterIndexUndoRedo));
                    _updateScanlineVMsFromFilterOrSets(_project);
                });
        }
    }

    public int SelectedDataSourceSetIndexUndoRedo
    {
        get
        {
            return SelectedDataSourceSetIndexInternal;
        }

        set
        {
            var prev = SelectedDataSourceSetIndexInternal;
            _undoRedo.Command("Change Data Source Set Index",
                () => { SetProperty(ref SelectedDataSourceSetIndexInternal, value, nameof(SelectedDataSourceSetIndexUndoRedo)); _updateScanlineVMsFromFilterOrSets(_project); },
                () => { SetProperty(ref SelectedDataSourceSetIndexInternal, prev, nameof(SelectedDataSourceSetIndexUndoRedo)); _updateScanlineVMsFromFilterOrSets(_project); });
        }
    }

    public ObservableCollection<string> StopConditionOptionNames { get; }

    public int SelectedStopConditionIndexUndoRedo
    {
        get
        {
            return SelectedStopConditionIndexInternal;
        }

        set
        {
            var prev = SelectedStopConditionIndexInternal;
            _undoRedo.Command("Change stopping condition", () =>
            {
                SetProperty(ref SelectedStopConditionIndexInternal, value, nameof(SelectedStopConditionIndexUndoRedo));
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref SelectedStopConditionIndexInternal, prev, nameof(SelectedStopConditionIndexUndoRedo));
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public ObservableCollection<string> IntensityMeasureNames { get; }

    public bool IsP10Intensity => SelectedIntensityMeasureIndexInternal == 0;
    public bool IsP32Intensity => SelectedIntensityMeasureIndexInternal == 1;

    /// <summary>
    /// Switching the measure changes what IsIntensitySectionComplete checks, so the intensity cache
    /// and glyph are refreshed along with the IsP10Intensity and IsP32Intensity flags.
    /// </summary>
    public int SelectedIntensityMeasureIndexUndoRedo
    {
        get
        {
            return SelectedIntensityMeasureIndexInternal;
        }

        set
        {
            var prev = SelectedIntensityMeasureIndexInternal;
            _undoRedo.Command("Change Intensity Measure", () =>
            {
                SetProperty(ref SelectedIntensityMeasureIndexInternal, value, nameof(SelectedIntensityMeasureIndexUndoRedo));
                OnPropertyChanged(nameof(IsP10Intensity));
                OnPropertyChanged(nameof(IsP32Intensity));
                UpdateDataSourceSectionIsComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref SelectedIntensityMeasureIndexInternal, prev, nameof(SelectedIntensityMeasureIndexUndoRedo));
                OnPropertyChanged(nameof(IsP10Intensity));
                OnPropertyChanged(nameof(IsP32Intensity));
                UpdateDataSourceSectionIsComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    private readonly ObservableCollection<DFNScanlineVM> _scanlineVMs = new ObservableCollection<DFNScanlineVM>();

    public ObservableCollection<DFNScanlineVM> ScanlineVMs
    {
        get
        {
            return _scanlineVMs;
        }
    }

    /// <summary>
    /// Builds a new filtered collection on each read rather than a live view, so bindings only see
    /// changes when UpdateScanlineUIWithIntervals or the rebuild raises the property change.
    /// </summary>
    public ObservableCollection<DFNScanlineVM> ScanlineVMsWithIntervals
    {
        get
        {
            return _scanlineVMs.Where(sl => sl.Intervals.Count > 0).ToObservableCollection();
        }
    }

    /// <summary>
    /// Set only by CopyFromTemplate while it loads the stored P32 target, so that load does not
    /// overwrite the hint texts or mark the parent dirty.
    /// </summary>
    private bool _suppressP32UserTargetHook;

    public InverseLengthValueVM P32UserTargetVM { get; private set; }

    private bool _intervalsUpdated = false;
    /// <summary>
    /// Raised to true by the rebuild when stored intervals were lost or clamped; this class never
    /// sets it back to false.
    /// </summary>
    public bool IntervalsUpdated
    {
        get { return _intervalsUpdated; }
        set { SetProperty(ref _intervalsUpdated, value); }
    }

    public void UpdateScanlineUIWithIntervals()
    {
        OnPropertyChanged(nameof(ScanlineVMsWithIntervals));
    }

    /// <summary>
    /// Rebuilds scanlines from the current filter/set.
    /// </summary>
    internal void RefreshScanlinesFromCurrentDataSource()
    {
        _updateScanlineVMsFromFilterOrSets(_project);
    }

    /// <summary>
    /// Rebuilds the scanline view models from the project data for the current source and region,
    /// keeping intervals from same-named scanlines that had any, clamped to each scanline's new
    /// depth extent. Scanline names must be unique in both the old and the new lists because
    /// ToDictionary throws on a duplicate key.
    /// </summary>
    private void _updateScanlineVMsFromFilterOrSets(Project project)
    {
        string filterName = GetDataSourceFilterOrSetName();
        List<(OrientationDataSet scanline, List<PoleWithExtraData> PoleData)> spList =
            DFNTemplateEx.GetFilteredScanlinePoleData(project, _parentVM.CreateAABBFromRegionData(),
                            SelectedDataSourceInternal, filterName);

        // saved state
        Dictionary<string, DFNScanlineVM> prevDict = ScanlineVMs.ToDictionary(x => x.Name, x => x);

        // possibly-new-data state
        Dictionary<string, DFNScanlineVM> srcDict = spList.ToDictionary(x => x.scanline.Name, x => new DFNScanlineVM(x.scanline.Name, x.PoleData, _project.UnitsVM));

        // check to see if we actually have to update at all or not...
        bool assignIntervals = false;

        // if a saved scanline with intervals is missing from the new data, the intervals changed
        Dictionary<string, DFNScanlineVM> prevDictWithIntervals = prevDict.Where(kv => kv.Value.HasIntervals).ToDictionary(kv => kv.Key, kv => kv.Value);
        // If any old scanline that carried intervals is absent from the new data, those intervals
        // are dropped and the change is flagged.
        if (prevDictWithIntervals.Count > 0 && !prevDictWithIntervals.All(kv => srcDict.ContainsKey(kv.Key))) assignIntervals = true;
        // From here on only old scanlines with intervals are consulted; the rest are simply
        // replaced by fresh ones.
        prevDict = prevDictWithIntervals;

        // copy intervals over if names and depth extents match, otherwise destroy since they aren't relevant
        ScanlineVMs.Clear();
        foreach (DFNScanlineVM newSlvm in srcDict.Values)
        {
            // we have saved data...
            if (prevDict.TryGetValue(newSlvm.Name, out var prevSlvm))
            {
                // copy intervals over
                newSlvm.Intervals.AddRange(prevSlvm.Intervals);

                // A depth extent that moved by more than 0.01 in either end flags the intervals as
                // updated even if every interval survives the clamp.
                if (Math.Abs(newSlvm.DepthExtentStart - prevSlvm.DepthExtentStart) > 0.01) assignIntervals = true;
                if (Math.Abs(newSlvm.DepthExtentEnd - prevSlvm.DepthExtentEnd) > 0.01) assignIntervals = true;

                // restrict the intervals to the new extent of scanline
                List<DFNScanlineIntervalVM> notMatchingIntervals = new List<DFNScanlineIntervalVM>();
                foreach (DFNScanlineIntervalVM siLine in newSlvm.Intervals)
                {
                    // Each end is pushed up to the extent start and then down to the extent end.
                    // With extent 5 to 20, an interval 2 to 8 becomes 5 to 8, and one from 22 to
                    // 30 becomes 20 to 20.
                    siLine.DepthStartInternal = Math.Max(siLine.DepthStartInternal, newSlvm.DepthExtentStart);
                    siLine.DepthEndInternal = Math.Max(siLine.DepthEndInternal, newSlvm.DepthExtentStart);

                    siLine.DepthStartInternal = Math.Min(siLine.DepthStartInternal, newSlvm.DepthExtentEnd);
                    siLine.DepthEndInternal = Math.Min(siLine.DepthEndInternal, newSlvm.DepthExtentEnd);

                    // Intervals shorter than 0.01 after clamping, such as the 20 to 20 case, are
                    // gathered and removed after the loop so the collection is not changed while
                    // it is being enumerated.
                    if (Math.Abs(siLine.DepthStartInternal - siLine.DepthEndInternal) < 0.01) notMatchingIntervals.Add(siLine);
                }
                foreach (DFNScanlineIntervalVM matching in notMatchingIntervals)
                {
                    newSlvm.Intervals.Remove(matching);
                }
            }
            // whatever path was taken (copied or not), set the P10s of the intervals
            DFNBaecherWizardDefineIntervalsVM.UpdateP10sForEachInterval(newSlvm);
            ScanlineVMs.Add(newSlvm);
        }

        if (assignIntervals) IntervalsUpdated = true;

        OnPropertyChanged(nameof(ScanlineVMsWithIntervals));
        // The scanline set drives P10 completeness, so the intensity glyph is refreshed after
        // every rebuild.
        UpdateDataSourceSectionIsComplete();
        _parentVM.IsCachedDFNSetsDirty = true;
    }
    #endregion

    #region progress glyphs
    public enum ViewMode
    {
        None,
        Intensity,
        Geometry,
    }

    public ViewMode SelectedViewModeInternal = ViewMode.Intensity;

    /// <summary>
    /// The getter reports None for every set except the parent's selected one, so at most one set
    /// shows an active view mode.
    /// </summary>
    public ViewMode SelectedViewModeUndoRedo
    {
        get
        {
            return _parentVM.SelectedDfnSetVmInternal == this ? SelectedViewModeInternal : ViewMode.None;
        }
        set
        {
            // The mode change and any change of the parent's selected set are grouped, so one undo
            // step reverts both.
            _undoRedo.BeginGroup("Change View Mode");

            // Capture the previous mode.
            ViewMode prev = SelectedViewModeInternal;
            _undoRedo.Command("Select DFN View Mode", () =>
            {
                SetProperty(ref SelectedViewModeInternal, value, nameof(SelectedViewModeUndoRedo));

                // if we had a selection, need to update the other sets...
                foreach (DFNSetVm setVM in _parentVM.DFNSetVMs)
                {
                    setVM.NotifyViewModeSelectedChanged();
                }
                _parentVM.NotifyWizardEditorViewModeChanged();

            }, () =>
            {
                SetProperty(ref SelectedViewModeInternal, prev, nameof(SelectedViewModeUndoRedo));

                // if we had a selection, need to update the other sets...
                foreach (DFNSetVm setVM in _parentVM.DFNSetVMs)
                {
                    setVM.NotifyViewModeSelectedChanged();
                }
                _parentVM.NotifyWizardEditorViewModeChanged();
            });
            // Selecting a mode on a set that is not yet selected also makes it the parent's
            // selected set, inside the same undo group.
            if (_parentVM.SelectedDfnSetVmInternal != this)
            {
                _parentVM.SelectedDfnSetVmUndoRedo = this;
            }
            _undoRedo.EndGroup();
        }
    }

    public void NotifyViewModeSelectedChanged()
    {
        OnPropertyChanged(nameof(SelectedViewModeUndoRedo));
    }

    /// <summary>
    /// Reads the two cached flags, so it is only current after both update methods have run since
    /// the last relevant edit.
    /// </summary>
    public bool IsAllDataEntryComplete => _intensityComplete && _geometryComplete;

    /// <summary>
    /// Green check when complete, otherwise a red exclamation if errors are being shown, otherwise
    /// a blue circle.
    /// </summary>
    public StochasticSetStatusGlyph IntensitySectionGlyph =>
        _intensityComplete ? StochasticSetStatusGlyph.GreenCheck :
        ShowIntensitySectionError ? StochasticSetStatusGlyph.RedExclamation : StochasticSetStatusGlyph.BlueCircle;

    public StochasticSetStatusGlyph GeometrySectionGlyph =>
        _geometryComplete ? StochasticSetStatusGlyph.GreenCheck :
        ShowGeometrySectionError ? StochasticSetStatusGlyph.RedExclamation : StochasticSetStatusGlyph.BlueCircle;


    public void UpdateDataSourceSectionIsComplete()
    {
        _intensityComplete = IsIntensitySectionComplete();
        OnPropertyChanged(nameof(IntensitySectionGlyph));
    }

    /// <summary>
    /// Called after the error flags change; the cached completeness flags are not recomputed here.
    /// </summary>
    public void NotifyProgressGlyphsForShowError()
    {
        OnPropertyChanged(nameof(IntensitySectionGlyph));
        OnPropertyChanged(nameof(GeometrySectionGlyph));
    }

    #endregion progress glyphs

    /// <summary>
    /// Largest fracture scale whose shape span still fits inside the smallest dimension of the region,
    /// found by a binary search.
    /// </summary>
    public double GetMaxFractureSizeForRegion()
    {
        // The cap is limited by the region box's smallest side; an empty or degenerate box gives a
        // cap of 0, which the validation helpers treat as no cap.
        AABB regionBounds = _parentVM.CreateAABBFromRegionData();
        LDViewport.Vector3 regionSize = regionBounds.Size;
        float minDim = Math.Min(regionSize.X, Math.Min(regionSize.Y, regionSize.Z));

        if (minDim <= 1e-30)
        {
            return 0.0;
        }

        // Out-of-range or missing side counts fall back to a square so the search still has a
        // shape to test.
        int sides = ShapeNumberOfSidesInternal is >= 3 and <= 16
            ? ShapeNumberOfSidesInternal.GetValueOrDefault()
            : 4;
        double elongation = GetMaxElongationForFitCheck();

        // Builds an unrotated shape at the origin for a given scale and tests its largest
        // axis-aligned span against the smallest region side, with a tiny tolerance.
        bool shapeSpanFitsInCube(double scale)
        {
            List<LDViewport.Vector3> shape = DfnRealizationBuildingHandle.ShapeGenerator.GenerateShape(
                sides, new LDViewport.Vector3(0f, 0f, 0f), 0, 0, 0, scale, elongation, 0);
            return ComputeShapeMaxSpan(shape) <= minDim + 1e-9;
        }

        // The local function captures the elongation variable itself, so replacing a near-zero
        // elongation with 1 here also applies to every test call below.
        if (elongation < 1e-12)
        {
            elongation = 1.0;
        }

        // Start the search above the region size so that large elongations are not under-capped.
        double hi = minDim * elongation * 2.0;
        if (hi < 1e-30 || double.IsNaN(hi) || double.IsInfinity(hi))
        {
            hi = minDim;
        }

        int guard = 0;
        // Halves the starting scale until the shape fits, at most about 120 times; if it still
        // does not fit, 0 is returned.
        while (!shapeSpanFitsInCube(hi) && guard++ < 120)
        {
            hi *= 0.5;
        }

        if (!shapeSpanFitsInCube(hi))
        {
            return 0.0;
        }

        // The fitting scale becomes the lower bound, and the upper bound grows by half again until
        // the shape no longer fits, so the answer lies between the two.
        double lo = hi;
        guard = 0;
        while (shapeSpanFitsInCube(hi) && guard++ < 120)
        {
            hi *= 1.5;
        }

        // Bisection keeps lo at a scale that fits and hi at one that does not, for at most 80
        // rounds, stopping once the gap is under 1e-5 times the larger of 1 and lo.
        for (int i = 0; i < 80; i++)
        {
            double mid = (lo + hi) * 0.5;
            if (shapeSpanFitsInCube(mid))
            {
                lo = mid;
            }
            else
            {
                hi = mid;
            }

            if (hi - lo < 1e-5 * Math.Max(1.0, lo))
            {
                break;
            }
        }

        // Returning lo means the result is always a scale that passed the fit test. Callers treat
        // it as meters.
        return lo;
    }

    /// <summary>
    /// Largest elongation ratio to check: mean plus relative maximum for a uniform distribution,
    /// otherwise the mean (1 when unset or not positive).
    /// </summary>
    private double GetMaxElongationForFitCheck()
    {
        // With index 1 and both values present, the largest ratio tested is mean plus relative
        // maximum; for example, mean 1.5 and maximum 0.5 gives 2.0.
        if (SelectedElongationDistributionIndexInternal == 1)
        {
            if (ElongationMeanInternal.HasValue && ElongationMaximumInternal.HasValue
                && ElongationMaximumInternal >= 0)
            {
                return ElongationMeanInternal.Value + ElongationMaximumInternal.Value;
            }
        }

        // Any other case uses the mean, with 1 standing in for a missing or non-positive mean.
        if (!ElongationMeanInternal.HasValue || ElongationMeanInternal <= 0)
        {
            return 1.0;
        }

        return ElongationMeanInternal.Value;
    }

    /// <summary>
    /// Largest axis-aligned extent of the shape's bounding box.
    /// </summary>
    private static double ComputeShapeMaxSpan(List<LDViewport.Vector3> shape)
    {
        // An empty or null shape has no extent and counts as span 0, which always fits.
        if (shape == null || shape.Count == 0)
        {
            return 0.0;
        }

        LDViewport.Vector3 min = shape[0];
        LDViewport.Vector3 max = shape[0];
        for (int i = 1; i < shape.Count; i++)
        {
            min = LDViewport.Vector3.Min(min, shape[i]);
            max = LDViewport.Vector3.Max(max, shape[i]);
        }

        // For points (0,0,0), (2,0,0) and (2,1,0) the spans are 2, 1 and 0, so the result is 2.
        var dx = max.X - min.X;
        var dy = max.Y - min.Y;
        var dz = max.Z - min.Z;
        return Math.Max(dx, Math.Max(dy, dz));
    }

    /// <summary>
    /// Max fracture size in project length units.
    /// </summary>
    public double GetMaxFractureSizeForRegionDisplay()
    {
        // Converts the meter cap into project length units for display and validation.
        double maxSizeMeters = GetMaxFractureSizeForRegion();
        return DfnSiLength.ToProject(maxSizeMeters, _project.UnitsVM);
    }

    /// <summary>
    /// Region cap with two decimals and the project length unit, or empty when there is no cap.
    /// </summary>
    public string GetMaximumEquivalentRadiusForSizeValidationText()
    {
        // A cap of 0 or less yields an empty string, so callers can hide the hint when the region
        // imposes no limit.
        double cap = GetMaxFractureSizeForRegionDisplay();
        if (cap <= 0)
        {
            return "";
        }
        var usHundredthsForCap = cap.ToString("F2", CultureInfo.CurrentCulture);
        return $"{usHundredthsForCap}{GeometryLengthUnitSuffix}";
    }

    /// <summary>
    /// Compares a value against the cap rounded to the two decimals shown, with a small tolerance.
    /// A cap that is practically zero accepts every value.
    /// </summary>
    public static bool IsEquivalentRadiusWithinRegionCapForValidation(
        double valueDisplay,
        double capDisplay)
    {
        // A cap at or below 1e-12 means no usable region, and every value passes.
        if (capDisplay <= 1e-12)
        {
            return true;
        }

        // The cap is rounded to two decimals through a current-culture format and parse, so users
        // are judged against the number they see. With a cap of 3.14159, 3.14 passes and 3.141
        // fails. If parsing fails the unrounded cap is used.
        if (!double.TryParse(
                capDisplay.ToString("F2", CultureInfo.CurrentCulture),
                NumberStyles.Float,
                CultureInfo.CurrentCulture,
                out double capValueForCompare))
        {
            capValueForCompare = capDisplay;
        }

        const double absTol = 1e-12;
        const double relTol = 1e-9;
        // The tolerance is 1e-12 plus one billionth of the cap, so at a cap of 3.14 a value may
        // exceed it by about 3.14e-9.
        double effectiveTol = absTol + relTol * Math.Abs(capValueForCompare);
        return valueDisplay <= capValueForCompare + effectiveTol;
    }

    private static bool IsAngleInRange0To360(double? value)
    {
        return value.HasValue && value >= 0 && value <= 360;
    }

    private static bool IsAngleInRange0To90(double? value)
    {
        return value.HasValue && value >= 0 && value <= 90;
    }

    /// <summary>
    /// Rejects a missing or non-positive size, then compares it with the region cap in project
    /// units so the rounding matches what the user sees.
    /// </summary>
    private bool IsSizePositiveAndWithinRegion(NullableLengthValueVM lvm)
    {
        double? m = lvm.Meters;
        if (!m.HasValue || m <= 0)
        {
            return false;
        }

        double maxFractureSizeMeters = GetMaxFractureSizeForRegion();
        double valueDisplay = DfnSiLength.ToProject(m.Value, _project.UnitsVM);
        double capDisplay = DfnSiLength.ToProject(maxFractureSizeMeters, _project.UnitsVM);
        return IsEquivalentRadiusWithinRegionCapForValidation(valueDisplay, capDisplay);
    }

    private bool TryGetSizeMeanMeters(out double mean)
    {
        if (SizeMean.Meters is double m)
        {
            mean = m;
            return true;
        }

        mean = 0.0;
        return false;
    }

    /// <summary>
    /// Relative Min and Max are non-negative, mean minus Min stays non-negative, and the top of the
    /// relative band (mean + Max) fits the same region-derived cap used for Mean.
    /// </summary>
    private bool IsSizeRelativeOffsetsValid()
    {
        // Both relative offsets must be present and non-negative; a missing mean also fails.
        if (SizeMinimum.Meters is not double minPart || minPart < 0)
        {
            return false;
        }

        if (SizeMaximum.Meters is not double maxPart || maxPart < 0)
        {
            return false;
        }

        if (!TryGetSizeMeanMeters(out double sizeMeanMeters))
        {
            return false;
        }

        // The band may not drop below zero: mean 5 with relative minimum 6 fails, while minimum 5
        // passes.
        if (sizeMeanMeters - minPart < 0)
        {
            return false;
        }

        double maxFractureSizeMeters = GetMaxFractureSizeForRegion();
        // With no usable cap, the upper end of the band is not limited.
        if (maxFractureSizeMeters <= 1e-12)
        {
            return true;
        }

        // For example, mean 5 and relative maximum 3 puts the band top at 8, which must be within
        // the cap shown to the user.
        double topOfRelativeBandMeters = sizeMeanMeters + maxPart;
        double topDisplay = DfnSiLength.ToProject(topOfRelativeBandMeters, _project.UnitsVM);
        double capDisplay = DfnSiLength.ToProject(maxFractureSizeMeters, _project.UnitsVM);
        return IsEquivalentRadiusWithinRegionCapForValidation(topDisplay, capDisplay);
    }

    private bool IsElongationRelativeOffsetsValid()
    {
        if (ElongationMinimumInternal is not double min || min < 0)
        {
            return false;
        }

        if (ElongationMaximumInternal is not double max || max < 0)
        {
            return false;
        }

        if (ElongationMeanInternal is not double mean || mean <= 0)
        {
            return false;
        }

        // Both offsets zero is rejected, so a non-constant distribution must have some spread.
        if (min + max <= 1e-12)
        {
            return false;
        }

        // Mean must stay strictly above the relative minimum.
        return mean - min > 0;
    }

    private bool IsRotationRelativeOffsetsValid()
    {
        if (RotationMinimumInternal is not double min || min < 0)
        {
            return false;
        }

        if (RotationMaximumInternal is not double max || max < 0)
        {
            return false;
        }

        if (RotationMeanInternal is not double mean)
        {
            return false;
        }

        if (min + max <= 1e-12)
        {
            return false;
        }

        // The mean may equal the relative minimum, within a tolerance of 1e-12.
        if (mean - min < -1e-12)
        {
            return false;
        }

        // The band top must stay at or below 360: mean 180 with relative maximum 180 passes, 181
        // fails.
        return mean + max <= 360.0 + 1e-12;
    }

    public int SelectedOrientationDistributionIndexUndoRedo
    {
        get
        {
            return SelectedOrientationDistributionIndexInternal;
        }

        set
        {
            var prev = SelectedOrientationDistributionIndexInternal;
            _undoRedo.Command("Change Orientation Distribution", () =>
            {
                SetProperty(ref SelectedOrientationDistributionIndexInternal, value, nameof(SelectedOrientationDistributionIndexUndoRedo));
                // Changing a distribution changes labels and which rows are shown, so the row
                // layout bindings are refreshed along with the geometry check.
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref SelectedOrientationDistributionIndexInternal, prev, nameof(SelectedOrientationDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? OrientationNoiseUndoRedo
    {
        get
        {
            return OrientationNoiseInternal;
        }

        set
        {
            // An unchanged value returns early so a rebinding that writes the same value creates
            // no undo command. The index setters have no such check.
            if (value == OrientationNoiseInternal)
            {
                return;
            }

            var prev = OrientationNoiseInternal;
            _undoRedo.Command("Set orientation noise", () =>
            {
                SetProperty(ref OrientationNoiseInternal, value, nameof(OrientationNoiseUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref OrientationNoiseInternal, prev, nameof(OrientationNoiseUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? OrientationDipUndoRedo
    {
        get
        {
            return OrientationDipInternal;
        }

        set
        {
            var newValue = value;
            if (newValue == OrientationDipInternal)
            {
                return;
            }

            var prev = OrientationDipInternal;
            _undoRedo.Command("Set orientation dip", () =>
            {
                SetProperty(ref OrientationDipInternal, newValue, nameof(OrientationDipUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref OrientationDipInternal, prev, nameof(OrientationDipUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? OrientationDipDirectionUndoRedo
    {
        get
        {
            return OrientationDipDirectionInternal;
        }

        set
        {
            var newValue = value;
            if (newValue == OrientationDipDirectionInternal)
            {
                return;
            }

            var prev = OrientationDipDirectionInternal;
            _undoRedo.Command("Set orientation dip direction", () =>
            {
                SetProperty(ref OrientationDipDirectionInternal, newValue, nameof(OrientationDipDirectionUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref OrientationDipDirectionInternal, prev, nameof(OrientationDipDirectionUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? OrientationKUndoRedo
    {
        get
        {
            return OrientationKInternal;
        }

        set
        {
            if (value == OrientationKInternal)
            {
                return;
            }

            var prev = OrientationKInternal;
            _undoRedo.Command("Set k direction", () =>
            {
                SetProperty(ref OrientationKInternal, value, nameof(OrientationKUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref OrientationKInternal, prev, nameof(OrientationKUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public int SelectedSizeDistributionIndexUndoRedo
    {
        get
        {
            return SelectedSizeDistributionIndexInternal;
        }

        set
        {
            var prev = SelectedSizeDistributionIndexInternal;
            _undoRedo.Command("Set size distribution", () =>
            {
                SetProperty(ref SelectedSizeDistributionIndexInternal, value, nameof(SelectedSizeDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref SelectedSizeDistributionIndexInternal, prev, nameof(SelectedSizeDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public int? ShapeNumberOfSidesUndoRedo
    {
        get { return ShapeNumberOfSidesInternal; }
        set
        {
            var newValue = value;
            if (newValue == ShapeNumberOfSidesInternal)
            {
                return;
            }

            var prev = ShapeNumberOfSidesInternal;
            _undoRedo.Command("Set shape number of sides", () =>
            {
                SetProperty(ref ShapeNumberOfSidesInternal, newValue, nameof(ShapeNumberOfSidesUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref ShapeNumberOfSidesInternal, prev, nameof(ShapeNumberOfSidesUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public int SelectedElongationDistributionIndexUndoRedo
    {
        get
        {
            return SelectedElongationDistributionIndexInternal;
        }

        set
        {
            var prev = SelectedElongationDistributionIndexInternal;
            _undoRedo.Command("Set elongation distribution", () =>
            {
                SetProperty(ref SelectedElongationDistributionIndexInternal, value, nameof(SelectedElongationDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref SelectedElongationDistributionIndexInternal, prev, nameof(SelectedElongationDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? ElongationMeanUndoRedo
    {
        get
        {
            return ElongationMeanInternal;
        }

        set
        {
            if (value == ElongationMeanInternal)
            {
                return;
            }

            var prev = ElongationMeanInternal;
            _undoRedo.Command("Set elongation mean", () =>
            {
                SetProperty(ref ElongationMeanInternal, value, nameof(ElongationMeanUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref ElongationMeanInternal, prev, nameof(ElongationMeanUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? ElongationMinimumUndoRedo
    {
        get
        {
            return ElongationMinimumInternal;
        }

        set
        {
            if (value == ElongationMinimumInternal)
            {
                return;
            }

            var prev = ElongationMinimumInternal;
            _undoRedo.Command("Set elongation min", () =>
            {
                SetProperty(ref ElongationMinimumInternal, value, nameof(ElongationMinimumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref ElongationMinimumInternal, prev, nameof(ElongationMinimumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? ElongationMaximumUndoRedo
    {
        get
        {
            return ElongationMaximumInternal;
        }

        set
        {
            if (value == ElongationMaximumInternal)
            {
                return;
            }

            var prev = ElongationMaximumInternal;
            _undoRedo.Command("Set elongation max", () =>
            {
                SetProperty(ref ElongationMaximumInternal, value, nameof(ElongationMaximumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref ElongationMaximumInternal, prev, nameof(ElongationMaximumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? ElongationAngleUndoRedo
    {
        get
        {
            return ElongationAngleInternal;
        }

        set
        {
            var newValue = value;
            if (newValue == ElongationAngleInternal)
            {
                return;
            }

            var prev = ElongationAngleInternal;
            _undoRedo.Command("Set elongation angle", () =>
            {
                SetProperty(ref ElongationAngleInternal, newValue, nameof(ElongationAngleUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref ElongationAngleInternal, prev, nameof(ElongationAngleUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public int SelectedRotationDistributionIndexUndoRedo
    {
        get
        {
            return SelectedRotationDistributionIndexInternal;
        }

        set
        {
            var prev = SelectedRotationDistributionIndexInternal;
            _undoRedo.Command("Set rotation distribution", () =>
            {
                SetProperty(ref SelectedRotationDistributionIndexInternal, value, nameof(SelectedRotationDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref SelectedRotationDistributionIndexInternal, prev, nameof(SelectedRotationDistributionIndexUndoRedo));
                NotifyGeometryRowLayoutPropertiesChanged();
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? RotationMeanUndoRedo
    {
        get
        {
            return RotationMeanInternal;
        }

        set
        {
            var newValue = value;
            if (newValue == RotationMeanInternal)
            {
                return;
            }

            var prev = RotationMeanInternal;
            _undoRedo.Command("Set rotation mean", () =>
            {
                SetProperty(ref RotationMeanInternal, newValue, nameof(RotationMeanUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref RotationMeanInternal, prev, nameof(RotationMeanUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? RotationMinimumUndoRedo
    {
        get
        {
            return RotationMinimumInternal;
        }

        set
        {
            var newValue = value;
            if (newValue == RotationMinimumInternal)
            {
                return;
            }

            var prev = RotationMinimumInternal;
            _undoRedo.Command("Set rotation min", () =>
            {
                SetProperty(ref RotationMinimumInternal, newValue, nameof(RotationMinimumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref RotationMinimumInternal, prev, nameof(RotationMinimumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    public double? RotationMaximumUndoRedo
    {
        get
        {
            return RotationMaximumInternal;
        }

        set
        {
            var newValue = value;
            if (newValue == RotationMaximumInternal)
            {
                return;
            }

            var prev = RotationMaximumInternal;
            _undoRedo.Command("Set rotation max", () =>
            {
                SetProperty(ref RotationMaximumInternal, newValue, nameof(RotationMaximumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            }, () =>
            {
                SetProperty(ref RotationMaximumInternal, prev, nameof(RotationMaximumUndoRedo));
                UpdateGeometrySectionComplete();
                _parentVM.IsCachedDFNSetsDirty = true;
            });
        }
    }

    /// <summary>
    /// Index 2 hides the dip and dip direction fields and shows the noise row instead.
    /// </summary>
    public Visibility OrientationDistributionFieldsVisibility =>
        SelectedOrientationDistributionIndexInternal == 2 ? Visibility.Collapsed : Visibility.Visible;

    public Visibility OrientationNoiseRowVisibility =>
        SelectedOrientationDistributionIndexInternal == 2 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The K row shows only for indexes other than 0 and 2.
    /// </summary>
    public Visibility OrientationKRowVisibility =>
        SelectedOrientationDistributionIndexInternal == 2 || SelectedOrientationDistributionIndexInternal == 0
            ? Visibility.Collapsed
            : Visibility.Visible;

    public Visibility SizeDistributionExtraRowsVisibility =>
        SelectedSizeDistributionIndexInternal == 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// The standard deviation input is disabled for size indexes 2 and 4.
    /// </summary>
    public bool SizeStandardDeviationEnabled =>
        SelectedSizeDistributionIndexInternal != 2 && SelectedSizeDistributionIndexInternal != 4;

    /// <summary>
    /// Yields an empty suffix when the unit symbol is blank, so labels then carry no unit.
    /// </summary>
    private string GeometryLengthUnitSuffix
    {
        get
        {
            string unit = _project.UnitsVM.LengthUnitDefinition.Unit;
            return string.IsNullOrWhiteSpace(unit) ? "" : $" ({unit})";
        }
    }

    /// <summary>
    /// Inverse of project length unit for tooltips and P10/P32 (same symbol, 1/length).
    /// </summary>
    public string InverseLengthUnitLabel
    {
        get
        {
            // Unlike GeometryLengthUnitSuffix, a missing unit falls back to meters here so
            // inverse-length headers always show a unit.
            string unit = _project.UnitsVM.LengthUnitDefinition.Unit;
            if (string.IsNullOrEmpty(unit))
            {
                unit = "m";
            }

            return $"{unit}⁻¹";
        }
    }

    public string PreviewActualP10Header => $"Actual P10 ({InverseLengthUnitLabel})";
    public string PreviewSimulatedP10Header => $"Simulated P10 ({InverseLengthUnitLabel})";
    public string PreviewActualP32Header => $"Actual P32 ({InverseLengthUnitLabel})";
    public string PreviewSimulatedP32Header => $"Simulated P32 ({InverseLengthUnitLabel})";
    public string P32TargetRowLabel => $"P32 Target ({InverseLengthUnitLabel}): ";

    public string P32HintTextInDefineSection
    {
        get
        {
            return _p32HintTextInDefineSection;
        }
        set
        {
            if (_p32HintTextInDefineSection == value)
            {
                return;
            }

            // A null value is stored as an empty string, which keeps the Length checks in the
            // dependent properties from seeing null.
            _p32HintTextInDefineSection = value ?? "";
            OnPropertyChanged(nameof(P32HintTextInDefineSection));
            OnPropertyChanged(nameof(IsVisibleP32Hint));
        }
    }

    public string P32HintTextInPreviewSection
    {
        get
        {
            return _p32HintTextInPreviewSection;
        }
        set
        {
            if (_p32HintTextInPreviewSection == value)
            {
                return;
            }

            _p32HintTextInPreviewSection = value ?? "";
            OnPropertyChanged(nameof(P32HintTextInPreviewSection));
            OnPropertyChanged(nameof(P32PreviewDefinitionLine));
            OnPropertyChanged(nameof(IsP32PreviewDefinitionLineVisible));
        }
    }

    /// <summary>
    /// Full label for the preview row: prefix plus description.
    /// </summary>
    public string P32PreviewDefinitionLine
    {
        get
        {
            if (_p32HintTextInPreviewSection.Length == 0)
            {
                return "";
            }

            return "P32 defined by: " + _p32HintTextInPreviewSection;
        }
    }

    public bool IsP32PreviewDefinitionLineVisible => _p32HintTextInPreviewSection.Length > 0;

    public bool IsVisibleP32Hint =>
        _p32HintTextInDefineSection.Length > 0;

    public string SizeMeanRowLabel =>
        (SelectedSizeDistributionIndexInternal == 0 ? "Value" : "Mean") + GeometryLengthUnitSuffix;

    public string SizeStandardDeviationRowLabel => "Standard deviation" + GeometryLengthUnitSuffix;

    public string SizeMinimumRowLabel => "Rel. Minimum" + GeometryLengthUnitSuffix;

    public string SizeMaximumRowLabel => "Rel. Maximum" + GeometryLengthUnitSuffix;

    public string OrientationDipRowLabel
    {
        get
        {
            bool fisher = SelectedOrientationDistributionIndexInternal == (int)OrientationDistribution.Fisher;
            return (fisher ? "Mean dip" : "Dip") + GeometryDegSuffix;
        }
    }

    public string OrientationDipDirectionRowLabel
    {
        get
        {
            bool fisher = SelectedOrientationDistributionIndexInternal == (int)OrientationDistribution.Fisher;
            return (fisher ? "Mean dip direction" : "Dip direction") + GeometryDegSuffix;
        }
    }

    public string ShapeElongationSectionTitle => "Elongation";

    public Visibility ElongationMinMaxRowsVisibility =>
        SelectedElongationDistributionIndexInternal == 0 ? Visibility.Collapsed : Visibility.Visible;

    public string ElongationMeanRowLabel =>
        SelectedElongationDistributionIndexInternal == 0
            ? "Ratio"
            : "Mean Ratio";

    public string ElongationMinimumRowLabel =>
        SelectedElongationDistributionIndexInternal == 0
            ? "Minimum" + GeometryRatioSuffix
            : "Rel. Minimum" + GeometryRatioSuffix;

    public string ElongationMaximumRowLabel =>
        SelectedElongationDistributionIndexInternal == 0
            ? "Maximum" + GeometryRatioSuffix
            : "Rel. Maximum" + GeometryRatioSuffix;

    public string ElongationAngleRowLabel => "Angle" + GeometryDegSuffix;

    public Visibility RotationMinMaxRowsVisibility =>
        SelectedRotationDistributionIndexInternal == 0 ? Visibility.Collapsed : Visibility.Visible;

    public string RotationMeanRowLabel =>
        (SelectedRotationDistributionIndexInternal == 0 ? "Value" : "Mean") + GeometryDegSuffix;

    public string RotationMinimumRowLabel =>
        SelectedRotationDistributionIndexInternal == 0
            ? "Minimum (°)"
            : "Rel. Minimum (°)";

    public string RotationMaximumRowLabel =>
        SelectedRotationDistributionIndexInternal == 0
            ? "Maximum (°)"
            : "Rel. Maximum (°)";


    public InverseLengthValueVM P32RealizationReachedVM { get; private set; }
    /// <summary>
    /// The setter forwards the value to the display view model only when it actually changed.
    /// </summary>
    public double P32RealizationReached
    {
        get
        {
            return _p32RealizationReached;
        }
        set
        {
            if (SetProperty(ref _p32RealizationReached, value))
            {
                P32RealizationReachedVM.Meters = value;
            }
        }
    }
    double _p32RealizationReached;

    /// <summary>
    /// Changing the count also refreshes PreviewP30Line, which is built from it.
    /// </summary>
    public int PreviewFractureCount
    {
        get
        {
            return _previewFractureCount;
        }
        set
        {
            if (SetProperty(ref _previewFractureCount, value))
            {
                OnPropertyChanged(nameof(PreviewP30Line));
            }
        }
    }
    int _previewFractureCount;

    public string PreviewP30Line => $"Number of fractures: {PreviewFractureCount}";

    /// <summary>
    /// Loads a stored template into the Internal fields directly, so no undo commands are recorded
    /// and most field change events are not raised. The size wrappers still raise their own events,
    /// which run the size hook. The region is used only to turn the stored fracture area into
    /// simulated P32.
    /// </summary>
    public void CopyFromTemplate(AABB region, DipsAPI.DFNSetRealizationTemplate set)
    {
        NameInternal = set.Name;
        ColorInternal = set.Color;

        // Data source: index 0 means all, later indexes are the named filters or sets.
        SelectedDataSourceInternal = set.BaecherOptions.DataSource.Method;

        // A filter or set name not found in the parent's lists falls back to index 0.
        SelectedDataSourceFilterIndexInternal = AvailableFractureFilters.IndexOf(set.BaecherOptions.DataSource.FilterName);
        if (SelectedDataSourceFilterIndexInternal < 0)
        {
            SelectedDataSourceFilterIndexInternal = 0;
        }

        SelectedDataSourceSetIndexInternal = AvailableFractureSets.IndexOf(set.BaecherOptions.DataSource.SetName);
        if (SelectedDataSourceSetIndexInternal < 0)
        {
            SelectedDataSourceSetIndexInternal = 0;
        }

        // The flag is cleared in finally so an exception while setting the target cannot leave the
        // user-edit hook switched off.
        _suppressP32UserTargetHook = true;
        try
        {
            P32UserTargetVM.Meters = set.BaecherOptions.FractureIntensity.P32Target;
        }
        finally
        {
            _suppressP32UserTargetHook = false;
        }
        // Simulated P32 is total generated fracture area per region volume; for example, 50 square
        // meters in 1000 cubic meters gives 0.05.
        P32RealizationReached = set.BaecherOptions.FractureIntensity.Gen_TotalFractureArea / region.Volume();
        PreviewFractureCount = set.BaecherOptions.FractureIntensity.Gen_RealizedFractureCount;

        // A measure or stop mode with no case keeps the index the set already had.
        switch (set.BaecherOptions.FractureIntensity.IntensityMeasure)
        {
            case DipsAPI.IntensityMeasure.P10:
                SelectedIntensityMeasureIndexInternal = P10MeasureIndex;
                break;
            case DipsAPI.IntensityMeasure.P32:
                SelectedIntensityMeasureIndexInternal = P32MeasureIndex;
                break;
        }

        switch (set.BaecherOptions.FractureIntensity.StopMode)
        {
            case DipsAPI.StopMode.First:
                SelectedStopConditionIndexInternal = StopConditionFirstIndex;
                break;
            case DipsAPI.StopMode.Average:
                SelectedStopConditionIndexInternal = StopConditionAverageIndex;
                break;
            case DipsAPI.StopMode.All:
                SelectedStopConditionIndexInternal = StopConditionAllIndex;
                break;
        }

        SelectedOrientationDistributionIndexInternal = (int)set.BaecherOptions.Orientation.Distribution;
        OrientationNoiseInternal = set.BaecherOptions.Orientation.Noise;
        OrientationDipInternal = set.BaecherOptions.Orientation.DipDeg;
        OrientationDipDirectionInternal = set.BaecherOptions.Orientation.DirectionDeg;
        OrientationKInternal = set.BaecherOptions.Orientation.K1;

        ShapeNumberOfSidesInternal = set.BaecherOptions.Shape.Sides;
        SelectedElongationDistributionIndexInternal = (int)set.BaecherOptions.Shape.Elongation.Distribution;
        ElongationMeanInternal = set.BaecherOptions.Shape.Elongation.Mean;
        double elongMean = set.BaecherOptions.Shape.Elongation.Mean;
        if (set.BaecherOptions.Shape.Elongation.Distribution != DipsAPI.ShapeDistribution.Constant)
        {
            // Stored absolute bounds become offsets from the mean: mean 2 with minimum 1.5 and
            // maximum 3 gives relative values 0.5 and 1.
            ElongationMinimumInternal = elongMean - set.BaecherOptions.Shape.Elongation.Minimum;
            ElongationMaximumInternal = set.BaecherOptions.Shape.Elongation.Maximum - elongMean;
        }
        else
        {
            ElongationMinimumInternal = null;
            ElongationMaximumInternal = null;
        }
        ElongationAngleInternal = set.BaecherOptions.Shape.Elongation.AngleDeg;

        SelectedRotationDistributionIndexInternal = (int)set.BaecherOptions.Shape.Rotation.Distribution;
        RotationMeanInternal = set.BaecherOptions.Shape.Rotation.MeanDeg;
        double rotMean = set.BaecherOptions.Shape.Rotation.MeanDeg;
        if (set.BaecherOptions.Shape.Rotation.Distribution != DipsAPI.ShapeDistribution.Constant)
        {
            // Rotation mean 180 with bounds 90 and 270 gives relative minimum and maximum of 90
            // each.
            RotationMinimumInternal = rotMean - set.BaecherOptions.Shape.Rotation.MinimumDeg;
            RotationMaximumInternal = set.BaecherOptions.Shape.Rotation.MaximumDeg - rotMean;
        }
        else
        {
            RotationMinimumInternal = null;
            RotationMaximumInternal = null;
        }

        SelectedSizeDistributionIndexInternal = (int)set.BaecherOptions.Size.Distribution;
        // Mean is an absolute length; min/max are stored as offsets below and above the mean.
        double sizeMean = set.BaecherOptions.Size.Mean;
        SizeMean.Meters = sizeMean;
        if (set.BaecherOptions.Size.Distribution != DipsAPI.SizeDistribution.Constant)
        {
            // Size bounds get the same conversion: mean 5 with minimum 3 and maximum 9 stores
            // offsets 2 and 4.
            SizeMinimum.Meters = sizeMean - set.BaecherOptions.Size.Minimum;
            SizeMaximum.Meters = set.BaecherOptions.Size.Maximum - sizeMean;
        }
        else
        {
            SizeMinimum.Meters = null;
            SizeMaximum.Meters = null;
        }
        SizeStandardDeviation.Meters = set.BaecherOptions.Size.StandardDeviation;

        // Rebuilds scanlines only after the data source fields are set, so the scanlines match the
        // template's source; the stored intervals are then added to the rebuilt list.
        _updateScanlineVMsFromFilterOrSets(_project);
        foreach (DFNBorehole borehole in set.BaecherOptions.DataSource.Boreholes)
        {
            // Boreholes whose names match no current scanline are skipped, and their intervals are
            // not loaded.
            DFNScanlineVM scanline = ScanlineVMs.FirstOrDefault(x => x.Name == borehole.Name);
            if (scanline != null)
            {
                for (int iIntervals = 0; iIntervals < borehole.Intervals.Count; iIntervals++)
                {
                    DFNBoreholeInterval interval = borehole.Intervals[iIntervals];
                    // Zones are named by position, starting at "Zone 1".
                    DFNScanlineIntervalVM intervalVM =
                        new DFNScanlineIntervalVM(scanline, $"Zone {iIntervals + 1}", _undoRedo);
                    intervalVM.DepthStartInternal = interval.DepthStart;
                    intervalVM.DepthEndInternal = interval.DepthEnd;
                    intervalVM.IntersectionCountInternal = interval.ExistingIntersectionCount;
                    // Realized P10 is generated intersections per unit length; 12 intersections
                    // over depths 10 to 16 gives 2.
                    intervalVM.RealizedP10Value = interval.Gen_RealizationIntersectionCount / (interval.DepthEnd - interval.DepthStart);
                    intervalVM.NotifyP10Changed();
                    scanline.Intervals.Add(intervalVM);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes every label and visibility binding that depends on a selected distribution index,
    /// used after any distribution change and after unit changes.
    /// </summary>
    private void NotifyGeometryRowLayoutPropertiesChanged()
    {
        OnPropertyChanged(nameof(OrientationDipRowLabel));
        OnPropertyChanged(nameof(OrientationDipDirectionRowLabel));
        OnPropertyChanged(nameof(OrientationDistributionFieldsVisibility));
        OnPropertyChanged(nameof(OrientationNoiseRowVisibility));
        OnPropertyChanged(nameof(OrientationKRowVisibility));
        OnPropertyChanged(nameof(SizeDistributionExtraRowsVisibility));
        OnPropertyChanged(nameof(SizeStandardDeviationEnabled));
        OnPropertyChanged(nameof(SizeMeanRowLabel));
        OnPropertyChanged(nameof(SizeStandardDeviationRowLabel));
        OnPropertyChanged(nameof(SizeMinimumRowLabel));
        OnPropertyChanged(nameof(SizeMaximumRowLabel));
        OnPropertyChanged(nameof(ElongationMinMaxRowsVisibility));
        OnPropertyChanged(nameof(ElongationMeanRowLabel));
        OnPropertyChanged(nameof(ElongationMinimumRowLabel));
        OnPropertyChanged(nameof(ElongationMaximumRowLabel));
        OnPropertyChanged(nameof(RotationMinMaxRowsVisibility));
        OnPropertyChanged(nameof(RotationMeanRowLabel));
        OnPropertyChanged(nameof(RotationMinimumRowLabel));
        OnPropertyChanged(nameof(RotationMaximumRowLabel));
    }
}
