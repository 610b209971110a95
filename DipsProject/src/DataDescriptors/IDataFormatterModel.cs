using CSharpFunctionalExtensions;
using DipsAPI;
using EngineeringUnits;

namespace DipsProject.DataDescriptors;

/// <summary>
/// One format of one data type (a unit for numbers, plain text for text): reads and writes values
/// as text and converts values written in another format of the same type into this one.
/// </summary>
public interface IDataFormatterModel
{
    DataFormatter Formatter { get; }

    string Name { get; }

    IDataTypeModel OwningTypeModel { get; }

    Result<object> Parse(string input);

    object Convert(object from, IDataFormatterModel fromFormatter);

    string UnParse(object o);
}

public interface IDataFormatterModel<T> : IDataFormatterModel
{
    new IDataTypeModel<T> OwningTypeModel { get; }

    new Result<T> Parse(string input);

    T Convert(T from, IDataFormatterModel<T> fromFormatter);

    string UnParse(T o);
}

/// <summary>
/// A numeric format that stands for one engineering unit.
/// </summary>
public interface INumericUnitHavingFormatterModel : IDataFormatterModel<double>
{
    UnitTypebase EngineeringUnit { get; }
}
