/*
 * Supports a multi-page wizard that edits scanline intervals and their fracture intensity values.
 * An integer page index picks the data template. Scanline view models take their length and start
 * depth from their poles and own an ordered list of interval view models. Each interval clamps
 * depth edits against its neighbours and routes them through undo/redo commands that recompute the
 * intersection count, P10 and every P32 estimate on the scanline. Depths and intensities are
 * stored in meters or per meter and converted to the project length unit when shown. The
 * inverse-length and nullable length wrappers update their unit when a UnitsChangedMessage is
 * received.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DevExpress.Mvvm.Native;
using DipsAPI.CoreTypes;
using DipsComputeFlow.Data;
using DipsProject.ViewModels.EntityViewModels;
using DipsProject.Validators;
using EngineeringUnits;
using EngineeringUnits.Units;
using FluentValidation;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels.BaecherDFNWizard;

public sealed class DFNWizardPhaseTemplateSelector : DataTemplateSelector
{
    public DataTemplate RegionTemplate { get; set; }
    public DataTemplate SetsTemplate { get; set; }
    public DataTemplate GeometryTemplate { get; set; }
    public DataTemplate PreviewTemplate { get; set; }

    /// <summary>
    /// Only a boxed int from 0 to 3 selects a specific template; non-int items and out-of-range
    /// numbers fall back to RegionTemplate.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
    {
        if (item is not int phase)
            return RegionTemplate;

        return phase switch
        {
            0 => RegionTemplate,
            1 => SetsTemplate,
            2 => GeometryTemplate,
            3 => PreviewTemplate,
            _ => RegionTemplate
        };
    }
}

public static class DfnSiLength
{
    /// <summary>
    /// Convert an SI length value (meters) into the project's default length unit.
    /// </summary>
    public static double ToProject( double siMeters, IProvideDipsUnits units )
    {
        // Wraps the meter value in a BaseUnit tagged with the SI length unit, then converts it
        // with As to the project unit taken from units.length.
        return new BaseUnit( siMeters, DipsEngine.GetSIFromUnitTypebase( typeof( LengthUnit ) ) )
            .As( units.length );
    }

    /// <summary>
    /// Convert a value in the project's default length unit into SI meters.
    /// </summary>
    public static double ToSi( double projectLength, IProvideDipsUnits units )
    {
        return new BaseUnit( projectLength, units.length )
            .As( DipsEngine.GetSIFromUnitTypebase( typeof( LengthUnit ) ) );
    }

    /// <summary>
    /// Multiplies a per-meter value by the number of meters in one project unit. With millimeters,
    /// ToSi(1) gives 0.001, so 2 per meter becomes 0.002 per millimeter.
    /// </summary>
    public static double InverseToProject( double siPerMeter, IProvideDipsUnits units )
    {
        return siPerMeter * ToSi(1, units);
    }
}

public class DFNScanlineVM : ObservableObject
{
    /// <summary>
    /// Exposed again as Intervals; its CollectionChanged event drives the HasIntervals and
    /// IntervalCountDisplay notifications.
    /// </summary>
    public readonly ObservableCollection<DFNScanlineIntervalVM> IntervalsInternal = [];

    private readonly DipsUnitsVM _unitsVm;

    public DFNScanlineVM(string name, List<PoleWithExtraData>? poles, DipsUnitsVM unitsVm )
    {
        Name = name;
        var polesList = poles ?? [];
        Poles = polesList.ToObservableCollection();
        _unitsVm = unitsVm;
        // Length and DepthExtentStart are computed once from the poles at construction and are
        // get-only, so later edits to Poles do not change them.
        var (meters, startStart) = DFNTemplateEx.ComputeLengthAndDepthStartFromPoles( polesList );

        Length = meters;
        DepthExtentStart = startStart;

        IntervalsInternal.CollectionChanged += _intervalsOnCollectionChanged;
    }

    private void _intervalsOnCollectionChanged( object? sender, NotifyCollectionChangedEventArgs e )
    {
        OnPropertyChanged( nameof( HasIntervals ) );
        OnPropertyChanged( nameof( IntervalCountDisplay ) );
    }

    public string Name { get; }
    public double Length { get; }

    public double DepthExtentStart { get; }
    /// <summary>
    /// End of the depth range the intervals are clamped to; it is in meters like DepthExtentStart
    /// and Length.
    /// </summary>
    public double DepthExtentEnd => DepthExtentStart + Length;
    public ObservableCollection<PoleWithExtraData> Poles { get; }
    public ObservableCollection<DFNScanlineIntervalVM> Intervals => IntervalsInternal;

    /// <summary>
    /// Length is kept in meters and converted to the project unit on every read, shown with two
    /// decimals.
    /// </summary>
    public string LengthDisplay => $"{DfnSiLength.ToProject(Length, _unitsVm):F2}";

    internal DipsUnitsVM UnitsVm => _unitsVm;

    /// <summary>
    /// Interval depth displays use the same unit, so they are refreshed along with LengthDisplay
    /// when the unit changes.
    /// </summary>
    internal void NotifyLengthDisplayChanged()
    {
        OnPropertyChanged( nameof( LengthDisplay ) );
        foreach (var interval in Intervals)
            interval.NotifyDepthDisplayChanged();
    }

    public string IntervalCountDisplay => $"{Intervals.Count} intervals";

    public bool HasIntervals => Intervals.Count > 0;

    /// <summary>
    /// Supplies the minimum bias angle in degrees; RecalculateP32Estimate converts it to radians.
    /// </summary>
    public Func<double>? GetP32MinBiasAngle { get; set; }

    internal void RefreshAllIntervalP32Estimates()
    {
        // If the owner has not set the delegate, the P32 estimates are left as they are.
        var minBias = GetP32MinBiasAngle?.Invoke();
        if (minBias is null)
            return;

        foreach (var interval in Intervals)
            interval.RecalculateP32Estimate(minBias.Value);
    }

    /// <summary>
    /// Rebuilds the scanline from a copy of the pole list and binds each new interval to the given
    /// undo manager. Internal fields are assigned directly, so no clamping or undo command runs.
    /// The copy has no GetP32MinBiasAngle delegate, and its P32Value starts at 0.
    /// </summary>
    public DFNScanlineVM Copy(DFNBaecherWizardVM.MyUndoRedoManager myUndoRedo)
    {
        var ret = new DFNScanlineVM(Name, Poles.ToList(), _unitsVm);
        foreach (var interval in Intervals)
        {
            var intervalCopy = new DFNScanlineIntervalVM( ret, interval.Name, myUndoRedo )
            {
                DepthStartInternal = interval.DepthStartInternal,
                DepthEndInternal = interval.DepthEndInternal,
                IntersectionCountInternal = interval.IntersectionCountInternal,
                RealizedP10Value = interval.RealizedP10Value
            };
            // The object initializer sets fields without notifications, so this pushes the copied
            // count and depths into P10VM.
            intervalCopy.NotifyP10Changed();
            ret.Intervals.Add( intervalCopy );
        }

        return ret;
    }
}

public class DFNScanlineIntervalVM : ObservableObject
{
    /// <summary>
    /// Depths are in meters. These fields are public so that copying and clamping can read and
    /// write them without going through undo/redo.
    /// </summary>
    public double DepthStartInternal = 0;
    public double DepthEndInternal = 0;
    public int IntersectionCountInternal = 0;
    private double _p32ValueInternal = 0;
    /// <summary>
    /// Set by WireEstimateRefresh and invoked after every depth change or undo.
    /// </summary>
    private Action? _onDepthChangedRefreshDialogEstimate;
    private double _realizedP10Value;

    private DFNScanlineVM _parentScanline;

    private DFNBaecherWizardVM.MyUndoRedoManager _undoRedo;


    /// <summary>
    /// Keeps the start between the previous interval's end, or DepthExtentStart for the first
    /// interval, and this interval's end minus 0.1. With a previous end of 2.0 and an own end of
    /// 5.0, a request of 1.0 becomes 2.0 and 4.95 becomes 4.9. If the lower bound exceeds the upper
    /// bound, the outer Math.Max returns the lower bound.
    /// </summary>
    public static bool LimitDepthStart( DFNScanlineVM scanline, int intervalIndex, double startValue, out double newValue )
    {
        newValue = 0;
        // IndexOf returns -1 for an interval that is not in the list, and that case is rejected
        // here.
        if (intervalIndex < 0 || intervalIndex >= scanline.Intervals.Count)
            return false;

        var minStart = scanline.DepthExtentStart;
        var maxStart = scanline.Intervals[intervalIndex].DepthEndInternal - 0.1;
        if (intervalIndex > 0)
            minStart = scanline.Intervals[intervalIndex - 1].DepthEndInternal;
        newValue = Math.Max( Math.Min( startValue, maxStart ), minStart );
        return true;
    }

    /// <summary>
    /// Mirrors LimitDepthStart. The end stays between this start plus 0.1 and the next interval's
    /// start, or DepthExtentEnd for the last interval. With a start of 1.0 and a next start of 3.0,
    /// a request of 3.5 becomes 3.0.
    /// </summary>
    public static bool LimitDepthEnd( DFNScanlineVM scanline, int intervalIndex, double endValue, out double newValue )
    {
        newValue = 0;
        if (intervalIndex < 0 || intervalIndex >= scanline.Intervals.Count)
            return false;

        var minEnd = scanline.Intervals[intervalIndex].DepthStartInternal + 0.1;
        var maxEnd = scanline.DepthExtentEnd;
        if (intervalIndex < scanline.Intervals.Count - 1)
            maxEnd = scanline.Intervals[intervalIndex + 1].DepthStartInternal;

        newValue = Math.Max( Math.Min( endValue, maxEnd ), minEnd );
        return true;
    }

    public string Name { get; set; }

    public double DepthStartUndoRedo
    {
        get => DepthStartInternal;
        set
        {
            // The clamp bounds depend on the interval's position among its siblings, so the index
            // is looked up on each set.
            var index = _parentScanline.Intervals.IndexOf( this );
            if (!LimitDepthStart( _parentScanline, index, value, out var newValue ))
                return;
            // The value before the clamped change is captured so the undo delegate can restore it.
            var prev = DepthStartInternal;

            // The first delegate applies the clamped value and the second restores prev. Both
            // recompute the count from the poles, then refresh P10, the displays and the P32
            // estimates.
            _undoRedo.Command( "Change Depth Start", () =>
            {
                SetProperty( ref DepthStartInternal, newValue, nameof(DepthStartUndoRedo) );
                // A depth change overwrites any manually entered intersection count. Only the last
                // interval in the list passes true for including its end depth.
                IntersectionCountInternal = DFNTemplateEx.CalculateIntersectionCountForInterval( _parentScanline.Poles, DepthStartInternal,
                    DepthEndInternal, IncludeDepthEndForCounts );
                NotifyP10Changed();
                OnPropertyChanged( nameof(DepthStartDisplay) );
                OnPropertyChanged( nameof(DepthEndDisplay) );
                _maybeRecalculateP32();
            }, () =>
            {
                SetProperty( ref DepthStartInternal, prev, nameof(DepthStartUndoRedo) );
                IntersectionCountInternal = DFNTemplateEx.CalculateIntersectionCountForInterval( _parentScanline.Poles, DepthStartInternal,
                    DepthEndInternal, IncludeDepthEndForCounts );
                NotifyP10Changed();
                OnPropertyChanged( nameof(DepthStartDisplay) );
                OnPropertyChanged( nameof(DepthEndDisplay) );
                _maybeRecalculateP32();
            } );
        }
    }

    public double DepthEndUndoRedo
    {
        get => DepthEndInternal;
        set
        {
            var index = _parentScanline.Intervals.IndexOf( this );
            if (!LimitDepthEnd( _parentScanline, index, value, out var newValue ))
                return;
            var prev = DepthEndInternal;

            _undoRedo.Command( "Change Depth End", () =>
            {
                // Same sequence as the start setter, with the clamped end value.
                SetProperty( ref DepthEndInternal, newValue, nameof(DepthEndUndoRedo) );
                IntersectionCountInternal = DFNTemplateEx.CalculateIntersectionCountForInterval( _parentScanline.Poles, DepthStartInternal,
                    DepthEndInternal, IncludeDepthEndForCounts );
                NotifyP10Changed();
                OnPropertyChanged( nameof(DepthStartDisplay) );
                OnPropertyChanged( nameof(DepthEndDisplay) );
                _maybeRecalculateP32();
            }, () =>
            {
                SetProperty( ref DepthEndInternal, prev, nameof(DepthEndUndoRedo) );
                IntersectionCountInternal = DFNTemplateEx.CalculateIntersectionCountForInterval( _parentScanline.Poles, DepthStartInternal,
                    DepthEndInternal, IncludeDepthEndForCounts );
                NotifyP10Changed();
                OnPropertyChanged( nameof(DepthStartDisplay) );
                OnPropertyChanged( nameof(DepthEndDisplay) );
                _maybeRecalculateP32();
            } );
        }
    }

    /// <summary>
    /// Depth start in project length units.
    /// </summary>
    public double DepthStartDisplay
    {
        get => DfnSiLength.ToProject(DepthStartInternal, _parentScanline.UnitsVm);
        set
        {
            // Values entered in project units are converted to meters and routed through the
            // undo/redo setter, so clamping and undo also apply to them.
            var si = DfnSiLength.ToSi(value, _parentScanline.UnitsVm);
            DepthStartUndoRedo = si;
        }
    }

    public double DepthEndDisplay
    {
        get => DfnSiLength.ToProject(DepthEndInternal, _parentScanline.UnitsVm);
        set
        {
            var si = DfnSiLength.ToSi(value, _parentScanline.UnitsVm);
            DepthEndUndoRedo = si;
        }
    }

    /// <summary>
    /// Raise change notifications for the depth values in project length units.
    /// </summary>
    internal void NotifyDepthDisplayChanged()
    {
        OnPropertyChanged( nameof(DepthStartDisplay) );
        OnPropertyChanged( nameof(DepthEndDisplay) );
    }

    /// <summary>
    /// A manual count is not clamped or checked against the poles. It lasts until the next depth
    /// change or undo, which recomputes it.
    /// </summary>
    public int IntersectionCountUndoRedo
    {
        get => IntersectionCountInternal;
        set
        {
            var prev = IntersectionCountInternal;

            _undoRedo.Command( "Change Intersection Count", () =>
            {
                SetProperty( ref IntersectionCountInternal, value );
                NotifyP10Changed();
            }, () =>
            {
                SetProperty( ref IntersectionCountInternal, prev );
                NotifyP10Changed();
            } );
        }
    }


    /// <summary>
    /// Intersections per meter of interval. For example, 6 intersections between 2.0 and 5.0 give
    /// 2. Equal depths divide by zero and give Infinity, or NaN when the count is also 0.
    /// </summary>
    public double P10Value => IntersectionCountInternal / Math.Abs( DepthEndInternal - DepthStartInternal );

    /// <summary>
    /// P10 display as an inverse length. Carries validator configuration; the actual value
    /// comes from <see cref="P10Value"/>.
    /// </summary>
    public InverseLengthValueVM P10VM { get; private set; }

    /// <summary>
    /// Realized P10 display. Carries validator configuration; the value backs onto
    /// <see cref="RealizedP10Value"/>.
    /// </summary>
    public InverseLengthValueVM RealizedP10VM { get; private set; }

    internal void NotifyP10Changed()
    {
        OnPropertyChanged( nameof(IntersectionCountUndoRedo) );
        OnPropertyChanged( nameof(P10Value) );
        var m = P10Value;
        // NaN and Infinity from a zero-length interval are shown as 0 rather than passed to the
        // value editor.
        P10VM.Meters = double.IsNaN( m ) || double.IsInfinity( m ) ? 0d : m;
    }

    /// <summary>
    /// P32 estimate computed from this scanline/interval data.
    /// </summary>
    public double P32Value => _p32ValueInternal;

    internal void RecalculateP32Estimate( double minBiasAngle )
    {
        // Only the last interval passes true as the last-interval flag. An interval that is not in
        // the list gets index -1 and passes false.
        var index = _parentScanline.Intervals.IndexOf( this );
        var isLastInterval = index >= 0 && index == _parentScanline.Intervals.Count - 1;
        // The degrees-to-radians factor turns 30 degrees into about 0.5236.
        var p32 = DFNTemplateEx.CalculateP32ChilisEstimate( _parentScanline.Poles, DepthStartInternal, DepthEndInternal, isLastInterval,
            minBiasAngle * (Math.PI / 180.0) );
        // SetProperty raises P32Value only when the estimate actually changes.
        SetProperty( ref _p32ValueInternal, p32, nameof( P32Value ) );
    }

    public void WireEstimateRefresh( Action refresh )
    {
        _onDepthChangedRefreshDialogEstimate = refresh;
    }

    /// <summary>
    /// Moving one boundary changes the geometry used by every interval, so all estimates on the
    /// scanline are refreshed before the dialog callback runs.
    /// </summary>
    private void _maybeRecalculateP32()
    {
        _parentScanline.RefreshAllIntervalP32Estimates();
        _onDepthChangedRefreshDialogEstimate?.Invoke();
    }
    
    /// <summary>
    /// Realized P10 (meters⁻¹); backs the dialog's editable Realized P10 column.
    /// </summary>
    public double RealizedP10Value
    {
        get => _realizedP10Value;
        set
        {
            // RealizedP10VM is updated only when the stored value actually changes.
            if (SetProperty( ref _realizedP10Value, value ))
                RealizedP10VM.Meters = value;
        }
    }

    internal DFNScanlineVM ParentScanline => _parentScanline;


    /// <summary>
    /// True only for the last interval. An interval that is not in the list gets -1, which matches
    /// only when the list is empty.
    /// </summary>
    private bool IncludeDepthEndForCounts => _parentScanline.Intervals.IndexOf( this ) == _parentScanline.Intervals.Count - 1;

    public DFNScanlineIntervalVM( DFNScanlineVM parentScanline, string name, DFNBaecherWizardVM.MyUndoRedoManager undoRedo )
    {
        _parentScanline = parentScanline;
        Name = name;
        _undoRedo = undoRedo;
        // Both wrappers start at 0 in the parent's current length unit and use the same
        // greater-than-zero validator.
        var dipsLengthUnit = _parentScanline.UnitsVm.length;
        P10VM = new InverseLengthValueVM( "P10", 0d, dipsLengthUnit, LengthGreaterThanZeroValidator.Instance );
        RealizedP10VM = new InverseLengthValueVM( "Realized P10", 0d, dipsLengthUnit, LengthGreaterThanZeroValidator.Instance );
    }
}

public class InverseLengthValueVM : ObservableValidator, IGetRulesForMember
{
    private LengthUnit _dipsLengthUnit;

    /// <summary>
    /// Stored per meter; null means no value is set.
    /// </summary>
    private double? _meters;

    private readonly string _label;

    private readonly AbstractValidator<LengthData> _validator;

    public InverseLengthValueVM( string label, double? meters, LengthUnit dipsLengthUnit, AbstractValidator<LengthData> validator )
    {
        _label = label;
        _meters = meters;
        _dipsLengthUnit = dipsLengthUnit;
        _validator = validator;
        // On a units change, only the display unit changes. Meters stays the same, and Value,
        // Label and UnitString are re-read.
        WeakReferenceMessenger.Default.Register<UnitsChangedMessage>( this, ( _, m ) =>
        {
            _dipsLengthUnit = m.pdu.length;
            OnPropertyChanged( nameof(Value) );
            OnPropertyChanged( nameof(Label) );
            OnPropertyChanged( nameof(UnitString) );
        } );
    }

    public IEnumerable<FluentValidation.IValidationRule> GetRulesForProperty( string propertyName )
    {
        // The propertyName argument is ignored; the rules always come from the validator's
        // "Length" member.
        var descriptor = _validator.CreateDescriptor();

        return descriptor.GetRulesForMember( "Length" );
    }

    /// <summary>
    /// Meters in one current unit, for example 0.001 for millimeters.
    /// </summary>
    private double MetersPerCurrent => new Length(1, _dipsLengthUnit).As( LengthUnit.Meter );

    public bool IsSet => _meters.HasValue;

    public double? Meters
    {
        get => _meters;
        set
        {
            // An equal value returns early, so no change notifications are raised.
            if (_meters == value)
                return;
            _meters = value;
            OnPropertyChanged( nameof(Value) );
            OnPropertyChanged( nameof(Meters) );
            OnPropertyChanged( nameof(IsSet) );
        }
    }

    public double? Value
    {
        get
        {
            if (!_meters.HasValue)
                return null;
            // Converts per meter to per current unit, so 2 per meter becomes 0.002 per millimeter.
            return _meters.Value * MetersPerCurrent;
        }
        set
        {
            // Divides by the same factor to go back to per meter; null clears the value.
            double? newMeters = value is null ? null : value.Value / MetersPerCurrent;
            if (_meters == newMeters)
                return;
            _meters = newMeters;
            OnPropertyChanged( nameof(Value) );
            OnPropertyChanged( nameof(Meters) );
            OnPropertyChanged( nameof(IsSet) );
        }
    }

    /// <summary>
    /// Inverse-length unit string for the nested value editor (e.g. "mm⁻¹").
    /// </summary>
    public string UnitString => $"{_dipsLengthUnit.Unit}⁻¹";

    /// <summary>
    /// Column header (e.g. "P10 (mm⁻¹)").
    /// </summary>
    public string Label => _label + " (" + UnitString + ")";
}

public class NullableLengthValueVM : ObservableObject
{
    private readonly LengthValueVM _inner;
    /// <summary>
    /// The project unit that the inner value is expressed in; Meters converts through it.
    /// </summary>
    private LengthUnit _dipsLengthUnit;
    private bool _isSet;

    public NullableLengthValueVM( string label, double? meters, LengthUnit dipsLengthUnit, AbstractValidator<LengthData>? lengthValidator = null )
    {
        _dipsLengthUnit = dipsLengthUnit;
        // The inner view model always holds a number, 0 when no meters were given. Without a
        // validator argument, the greater-than-zero validator is used.
        _inner = new LengthValueVM(label, new Length(meters ?? 0, LengthUnit.Meter), dipsLengthUnit,
            lengthValidator ?? LengthGreaterThanZeroValidator.Instance);
        _isSet = meters.HasValue;
        // On a units change, only the tracked unit changes; the inner number is not rescaled here.
        WeakReferenceMessenger.Default.Register<UnitsChangedMessage>( this, ( _, m ) =>
        {
            _dipsLengthUnit = m.pdu.length;
            OnPropertyChanged( nameof(Value) );
            OnPropertyChanged( nameof(Label) );
        } );
    }

    public LengthValueVM Inner => _inner;

    public bool IsSet => _isSet;

    public string Label => _inner.Label;

    public double? Value
    {
        // Value is the inner number in the project unit, or null when the flag is cleared.
        get => _isSet ? _inner.Value : null;
        set
        {
            if (value.HasValue)
            {
                _inner.Value = value.Value;
                _isSet = true;
            }
            else
            {
                // Clearing only drops the flag, and the inner view model keeps its last number.
                _isSet = false;
            }

            OnPropertyChanged( nameof(Value) );
            OnPropertyChanged( nameof(Meters) );
            OnPropertyChanged( nameof(IsSet) );
        }
    }

    public double? Meters
    {
        // Reads the inner number as the project unit and converts it to meters, so 1500
        // millimeters gives 1.5.
        get => _isSet
            ? new Length( _inner.Value, _dipsLengthUnit ).As( LengthUnit.Meter )
            : null;
        set
        {
            if (value.HasValue)
            {
                // Converts meters into the project unit before storing, so 1.5 meters becomes 1500
                // when the unit is millimeters.
                _inner.Value = new Length( value.Value, LengthUnit.Meter ).As( _dipsLengthUnit );
                _isSet = true;
            }
            else
            {
                _isSet = false;
            }

            OnPropertyChanged( nameof(Value) );
            OnPropertyChanged( nameof(Meters) );
            OnPropertyChanged( nameof(IsSet) );
        }
    }
}
