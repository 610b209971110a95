/*
 * Wraps one pole record as a table row. On every read it turns stored radians into degrees rounded
 * to three places, and stored SI lengths into the user's length unit. Distance, persistence and
 * location return null when the record holds no value. ConvertToExpandoObject builds a dynamic row
 * from a column list and keeps this view model inside it under ORIGINAL_ITEM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsData.PoleData;
using EngineeringUnits;
using EngineeringUnits.Units;

namespace DipsProject.ViewModels;

public class PoleDataVM : IPlanarInfo
{
    /// <summary>
    /// Supplies the user's length unit. Its length is read by every length getter on each call.
    /// </summary>
    private IProvideDipsUnits dipsUnits {  get; }
    public PoleDataVM(IProvideDipsUnits dipsUnits, PoleWithExtraData pole)
    {
        this.PlanarInfo = pole;
        this.dipsUnits = dipsUnits;
    }
    /// <summary>
    /// The as-cast yields null both when there is no set and when the set is not a Set.
    /// </summary>
    public Set? SetAssociation => this.PlanarInfo.Set as Set;

    public static int numDecimals => 3;
    /// <summary>
    /// Rounds to numDecimals (3) places; for example, 12.34567 becomes 12.346.
    /// </summary>
    public static double GetRounded(double val)
    {
        return Math.Round(val, PoleDataVM.numDecimals);
    }
    /// <summary>
    /// Same conversion as GetRoundedAngleFromRad, but without rounding.
    /// </summary>
    public static double GetAngleFromRad(double val)
    {
        EngineeringUnits.Angle a = new EngineeringUnits.Angle(val, EngineeringUnits.Units.AngleUnit.Radian);
        return a.As(EngineeringUnits.Units.AngleUnit.Degree);
    }
    /// <summary>
    /// Example: 0.5 rad gives 28.6478897… degrees, which is returned as 28.648.
    /// </summary>
    public static double GetRoundedAngleFromRad(double val)
    {
        EngineeringUnits.Angle a = new EngineeringUnits.Angle(val, EngineeringUnits.Units.AngleUnit.Radian);
        double angleInDegrees = a.As(EngineeringUnits.Units.AngleUnit.Degree);
        return Math.Round(angleInDegrees, PoleDataVM.numDecimals);
    }

    public PoleWithExtraData PlanarInfo { get; set; }

    /// <summary>
    /// Nothing is cached. Each angle is recomputed from PlanarInfo on every read, so assigning a
    /// new PlanarInfo changes all values at once.
    /// </summary>
    public double Trend => GetRoundedAngleFromRad(PlanarInfo.GetPoleBearing().Trend);
    public double Plunge => GetRoundedAngleFromRad(PlanarInfo.GetPoleBearing().Plunge);
    public double Dip => GetRoundedAngleFromRad(PlanarInfo.GetDipDipDirectionBearing().Dip);
    public double DipDirection => GetRoundedAngleFromRad(PlanarInfo.GetDipDipDirectionBearing().DipDirection);
    public double StrikeRight => GetRoundedAngleFromRad(PlanarInfo.GetStrikeRightDipBearing().StrikeR);
    public double StrikeLeft => GetRoundedAngleFromRad(PlanarInfo.GetStrikeLeftDipBearing().StrikeL);
    /// <summary>
    /// The stored value is in the SI base length unit and is converted without rounding. For
    /// example, 10 m with feet as the user unit reads as about 32.8084.
    /// </summary>
    public double? Distance { 
        get
        {
            if (PlanarInfo.Distance.TryGetValue(out var distance))
            {
                //now convert to the user unit system
                BaseUnit meterDistance = new BaseUnit(distance, DipsEngine.GetSIFromUnitTypebase(typeof(LengthUnit)));
                double distanceInUserUnits = meterDistance.As(dipsUnits.length);
                return distanceInUserUnits;
            }
            return null;
        }
    }
    public double Weighting => PlanarInfo.Weight;
    /// <summary>
    /// Converted the same way as Distance, and null when absent.
    /// </summary>
    public double? Persistence
    {
        get
        {
            if (PlanarInfo.Persistence.TryGetValue(out var persistence))
            {
                //now convert to the user unit system
                BaseUnit persistenceInMetersUnit = new BaseUnit(persistence, DipsEngine.GetSIFromUnitTypebase(typeof(LengthUnit)));
                double persistenceInUserUnits = persistenceInMetersUnit.As(dipsUnits.length);
                return persistenceInUserUnits;
            }
            return null;
        }
    }

    public double Quantity => PlanarInfo.Quantity;

    /// <summary>
    /// Null when the traverse is missing or is not an ITraverseData.
    /// </summary>
    public string? Traverse => (PlanarInfo.Traverse as DipsData.TraverseData.ITraverseData)?.Name;

    /// <summary>
    /// X, Y and Z each read the same optional location and convert one coordinate, so all three are
    /// null together when there is no location.
    /// </summary>
    public double? X
    {
        get {
            if (PlanarInfo.Location.TryGetValue(out var location))
            {
                double xInMeters = location.X;
                //now convert to the user unit system
                BaseUnit xMeterUnit = new BaseUnit(xInMeters, DipsEngine.GetSIFromUnitTypebase(typeof(LengthUnit)));
                double xInUserUnits = xMeterUnit.As(dipsUnits.length);
                return xInUserUnits;
            }
            return null;
        }
    }
    public double? Y {
        get
        {
            if (PlanarInfo.Location.TryGetValue(out var location))
            {
                double yInMeters = location.Y;
                //now convert to the user unit system
                BaseUnit yMeterUnit = new BaseUnit(yInMeters, DipsEngine.GetSIFromUnitTypebase(typeof(LengthUnit)));
                double yInUserUnits = yMeterUnit.As(dipsUnits.length);
                return yInUserUnits;
            }
            return null;
        }
    }
    public double? Z
    {
        get
        {
            if (PlanarInfo.Location.TryGetValue(out var location))
            {
                double zInMeters = location.Z;
                //now convert to the user unit system
                BaseUnit zMeterUnit = new BaseUnit(zInMeters, DipsEngine.GetSIFromUnitTypebase(typeof(LengthUnit)));
                double zInUserUnits = zMeterUnit.As(dipsUnits.length);
                return zInUserUnits;
            }
            return null;
        }
    }

    /// <summary>
    /// Unlike SetAssociation, this is a direct cast: a null set gives null, but a non-null set that
    /// is not a SetWithID throws InvalidCastException.
    /// </summary>
    public string? Set => ((SetWithID?)PlanarInfo.Set)?.ID;
    

    /// <summary>
    /// Row values come from each column's GetDataFromPole applied to the raw record, not from the
    /// converted properties above.
    /// </summary>
    public static ExpandoObject ConvertToExpandoObject(PoleDataVM item, IList<IColumnVM> columns, IProvideDipsUnits pdu)
    {
        dynamic expObj = new ExpandoObject();
        IDictionary<string, object> expandoDict = expObj;
        foreach (var c in columns)
        {
            // Keyed by FieldName, so a repeated field name overwrites the earlier value.
            expandoDict[c.FieldName] = c.GetDataFromPole(item.PlanarInfo); // Directly bind the column to the underlying property
        }
        // Written after the columns, so a column whose field name equals ORIGINAL_ITEM would be
        // replaced by the view model.
        expandoDict[PoleDataVM.ORIGINAL_ITEM] = item; // Keep the input in the Expando object for referencing later
        return expObj;
    }

    /// <summary>
    /// Key under which ConvertToExpandoObject stores the source view model in each row.
    /// </summary>
    public static string ORIGINAL_ITEM = "OriginalItem";
}
