/*
 * Describes filterable data by a display caption and a field name.
 */
namespace LORRAVIA.CommonCode
{
    public interface IFilterableData
    {
        string Caption { get; }
        string FieldName { get; }
    }
}
