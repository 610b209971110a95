using System;
using System.IO;
using System.Collections.Generic;
using DipsLegacyFileReader.Data;

namespace DipsLegacyFileReader
{
    /// <summary>
    /// Reader for the version 6 text layout. Sections are located by forward seeks, so they must
    /// appear in the order LoadFile reads them.
    /// </summary>
    public class DIPS6TextFile : DipsTextFileStreamReader
    {
        public const string DIPS_EXT_DIPS6 = ".dips6";
        private string m_filename;

        public double m_file_version;
        public ProjectSettingsInfo m_project_settings;
        public KinematicInfo m_kinematic;
        public TraverseInfo m_traverses;
        public GridDataInfo m_grid_data;
        /// <summary>
        /// A V6 file has no filter section, so this is always a blank instance after a successful
        /// load.
        /// </summary>
        public FilterInfo m_filter_info;        // this is always output as empty since it doesn't exist in the V6 files

        public DIPS6TextFile(string filename) : base(filename)
        {
            m_filename = filename;
        }

        public DIPS6TextFile(Stream stream, string filename) : base(stream)
        {
            m_filename = filename;
        }

        public void LoadFile()
        {
            string file_ext = Path.GetExtension(m_filename);
            // The extension is checked against the stored name, not the content. A stream
            // constructed with a different name is refused before any parsing.
            if (!file_ext.Equals(DIPS_EXT_DIPS6, StringComparison.CurrentCultureIgnoreCase))
            {
                // Closed here explicitly because the finally block below is not reached on this
                // early exit.
                Close();
                throw new IOException("Could not load file " + m_filename + ". " + "Invalid Dips (.dips6, .dips7, .dips8) file.");
            }

            try
            {
                ReadFileVersion();
                ReadProjectSettings();
                ReadKinematic();
                ReadTraverses();
                ReadGridData();
                // Created last so that a failed load leaves this field null.
                m_filter_info = new FilterInfo();           // does not exist in the V6 file version, just create a blank instance to be safe
            }

            catch (Exception exception)
            {
                throw new IOException("Could not load file " + m_filename + ". " + exception.Message, exception);
            }
            finally
            {
                Close();
            }
        }

        protected void ReadFileVersion()
        {
            string msg = "Could not read file version.";
            if (!SeekToItem("Dips Data File:"))
            {
                throw new IOException(msg);
            }

            // Item reads the next keyed value. Its key must follow the section marker, just as the
            // other settings rely on their order.
            if (!Item("version", out m_file_version))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadProjectSettings()
        {
            string msg = "Could not read project settings.";
            if (!SeekToItem("project settings:"))
            {
                throw new IOException(msg);
            }

            m_project_settings = new ProjectSettingsInfo();

            // V6 has no Distance, Units, Desurvey method or plunge-sign keys. Those settings keep
            // their defaults.
            if (!Item("Quantity", out m_project_settings.QuantityColumnExists))
            {
                throw new IOException(msg);
            }

            if (!Item("Declination", out m_project_settings.Declination))
            {
                throw new IOException(msg);
            }

            if (!Item("Min Bias Angle", out m_project_settings.MinimumBiasAngle))
            {
                throw new IOException(msg);
            }
            if (!Item("Orientation", out m_project_settings.Orientation))
            {
                throw new IOException(msg);
            }
            if (!Item("Convention", out m_project_settings.Convention))
            {
                throw new IOException(msg);
            }

            if (!Item("project title", out m_project_settings.ProjectTitle))
            {
                throw new IOException(msg);
            }
            if (!Item("analysis", out m_project_settings.Analysis))
            {
                throw new IOException(msg);
            }
            if (!Item("author", out m_project_settings.Author))
            {
                throw new IOException(msg);
            }
            if (!Item("company", out m_project_settings.Company))
            {
                throw new IOException(msg);
            }
            if (!Item("date created", out m_project_settings.DateCreated))
            {
                throw new IOException(msg);
            }
            if (!Item("comments1", out m_project_settings.Comments1))
            {
                throw new IOException(msg);
            }
            if (!Item("comments2", out m_project_settings.Comments2))
            {
                throw new IOException(msg);
            }
            if (!Item("comments3", out m_project_settings.Comments3))
            {
                throw new IOException(msg);
            }
            if (!Item("comments4", out m_project_settings.Comments4))
            {
                throw new IOException(msg);
            }
            if (!Item("comments5", out m_project_settings.Comments5))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadKinematic()
        {
            string msg = "Could not read kinematic.";
            if (!SeekToItem("kinematic:"))
            {
                throw new IOException(msg);
            }

            m_kinematic = new KinematicInfo();

            if (!Item("slope trend", out m_kinematic.SlopeTrend))
            {
                throw new IOException(msg);
            }

            // V6 stores the slope trend reversed. It is rotated by 180 degrees and wrapped into
            // 0-359. For example, 250 becomes 70 and 30 becomes 210. V7 reads it unchanged.
            m_kinematic.SlopeTrend = (m_kinematic.SlopeTrend + 180) % 360;

            if (!Item("slope plunge", out m_kinematic.SlopePlunge))
            {
                throw new IOException(msg);
            }
            if (!Item("friction angle", out m_kinematic.FrictionAngle))
            {
                throw new IOException(msg);
            }
            if (!Item("lateral limits", out m_kinematic.LateralLimits))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadTraverses()
        {
            string msg = "Could not read traverses.";
            if (!SeekToItem("traverses:"))
            {
                throw new IOException(msg);
            }

            m_traverses = new TraverseInfo();

            int num;
            if (!Item("num", out num))
            {
                throw new IOException(msg);
            }

            // num is only a capacity hint. Exactly num traverses are read afterwards, and a
            // negative count throws from the List constructor.
            m_traverses.Traverses = new List<TraverseInfo.TraverseData>(num);

            if (!SeekToItem("items start:"))
            {
                throw new IOException(msg);
            }

            for (int i = 0; i < num; ++i)
            {
                TraverseInfo.TraverseData traverse = new TraverseInfo.TraverseData();
                // Keys are 1-based, for example "1 ID" and "1 Orientation" for the first traverse.
                string i_str = (i + 1).ToString();
                if (!Item(i_str + " ID", out traverse.TraverseID))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Orientation", out traverse.Orientation))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Type", out traverse.TraverseType))
                {
                    throw new IOException(msg);
                }

                // For LBH_OC traverses the stored orientation is overridden with alpha/beta after
                // reading, so the file value is discarded.
                if (traverse.TraverseType == TraverseInfo.eTraverseType.TRAVERSE_LBH_OC)
                {
                    traverse.Orientation = ProjectSettingsInfo.eDipsConvention.CONVENTION_ALPHA_BETA;
                }

                if (!Item(i_str + " Coord1", out traverse.Coord1))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Coord2", out traverse.Coord2))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Coord3", out traverse.Coord3))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Comment", out traverse.Comment))
                {
                    throw new IOException(msg);
                }

                m_traverses.Traverses.Add(traverse);
            }

            if (!SeekToItem("items end:"))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadGridData()
        {
            string msg = "Could not read grid data.";
            if (!SeekToItem("columns:"))
            {
                throw new IOException(msg);
            }

            m_grid_data = new GridDataInfo();

            int num;
            if (!Item("num", out num))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("column names start:"))
            {
                throw new IOException(msg);
            }

            m_grid_data.ColumnHeaders = new List<string>(num);
            m_grid_data.Data = new List<List<string>>(num);

            for (int i = 0; i < num; ++i)
            {
                string i_str = (i + 1).ToString();
                string col_name = "";
                // Column header keys are just the 1-based index, for example "1" or "2".
                if (!Item(i_str, out col_name))
                {
                    throw new IOException(msg);
                }

                m_grid_data.ColumnHeaders.Add(col_name);
            }

            if (!SeekToItem("column names end:"))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("data start:"))
            {
                throw new IOException(msg);
            }

            int num_data_rows;
            if (!Item("num", out num_data_rows))
            {
                throw new IOException(msg);
            }


            // Each row has num cells all keyed by the same row index, so repeated Item calls with
            // one key read successive cells.
            for (int i = 0; i < num_data_rows; ++i)
            {
                List<string> data_row = new List<string>(num);

                string i_str = (i + 1).ToString();
                for (int j = 0; j < num; ++j)
                {
                    string elem;
                    // A missing cell is skipped rather than reported, so a row can end up shorter
                    // than the header list.
                    if (Item(i_str, out elem))
                    {
                        data_row.Add(elem);
                    }
                }

                m_grid_data.Data.Add(data_row);
            }

            if (!SeekToItem("data end:"))
            {
                throw new IOException(msg);
            }
        }
    }

#if DIPS7_READER_COPY // DIPS7TextFile.cs holds the reader that is built; it adds the filters and the XYZ and persistence columns
    /// <summary>
    /// Reader for the version 7 text layout. It adds distance/units, desurvey and plunge-sign
    /// settings, an uncorrected dip direction, and collar/survey blocks after the traverses.
    /// </summary>
    public class DIPS7TextFile : DipsTextFileStreamReader
    {
        public const string DIPS_EXT_DIPS7 = ".dips7";
        private string m_filename;

        public double m_file_version;
        public ProjectSettingsInfo m_project_settings;
        public KinematicInfo m_kinematic;
        public TraverseInfo m_traverses;
        public GridDataInfo m_grid_data;
        public FilterInfo m_filter_info;

        public DIPS7TextFile(string filename) : base(filename)
        {
            m_filename = filename;
        }

        public DIPS7TextFile(Stream stream, string filename) : base(stream)
        {
            m_filename = filename;
        }

        public void LoadFile()
        {
            string file_ext = Path.GetExtension(m_filename);
            if (!file_ext.Equals(DIPS_EXT_DIPS7, StringComparison.CurrentCultureIgnoreCase))
            {
                Close();
                throw new IOException("Could not load file " + m_filename + ". " + "Invalid Dips (.dips6, .dips7, .dips8) file.");
            }

            try
            {
                ReadFileVersion();
                ReadProjectSettings();
                ReadKinematic();
                ReadTraverses();
                ReadGridData();
                // Filter data is not parsed from V7 either, so this is always blank on success.
                m_filter_info = new FilterInfo();           // not read from the file, just create a blank instance to be safe
            }

            catch (Exception exception)
            {
                throw new IOException("Could not load file " + m_filename + ". " + exception.Message, exception);
            }
            finally
            {
                Close();
            }
        }

        protected void ReadFileVersion()
        {
            string msg = "Could not read file version.";
            if (!SeekToItem("Dips Data File:"))
            {
                throw new IOException(msg);
            }

            if (!Item("version", out m_file_version))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadProjectSettings()
        {
            string msg = "Could not read project settings.";
            if (!SeekToItem("project settings:"))
            {
                throw new IOException(msg);
            }

            m_project_settings = new ProjectSettingsInfo();

            if (!Item("Quantity", out m_project_settings.QuantityColumnExists))
            {
                throw new IOException(msg);
            }
            if (!Item("Distance", out m_project_settings.DistanceColumnExists))
            {
                throw new IOException(msg);
            }
            if (!Item("Units", out m_project_settings.Units))
            {
                throw new IOException(msg);
            }

            if (!Item("Declination", out m_project_settings.Declination))
            {
                throw new IOException(msg);
            }

            if (!Item("Min Bias Angle", out m_project_settings.MinimumBiasAngle))
            {
                throw new IOException(msg);
            }

            // v7 additional parameters
            if (!Item("Desurvey method", out m_project_settings.DesurveyMethod))
            {
                throw new IOException(msg);
            }
            if (!Item("cbh oc plunge neg is down", out m_project_settings.CBHPlungeNegativeIsDown))
            {
                throw new IOException(msg);
            }

            if (!Item("Orientation", out m_project_settings.Orientation))
            {
                throw new IOException(msg);
            }
            if (!Item("Convention", out m_project_settings.Convention))
            {
                throw new IOException(msg);
            }

            if (!Item("project title", out m_project_settings.ProjectTitle))
            {
                throw new IOException(msg);
            }
            if (!Item("analysis", out m_project_settings.Analysis))
            {
                throw new IOException(msg);
            }
            if (!Item("author", out m_project_settings.Author))
            {
                throw new IOException(msg);
            }
            if (!Item("company", out m_project_settings.Company))
            {
                throw new IOException(msg);
            }
            if (!Item("date created", out m_project_settings.DateCreated))
            {
                throw new IOException(msg);
            }
            if (!Item("comments1", out m_project_settings.Comments1))
            {
                throw new IOException(msg);
            }
            if (!Item("comments2", out m_project_settings.Comments2))
            {
                throw new IOException(msg);
            }
            if (!Item("comments3", out m_project_settings.Comments3))
            {
                throw new IOException(msg);
            }
            if (!Item("comments4", out m_project_settings.Comments4))
            {
                throw new IOException(msg);
            }
            if (!Item("comments5", out m_project_settings.Comments5))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadKinematic()
        {
            string msg = "Could not read kinematic.";
            if (!SeekToItem("kinematic:"))
            {
                throw new IOException(msg);
            }

            m_kinematic = new KinematicInfo();

            // Unlike V6, the trend is stored as-is, with no 180-degree rotation.
            if (!Item("slope trend", out m_kinematic.SlopeTrend))
            {
                throw new IOException(msg);
            }

            if (!Item("slope plunge", out m_kinematic.SlopePlunge))
            {
                throw new IOException(msg);
            }

            if (!Item("friction angle", out m_kinematic.FrictionAngle))
            {
                throw new IOException(msg);
            }

            if (!Item("lateral limits", out m_kinematic.LateralLimits))
            {
                throw new IOException(msg);
            }

            if (!Item("uncorrected dip direction", out m_kinematic.UncorrectedDipDirection))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadTraverses()
        {
            string msg = "Could not read traverses.";
            if (!SeekToItem("traverses:"))
            {
                throw new IOException(msg);
            }

            m_traverses = new TraverseInfo();

            // traverse orientations
            int num;
            if (!Item("num", out num))
            {
                throw new IOException(msg);
            }

            m_traverses.Traverses = new List<TraverseInfo.TraverseData>(num);

            if (!SeekToItem("items start:"))
            {
                throw new IOException(msg);
            }

            for (int i = 0; i < num; ++i)
            {
                TraverseInfo.TraverseData traverse = new TraverseInfo.TraverseData();
                string i_str = (i + 1).ToString();
                if (!Item(i_str + " ID", out traverse.TraverseID))
                {
                    throw new IOException(msg);
                }

                if (!Item(i_str + " Type", out traverse.TraverseType))
                {
                    throw new IOException(msg);
                }

                // Both borehole OC types have no Orientation key in the file. Reading one anyway
                // would consume the next key and shift every read after it.
                if (traverse.TraverseType == TraverseInfo.eTraverseType.TRAVERSE_LBH_OC ||
                    traverse.TraverseType == TraverseInfo.eTraverseType.TRAVERSE_CBH_OC)
                {
                    traverse.Orientation = ProjectSettingsInfo.eDipsConvention.CONVENTION_ALPHA_BETA;
                }
                else if (!Item(i_str + " Orientation", out traverse.Orientation))
                {
                    throw new IOException(msg);
                }

                if (!Item(i_str + " Coord1", out traverse.Coord1))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Coord2", out traverse.Coord2))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Coord3", out traverse.Coord3))
                {
                    throw new IOException(msg);
                }
                if (!Item(i_str + " Comment", out traverse.Comment))
                {
                    throw new IOException(msg);
                }

                m_traverses.Traverses.Add(traverse);
            }

            if (!SeekToItem("items end:"))
            {
                throw new IOException(msg);
            }

            // collar/survey data
            m_traverses.Collars = new List<TraverseInfo.CollarData>();
            m_traverses.Surveys = new List<TraverseInfo.SurveyData>();

            // optimum curvature (oc)
            int num_collar_oc;
            if (!Item("num collars oc", out num_collar_oc))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("oc collar entries start:"))
            {
                throw new IOException(msg);
            }

            // Local helper that reads "n ID/X/Y/Z/Depth/Comment" keys with 1-based n. Numbering
            // restarts at 1 in each block.
            void ReadCollars(int numCollars, TraverseInfo.eTraverseType type)
            {
                for (int i = 0; i < numCollars; ++i)
                {
                    TraverseInfo.CollarData collar = new TraverseInfo.CollarData();
                    string i_str = (i + 1).ToString();
                    if (!Item(i_str + " ID", out collar.TraverseID))
                    {
                        throw new IOException(msg);
                    }

                    // The type comes from the block being read, not from the file, so OC and TV
                    // collars are tagged by position.
                    collar.TraverseType = type;

                    if (!Item(i_str + " X", out collar.X))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Y", out collar.Y))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Z", out collar.Z))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Depth", out collar.Depth))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Comment", out collar.Comment))
                    {
                        throw new IOException(msg);
                    }

                    m_traverses.Collars.Add(collar);
                }
            }


            ReadCollars(num_collar_oc, TraverseInfo.eTraverseType.TRAVERSE_CBH_OC);

            if (!SeekToItem("oc collar entries end:"))
            {
                throw new IOException(msg);
            }



            int num_survey_oc;
            if (!Item("num survey oc", out num_survey_oc))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("oc survey entries start:"))
            {
                throw new IOException(msg);
            }

            // Same pattern as ReadCollars, with Dist/Trend/Plunge/Comment keys per survey station.
            void ReadSurveys(int num_Surveys, TraverseInfo.eTraverseType type)
            {
                for (int i = 0; i < num_Surveys; ++i)
                {
                    TraverseInfo.SurveyData survey = new TraverseInfo.SurveyData();
                    string i_str = (i + 1).ToString();
                    if (!Item(i_str + " ID", out survey.TraverseID))
                    {
                        throw new IOException(msg);
                    }

                    survey.TraverseType = type;
                    
                    if (!Item(i_str + " Dist", out survey.Distance))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Trend", out survey.Trend))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Plunge", out survey.Plunge))
                    {
                        throw new IOException(msg);
                    }
                    if (!Item(i_str + " Comment", out survey.Comment))
                    {
                        throw new IOException(msg);
                    }
                    
                    m_traverses.Surveys.Add(survey);
                }
            }

            ReadSurveys(num_survey_oc, TraverseInfo.eTraverseType.TRAVERSE_CBH_OC);

            if (!SeekToItem("oc survey entries end:"))
            {
                throw new IOException(msg);
            }


            // tangent variable (tv)
            int num_collar_tv;
            if (!Item("num collars tv", out num_collar_tv))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("tv collar entries start:"))
            {
                throw new IOException(msg);
            }

            ReadCollars(num_collar_tv, TraverseInfo.eTraverseType.TRAVERSE_CBH_TV);

            if (!SeekToItem("tv collar entries end:"))
            {
                throw new IOException(msg);
            }



            int num_survey_tv;
            if (!Item("num survey tv", out num_survey_tv))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("tv survey entries start:"))
            {
                throw new IOException(msg);
            }

            ReadSurveys(num_survey_tv, TraverseInfo.eTraverseType.TRAVERSE_CBH_TV);

            if (!SeekToItem("tv survey entries end:"))
            {
                throw new IOException(msg);
            }
        }

        protected void ReadGridData()
        {
            string msg = "Could not read grid data.";
            if (!SeekToItem("columns:"))
            {
                throw new IOException(msg);
            }

            m_grid_data = new GridDataInfo();

            int num;
            if (!Item("num", out num))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("column names start:"))
            {
                throw new IOException(msg);
            }

            m_grid_data.ColumnHeaders = new List<string>(num);
            m_grid_data.Data = new List<List<string>>(num);

            for (int i = 0; i < num; ++i)
            {
                string i_str = (i + 1).ToString();
                string col_name = "";
                if (!Item(i_str, out col_name))
                {
                    throw new IOException(msg);
                }

                m_grid_data.ColumnHeaders.Add(col_name);
            }

            if (!SeekToItem("column names end:"))
            {
                throw new IOException(msg);
            }

            if (!SeekToItem("data start:"))
            {
                throw new IOException(msg);
            }

            int num_data_rows;
            if (!Item("num", out num_data_rows))
            {
                throw new IOException(msg);
            }


            for (int i = 0; i < num_data_rows; ++i)
            {
                List<string> data_row = new List<string>(num);

                string i_str = (i + 1).ToString();
                for (int j = 0; j < num; ++j)
                {
                    string elem;
                    // As in V6, cells that are not found are dropped silently, so row lengths can
                    // differ from the column count.
                    if (Item(i_str, out elem))
                    {
                        data_row.Add(elem);
                    }
                }

                m_grid_data.Data.Add(data_row);
            }

            if (!SeekToItem("data end:"))
            {
                throw new IOException(msg);
            }
        }
    }
#endif
}
