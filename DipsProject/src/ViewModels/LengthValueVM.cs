using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI.CoreTypes;
using EngineeringUnits;
using EngineeringUnits.Units;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels;

/// <summary>
/// Generic LengthValueVM for length properties backed by an <see cref="Length"/> value type.
/// 
/// Unit handling: this VM converts the stored value to the user's length unit
/// via <see cref="Length.As"/> in the getter, and constructs a new <see cref="Length"/>
/// in that unit in the setter.
/// Receives an <see cref="UnitsChangedMessage"/> when the user's unit preferences change and calls <see cref="UpdateUnits"/>
/// to refresh exposed properties accordingly.
/// </summary>
public class LengthValueVM : ObservableValidator, IGetRulesForMember
{
    /// <summary>
    /// This validator supplies the rules exposed for Length through GetRulesForProperty.
    /// </summary>
    private readonly AbstractValidator<LengthData> validator;

    private LengthUnit _dipsLengthUnit;

    // :-) Backing length
    private Length _length;

    private readonly string _label;

    public LengthValueVM(
        string label,
        Length length,
        LengthUnit dipsLengthUnit,
        AbstractValidator<LengthData> validator)
    {
        _label = label;
        _length = length;
        _dipsLengthUnit = dipsLengthUnit;
        this.validator = validator;

        // Register for length unit changes and update conversions accordingly
        WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(this, (r, m) => { UpdateUnits(m); });
    }

    public IEnumerable<IValidationRule> GetRulesForProperty(string propertyName)
    {
        // Every property name gets the rules for LengthData.Length, because this view model
        // exposes only one validated value.
        return validator.CreateDescriptor().GetRulesForMember(nameof(LengthData.Length));
    }

    // :-) Allowing VM to update its context and notify its responsible controls to refresh
    public void UpdateUnits(UnitsChangedMessage m)
    {
        _dipsLengthUnit = m.pdu.length;
        // The stored length stays the same; only its display unit changes, so Value and Label are
        // raised to re-read through the new unit.
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(Label));
    }

    // :-) Get converts current data to accepted data unit
    public double Value
    {
        // The value is converted on every read, so a unit change needs no rewrite of the stored
        // length.
        get => _length.As(_dipsLengthUnit);
        // The input is read as a number in the current display unit and stored as a Length
        // carrying that unit.
        set => SetProperty(_length, new Length(value, _dipsLengthUnit), this, (m, v) => _length = v);
    }

    public string Label => LabelHelper.CreateLabelWithUnit(_label, UnitString);
    public string UnitString => _dipsLengthUnit.Unit.ToString();
}
