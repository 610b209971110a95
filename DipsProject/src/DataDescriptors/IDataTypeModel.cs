using DipsAPI;

namespace DipsProject.DataDescriptors;

/// <summary>
/// A data type of a column (text, length, angle...) with the formats known for it.
/// </summary>
public interface IDataTypeModel
{
    IEnumerable<IDataFormatterModel> KnownDataFormatsForDataType { get; }

    eDataType DataType { get; }

    string Name { get; }

    /// <summary>
    /// The format model that the stored formatter stands for.
    /// </summary>
    IDataFormatterModel FormatModel(DataFormatter model);
}

public interface IDataTypeModel<T> : IDataTypeModel
{
    new IEnumerable<IDataFormatterModel<T>> KnownDataFormatsForDataType { get; }

    new IDataFormatterModel<T> FormatModel(DataFormatter model);
}
