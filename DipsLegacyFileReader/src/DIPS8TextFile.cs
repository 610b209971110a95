/*
 * Parses the main-data text of a .dips8 project, from a path or an open stream, into public
 * fields. These cover the version, project settings, kinematic inputs, traverses with collars and
 * surveys, the data grid and filters. LoadFile validates the extension and then runs six section
 * readers in order. Each reader locates its header with the inherited SeekToItem, pulls keyed
 * values with Item, and throws on the first value it cannot get. The version is read first and
 * steers later sections: from 8.022, settings carry XYZ and persistence flags and traverses carry
 * l_oc and l_tv collar blocks, and from 8.014 filters carry an auto-delete flag. Failures surface
 * as one IOException that names the file and wraps the original exception.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DipsLegacyFileReader.Data;


namespace DipsLegacyFileReader;

/// <summary>
/// Fields stay null until their section reader runs. After a failed LoadFile, the sections read
/// before the failure are set and the later ones are not.
/// </summary>
public class DIPS8TextFile : DipsTextFileStreamReader
{
    /// <summary>
    /// Also used by DipsFileReader to route a path to this reader, and both comparisons ignore
    /// case.
    /// </summary>
    public const string DIPS_EXT_DIPS8 = ".dips8";


    public DIPS8TextFile(string filename)
        : base(filename)
    {
        m_filename = filename;
    }

    /// <summary>
    /// For a zip entry. Only the stream is read, and filename, normally the archive's own name,
    /// serves the extension check and messages.
    /// </summary>
    public DIPS8TextFile(Stream stream, string filename)
        : base(stream)
    {
        m_filename = filename;
    }

    string m_filename;

    /// <summary>
    /// Read first. It gates the XYZ and Persistence settings and the l_oc and l_tv collar blocks at
    /// 8.022, and the auto-delete filter flag at 8.014.
    /// </summary>
    public double m_file_version;


    public ProjectSettingsInfo m_project_settings;

    public KinematicInfo m_kinematic;

    public TraverseInfo m_traverses;

    public GridDataInfo m_grid_data;

    public FilterInfo m_filter_info;


    public void LoadFile()
    {
        // For example, "Site.DIPS8" passes, while "site.dips7" is rejected before anything is
        // read.
        if (Path.GetExtension(m_filename).Equals(DIPS_EXT_DIPS8, StringComparison.CurrentCultureIgnoreCase) == false)
        {
            // The finally below does not cover this early throw, so the reader is closed here.
            Close();
            throw new IOException("Could not load file " + m_filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");
        }

        try
        {
            // The version must be parsed before settings, traverses and filters, which all branch
            // on it.
            ReadFileVersion();
            ReadProjectSettings();
            ReadKinematic();
            ReadTraverses();
            ReadGridData();
            ReadFilters();
        }
        catch (Exception e)
        {
            // The original exception is attached as InnerException, and its message is appended
            // after the file name in the new text.
            throw new IOException("Could not load file " + m_filename + ". " + e.Message, e);
        }
        finally
        {
            Close();
        }
    }


    /// <summary>
    /// Both items are required, so a file without the "Dips Data File:" header fails here before
    /// any other section is tried.
    /// </summary>
    protected void ReadFileVersion()
    {
        const string msg = "Could not read file version.";
        if (SeekToItem("Dips Data File:") == false)
            throw new IOException(msg);
        // Stored as a double, so 8.1 counts as newer than 8.022 because 8.100 > 8.022.
        if (Item("version", out m_file_version) == false)
            throw new IOException(msg);
    }

    /// <summary>
    /// Reads flags, units and descriptive text under "project settings:". Every key is required
    /// except the two gated by version.
    /// </summary>
    protected void ReadProjectSettings()
    {
        const string msg = "Could not read project settings.";
        if (SeekToItem("project settings:") == false)
            throw new IOException(msg);

        m_project_settings = new ProjectSettingsInfo();
        if (Item("Quantity", out m_project_settings.QuantityColumnExists) == false)
            throw new IOException(msg);
        if (Item("Distance", out m_project_settings.DistanceColumnExists) == false)
            throw new IOException(msg);
        // From 8.022 the XYZ and Persistence flags are required. For 8.021 both keys are skipped
        // and the two fields keep ProjectSettingsInfo's own initial values.
        if (m_file_version >= 8.022)
        {
            if (Item("XYZ", out m_project_settings.XYZColumnExists) == false)
                throw new IOException(msg);
            if (Item("Persistence", out m_project_settings.PersistenceColumnExists) == false)
                throw new IOException(msg);
        }
        if (Item("Units", out m_project_settings.Units) == false)
            throw new IOException(msg);
        if (Item("Declination", out m_project_settings.Declination) == false)
            throw new IOException(msg);
        if (Item("Min Bias Angle", out m_project_settings.MinimumBiasAngle) == false)
            throw new IOException(msg);
        if (Item("Desurvey method", out m_project_settings.DesurveyMethod) == false)
            throw new IOException(msg);
        if (Item("cbh oc plunge neg is down", out m_project_settings.CBHPlungeNegativeIsDown) == false)
            throw new IOException(msg);
        if (Item("Orientation", out m_project_settings.Orientation) == false)
            throw new IOException(msg);
        if (Item("Convention", out m_project_settings.Convention) == false)
            throw new IOException(msg);
        // Title, analysis, author, company, date and the five comment lines are free-text keys,
        // read one by one.
        if (Item("project title", out m_project_settings.ProjectTitle) == false)
            throw new IOException(msg);
        if (Item("analysis", out m_project_settings.Analysis) == false)
            throw new IOException(msg);
        if (Item("author", out m_project_settings.Author) == false)
            throw new IOException(msg);
        if (Item("company", out m_project_settings.Company) == false)
            throw new IOException(msg);
        if (Item("date created", out m_project_settings.DateCreated) == false)
            throw new IOException(msg);
        if (Item("comments1", out m_project_settings.Comments1) == false)
            throw new IOException(msg);
        if (Item("comments2", out m_project_settings.Comments2) == false)
            throw new IOException(msg);
        if (Item("comments3", out m_project_settings.Comments3) == false)
            throw new IOException(msg);
        if (Item("comments4", out m_project_settings.Comments4) == false)
            throw new IOException(msg);
        if (Item("comments5", out m_project_settings.Comments5) == false)
            throw new IOException(msg);
    }


    protected void ReadKinematic()
    {
        const string msg = "Could not read kinematic.";
        if (SeekToItem("kinematic:") == false)
            throw new IOException(msg);

        m_kinematic = new KinematicInfo();
        if (Item("slope trend", out m_kinematic.SlopeTrend) == false)
            throw new IOException(msg);
        if (Item("slope plunge", out m_kinematic.SlopePlunge) == false)
            throw new IOException(msg);
        if (Item("friction angle", out m_kinematic.FrictionAngle) == false)
            throw new IOException(msg);
        if (Item("lateral limits", out m_kinematic.LateralLimits) == false)
            throw new IOException(msg);
        if (Item("uncorrected dip direction", out m_kinematic.UncorrectedDipDirection) == false)
            throw new IOException(msg);
    }


    /// <summary>
    /// Reads the traverse table and then the collar and survey blocks. Every block is a count item
    /// followed by start and end markers, and all must be present even when the count is 0.
    /// </summary>
    protected void ReadTraverses()
    {
        const string msg = "Could not read traverses.";

        if (SeekToItem("traverses:") == false)
            throw new IOException(msg);

        m_traverses = new TraverseInfo();

        int traverses_num;
        if (Item("num", out traverses_num) == false)
            throw new IOException(msg);

        m_traverses.Traverses = new List<TraverseInfo.TraverseData>(traverses_num);

        if (SeekToItem("items start:") == false)
            throw new IOException(msg);

        for (int i = 0; i < traverses_num; ++i)
        {
            TraverseInfo.TraverseData data = new TraverseInfo.TraverseData();

            // Item keys are 1-based, so the third traverse is read from "3 ID", "3 Type", "3
            // Coord1" and so on.
            string i_str = (i + 1).ToString();
            if (Item(i_str + " ID", out data.TraverseID) == false)
                throw new IOException(msg);

            if (Item(i_str + " Type", out data.TraverseType) == false)
                throw new IOException(msg);

            // LBH_OC and CBH_OC traverses are always alpha-beta and have no Orientation key, while
            // other types must supply it.
            if (data.TraverseType == TraverseInfo.eTraverseType.TRAVERSE_LBH_OC
                || data.TraverseType == TraverseInfo.eTraverseType.TRAVERSE_CBH_OC)
            {
                data.Orientation = ProjectSettingsInfo.eDipsConvention.CONVENTION_ALPHA_BETA;
            }
            else
            {
                if (Item(i_str + " Orientation", out data.Orientation) == false)
                    throw new IOException(msg);
            }

            if (Item(i_str + " Coord1", out data.Coord1) == false)
                throw new IOException(msg);
            if (Item(i_str + " Coord2", out data.Coord2) == false)
                throw new IOException(msg);
            if (Item(i_str + " Coord3", out data.Coord3) == false)
                throw new IOException(msg);
            if (Item(i_str + " Comment", out data.Comment) == false)
                throw new IOException(msg);

            m_traverses.Traverses.Add(data);
        }

        if (SeekToItem("items end:") == false)
            throw new IOException(msg);

        // One shared list each for collars and surveys. Every block below appends to them, so they
        // must exist before the first ReadCollars call.
        m_traverses.Collars = new List<TraverseInfo.CollarData>();
        m_traverses.Surveys = new List<TraverseInfo.SurveyData>();

        // Only 8.022 and later carry the l_oc and l_tv collar blocks, which are read ahead of the
        // oc blocks. No survey blocks are read for these two types.
        if (m_file_version >= 8.022)
        {
            int num_collars_locvol;
            if (Item("num collars l_oc", out num_collars_locvol) == false)
                throw new IOException(msg);

            if (SeekToItem("l_oc collar entries start:") == false)
                throw new IOException(msg);

            // Collars from the l_oc block are tagged LBH_OC and those from l_tv below are tagged
            // LBH_TV, purely from the argument passed.
            ReadCollars(num_collars_locvol, TraverseInfo.eTraverseType.TRAVERSE_LBH_OC);

            if (SeekToItem("l_oc collar entries end:") == false)
                throw new IOException(msg);

            int num_collars_locvel;
            if (Item("num collars l_tv", out num_collars_locvel) == false)
                throw new IOException(msg);

            if (SeekToItem("l_tv collar entries start:") == false)
                throw new IOException(msg);

            ReadCollars(num_collars_locvel, TraverseInfo.eTraverseType.TRAVERSE_LBH_TV);

            if (SeekToItem("l_tv collar entries end:") == false)
                throw new IOException(msg);
        }

        int num_collars_cbh_oc;
        if (Item("num collars oc", out num_collars_cbh_oc) == false)
            throw new IOException(msg);

        if (SeekToItem("oc collar entries start:") == false)
            throw new IOException(msg);

        // For an 8.022 file with 1 l_oc, 1 l_tv and 2 oc collars, Collars holds LBH_OC, LBH_TV,
        // CBH_OC, CBH_OC in that order.
        ReadCollars(num_collars_cbh_oc, TraverseInfo.eTraverseType.TRAVERSE_CBH_OC);

        if (SeekToItem("oc collar entries end:") == false)
            throw new IOException(msg);

        int num_survey_cbh_oc;
        if (Item("num survey oc", out num_survey_cbh_oc) == false)
            throw new IOException(msg);

        if (SeekToItem("oc survey entries start:") == false)
            throw new IOException(msg);

        // Surveys are read only for the CBH types: oc here and tv further down.
        ReadSurveys(num_survey_cbh_oc, TraverseInfo.eTraverseType.TRAVERSE_CBH_OC);

        if (SeekToItem("oc survey entries end:") == false)
            throw new IOException(msg);


        int num_collars_cbh_tv;
        if (Item("num collars tv", out num_collars_cbh_tv) == false)
            throw new IOException(msg);

        if (SeekToItem("tv collar entries start:") == false)
            throw new IOException(msg);

        ReadCollars(num_collars_cbh_tv, TraverseInfo.eTraverseType.TRAVERSE_CBH_TV);

        if (SeekToItem("tv collar entries end:") == false)
            throw new IOException(msg);

        int num_survey_cbh_tv;
        if (Item("num survey tv", out num_survey_cbh_tv) == false)
            throw new IOException(msg);

        if (SeekToItem("tv survey entries start:") == false)
            throw new IOException(msg);

        ReadSurveys(num_survey_cbh_tv, TraverseInfo.eTraverseType.TRAVERSE_CBH_TV);

        if (SeekToItem("tv survey entries end:") == false)
            throw new IOException(msg);


        // Local function capturing msg and m_traverses. Entry numbering restarts at "1" for every
        // block it reads.
        void ReadCollars(int numCollars, TraverseInfo.eTraverseType type)
        {
            for (int i = 0; i < numCollars; ++i)
            {
                TraverseInfo.CollarData col_data = new TraverseInfo.CollarData();

                string i_str = (i + 1).ToString();
                if (Item(i_str + " ID", out col_data.TraverseID) == false)
                    throw new IOException(msg);
                // The file stores no type per collar entry; the type comes from the block being
                // read.
                col_data.TraverseType = type;
                if (Item(i_str + " X", out col_data.X) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Y", out col_data.Y) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Z", out col_data.Z) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Depth", out col_data.Depth) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Comment", out col_data.Comment) == false)
                    throw new IOException(msg);

                m_traverses.Collars.Add(col_data);
            }
        }

        // Reads distance, trend and plunge per survey entry and tags each entry with the calling
        // block's type.
        void ReadSurveys(int num_Surveys, TraverseInfo.eTraverseType type)
        {
            for (int i = 0; i < num_Surveys; ++i)
            {
                TraverseInfo.SurveyData sur_data = new TraverseInfo.SurveyData();

                string i_str = (i + 1).ToString();
                if (Item(i_str + " ID", out sur_data.TraverseID) == false)
                    throw new IOException(msg);
                sur_data.TraverseType = type;
                if (Item(i_str + " Dist", out sur_data.Distance) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Trend", out sur_data.Trend) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Plunge", out sur_data.Plunge) == false)
                    throw new IOException(msg);
                if (Item(i_str + " Comment", out sur_data.Comment) == false)
                    throw new IOException(msg);

                m_traverses.Surveys.Add(sur_data);
            }
        }
    }


    /// <summary>
    /// Reads the grid as text: column headers first, then the rows, with no conversion of any cell.
    /// </summary>
    protected void ReadGridData()
    {
        const string msg = "Could not read grid data.";

        if (SeekToItem("columns:") == false)
            throw new IOException(msg);

        m_grid_data = new GridDataInfo();

        int columns_num;
        if (Item("num", out columns_num) == false)
            throw new IOException(msg);

        if (SeekToItem("column names start:") == false)
            throw new IOException(msg);

        m_grid_data.ColumnHeaders = new List<string>(columns_num);
        m_grid_data.Data = new List<List<string>>(columns_num);

        // Headers are keyed by bare 1-based numbers, e.g. "1" and "2" for a two-column grid, and
        // each one is required.
        for (int i = 0; i < columns_num; ++i)
        {
            string i_str = (i + 1).ToString();
            if (Item(i_str, out string str_data) == false)
                throw new IOException(msg);

            m_grid_data.ColumnHeaders.Add(str_data);
        }

        if (SeekToItem("column names end:") == false)
            throw new IOException(msg);

        if (SeekToItem("data start:") == false)
            throw new IOException(msg);

        int data_num;
        // A second "num" item, inside the data block, gives the row count.
        if (Item("num", out data_num) == false)
            throw new IOException(msg);

        for (int i = 0; i < data_num; ++i)
        {
            List<string> data = new List<string>(columns_num);
            string i_str = (i + 1).ToString();

            // All cells of row n are requested under the same key n, columns_num times.
            for (int j = 0; j < columns_num; ++j)
            {
                // A cell that cannot be read is skipped rather than thrown, so that row holds
                // fewer than columns_num strings.
                if (Item(i_str, out string str_data))
                    data.Add(str_data);
            }

            m_grid_data.Data.Add(data);
        }

        if (SeekToItem("data end:") == false)
            throw new IOException(msg);
    }


    protected void ReadFilters()
    {
        const string msg = "Could not read filters.";
        if (SeekToItem("filters:") == false)
            throw new IOException(msg);

        m_filter_info = new FilterInfo();
        if (Item("num filters", out int num_filters) == false)
            throw new IOException(msg);

        m_filter_info.FilterList = new List<FilterInfo.FilterData>(num_filters);
        // Filter markers are numbered from 0, e.g. "Filter 1 start:" opens the second filter,
        // while its name and definition keys carry no number.
        for (int i = 0; i < num_filters; ++i)
        {
            if (SeekToItem($"Filter {i} start:") == false)
                throw new IOException(msg);

            FilterInfo.FilterData data = new FilterInfo.FilterData();
            if (Item("name", out data.Name) == false)
                throw new IOException(msg);
            if (Item("definition", out data.Definition) == false)
                throw new IOException(msg);

            if (SeekToItem($"Filter {i} end:") == false)
                throw new IOException(msg);
            m_filter_info.FilterList.Add(data);
        }

        // Files older than 8.014 store no auto-delete flag, so 8.013 gives true by default and
        // 8.014 must contain the key.
        if (m_file_version >= 8.014)
        {
            if (Item("auto delete filters", out m_filter_info.AutoDeleteFilters) == false)
                throw new IOException(msg);
        }
        else
            m_filter_info.AutoDeleteFilters = true;
    }
}
