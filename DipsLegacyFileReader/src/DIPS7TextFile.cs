/*
 * Parses the main-data text of a .dips7 project into public fields for the file version, project
 * settings, kinematic inputs, traverses with their collars and surveys, the data grid and filters.
 * LoadFile checks the extension and then runs six section readers in a fixed order. Each reader
 * finds its header with the inherited SeekToItem, reads keyed values with Item, and throws as soon
 * as a required value cannot be read. ReadFileVersion has to run first, because the settings and
 * filter readers choose which keys to expect from m_file_version. Any failure reaches the caller
 * as one IOException naming the file, and the reader is closed on every exit path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using DipsLegacyFileReader.Data;

namespace DipsLegacyFileReader;

/// <summary>
/// Single-use parser. Each section field stays null until LoadFile reaches that section's reader.
/// After a failed load, the sections read before the failure are filled and the later ones are
/// still null.
/// </summary>
public class DIPS7TextFile : DipsTextFileStreamReader
{
    /// <summary>
    /// Matched ignoring case, both in LoadFile and when DipsFileReader picks this reader, so
    /// ".DIPS7" is accepted as well.
    /// </summary>
    public const string DIPS_EXT_DIPS7 = ".dips7";


    public DIPS7TextFile(string filename)
        : base(filename)
    {
        m_filename = filename;
    }

    /// <summary>
    /// Stream form, used for a zip entry. The data comes only from the stream, and filename is just
    /// the name that is checked and reported. It must still end in .dips7 or LoadFile rejects it
    /// before reading.
    /// </summary>
    public DIPS7TextFile(Stream stream, string filename)
        : base(stream)
    {
        m_filename = filename;
    }

    string m_filename;

    /// <summary>
    /// Set by ReadFileVersion from the "version" item. ReadProjectSettings compares it with 8.022
    /// and ReadFilters compares it with 8.014 to decide whether optional keys are present.
    /// </summary>
    public double m_file_version;


    public ProjectSettingsInfo m_project_settings;

    public KinematicInfo m_kinematic;

    public TraverseInfo m_traverses;

    public GridDataInfo m_grid_data;

    public FilterInfo m_filter_info;


    public void LoadFile()
    {
        if (Path.GetExtension(m_filename).Equals(DIPS_EXT_DIPS7, StringComparison.CurrentCultureIgnoreCase) == false)
        {
            // Close is called here because this throw happens before the try block, so the finally
            // below does not run on this path.
            Close();
            throw new IOException("Could not load file " + m_filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");
        }

        try
        {
            // Order matters, because the version must be known before ReadProjectSettings and
            // ReadFilters test it. For example, with version 8.022 the XYZ and Persistence keys
            // are required, and with 8.01 they are never read.
            ReadFileVersion();
            ReadProjectSettings();
            ReadKinematic();
            ReadTraverses();
            ReadGridData();
            ReadFilters();
        }
        catch (Exception e)
        {
            // The exception text goes to debug output, and only its message is carried into the
            // new IOException, e.g. "Could not load file site.dips7. Could not read kinematic.".
            Debug.WriteLine(e.Message);
            throw new IOException("Could not load file " + m_filename + ". " + e.Message);
        }
        finally
        {
            Close();
        }
    }


    /// <summary>
    /// Pattern shared by every section reader: seek to the section header, then read its items. Any
    /// false result throws with the section's own message, which LoadFile prefixes with the file
    /// name.
    /// </summary>
    protected void ReadFileVersion()
    {
        const string msg = "Could not read file version.";
        if (SeekToItem("Dips Data File:") == false)
            throw new IOException(msg);
        // Parsed into a double so versions compare numerically: 8.1 counts as newer than 8.022
        // here, since 8.100 > 8.022.
        if (Item("version", out m_file_version) == false)
            throw new IOException(msg);
    }

    protected void ReadProjectSettings()
    {
        const string msg = "Could not read project settings.";
        if (SeekToItem("project settings:") == false)
            throw new IOException(msg);

        m_project_settings = new ProjectSettingsInfo();
        // Every key in this section is required, and the first one that cannot be read aborts the
        // whole load.
        if (Item("Quantity", out m_project_settings.QuantityColumnExists) == false)
            throw new IOException(msg);
        if (Item("Distance", out m_project_settings.DistanceColumnExists) == false)
            throw new IOException(msg);

        // If version is older than 8.022, then no XYZ or Persistance columns exist.
        // Remind that the legacy program still reads the file data and saves it into this version.
        if (m_file_version >= 8.022)
        {
            // For versions before 8.022 both keys are skipped, so XYZColumnExists and
            // PersistenceColumnExists keep whatever ProjectSettingsInfo initialises them to.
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
    /// Reads the traverse table, then the oc collar and survey blocks, then the tv collar and
    /// survey blocks. Each block is a count item followed by start and end markers, and all of them
    /// are required even when the count is 0.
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

        // The count from the file sizes the list and drives the loop below. A count of 0 gives an
        // empty list and the loop does not run.
        m_traverses.Traverses = new List<TraverseInfo.TraverseData>(traverses_num);

        if (SeekToItem("items start:") == false)
            throw new IOException(msg);

        for (int i = 0; i < traverses_num; ++i)
        {
            TraverseInfo.TraverseData data = new TraverseInfo.TraverseData();

            // Item keys carry a 1-based index, so the first traverse is read from "1 ID", "1 Type"
            // and so on.
            string i_str = (i + 1).ToString();
            if (Item(i_str + " ID", out data.TraverseID) == false)
                throw new IOException(msg);

            if (Item(i_str + " Type", out data.TraverseType) == false)
                throw new IOException(msg);

            // LBH_OC and CBH_OC traverses have no Orientation key and are fixed to alpha-beta,
            // while every other type must supply the key.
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

        // Both collar blocks and both survey blocks append to these two shared lists, so the lists
        // are created before the local functions below first run.
        m_traverses.Collars = new List<TraverseInfo.CollarData>();
        m_traverses.Surveys = new List<TraverseInfo.SurveyData>();

        int num_collars_cbh_oc;
        if (Item("num collars oc", out num_collars_cbh_oc) == false)
            throw new IOException(msg);

        if (SeekToItem("oc collar entries start:") == false)
            throw new IOException(msg);

        // Entry numbering restarts at "1" inside each block, and the type tag comes from this
        // argument, not from the file.
        ReadCollars(num_collars_cbh_oc, TraverseInfo.eTraverseType.TRAVERSE_CBH_OC);

        if (SeekToItem("oc collar entries end:") == false)
            throw new IOException(msg);

        int num_survey_cbh_oc;
        if (Item("num survey oc", out num_survey_cbh_oc) == false)
            throw new IOException(msg);

        if (SeekToItem("oc survey entries start:") == false)
            throw new IOException(msg);

        ReadSurveys(num_survey_cbh_oc, TraverseInfo.eTraverseType.TRAVERSE_CBH_OC);

        if (SeekToItem("oc survey entries end:") == false)
            throw new IOException(msg);


        int num_collars_cbh_tv;
        if (Item("num collars tv", out num_collars_cbh_tv) == false)
            throw new IOException(msg);

        if (SeekToItem("tv collar entries start:") == false)
            throw new IOException(msg);

        // The tv collars land after the oc collars in the same list. For example, 2 oc and 3 tv
        // collars give 5 entries: indexes 0–1 are CBH_OC and 2–4 are CBH_TV.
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


        // Local function that captures msg and m_traverses from the enclosing method, so its
        // failures carry the traverse message.
        void ReadCollars(int numCollars, TraverseInfo.eTraverseType type)
        {
            for (int i = 0; i < numCollars; ++i)
            {
                TraverseInfo.CollarData col_data = new TraverseInfo.CollarData();

                string i_str = (i + 1).ToString();
                if (Item(i_str + " ID", out col_data.TraverseID) == false)
                    throw new IOException(msg);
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

        // Same shape as ReadCollars: it reads distance, trend and plunge per entry and tags each
        // entry with the calling block's type.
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

        // Header keys are bare 1-based numbers, e.g. three columns are read from keys "1", "2" and
        // "3". A header that cannot be read throws.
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
        // The row count is a second "num" item inside the data block, separate from the column
        // count read above.
        if (Item("num", out data_num) == false)
            throw new IOException(msg);

        for (int i = 0; i < data_num; ++i)
        {
            // Each row makes columns_num Item calls that all use the row number as key, e.g. every
            // cell of the second row is requested as "2".
            List<string> data = new List<string>(columns_num);
            string i_str = (i + 1).ToString();

            for (int j = 0; j < columns_num; ++j)
            {
                // Unlike headers, a cell that Item cannot read is not an error. The row is still
                // added, just with fewer than columns_num strings.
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
        for (int i = 0; i < num_filters; ++i)
        {
            // Filter markers count from 0 ("Filter 0 start:" opens the first filter), unlike the
            // 1-based item keys elsewhere. The name and definition keys carry no index.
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

        // Before 8.014 there is no auto-delete key and the flag is set to true, e.g. version 8.010
        // yields true without reading anything.
        if (m_file_version >= 8.014)
        {
            if (Item("auto delete filters", out m_filter_info.AutoDeleteFilters) == false)
                throw new IOException(msg);
        }
        else
            m_filter_info.AutoDeleteFilters = true;
    }
}
