namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Filterable Data
    /// </summary>
    public class FilterableData : IFilterableData
    {
        /// <summary> Represents Filterable Row Data of a form (typically coordinate column form) </summary>
        /// <param name="caption">Title of the data</param>
        /// <param name="fieldName">Unique field name of the data</param>
        public FilterableData(string caption, string fieldName)
        {
            // Neither value is checked, so callers that rely on FieldName being unique must ensure
            // it themselves.
            Caption = caption;
            FieldName = fieldName;
        }

        /// <summary> Gets the row data title </summary>
        public string Caption { get; }

        /// <summary> Gets the unique field name of the row data </summary>
        public string FieldName { get; }
    }
}
