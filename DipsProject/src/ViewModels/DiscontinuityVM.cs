/*
 * Wraps one discontinuity record for editing. Fixed fields are copied into backing fields whose
 * setters raise PropertyChanged, and custom columns are reached through dynamic member access.
 * Dynamic gets and sets pass the member name to BindingStyleDynamicObjectCustomDataHelper together
 * with the shared column model and this row's extraData, and dynamic sets raise PropertyChanged
 * with that encoded name. ToModel builds a new DiscontinuityData from the current values and
 * passes on the same extraData instance.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject.DataDescriptors;
using DipsProject.ViewModels;

namespace DipsProject.ViewModels;

/// <summary>
/// A dynamic object, so bindings can read and write custom columns by encoded member names
/// alongside the fixed properties. Each edit is raised, so the data set knows it was edited.
/// </summary>
public class DiscontinuityVM : DynamicObject, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    void Edited(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>
    /// The helper edits this row's custom cells in place, and ToModel passes the same object on, so
    /// custom edits reach the model without copying.
    /// </summary>
    public CustomRowRawData extraData;
    readonly CustomColumnModel ccm;

    private double? _orient1;

    private double? _orient2;

    private double _quantity;

    private double? _x;
    private double? _y;
    private double? _z;

    private double? _distance;
    private double? _persistance;

    public DiscontinuityVM(DiscontinuityData disc, CustomColumnModel ccm)
    {
        _orient1 = disc.Orientation1.Degrees;
        _orient2 = disc.Orientation2.Degrees;
        _quantity = disc.Quantity;

        _distance = disc.Distance;
        _persistance = disc.Persistence;

        _x = disc.Position?.X;
        _y = disc.Position?.Y;
        _z = disc.Position?.Z;

        // This writes back into disc, so the source record and the view model share one non-null
        // row with a dictionary for later custom data access.
        disc.ExtraData ??= new DipsAPI.CustomRowRawData();
        var extraData = disc.ExtraData;
        extraData.RawData ??= new Dictionary<int, string>();

        this.extraData = disc.ExtraData;

        this.ccm = ccm;
    }

    /// <summary>
    /// Starts a blank row: quantity 1, every other fixed value unset and an empty custom data row.
    /// </summary>
    public DiscontinuityVM(CustomColumnModel ccm)
    {
        _orient1 = null;
        _orient2 = null;
        _quantity = 1;

        _distance = null;
        _persistance = null;

        _x = null;
        _y = null;
        _z = null;

        extraData = new CustomRowRawData();
        this.ccm = ccm;
    }

    public double? Orient1 { get => _orient1; set { _orient1 = value; Edited(nameof(Orient1)); } }
    public double? Orient2 { get => _orient2; set { _orient2 = value; Edited(nameof(Orient2)); } }
    public double Quantity { get => _quantity; set { _quantity = value; Edited(nameof(Quantity)); } }
    public double? X { get => _x; set { _x = value; Edited(nameof(X)); } }
    public double? Y { get => _y; set { _y = value; Edited(nameof(Y)); } }
    public double? Z { get => _z; set { _z = value; Edited(nameof(Z)); } }
    public double? Distance { get => _distance; set { _distance = value; Edited(nameof(Distance)); } }
    public double? Persistance { get => _persistance; set { _persistance = value; Edited(nameof(Persistance)); } }

    public DiscontinuityData ToModel()
    {
        // Missing orientations become 0 degrees. Position is built only when all three coordinates
        // are set; for example, X and Y set with Z null gives a null Position.
        return new DiscontinuityData
        {
            Orientation1 = AngleData.FromDegrees((Orient1 ?? default)),
            Orientation2 = AngleData.FromDegrees((Orient2 ?? default)),
            Distance = Distance,
            Persistence = Persistance,
            Quantity = Quantity,
            Position = _x.HasValue && _y.HasValue && _z.HasValue ? new Vector3(_x.Value, _y.Value, _z.Value) : null,
            ExtraData = extraData
        };
    }

    public override bool TryGetMember(GetMemberBinder binder, out object? result)
    {
        // The name must be in the helper's encoded form; any other name makes the helper throw.
        return BindingStyleDynamicObjectCustomDataHelper.TryGetMember(binder.Name, this.ccm, this.extraData, out result);
    }

    public override bool TrySetMember(SetMemberBinder binder, object? value)
    {
        return TrySetMemberByName(binder.Name, value);
    }
    /// <summary>
    /// Sets a custom column value by member name.
    /// </summary>
    /// <param name="memberName">The hex-encoded member name</param>
    /// <param name="value">The value to set</param>
    /// <returns>True if the value was set successfully</returns>
    public bool TrySetMemberByName(string memberName, object? value)
    {
        // Listeners receive the hex-encoded member name, not the column's readable name.
        if (!BindingStyleDynamicObjectCustomDataHelper.TrySetMember(memberName, this.ccm, this.extraData, value)) return false;
        Edited(memberName);
        return true;
    }
}
