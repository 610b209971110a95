using DipsAPI;
using DipsComputeFlow.Data;

namespace DipsProject;

/// <summary>
/// One column of the processed data: its field name, its data format and header, and the value it
/// takes for a pole.
/// </summary>
public interface IColumnVM
{
    string FieldName { get; }

    FullDataFormat UnitType { get; }

    string Header { get; }

    string HeaderNoUnit { get; }

    object GetDataFromPole(PoleWithExtraData pwed);
}

public interface IColumnVM<T> : IColumnVM
{
    new T GetDataFromPole(PoleWithExtraData pwed);
}

/// <summary>
/// What a column header shows.
/// </summary>
public interface IColumnHeaderVM
{
    string Header { get; }
}
