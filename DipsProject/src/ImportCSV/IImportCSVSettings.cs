using DipsAPI;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// The settings of one page of the CSV import that the shared page logic reads and writes.
    /// </summary>
    public interface IImportCSVSettings
    {
        string delimiter { get; set; }

        List<CSVColumnSetup> columns { get; set; }

        List<CSVColumnSetup> customColumns { get; set; }

        int firstRowWithData { get; set; }

        bool DefaultExtractUnits { get; set; }

        int DefaultHeaderExtractionStartRow { get; set; }
    }

    /// <summary>
    /// How one parameter is read from a CSV file: the column it comes from, whether it is imported,
    /// its type and unit, and the handler that writes it on a row.
    /// </summary>
    public interface ICSVColumnSetup
    {
        string parameterName { get; }

        int assignedColumn1Based { get; }

        string headerWithUnitLabel { get; }

        bool import { get; }

        bool isCustom { get; }

        IColumnHandler colHandler { get; }

        eDataType dataType { get; }

        DataDescriptors.IDataFormatterModel selectedFormat { get; }
    }

    public interface IImportFile
    {
        string fileName { get; }
    }

    public interface IDelimiter
    {
        string Name { get; }

        string Character { get; }
    }
}
