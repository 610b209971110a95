using DipsAPI;

namespace DipsProject;

/// <summary>
/// The columns of the processed data, found by descriptor.
/// </summary>
public interface IProvideColumnData
{
    IList<IColumnVM> GetColumns();

    IColumnVM GetColumnFromDescriptor(DataDescriptor descriptor);

    IColumnVM<T> GetColumnFromDescriptor<T>(DataDescriptor descriptor);

    IList<IColumnVM> GetCustomColumns();
}
