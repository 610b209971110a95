/*
 * Defines the serializable settings used to import traverse, survey and discontinuity data from
 * delimited text. Each data kind has its own delimiter, first data row and column mappings,
 * gathered together in ImportCSVTemplate, alongside the separate wizard settings.
 */
using ProtoBuf;

namespace DipsAPI
{
    [ProtoContract()]
    public class ImportCSVWizardSettings 
    { 
        [ProtoMember(1)] public bool IsImportNew { get; set; }
        [ProtoMember(2)] public eOrientationDataType TraverseType { get; set; }
    };

    /// <summary>
    /// Not a ProtoContract, but CSVColumnSetup stores it at tag 3 by its numeric value, counted
    /// from Integer as 0 to Angle as 11; inserting or reordering members shifts those numbers and
    /// changes the meaning of saved templates.
    /// </summary>
    public enum eDataType
    {
        Integer,
        Double,
        String,
        Text,
        UnitlessNumeric,
        Ratio,
        Length,
        Area,
        Volume,
        Force,
        Pressure,
        Angle
    }



    /// <summary>
    /// Holds one settings object for each of the three data kinds side by side, plus a TraverseType
    /// of the same enum type as in ImportCSVWizardSettings.
    /// </summary>
    [ProtoContract()]
    public class ImportCSVTemplate
    {
        [ProtoMember(1)] public eOrientationDataType TraverseType { get; set; }
        [ProtoMember(2)] public ImportCSVTraverseDataSettings TraverseSettings { get; set; }
        [ProtoMember(3)] public ImportCSVSurveyDataSettings SurveySettings { get; set; }
        [ProtoMember(4)] public ImportCSVDiscontinuitiesDataSettings DiscontinuitiesSettings { get; set; }
    }

    [ProtoContract()]
    public class CSVColumnSetup
    {
        [ProtoMember(1)] public string ParameterName { get; set; }
        [ProtoMember(2)] public int AssignedColumn1Based { get; set; }
        [ProtoMember(3)] public eDataType DataType { get; set; }
        [ProtoMember(4)] public bool IsRequired { get; set; }
        [ProtoMember(5)] public bool Import { get; set; }
        /// <summary>
        /// Unit is nullable and may be absent for a column.
        /// </summary>
        [ProtoMember(6)] public string? Unit { get; set; }
    }

    /// <summary>
    /// Tags 1 to 6 carry the same members in all three import settings classes. From tag 7 on they
    /// differ: tag 7 is an eOrientationConvention here and in the discontinuities settings, but a
    /// string in the survey settings.
    /// </summary>
    [ProtoContract()]
    public class ImportCSVTraverseDataSettings
    {
        [ProtoMember(1)] public string Delimiter { get; set; }
        /// <summary>
        /// Stored as a plain int; nothing here says whether rows count from 0 or 1, or checks the
        /// value.
        /// </summary>
        [ProtoMember(2)] public int FirstRowWithData { get; set; }
        [ProtoMember(3)] public List<CSVColumnSetup> Columns { get; set; }
        [ProtoMember(4)] public List<CSVColumnSetup> CustomColumns { get; set; }
        [ProtoMember(5)] public bool DefaultExtractUnits { get; set; }
        [ProtoMember(6)] public int DefaultHeaderExtractionStartRow { get; set; }
        [ProtoMember(7)] public eOrientationConvention SelectedTraverseFormat { get; set; }
        [ProtoMember(8)] public bool IncludeXYZ { get; set; }
        [ProtoMember(9)] public bool IncludeComments { get; set; }
        [ProtoMember(10)] public bool IncludeDeclination { get; set; }
    }

    [ProtoContract()]
    public class ImportCSVSurveyDataSettings
    {
        [ProtoMember(1)] public string Delimiter { get; set; }
        [ProtoMember(2)] public int FirstRowWithData { get; set; }
        [ProtoMember(3)] public List<CSVColumnSetup> Columns { get; set; }
        [ProtoMember(4)] public List<CSVColumnSetup> CustomColumns { get; set; }
        [ProtoMember(5)] public bool DefaultExtractUnits { get; set; }
        [ProtoMember(6)] public int DefaultHeaderExtractionStartRow { get; set; }
        [ProtoMember(7)] public string SelectedDesurveyOptionName { get; set; }
    }

    [ProtoContract()]
    public class ImportCSVDiscontinuitiesDataSettings 
    { 
        [ProtoMember(1)] public string Delimiter { get; set; }
        [ProtoMember(2)] public int FirstRowWithData { get; set; }
        [ProtoMember(3)] public List<CSVColumnSetup> Columns { get; set; }
        [ProtoMember(4)] public List<CSVColumnSetup> CustomColumns { get; set; }
        [ProtoMember(5)] public bool DefaultExtractUnits { get; set; }
        [ProtoMember(6)] public int DefaultHeaderExtractionStartRow { get; set; }
        [ProtoMember(7)] public eOrientationConvention SelectedOrientationConvention { get; set; }
        [ProtoMember(8)] public bool IncludeXYZ { get; set; }
        [ProtoMember(9)] public bool IncludeQuantity { get; set; }
        [ProtoMember(10)] public bool IncludePersistence { get; set; }
    }
}
