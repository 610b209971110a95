/*
 * Parses a keyed text file of stereonet view states into four public data objects: sets with their
 * windows and mean-plane statistics, user planes with lineations, drawing tools, and per-view
 * stereonet settings. LoadFile calls one reader per section. Most readers find a start marker
 * through the inherited SeekToItem, read keyed entries in a fixed order through Item, then find
 * the matching end marker. Counts read from the file size each list and set how many numbered
 * blocks are expected. A false return from either call becomes an IOException carrying the
 * section's text, and LoadFile wraps it with the file name and then closes the reader. The view
 * reader passes each part of a view to its own helper by reference.
 */
using DipsLegacyFileReader.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DipsLegacyFileReader
{

    /// <summary>
    /// Loads from a Dips view states text file (*.dipsvs)
    /// </summary>
    public class DIPSVS7TextFile : DipsTextFileStreamReader
    {
        /// <summary>
        /// File extension for view-state files, including the leading dot.
        /// </summary>
        public const string DIPS_EXT_DIPSVS = ".dipsvs";

        /// <summary>
        /// Used only to name the file in load error messages. The stream constructor takes it
        /// separately because a stream carries no name.
        /// </summary>
        string m_filename = "";

        /// <summary>
        /// Holds the number read from the "version" entry that follows the header line. It is the
        /// first value LoadFile fills, and the parsing below does not branch on it.
        /// </summary>
        public double m_file_version;
        /// <summary>
        /// Created empty here. ReadSets fills it and replaces its SetList with a new list sized
        /// from the file's set count. The custom interval for all sets is also stored on this
        /// object.
        /// </summary>
        public SetInfo m_sets = new SetInfo();
        /// <summary>
        /// Filled by ReadUserPlanes. Its UserPlanesList is replaced on each load with a list sized
        /// from "num planes".
        /// </summary>
        public UserPlaneInfo m_user_planes = new UserPlaneInfo();
        /// <summary>
        /// Filled by ReadTools. ToolList is replaced with a new list and receives one object per
        /// tool block, whatever the tool's kind.
        /// </summary>
        public ToolsInfo m_tools = new ToolsInfo();
        /// <summary>
        /// Filled by ReadViewSettings. It receives one StereonetViewSettings per view block, each
        /// with its six nested option groups read by the helper methods.
        /// </summary>
        public ViewSettingsInfo m_view_settings = new ViewSettingsInfo();

        /// <summary>
        /// The path is passed to the base reader and is also kept as the name shown in load error
        /// messages.
        /// </summary>
        public DIPSVS7TextFile(string filename) : base(filename)
        {
            m_filename = filename;
        }

        /// <summary>
        /// The stream is handed to the base reader and the name is kept only for messages.
        /// </summary>
        public DIPSVS7TextFile(Stream stream, string filename) : base(stream)
        {
            m_filename = filename;
        }

        /// <summary>
        /// Reads the whole file into the public fields. Each section throws an IOException with its
        /// own "Could not read" text when a marker or entry is missing, and that text ends up after
        /// the file name in the wrapped message.
        /// </summary>
        public void LoadFile()
        {
            // The first exception ends the load, so the sections after a failed one are never
            // attempted, and fields from earlier sections keep whatever was read before the
            // failure.
            try
            {
                // The sections are read in this fixed order, each picking up after the previous
                // one, so a reordering here must match the order of the sections in the file.
                ReadFileVersion();
                ReadSets();
                ReadUserPlanes();
                ReadTools();
                // View settings are read last. Each view holds six nested blocks, each handled by
                // its own helper, so this call does most of the reading for a typical file.
                ReadViewSettings();
            }
            catch (Exception e)
            {
                // Every failure, including parse and list-capacity exceptions thrown below,
                // reaches the caller as one IOException carrying the file name and the original
                // exception as its inner exception.
                throw new IOException("Could not load file " + m_filename + ". " + e.Message, e);
            }
            finally
            {
                // Runs on success and on failure, so the underlying reader is closed once LoadFile
                // returns or throws.
                Close();
            }
        }

        /// <summary>
        /// File version: double
        /// </summary>
        protected void ReadFileVersion()
        {
            // Both checks below report the same text, so the message does not say whether the
            // header marker or the version entry was missing.
            string not_found_text = "Could not read file version.";

            // The version entry is looked for only after the header line has been found. A file
            // without the header fails here, before any other section is tried.
            if (!SeekToItem("Dips View States File:"))
            {
                throw new IOException(not_found_text);
            }

            // Because the field is passed as out, Item assigns it whenever it returns, whether it
            // returns true or false.
            if (!Item("version", out m_file_version))
            {
                throw new IOException(not_found_text);
            }
        }


        /// <summary>
        /// Sets
        /// </summary>
        protected void ReadSets()
        {
            // Every check in the sets section shares this text, including the checks inside
            // window, mean plane and statistics blocks. Only an unknown window type uses a
            // different message.
            string not_found_text = "Could not read sets.";

            if (!SeekToItem("data sets start:"))
            {
                throw new IOException(not_found_text);
            }

            // The custom interval is stored once on the SetInfo object, not on each SetData, so
            // every set's "show level 3" flag refers to this one value.
            if (!Item("custom interval", out m_sets.ConfidenceConeCustomInterval))
            {
                throw new IOException(not_found_text);
            }

            // The count decides how many numbered set blocks are required. Zero gives an empty
            // list and skips the loop, and a negative count makes the List constructor throw,
            // which LoadFile wraps.
            if (!Item("num data sets", out int nset))
            {
                throw new IOException(not_found_text);
            }

            // Passing nset reserves capacity only. The list stays empty until each completed set
            // is added. For example, nset 3 gives capacity 3 and three loop passes, looking for
            // "set 1 start:", "set 2 start:" and "set 3 start:" in turn.
            m_sets.SetList = new List<SetData>(nset);


            for (int i = 0; i < nset; i++)
            {
                // Set blocks are numbered from 1 in the file, so index 0 looks for "set 1 start:".
                if (!SeekToItem("set " + (i + 1) + " start:"))
                {
                    throw new IOException(not_found_text);
                }

                // A fresh SetData is made on each pass, so nothing read for one set carries over
                // into the next.
                SetData set = new SetData();
                // The set ID comes from the file, not from the loop index, so a block's number and
                // the ID stored in it can differ.
                if (!Item("ID", out set.SetID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show outline", out set.ShowWindowOutline))
                {
                    throw new IOException(not_found_text);
                }

                // nwind is a local count. It sizes SetWindows and bounds the window loop, and it
                // is not stored on the set.
                if (!Item("num windows", out int nwind))
                {
                    throw new IOException(not_found_text);
                }

                // The window count is read before the "windows start:" marker, so that marker has
                // to follow the count.
                if (!SeekToItem("windows start:"))
                {
                    throw new IOException(not_found_text);
                }

                // The list is typed by the window interface, so curved, circular and freehand
                // windows share it in the order their blocks appear.
                set.SetWindows = new List<SetData.ISetWindow>(nwind);

                for (int j = 0; j < nwind; j++)
                {
                    // For j equal to 0 this looks for "wind 1 start:". The numbering restarts at 1
                    // inside every set, because the markers are built from j and not from a
                    // running total.
                    if (!SeekToItem(string.Format("wind {0} start:", j + 1)))
                    {
                        throw new IOException(not_found_text);
                    }

                    // The window type decides which keys follow. Each type has a different set of
                    // entries after the shared color, width and wrap values.
                    if (!Item("tool type", out SetData.eWindowType tool_type))
                    {
                        throw new IOException(not_found_text);
                    }

                    // Each case builds its own window object, reads that type's keys into it and
                    // adds it to SetWindows. The shared color, width and wrap reads are repeated
                    // in each case because each target is a different class.
                    switch (tool_type)
                    {

                        // Curved windows store two trend and plunge corners. The order of the keys
                        // asked for here is trend1, trend2, plunge1, plunge2.
                        case SetData.eWindowType.CURVED_WINDOW:
                            // In C# all sections of a switch share one scope, which is why the
                            // three window variables in this switch have different names.
                            SetData.CurvedSetWindow wind = new SetData.CurvedSetWindow();

                            if (!Item("drawing color", out wind.Color))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("line width", out wind.LineWidth))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("wrap", out wind.Wrapped))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("trend1", out wind.Trend1))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("trend2", out wind.Trend2))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("plunge1", out wind.Plunge1))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("plunge2", out wind.Plunge2))
                            {
                                throw new IOException(not_found_text);
                            }

                            // Only a fully read window is added here. Any missing key throws
                            // before this Add, and LoadFile then abandons the whole load.
                            set.SetWindows.Add(wind);
                            break;
                        // Circular windows store a single plunge after the shared entries.
                        case SetData.eWindowType.CIRCULAR_WINDOW:
                            SetData.CircularSetWindow circ_wind = new SetData.CircularSetWindow();

                            if (!Item("drawing color", out circ_wind.Color))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("line width", out circ_wind.LineWidth))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("wrap", out circ_wind.Wrapped))
                            {
                                throw new IOException(not_found_text);
                            }

                            // A circular window keeps a single plunge. No trend entry is read for
                            // it.
                            if (!Item("plunge", out circ_wind.Plunge))
                            {
                                throw new IOException(not_found_text);
                            }

                            set.SetWindows.Add(circ_wind);
                            break;
                        // Freehand windows store their outline as one "points" string rather than
                        // as numbered entries.
                        case SetData.eWindowType.FREEHAND_WINDOW:
                            SetData.FreehandSetWindow f_wind = new SetData.FreehandSetWindow();

                            if (!Item("drawing color", out f_wind.Color))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("line width", out f_wind.LineWidth))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("wrap", out f_wind.Wrapped))
                            {
                                throw new IOException(not_found_text);
                            }

                            // Among the set window types, only freehand windows read this cluster
                            // analysis flag, and they read it before the points string.
                            if (!Item("from cluster analysis", out f_wind.IsFromClusterAnalysis))
                            {
                                throw new IOException(not_found_text);
                            }

                            // The whole outline arrives as one string value and is split in memory
                            // below instead of being read as more keyed entries.
                            if (!Item("points", out string points))
                            {
                                throw new IOException(not_found_text);
                            }

                            // The points text is "x:y" pairs separated by commas, with an optional
                            // trailing comma. For example "1.5:2,3:4.25," becomes [(1.5, 2), (3,
                            // 4.25)]. An empty string or a pair with no colon makes parts[1]
                            // throw, and a bad number makes double.Parse throw; both get wrapped
                            // by LoadFile. The invariant culture keeps "1.5" read the same way on
                            // any machine locale.
                            f_wind.Points = points.TrimEnd(',').Split(',')
                                .Select(pair => pair.Split(':'))
                                .Select(parts => (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)))
                                .ToList();

                            // The points are parsed before this Add, so a malformed points string
                            // throws first and the window never reaches SetWindows.
                            set.SetWindows.Add(f_wind);
                            break;
                        // Any window type other than the three handled ones stops the load,
                        // because the keys that would follow are unknown.
                        default:
                            // This text replaces the section's message, so the wrapped error reads
                            // "Could not read Set Window." and not "Could not read sets.".
                            throw new IOException("Could not read Set Window.");
                    }


                    // The closing marker carries the same 1-based number as the opening one.
                    if (!SeekToItem(string.Format("wind {0} end:", j + 1)))
                    {
                        throw new IOException(not_found_text);
                    }
                }

                // After the last window this closing marker is required before the mean plane
                // blocks. With nwind 0 the window loop is skipped and this marker is looked for
                // right after "windows start:".
                if (!SeekToItem("windows end:"))
                {
                    throw new IOException(not_found_text);
                }

                /* MEAN PLANE */
                if (!SeekToItem("mean plane unweighted start:"))
                {
                    throw new IOException(not_found_text);
                }

                // The unweighted mean plane values go onto MeanSetPlaneStatisticsUnweighted. The
                // same object receives the unweighted statistics entries further down, so plane
                // display settings and cone settings end up together.
                if (!Item("drawing color", out set.MeanSetPlaneStatisticsUnweighted.Color))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("line width", out set.MeanSetPlaneStatisticsUnweighted.LineWidth))
                {
                    throw new IOException(not_found_text);
                }

                // Trend then plunge give the mean plane's orientation. Each is read through the
                // Item call that matches the target field's type.
                if (!Item("trend", out set.MeanSetPlaneStatisticsUnweighted.Trend))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plunge", out set.MeanSetPlaneStatisticsUnweighted.Plunge))
                {
                    throw new IOException(not_found_text);
                }

                // The plane has a numeric id ("plane id") and a text id ("plane string id"), read
                // in that order into PlaneID and PlaneName.
                if (!Item("plane id", out set.MeanSetPlaneStatisticsUnweighted.PlaneID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plane string id", out set.MeanSetPlaneStatisticsUnweighted.PlaneName))
                {
                    throw new IOException(not_found_text);
                }

                // The key is written with a trailing space and is used exactly as written in all
                // three places it appears.
                if (!Item("daylight ", out set.MeanSetPlaneStatisticsUnweighted.ShowDaylightEnvelope))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("label", out set.MeanSetPlaneStatisticsUnweighted.Label))
                {
                    throw new IOException(not_found_text);
                }

                // The seven show flags are read in this order: pole, plane, pole label, plane
                // label, pole id, plane id and ticks. The last one fills ShowMarkerTicks.
                if (!Item("show pole", out set.MeanSetPlaneStatisticsUnweighted.ShowPole))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane", out set.MeanSetPlaneStatisticsUnweighted.ShowPlane))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole label", out set.MeanSetPlaneStatisticsUnweighted.ShowPoleLabel))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane label", out set.MeanSetPlaneStatisticsUnweighted.ShowPlaneLabel))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole id", out set.MeanSetPlaneStatisticsUnweighted.ShowPoleID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane id", out set.MeanSetPlaneStatisticsUnweighted.ShowPlaneID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show ticks", out set.MeanSetPlaneStatisticsUnweighted.ShowMarkerTicks))
                {
                    throw new IOException(not_found_text);
                }

                if (!SeekToItem("mean plane unweighted end:"))
                {
                    throw new IOException(not_found_text);
                }


                /* MEAN PLANE WEIGHTED */
                if (!SeekToItem("mean plane weighted start:"))
                {
                    throw new IOException(not_found_text);
                }

                // The weighted block uses the same keys in the same order as the unweighted one
                // but writes into MeanSetPlaneStatisticsWeighted, so a change to one block's keys
                // has to be made in both to keep them in step.
                if (!Item("drawing color", out set.MeanSetPlaneStatisticsWeighted.Color))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("line width", out set.MeanSetPlaneStatisticsWeighted.LineWidth))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("trend", out set.MeanSetPlaneStatisticsWeighted.Trend))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plunge", out set.MeanSetPlaneStatisticsWeighted.Plunge))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plane id", out set.MeanSetPlaneStatisticsWeighted.PlaneID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plane string id", out set.MeanSetPlaneStatisticsWeighted.PlaneName))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("daylight ", out set.MeanSetPlaneStatisticsWeighted.ShowDaylightEnvelope))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("label", out set.MeanSetPlaneStatisticsWeighted.Label))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole", out set.MeanSetPlaneStatisticsWeighted.ShowPole))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane", out set.MeanSetPlaneStatisticsWeighted.ShowPlane))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole label", out set.MeanSetPlaneStatisticsWeighted.ShowPoleLabel))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane label", out set.MeanSetPlaneStatisticsWeighted.ShowPlaneLabel))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole id", out set.MeanSetPlaneStatisticsWeighted.ShowPoleID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane id", out set.MeanSetPlaneStatisticsWeighted.ShowPlaneID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show ticks", out set.MeanSetPlaneStatisticsWeighted.ShowMarkerTicks))
                {
                    throw new IOException(not_found_text);
                }

                if (!SeekToItem("mean plane weighted end:"))
                {
                    throw new IOException(not_found_text);
                }


                /* STATISTICS */
                if (!SeekToItem("statistics unweighted start:"))
                {
                    throw new IOException(not_found_text);
                }

                // The statistics blocks add more fields to the two objects the mean plane blocks
                // already filled. Each object ends up holding the plane values, the cone flags and
                // colors, and the k value for its weighting.
                if (!Item("show confidence", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show variability", out set.MeanSetPlaneStatisticsUnweighted.ShowVariabilityCone))
                {
                    throw new IOException(not_found_text);
                }

                // Levels 0 to 2 map to the 1, 2 and 3 standard deviation cones, and level 3 maps
                // to the custom interval read at the top of the sets section.
                if (!Item("show level 0", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone1StandardDeviation))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 1", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone2StandardDeviation))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 2", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone3StandardDeviation))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 3", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceConeCustomInterval))
                {
                    throw new IOException(not_found_text);
                }

                // These cone colors are kept per set and per weighting. They are separate from the
                // view-wide confidence and variability cone colors read in the display options.
                if (!Item("color confidence", out set.MeanSetPlaneStatisticsUnweighted.ConfidenceConeColor))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("color variability", out set.MeanSetPlaneStatisticsUnweighted.VariabilityConeColor))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("k value", out set.MeanSetPlaneStatisticsUnweighted.FisherK))
                {
                    throw new IOException(not_found_text);
                }

                if (!SeekToItem("statistics unweighted end:"))
                {
                    throw new IOException(not_found_text);
                }


                /* STATISTICS WEIGHTED */
                if (!SeekToItem("statistics weighted start:"))
                {
                    throw new IOException(not_found_text);
                }

                // These are the same eight entries as the unweighted statistics block, in the same
                // order, this time filling the weighted object.
                if (!Item("show confidence", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show variability", out set.MeanSetPlaneStatisticsWeighted.ShowVariabilityCone))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 0", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone1StandardDeviation))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 1", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone2StandardDeviation))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 2", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone3StandardDeviation))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show level 3", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceConeCustomInterval))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("color confidence", out set.MeanSetPlaneStatisticsWeighted.ConfidenceConeColor))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("color variability", out set.MeanSetPlaneStatisticsWeighted.VariabilityConeColor))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("k value", out set.MeanSetPlaneStatisticsWeighted.FisherK))
                {
                    throw new IOException(not_found_text);
                }

                if (!SeekToItem("statistics weighted end:"))
                {
                    throw new IOException(not_found_text);
                }

                // The set is added before its end marker is checked. If the marker is missing the
                // whole load fails anyway, so a partial list never reaches the caller.
                m_sets.SetList.Add(set);
                if (!SeekToItem("set " + (i + 1) + " end:"))
                {
                    throw new IOException(not_found_text);
                }
            }

            // This marker closes the sets section only after all nset sets have been read. With
            // nset 0 it is looked for straight after "num data sets".
            if (!SeekToItem("data sets end:"))
            {
                throw new IOException(not_found_text);
            }
        }


        /// <summary>
        /// User planes
        /// </summary>
        protected void ReadUserPlanes()
        {
            // One message covers every failure in this section, including failures inside
            // lineation blocks.
            string not_found_text = "Could not read user planes.";

            if (!SeekToItem("user planes start:"))
            {
                throw new IOException(not_found_text);
            }

            // The count is read straight after the start marker. No other entry sits at the top of
            // this section.
            if (!Item("num planes", out int num_user_planes))
            {
                throw new IOException(not_found_text);
            }

            // Same count rule as the sets. Zero is allowed and a negative value throws from the
            // List constructor.
            m_user_planes.UserPlanesList = new List<UserPlaneData>(num_user_planes);

            for (int i = 0; i < num_user_planes; i++)
            {
                if (!SeekToItem(string.Format("user plane {0} start:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }

                // A user plane carries the same plane keys as a mean plane block, followed by
                // lineations, so the reads here and the mean plane reads in ReadSets have to be
                // kept consistent when either changes.
                UserPlaneData user_plane = new UserPlaneData();
                if (!Item("drawing color", out user_plane.Color))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("line width", out user_plane.LineWidth))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("trend", out user_plane.Trend))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plunge", out user_plane.Plunge))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plane id", out user_plane.PlaneID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("plane string id", out user_plane.PlaneName))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("daylight ", out user_plane.ShowDaylightEnvelope))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("label", out user_plane.Label))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole", out user_plane.ShowPole))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane", out user_plane.ShowPlane))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole label", out user_plane.ShowPoleLabel))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane label", out user_plane.ShowPlaneLabel))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show pole id", out user_plane.ShowPoleID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show plane id", out user_plane.ShowPlaneID))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("show ticks", out user_plane.ShowMarkerTicks))
                {
                    throw new IOException(not_found_text);
                }

                // "show lineations" is read before the lineation count, so it is required even
                // when the plane has no lineations.
                if (!Item("show lineations", out user_plane.ShowLineations))
                {
                    throw new IOException(not_found_text);
                }

                // The lineation count comes after "show lineations", and numbered lineation blocks
                // follow, starting at 1.
                if (!Item("num lineations", out int num_lineations))
                {
                    throw new IOException(not_found_text);
                }

                // Each plane gets its own lineation list. A plane with "num lineations" 0 gets an
                // empty list and goes straight on to its end marker.
                user_plane.Lineations = new List<UserPlaneData.Lineation>(num_lineations);

                for (int j = 0; j < num_lineations; j++)
                {
                    // Lineation blocks are numbered from 1 within each plane, so the first block
                    // of the second plane is again "lineations 1 start:".
                    if (!SeekToItem(string.Format("lineations {0} start:", j + 1)))
                    {
                        throw new IOException(not_found_text);
                    }

                    UserPlaneData.Lineation lineation = new UserPlaneData.Lineation();
                    if (!Item("lineation", out lineation.LineationAngle))
                    {
                        throw new IOException(not_found_text);
                    }

                    // The stored flag is read as whether the lineation direction points up.
                    if (!Item("lineation direction", out lineation.IsLineationDirectionUp))
                    {
                        throw new IOException(not_found_text);
                    }

                    // The lineation is added before its end marker is checked, as with sets. A
                    // missing end marker still fails the whole load.
                    user_plane.Lineations.Add(lineation);

                    if (!SeekToItem(string.Format("lineations {0} end:", j + 1)))
                    {
                        throw new IOException(not_found_text);
                    }
                }

                // The plane, with all of its lineations, is added before its closing marker is
                // checked.
                m_user_planes.UserPlanesList.Add(user_plane);
                if (!SeekToItem(string.Format("user plane {0} end:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }
            }

            // With "num planes" 0 the loop is skipped and this marker is looked for right after
            // the count.
            if (!SeekToItem("user planes end:"))
            {
                throw new IOException(not_found_text);
            }
        }


        /// <summary>
        /// Tools
        /// </summary>
        protected void ReadTools()
        {
            // Every check inside a tool block uses this text. Only an unknown tool type has its
            // own message.
            string not_found_text = "Could not read tools.";

            if (!SeekToItem("tools start:"))
            {
                throw new IOException(not_found_text);
            }

            // The count bounds the loop, and each pass reads exactly one block numbered from 1,
            // from "tool 1 start:" onward.
            if (!Item("num tools", out int num_tools))
            {
                throw new IOException(not_found_text);
            }

            // ToolList holds every tool kind through the ITool interface, in the order the tool
            // blocks appear in the file.
            m_tools.ToolList = new List<ToolsInfo.ITool>(num_tools);

            for (int i = 0; i < num_tools; i++)
            {
                if (!SeekToItem(string.Format("tool {0} start:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }

                // The type entry is read right after the tool's start marker and picks the switch
                // case that reads the rest of the block.
                if (!Item("tool type", out ToolsInfo.eTool type))
                {
                    throw new IOException(not_found_text);
                }

                // Every handled case starts with view id, drawing color and line width, then reads
                // that kind's own keys and adds exactly one object to ToolList. The end marker is
                // checked once, after the switch.
                switch (type)
                {
                    case ToolsInfo.eTool.TEXT:
                        ToolsInfo.TextData text = new ToolsInfo.TextData();

                        if (!Item("view id", out text.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out text.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out text.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The text position keys are named "pt Current1 x" and "pt Current1 y" in
                        // the file.
                        if (!Item("pt Current1 x", out text.X))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("pt Current1 y", out text.Y))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The background entries fill fields named for fill: "show background"
                        // goes to ShowFill and "background opacity" goes to FillOpacity.
                        if (!Item("show background", out text.ShowFill))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("show border", out text.ShowBorder))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("background opacity", out text.FillOpacity))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The alignment is read before the line count, so a text tool needs it
                        // even when it has no lines.
                        if (!Item("alignment", out text.Alignment))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The text lines are numbered entries "text line 1", "text line 2" and so
                        // on, with no start or end markers around them.
                        if (!Item("num_text_lines", out int num_lines))
                        {
                            throw new IOException(not_found_text);
                        }

                        text.TextLines = new List<string>(num_lines);

                        for (int j = 0; j < num_lines; j++)
                        {
                            // The value is read as a string and stored as one whole line. A
                            // missing numbered line fails the tool, and with it the load.
                            if (!Item(string.Format("text line {0}", j + 1), out string value))
                            {
                                throw new IOException(not_found_text);
                            }

                            text.TextLines.Add(value);
                        }

                        m_tools.ToolList.Add(text);
                        break;
                    case ToolsInfo.eTool.ARROW:
                        ToolsInfo.ArrowData arrow = new ToolsInfo.ArrowData();

                        if (!Item("view id", out arrow.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out arrow.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out arrow.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The arrow head is stored as a trend and plunge under the keys trend1 and
                        // plunge1, while the tail is stored as x and y.
                        if (!Item("trend1", out arrow.HeadTrend))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plunge1", out arrow.HeadPlunge))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The tail coordinates come after the head angles, so the head is stored
                        // as a direction and the tail as a position.
                        if (!Item("tail x", out arrow.TailX))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("tail y", out arrow.TailY))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(arrow);
                        break;
                    case ToolsInfo.eTool.ELLIPSE:
                        ToolsInfo.EllipseData ellipse = new ToolsInfo.EllipseData();

                        if (!Item("view id", out ellipse.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out ellipse.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out ellipse.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The center and the radii are each read x then y, after the three shared
                        // entries.
                        if (!Item("center point x", out ellipse.CenterX))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("center point y", out ellipse.CenterY))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("radius x", out ellipse.RadiusX))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("radius y", out ellipse.RadiusY))
                        {
                            throw new IOException(not_found_text);
                        }

                        // Ellipses and rectangles use underscored "fill_color" and "fill_alpha",
                        // while polygons use spaced "fill color" and "fill alpha". The keys must
                        // match the file exactly.
                        if (!Item("fill_color", out ellipse.FillColor))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("fill_alpha", out ellipse.FillOpacity))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(ellipse);
                        break;
                    case ToolsInfo.eTool.LINE_SEGMENT:
                        ToolsInfo.LineSegmentData line = new ToolsInfo.LineSegmentData();

                        if (!Item("view id", out line.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out line.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out line.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The two end points use underscored keys, first_point then second_point,
                        // each x then y, and fill X1, Y1, X2 and Y2 in that order.
                        if (!Item("first_point x", out line.X1))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("first_point y", out line.Y1))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("second_point x", out line.X2))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("second_point y", out line.Y2))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(line);
                        break;
                    case ToolsInfo.eTool.RECTANGLE:
                        ToolsInfo.RectangleData rectangle = new ToolsInfo.RectangleData();

                        if (!Item("view id", out rectangle.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out rectangle.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out rectangle.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("center point x", out rectangle.CenterX))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("center point y", out rectangle.CenterY))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The rectangle reads the same "radius x" and "radius y" keys as the
                        // ellipse and stores them in LengthX and LengthY.
                        if (!Item("radius x", out rectangle.LengthX))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("radius y", out rectangle.LengthY))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("fill_color", out rectangle.FillColor))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("fill_alpha", out rectangle.FillOpacity))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(rectangle);
                        break;
                    case ToolsInfo.eTool.POLYLINE:
                        ToolsInfo.PolylineData polyline = new ToolsInfo.PolylineData();

                        if (!Item("view id", out polyline.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out polyline.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out polyline.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The point count is read before the "points start:" marker. The points
                        // inside are numbered pairs "1 x", "1 y", "2 x", and so on, read as
                        // integers.
                        if (!Item("num points", out int num_points))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!SeekToItem("points start:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        // Points are stored as integer tuples here, unlike the double pairs parsed
                        // from the freehand and fold window strings. With num points 2 the keys
                        // asked for are "1 x", "1 y", "2 x" and "2 y".
                        polyline.Points = new List<(int X, int Y)>(num_points);

                        for (int j = 0; j < num_points; j++)
                        {
                            // Each point needs both of its entries. If point n has an x but no y,
                            // the tool fails.
                            if (!Item(string.Format("{0} x", j + 1), out int x))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item(string.Format("{0} y", j + 1), out int y))
                            {
                                throw new IOException(not_found_text);
                            }

                            polyline.Points.Add((x, y));
                        }

                        // With num points 0 the loop is skipped and "points end:" is looked for
                        // right after "points start:".
                        if (!SeekToItem("points end:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(polyline);
                        break;
                    case ToolsInfo.eTool.POLYGON:
                        ToolsInfo.PolygonData polygon = new ToolsInfo.PolygonData();

                        if (!Item("view id", out polygon.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out polygon.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out polygon.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The polygon's fill uses the spaced keys and comes before the point
                        // count, which sets its block apart from the polyline's.
                        if (!Item("fill color", out polygon.FillColor))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("fill alpha", out polygon.FillOpacity))
                        {
                            throw new IOException(not_found_text);
                        }

                        // Same point layout as the polyline, except that the fill entries come
                        // before the count.
                        if (!Item("num points", out int num_poly_points))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!SeekToItem("points start:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        // As for the polyline, the count only sets the capacity and the loop
                        // bound. The list holds exactly the points read.
                        polygon.Points = new List<(int X, int Y)>(num_poly_points);

                        for (int j = 0; j < num_poly_points; j++)
                        {
                            if (!Item(string.Format("{0} x", j + 1), out int x))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item(string.Format("{0} y", j + 1), out int y))
                            {
                                throw new IOException(not_found_text);
                            }

                            polygon.Points.Add((x, y));
                        }

                        if (!SeekToItem("points end:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(polygon);
                        break;
                    case ToolsInfo.eTool.CONE:
                        ToolsInfo.ConeData cone = new ToolsInfo.ConeData();

                        if (!Item("view id", out cone.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out cone.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out cone.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("trend", out cone.Trend))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plunge", out cone.Plunge))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The cone angle is read after the trend and plunge, and it is the only
                        // entry a cone has that a pitch grid lacks.
                        if (!Item("cone angle", out cone.ConeAngle))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(cone);
                        break;
                    case ToolsInfo.eTool.TREND_LINE:
                        ToolsInfo.TrendLineData trend_line = new ToolsInfo.TrendLineData();

                        if (!Item("view id", out trend_line.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out trend_line.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out trend_line.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // A trend line stores only a trend, under the key "trend_to_use".
                        if (!Item("trend_to_use", out trend_line.Trend))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(trend_line);
                        break;
                    case ToolsInfo.eTool.PITCH_GRID:
                        ToolsInfo.PitchGridData pitch_grid = new ToolsInfo.PitchGridData();

                        if (!Item("view id", out pitch_grid.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out pitch_grid.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out pitch_grid.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // A pitch grid stores only a trend and plunge, under the same key names
                        // the cone uses.
                        if (!Item("trend", out pitch_grid.Trend))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plunge", out pitch_grid.Plunge))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(pitch_grid);
                        break;
                    case ToolsInfo.eTool.FOLD_ANALYSIS:
                        ToolsInfo.FoldAnalysisData fold = new ToolsInfo.FoldAnalysisData();

                        if (!Item("view id", out fold.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out fold.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out fold.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The fold's own identifier uses the bare key "id", unlike the "plane id"
                        // key in the plane blocks.
                        if (!Item("id", out fold.FoldID))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The window visibility flag is read before the window block and is
                        // required whatever its value.
                        if (!Item("show window", out fold.ShowWindow))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The fold window block is required. If it is absent, the else branch
                        // fails the load just as the other missing markers do.
                        if (SeekToItem("window start:"))
                        {
                            if (!Item("num points", out int num))
                            {
                                throw new IOException(not_found_text);
                            }

                            if (!Item("points", out string points))
                            {
                                throw new IOException(not_found_text);
                            }

                            // Same "x:y," point format and the same failure cases as the freehand
                            // set window.
                            fold.Points = points.TrimEnd(',').Split(',')
                                .Select(pair => pair.Split(':'))
                                .Select(parts => (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)))
                                .ToList();

                            if (!SeekToItem("window end:"))
                            {
                                throw new IOException(not_found_text);
                            }
                        }
                        else
                        {
                            throw new IOException(not_found_text);
                        }

                        // The unweighted and weighted fold planes follow the window in that order,
                        // each inside its own markers.
                        if (!SeekToItem("unweighted plane start:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        // Each fold plane block holds trend, plunge, plane id and plane string id.
                        // These are a subset of the keys in a user plane block.
                        if (!Item("trend", out fold.UnweightedFold.Trend))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plunge", out fold.UnweightedFold.Plunge))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plane id", out fold.UnweightedFold.PlaneID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plane string id", out fold.UnweightedFold.PlaneName))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!SeekToItem("unweighted plane end:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The weighted block is looked for only after the unweighted block has
                        // closed, so the two cannot swap places in the file.
                        if (!SeekToItem("weighted plane start:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("trend", out fold.WeightedFold.Trend))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plunge", out fold.WeightedFold.Plunge))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plane id", out fold.WeightedFold.PlaneID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("plane string id", out fold.WeightedFold.PlaneName))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!SeekToItem("weighted plane end:"))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The fold is added only after its window and both plane blocks have been
                        // read.
                        m_tools.ToolList.Add(fold);
                        break;
                    case ToolsInfo.eTool.INTERSECTON_CALCULATOR:
                        ToolsInfo.IntersectionCalculatorData intersect = new ToolsInfo.IntersectionCalculatorData();

                        if (!Item("view id", out intersect.ViewID))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("drawing color", out intersect.Color))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("line width", out intersect.LineWidth))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The two input directions and the result are each read as a trend then a
                        // plunge. All six values come from the file, and nothing is calculated
                        // here.
                        if (!Item("first_point trend", out intersect.Trend1))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("first_point plunge", out intersect.Plunge1))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("second_point trend", out intersect.Trend2))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("second_point plunge", out intersect.Plunge2))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("result_point trend", out intersect.CalculatedTrend))
                        {
                            throw new IOException(not_found_text);
                        }

                        if (!Item("result_point plunge", out intersect.CalculatedPlunge))
                        {
                            throw new IOException(not_found_text);
                        }

                        // The intersection calculator's type is taken from the "stereonet mode"
                        // key.
                        if (!Item("stereonet mode", out intersect.Type))
                        {
                            throw new IOException(not_found_text);
                        }

                        m_tools.ToolList.Add(intersect);
                        break;
                    // An unknown tool type stops the load, because the keys that would follow
                    // cannot be known.
                    default:
                        // Like the default case for set windows, this text replaces "Could not
                        // read tools." in the wrapped message.
                        throw new IOException("Could not read Tool.");
                }

                // The closing marker is checked once for every tool kind, after the switch. It
                // carries the same 1-based number as the tool's start marker.
                if (!SeekToItem(string.Format("tool {0} end:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }
            }

            // With "num tools" 0 this marker is looked for straight after the count.
            if (!SeekToItem("tools end:"))
            {
                throw new IOException(not_found_text);
            }
        }


        /// <summary>
        /// View Settings
        /// </summary>
        protected void ReadViewSettings()
        {
            // This text covers the view list and its own markers. Each helper reader below reports
            // its own text instead.
            string not_found_text = "Could not view settings.";

            if (!SeekToItem("views start:"))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("num views", out int num_views))
            {
                throw new IOException(not_found_text);
            }

            // The capacity comes from "num views". Each view adds one settings object, so the list
            // ends up holding exactly num_views entries when the load succeeds.
            m_view_settings.StereonetViewList = new List<ViewSettingsInfo.StereonetViewSettings>(num_views);

            for (int i = 0; i < num_views; i++)
            {
                if (!SeekToItem(string.Format("view {0} start:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }

                // A new settings object is made for each view. Its Display, RosettePlot and other
                // parts are filled by the helpers below, and the object is added to the list
                // afterwards.
                var settings = new ViewSettingsInfo.StereonetViewSettings();
                // The view type and GUID are the only entries read directly at this level.
                // Everything else inside a view is read by the helpers.
                if (!Item("view type", out settings.Type))
                {
                    throw new IOException(not_found_text);
                }

                // The view type and GUID sit before the "stereonet start:" marker.
                if (!Item("view GUID", out settings.GUID))
                {
                    throw new IOException(not_found_text);
                }

                if (!SeekToItem("stereonet start:"))
                {
                    throw new IOException(not_found_text);
                }

                // Passed by ref so that each helper writes into the field of this view's settings
                // directly.
                ReadDisplayOptions(ref settings.Display);
                // Each helper finds its own start and end markers, so the nested blocks must
                // appear in the order of these calls: display, rosette, vector contours,
                // intersection contours, symbolic, kinematic.
                ReadRosetteOptions(ref settings.RosettePlot);
                ReadContourVectorPresets(ref settings.ContourVector);
                ReadContourIntersectionPresets(ref settings.ContourIntersection);
                ReadSymbolic(ref settings.SymbolicPlot);
                ReadKinematicOptions(ref settings.Kinematic);

                // This check runs after all six helpers, so the kinematic block has to be closed
                // before the stereonet block is.
                if (!SeekToItem("stereonet end:"))
                {
                    throw new IOException(not_found_text);
                }

                // The view is added after its stereonet block closes and before its numbered end
                // marker is checked.
                m_view_settings.StereonetViewList.Add(settings);
                if (!SeekToItem(string.Format("view {0} end:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }
            }

            // With "num views" 0 this marker is looked for right after the count.
            if (!SeekToItem("views end:"))
            {
                throw new IOException(not_found_text);
            }
        }

        /// <summary>
        /// Reads the grid flags, the numbered colors, the widths, the 3D options, the show flags,
        /// the legend sections and the tool visibility flags. Each color index maps to one named
        /// field here, so renumbering in the file would mean changing this mapping.
        /// </summary>
        void ReadDisplayOptions(ref ViewSettingsInfo.StereonetViewSettings.DisplayOptions display)
        {
            string not_found_text = "Could not display options.";

            if (!SeekToItem("display options start:"))
            {
                throw new IOException(not_found_text);
            }

            // The four grid flags map file words to field names: center to the center cross,
            // outside to the exterior ticks, inside to the cross hairs, and ring to the perimeter
            // circle.
            if (!Item("stereo grid center", out display.ShowStereoGridCenterCross))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo grid outside", out display.ShowStereoGridExteriorTicks))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo grid inside", out display.ShowStereoGridCrossHairs))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo grid ring", out display.ShowStereoGridPerimeterCircle))
            {
                throw new IOException(not_found_text);
            }

            // Colors are keyed "color 0" through "color 28" and must all be present.
            if (!Item("color 0", out display.Stereonet2DColor))
            {
                throw new IOException(not_found_text);
            }

            // Colors 1 to 4 are the background, the outer grid, the inner grid and the overlay.
            // Color 0, read just before them, is the 2D stereonet color.
            if (!Item("color 1", out display.BackgroundColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 2", out display.OuterGridColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 3", out display.InnerGridColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 4", out display.OverlayColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 5", out display.RosetteWedgeColor))
            {
                throw new IOException(not_found_text);
            }

            // Colors 5 and 6 belong to the rosette. Colors 7 and 8 are the view-wide confidence
            // and variability cone colors, separate from the per-set cone colors.
            if (!Item("color 6", out display.RosetteTextColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 7", out display.ConfidenceConeColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 8", out display.VariabilityConeColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 9", out display.LabelTextColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 10", out display.GlobalMeanColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 11", out display.SetWindowColor))
            {
                throw new IOException(not_found_text);
            }

            // Colors 12 to 21 are per-tool colors, in the order trend line, cone, pitch grid,
            // arrow, text, ellipse, rectangle, polygon, polyline and line segment.
            if (!Item("color 12", out display.TrendLineColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 13", out display.ConeColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 14", out display.PitchGridColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 15", out display.ArrowColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 16", out display.TextColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 17", out display.EllipseColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 18", out display.RectangleColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 19", out display.PolygonColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 20", out display.PolylineColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 21", out display.LineSegmentColor))
            {
                throw new IOException(not_found_text);
            }

            // Colors 22 to 26 cover user planes, mean set planes, the intersection calculator,
            // fold analysis and the global best fit, in that order.
            if (!Item("color 22", out display.UserPlaneColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 23", out display.MeanSetPlaneColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 24", out display.IntersectionCalculatorColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 25", out display.FoldAnalysisColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 26", out display.GlobalBestFitColor))
            {
                throw new IOException(not_found_text);
            }

            // Colors 27 and 28 are for the 3D stereonet. They are the last numbered colors read
            // before the widths.
            if (!Item("color 27", out display.Stereonet3DColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color 28", out display.Stereonet3DPolePlaneColor))
            {
                throw new IOException(not_found_text);
            }

            // Four widths and the tick spacing come after the colors and before the direction
            // labels, projection and hemisphere.
            if (!Item("stereo inner grid width", out display.StereonetInnerGridWidth))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo outer grid width", out display.StereonetOuterGridWidth))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo overlay width", out display.StereonetOverlayWidth))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo line width", out display.StereonetLineWidth))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo tick spacing", out display.StereonetTickSpacing))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("direction labels", out display.DirectionLabels))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("projection", out display.Projection))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("hemisphere", out display.Hemisphere))
            {
                throw new IOException(not_found_text);
            }

            // The 3D entries use short keys for longer field names: "3D stereo 2D" fills the
            // 2D-in-3D flag, "inter trace" the vector lines, "joint trace" the plane projection,
            // and "pole trace" the vector projection.
            if (!Item("3D sphere type", out display.Stereonet3DSphereType))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("3D stereo 2D", out display.Stereonet3DShowStereonet2D))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("3D inter trace", out display.Stereonet3DShowVectorLines))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("3D joint trace", out display.Stereonet3DShowPlaneProjection))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("3D pole trace", out display.Stereonet3DShowVectorProjection))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo overlay show", out display.ShowStereonetOverlay))
            {
                throw new IOException(not_found_text);
            }

            // The overlay's plunge is read before its trend, the reverse of the trend-then-plunge
            // order used in the plane blocks.
            if (!Item("stereo overlay plunge", out display.StereonetOverlayPlunge))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo overlay trend", out display.StereonetOverlayTrend))
            {
                throw new IOException(not_found_text);
            }

            // The run of show flags starting here fills view-level visibility for vectors, grid
            // data planes, the legend, intersections, major planes, mean planes, user planes,
            // contours, set windows and all tools.
            if (!Item("stereo show vectors", out display.ShowVectors))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show grid data planes", out display.ShowGridDataPlanes))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show legend", out display.ShowLegend))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo intersect show", out display.ShowIntersections))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show major planes", out display.ShowMajorPlanes))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show mean planes", out display.ShowMeanSetPlanes))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show user planes", out display.ShowUserPlanes))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show contours", out display.ShowContours))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show set windows", out display.ShowSetWindows))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo show all tools", out display.ShowTools))
            {
                throw new IOException(not_found_text);
            }

            // The global mean and best fit flags come after the tool flags and before the traverse
            // flags.
            if (!Item("show global mean", out display.ShowGlobalMean))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show global best fit", out display.ShowGlobalBestFit))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show traverses", out display.ShowTraverses))
            {
                throw new IOException(not_found_text);
            }

            // The two traverse point options are read separately from the main traverse flag.
            // "all" fills ShowTraverseAllPoints and "last" fills ShowTraverseLastPoint.
            if (!Item("show traverses all", out display.ShowTraverseAllPoints))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show traverses last", out display.ShowTraverseLastPoint))
            {
                throw new IOException(not_found_text);
            }

            // The "stereo weighted" key fills ApplyTerzaghiWeighting.
            if (!Item("stereo weighted", out display.ApplyTerzaghiWeighting))
            {
                throw new IOException(not_found_text);
            }

            // The overlay type, stereonet mode, vector type and contour type follow the weighting
            // flag, in that order.
            if (!Item("overlay type", out display.StereonetOverlayType))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereonet mode", out display.StereonetMode))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("vector type", out display.VectorType))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("contour type", out display.ContourType))
            {
                throw new IOException(not_found_text);
            }

            // Legend sections 0 to 4 map to the symbols, contour, kinematic, major planes and
            // properties legends.
            if (!Item("show legend section 0", out display.ShowSymbolsLegend))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show legend section 1", out display.ShowContourLegend))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show legend section 2", out display.ShowKinematicLegend))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show legend section 3", out display.ShowMajorPlanesLegend))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show legend section 4", out display.ShowPropertiesLegend))
            {
                throw new IOException(not_found_text);
            }

            // The tool visibility numbers are not consecutive, and only the numbers listed here
            // are read: 1, 5, 11 to 20.
            if (!Item("show tool 1", out display.ShowTrendLine))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 5", out display.ShowPitchGrid))
            {
                throw new IOException(not_found_text);
            }

            // Tool numbers 11 to 20 run cone, arrow, text, line segment, rectangle, ellipse,
            // polygon, polyline, fold analysis and intersection calculator. This differs from the
            // order of the tool colors.
            if (!Item("show tool 11", out display.ShowCone))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 12", out display.ShowArrow))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 13", out display.ShowText))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 14", out display.ShowLineSegment))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 15", out display.ShowRectangle))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 16", out display.ShowEllipse))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 17", out display.ShowPolygon))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 18", out display.ShowPolyline))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 19", out display.ShowFoldAnalysis))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tool 20", out display.ShowIntersectionCalculator))
            {
                throw new IOException(not_found_text);
            }

            // The end marker is looked for only after the last tool flag, "show tool 20", has been
            // read.
            if (!SeekToItem("display options end:"))
            {
                throw new IOException(not_found_text);
            }
        }

        /// <summary>
        /// Reads the rosette settings. Key names here are in a different style from the rest of the
        /// file, so they must be matched exactly as written.
        /// </summary>
        void ReadRosetteOptions(ref ViewSettingsInfo.StereonetViewSettings.RosetteOptions rosette)
        {
            string not_found_text = "Could not read rosette options.";

            if (!SeekToItem("rosette options start:"))
            {
                throw new IOException(not_found_text);
            }


            // The scale and weighting flags come before the sightline entries and the bin
            // settings.
            if (!Item("UserDefinedScale", out rosette.UserDefinedScale))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("Weighted", out rosette.Weighted))
            {
                throw new IOException(not_found_text);
            }


            // The bare "Plunge" and "Trend" keys fill the sightline normal fields, plunge first.
            if (!Item("Plunge", out rosette.SightlineNormalPlunge))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("Trend", out rosette.SightlineNormalTrend))
            {
                throw new IOException(not_found_text);
            }


            // "BinUserMax" fills the unweighted planes-per-circle-increment value and
            // "WBinUserMax" fills the weighted one.
            if (!Item("BinUserMax", out rosette.NumPlanesPerCircleIncrementUnweighted))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("WBinUserMax", out rosette.NumPlanesPerCircleIncrementWeighted))
            {
                throw new IOException(not_found_text);
            }

            // "BinStart" fills BinStartAngle and "BinIncr" fills BinSize. The angle limits follow.
            if (!Item("BinStart", out rosette.BinStartAngle))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("BinIncr", out rosette.BinSize))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("AngleMin", out rosette.AngleMin))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("AngleMax", out rosette.AngleMax))
            {
                throw new IOException(not_found_text);
            }

            if (!SeekToItem("rosette options end:"))
            {
                throw new IOException(not_found_text);
            }
        }

        /// <summary>
        /// Reads the contour settings for vectors. The intersection preset reader below uses the
        /// same keys under different section markers.
        /// </summary>
        void ReadContourVectorPresets(ref ViewSettingsInfo.StereonetViewSettings.ContourOptions contour)
        {
            string not_found_text = "Could not read contour options.";

            if (!SeekToItem("contour vector presets start:"))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("preset_name", out contour.PresetName))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("auto_range", out contour.AutoRange))
            {
                throw new IOException(not_found_text);
            }

            // The custom min and max are present only when auto range is off. With auto range on,
            // these fields keep whatever values the struct already held and are not read.
            if (!contour.AutoRange)
            {
                if (!Item("custom_min", out contour.CustomMin))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("custom_max", out contour.CustomMax))
                {
                    throw new IOException(not_found_text);
                }
            }

            // For example, with auto_range false the file must give custom_min and custom_max, say
            // 0 and 8, before num_intervals. With auto_range true the next key asked for is
            // num_intervals.
            if (!Item("num_intervals", out contour.NumIntervals))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_mode", out contour.FillMode))
            {
                throw new IOException(not_found_text);
            }

            // "clr_min" and "clr_max" fill ColorMin and ColorMax, and the "interpolation" key
            // fills FillMethod.
            if (!Item("clr_min", out contour.ColorMin))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("clr_max", out contour.ColorMax))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("interpolation", out contour.FillMethod))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_below_min", out contour.FillBelowMin))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_above_max", out contour.FillAboveMax))
            {
                throw new IOException(not_found_text);
            }

            // "distribution" fills DensityCalculationDistribution, and "counting circle size"
            // fills CountCircleSize. These two close the preset before its end marker.
            if (!Item("distribution", out contour.DensityCalculationDistribution))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("counting circle size", out contour.CountCircleSize))
            {
                throw new IOException(not_found_text);
            }

            if (!SeekToItem("contour vector presets end:"))
            {
                throw new IOException(not_found_text);
            }
        }

        /// <summary>
        /// Same layout and conditional custom range as the vector preset reader.
        /// </summary>
        void ReadContourIntersectionPresets(ref ViewSettingsInfo.StereonetViewSettings.ContourOptions contour)
        {
            // This is the same message the vector reader uses, so a wrapped error does not say
            // which of the two contour blocks failed.
            string not_found_text = "Could not read contour options.";

            if (!SeekToItem("contour intersection presets start:"))
            {
                throw new IOException(not_found_text);
            }

            // The same ContourOptions layout is filled through the separate ContourIntersection
            // field, so the vector and intersection presets stay independent of each other.
            if (!Item("preset_name", out contour.PresetName))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("auto_range", out contour.AutoRange))
            {
                throw new IOException(not_found_text);
            }

            // The decision uses the auto_range value just read into this preset, not the vector
            // preset's value.
            if (!contour.AutoRange)
            {
                if (!Item("custom_min", out contour.CustomMin))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("custom_max", out contour.CustomMax))
                {
                    throw new IOException(not_found_text);
                }
            }

            if (!Item("num_intervals", out contour.NumIntervals))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_mode", out contour.FillMode))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("clr_min", out contour.ColorMin))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("clr_max", out contour.ColorMax))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("interpolation", out contour.FillMethod))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_below_min", out contour.FillBelowMin))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_above_max", out contour.FillAboveMax))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("distribution", out contour.DensityCalculationDistribution))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("counting circle size", out contour.CountCircleSize))
            {
                throw new IOException(not_found_text);
            }

            if (!SeekToItem("contour intersection presets end:"))
            {
                throw new IOException(not_found_text);
            }
        }

        /// <summary>
        /// Reads the symbolic settings: the symbolic block, the scatter block, then a count of
        /// symbols followed by numbered symbol blocks. All of these sit inside "symbolic start:"
        /// and "symbolic end:".
        /// </summary>
        void ReadSymbolic(ref ViewSettingsInfo.StereonetViewSettings.SymbolicOptions symbolic)
        {
            string not_found_text = "Could not read symbolic options.";

            if (!SeekToItem("symbolic start:"))
            {
                throw new IOException(not_found_text);
            }

            // The settings block is nested inside the symbolic block, so the two start markers are
            // looked for one after the other.
            if (!SeekToItem("symbolic settings start:"))
            {
                throw new IOException(not_found_text);
            }

            // "datatype", "mind" and "maxd" fill DataType, Min and Max, and "defaultdrange"
            // follows them.
            if (!Item("datatype", out symbolic.Symbolic.DataType))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("mind", out symbolic.Symbolic.Min))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("maxd", out symbolic.Symbolic.Max))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("defaultdrange", out symbolic.Symbolic.DefaultRange))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("qualitative", out symbolic.Symbolic.Qualitative))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("logscale", out symbolic.Symbolic.LogScale))
            {
                throw new IOException(not_found_text);
            }

            // The quantitative interval count is stored as a field. The allocated count after it
            // is only a local loop bound.
            if (!Item("num_quant_intervals", out symbolic.Symbolic.NumQuantitativeIntervals))
            {
                throw new IOException(not_found_text);
            }

            // The allocated entries use bare numbers as keys, "1", "2" and so on, and sit between
            // the count and "symbolic settings end:".
            if (!Item("num allocated", out int num_allocated))
            {
                throw new IOException(not_found_text);
            }

            // For example, "num allocated" 3 reads the keys "1", "2" and "3" into Allocated[0],
            // Allocated[1] and Allocated[2].
            symbolic.Symbolic.Allocated = new List<string>(num_allocated);

            for (int i = 0; i < num_allocated; i++)
            {
                if (!Item((i + 1).ToString(), out string value))
                {
                    throw new IOException(not_found_text);
                }

                symbolic.Symbolic.Allocated.Add(value);
            }

            if (!SeekToItem("symbolic settings end:"))
            {
                throw new IOException(not_found_text);
            }


            if (!SeekToItem("scatter settings start:"))
            {
                throw new IOException(not_found_text);
            }

            // The "1" and "2" keys fill the From and To fields of the scatter settings, and
            // "fill_bk" fills Fill.
            if (!Item("scale1", out symbolic.Scatter.FromScale))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("scale2", out symbolic.Scatter.ToScale))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("c1_border", out symbolic.Scatter.FromBorderColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("c2_border", out symbolic.Scatter.ToBorderColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("c1_fill", out symbolic.Scatter.FromFillColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("c2_fill", out symbolic.Scatter.ToFillColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("fill_bk", out symbolic.Scatter.Fill))
            {
                throw new IOException(not_found_text);
            }

            if (!SeekToItem("scatter settings end:"))
            {
                throw new IOException(not_found_text);
            }


            // The symbol count sits after the scatter block, outside any sub-marker.
            if (!Item("num defined symbols", out int num_symbols))
            {
                throw new IOException(not_found_text);
            }

            // The symbol list is sized from the count and filled one block at a time, each block
            // numbered from 1.
            symbolic.SymbolList = new List<ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol>(num_symbols);

            for (int i = 0; i < num_symbols; i++)
            {
                if (!SeekToItem(string.Format("symbol {0} start:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }

                ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol symbol = new ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol();
                if (!Item("style", out symbol.Style))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("scale", out symbol.Scale))
                {
                    throw new IOException(not_found_text);
                }

                // "pen color" fills LineColor and "brush color" fills FillColor.
                if (!Item("pen color", out symbol.LineColor))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("brush color", out symbol.FillColor))
                {
                    throw new IOException(not_found_text);
                }

                if (!Item("fill", out symbol.Fill))
                {
                    throw new IOException(not_found_text);
                }

                // The symbol is added before its closing marker is checked.
                symbolic.SymbolList.Add(symbol);
                if (!SeekToItem(string.Format("symbol {0} end:", i + 1)))
                {
                    throw new IOException(not_found_text);
                }
            }

            // The symbolic block closes only after every symbol block, so the settings, scatter
            // and symbol sections all have to sit inside it.
            if (!SeekToItem("symbolic end:"))
            {
                throw new IOException(not_found_text);
            }
        }

        /// <summary>
        /// Reads the kinematic analysis settings.
        /// </summary>
        void ReadKinematicOptions(ref ViewSettingsInfo.StereonetViewSettings.KinematicOptions kinematic)
        {
            string not_found_text = "Could not read kinematic options.";

            if (!SeekToItem("kinematic options start:"))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show in view", out kinematic.ShowInView))
            {
                throw new IOException(not_found_text);
            }

            // The type is read into an int local first because it is cast to the enum afterwards,
            // not read into the field directly.
            if (!Item("type to show", out int item))
            {
                throw new IOException(not_found_text);
            }

            // The integer is cast to the enum directly, so any value in the file is accepted,
            // including values that match no named member.
            kinematic.TypeToShow = (ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eKinematicAnalysisType)item;

            // The "show tools" keys map to construction lines and the slope plane. The matching
            // "color tools" keys later fill ContructionLinesColor and SlopePlaneColor.
            if (!Item("show tools", out kinematic.ShowConstructionLines))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show tools plane", out kinematic.ShowSlopePlane))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show highlight", out kinematic.ShowHighlight))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("show outline", out kinematic.ShowOutline))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("hide intersections", out kinematic.HideIntersections))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("declination correction", out kinematic.ApplyDeclinationCorrection))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("highlight vectors", out kinematic.HighlightCriticalVectors))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color tools", out kinematic.ContructionLinesColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color tools plane", out kinematic.SlopePlaneColor))
            {
                throw new IOException(not_found_text);
            }

            // The two highlight colors are kept apart as primary and secondary. "alpha highlight"
            // later fills HighlightTransparency.
            if (!Item("color highlight1", out kinematic.HighlightPrimaryColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color highlight2", out kinematic.HighlightSecondaryColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("color outline", out kinematic.OutlineColor))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("alpha highlight", out kinematic.HighlightTransparency))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("width outline", out kinematic.OutlineLineWidth))
            {
                throw new IOException(not_found_text);
            }

            // The slope plane width is read after the outline width and before the set-versus-set
            // IDs.
            if (!Item("slope plane line width", out kinematic.SlopePlaneLineWidth))
            {
                throw new IOException(not_found_text);
            }

            // The two set IDs used for the set-versus-set intersection are read as separate keys.
            if (!Item("stereo intersect setid1", out kinematic.SetVersusSetID1))
            {
                throw new IOException(not_found_text);
            }

            if (!Item("stereo intersect setid2", out kinematic.SetVersusSetID2))
            {
                throw new IOException(not_found_text);
            }

            // The intersection mode is the last entry read before the block's end marker.
            if (!Item("intersection mode", out kinematic.IntersectionType))
            {
                throw new IOException(not_found_text);
            }


            if (!SeekToItem("kinematic options end:"))
            {
                throw new IOException(not_found_text);
            }
        }
    }
}
