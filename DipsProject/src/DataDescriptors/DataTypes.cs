/*
 * Maps Dips API data descriptors to view-model type and formatter models. FullDataType reads the
 * descriptor's data type, looks up the matching model with DataTypes.TypeModelFromType, and asks
 * that model to turn the API formatter into a formatter model. FullDataFormat<T> then narrows that
 * model to a typed one by a cast. DataTypes keeps one shared static instance per type model, each
 * built from a DataFormats list and a dispatch function, and its two private classes serve both
 * the generic and the non-generic interfaces.
 */
using System;
using System.Collections.Generic;

namespace DipsProject.DataDescriptors;

/// <summary>
/// A data type from Dips is actually a combination of a type and a formatter, for example, a double with unit 'm'. The FullDataType concept helps group them together
/// </summary>
public abstract class FullDataType(DipsAPI.FullDataFormat fullDataFormat)
{
    /// <summary>
    /// Kept exactly as passed in; DataName and DataFormat are derived from it once, at
    /// construction.
    /// </summary>
    public readonly DipsAPI.FullDataFormat fullDataFormat = fullDataFormat;

    /// <summary>
    /// Data name of the full descriptor
    /// </summary>
    public string DataName { get; } = fullDataFormat.Descriptor.DataName;

    /// <summary>
    /// The formatter model of the format, useful for reading and writing into a ui for interaction
    /// </summary>
    public IDataFormatterModel DataFormat { get; } = DataTypes.TypeModelFromType(fullDataFormat.Descriptor.DataType).FormatModel(fullDataFormat.Format);
}

/// <summary>
/// T must match the model that TypeModelFromType picks: string for Text or String, double for every
/// other mapped type.
/// </summary>
public class FullDataFormat<T> : FullDataType
{
    public FullDataFormat(DipsAPI.FullDataFormat fullDataFormat) : base(fullDataFormat)
    {
        // base.DataFormat is used because the new property hides the inherited one. The cast runs
        // once and throws InvalidCastException on a mismatch, for example when a Length descriptor
        // is wrapped as FullDataFormat<string>.
        DataFormat = (IDataFormatterModel<T>)base.DataFormat;
    }

    /// <summary>
    /// The formatter model of the format, useful for reading and writing into a ui for interaction
    /// </summary>
    public new IDataFormatterModel<T> DataFormat { get; }
}

public static class DataTypes
{
    /// <summary>
    /// Yields the same nine static instances in a fixed order on each enumeration, so comparing the
    /// results by reference works.
    /// </summary>
    public static IEnumerable<IDataTypeModel> AllDataTypeModels
    {
        get
        {
            yield return TextDataTypeModel;
            yield return UnitlessNumericDataTypeModel;
            yield return RatioDataTypeModel;
            yield return LengthTypeModel;
            yield return AreaTypeModel;
            yield return VolumeTypeModel;
            yield return ForceTypeModel;
            yield return PressureTypeModel;
            yield return AngleTypeModel;
        }
    }

    /// <summary>
    /// Translates a type from the Dips API model to a data type model from the DipsProject view model
    /// </summary>
    public static IDataTypeModel TypeModelFromType(DipsAPI.eDataType dataType)
    {
        // Several API types share one model: Text and String map to the text model, and
        // UnitlessNumeric, Integer and Double all map to the unitless model. Any value not listed
        // makes the switch expression throw.
        return dataType switch
        {
            DipsAPI.eDataType.Text or DipsAPI.eDataType.String => TextDataTypeModel,
            DipsAPI.eDataType.UnitlessNumeric or DipsAPI.eDataType.Integer or DipsAPI.eDataType.Double => UnitlessNumericDataTypeModel,
            DipsAPI.eDataType.Ratio => RatioDataTypeModel,
            DipsAPI.eDataType.Length => LengthTypeModel,
            DipsAPI.eDataType.Area => AreaTypeModel,
            DipsAPI.eDataType.Volume => VolumeTypeModel,
            DipsAPI.eDataType.Force => ForceTypeModel,
            DipsAPI.eDataType.Pressure => PressureTypeModel,
            DipsAPI.eDataType.Angle => AngleTypeModel,
        };
    }

    /// <summary>
    /// Text is the only model built on the generic DataTypeModel; the others are all double-based.
    /// </summary>
    public static readonly IDataTypeModel<string> TextDataTypeModel = new DataTypeModel<string>(DipsAPI.eDataType.Text, "Text", DataFormats.TextFormats, DataFormats.TextFormatFromFormatModel);
    /// <summary>
    /// Because Integer and Double also resolve to this instance, its DataType reports
    /// UnitlessNumeric for them too.
    /// </summary>
    public static readonly IDataTypeModel<double> UnitlessNumericDataTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.UnitlessNumeric, "Unitless", DataFormats.UnitlessFormats, DataFormats.UnitlessFormatFromFormatModel);
    public static readonly IDataTypeModel<double> RatioDataTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Ratio, "Ratio", DataFormats.RatioFormats, DataFormats.RatioFormatFromFormatModel);
    public static readonly IDataTypeModel<double> LengthTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Length, "Length", DataFormats.LengthFormats,DataFormats.LengthFormatFromFormatModel);
    public static readonly IDataTypeModel<double> AreaTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Area, "Area", DataFormats.AreaFormats, DataFormats.AreaFormatFromFormatModel);
    public static readonly IDataTypeModel<double> VolumeTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Volume, "Volume", DataFormats.VolumeFormats, DataFormats.VolumeFormatFromFormatModel);
    public static readonly IDataTypeModel<double> ForceTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Force, "Force", DataFormats.ForceFormats, DataFormats.ForceFormatFromFormatModel);
    public static readonly IDataTypeModel<double> PressureTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Pressure, "Pressure", DataFormats.PressureFormats, DataFormats.PressureFormatFromFormatModel);
    public static readonly IDataTypeModel<double> AngleTypeModel = new UnitHavingNumericDataTypeModel(DipsAPI.eDataType.Angle, "Angle", DataFormats.AngleFormats, DataFormats.AngleFormatFromFormatModel);

    /// <summary>
    /// Double-based model whose FormatModel hands the API formatter to the dispatcher given at
    /// construction; for example, the Length model calls DataFormats.LengthFormatFromFormatModel.
    /// </summary>
    private class UnitHavingNumericDataTypeModel(
        DipsAPI.eDataType dataType,
        string Name,
        IEnumerable<IDataFormatterModel<double>> KnownDataFormatsForDataType,
        Func<DipsAPI.DataFormatter, IDataFormatterModel<double>> formatDispatcher) :
        IDataTypeModel<double>
    {
        public IEnumerable<IDataFormatterModel<double>> KnownDataFormatsForDataType { get; } = KnownDataFormatsForDataType;

        public DipsAPI.eDataType DataType { get; } = dataType;

        public string Name { get; } = Name;

        IEnumerable<IDataFormatterModel<double>> IDataTypeModel<double>.KnownDataFormatsForDataType => KnownDataFormatsForDataType;

        /// <summary>
        /// The typed list satisfies the non-generic member through IEnumerable covariance, without
        /// copying.
        /// </summary>
        IEnumerable<IDataFormatterModel> IDataTypeModel.KnownDataFormatsForDataType => KnownDataFormatsForDataType;

        public IDataFormatterModel<double> FormatModel(DipsAPI.DataFormatter model) => formatDispatcher.Invoke(model);

        IDataFormatterModel<double> IDataTypeModel<double>.FormatModel(DipsAPI.DataFormatter model) => FormatModel(model);

        /// <summary>
        /// FullDataType reaches this non-generic path, and FullDataFormat&lt;T&gt; later casts the
        /// result back to the typed interface.
        /// </summary>
        IDataFormatterModel IDataTypeModel.FormatModel(DipsAPI.DataFormatter model) => FormatModel(model);

        /// <summary>
        /// Returns the display name, so for example the Length model shows as "Length" wherever it
        /// is turned into text.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// Same shape as the double model, but its public members already satisfy
    /// IDataTypeModel&lt;T&gt;, so only the non-generic members are written out explicitly.
    /// </summary>
    private class DataTypeModel<T>(
        DipsAPI.eDataType dataType,
        string Name,
        IEnumerable<IDataFormatterModel<T>> KnownDataFormatsForDataType,
        Func<DipsAPI.DataFormatter, IDataFormatterModel<T>> formatDispatcher) :
        IDataTypeModel<T>
    {
        public IEnumerable<IDataFormatterModel<T>> KnownDataFormatsForDataType { get; } = KnownDataFormatsForDataType;

        public DipsAPI.eDataType DataType { get; } = dataType;

        public string Name { get; } = Name;

        IEnumerable<IDataFormatterModel> IDataTypeModel.KnownDataFormatsForDataType => KnownDataFormatsForDataType;

        public IDataFormatterModel<T> FormatModel(DipsAPI.DataFormatter model) => formatDispatcher.Invoke(model);

        IDataFormatterModel IDataTypeModel.FormatModel(DipsAPI.DataFormatter model) => FormatModel(model);

        public override string ToString() => Name;
    }
}
