/*
 * Parses a line-oriented .dipsvs view-state file into four public result objects: data sets with
 * their windows and mean-plane statistics, user planes, drawing tools, and per-view stereonet
 * settings. LoadFile runs the section readers in a fixed sequence. Most of them seek to a start
 * marker, pull keyed values in file order through the inherited Item overloads, and then seek to
 * an end marker. All readers share the base reader's position, so each picks up where the previous
 * one stopped. The only other state passed between them is m_file_version, which
 * ReadDisplayOptions checks. The first failed lookup throws an IOException for its section, and
 * LoadFile rewraps it with the file name before closing the reader.
 */
using DipsLegacyFileReader.Data;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DipsLegacyFileReader
{
    /// <summary>
    /// This reads the line-oriented view-state text file on top of DipsTextFileStreamReader. Call
    /// LoadFile once; the public fields hold the results after it returns.
    /// </summary>
    public class DIPSVS8TextFile : DipsTextFileStreamReader
    {
        /// <summary>
        /// The file extension for this format, stored with its leading dot.
        /// </summary>
        public const string DIPS_EXT_DIPSVS = ".dipsvs";

        /// <summary>
        /// Used only to name the file in LoadFile's error message. With the stream constructor it
        /// is just a label the caller passes, since only the stream goes to the base reader.
        /// </summary>
        private string m_filename;
        /// <summary>
        /// Filled by ReadFileVersion and read by ReadDisplayOptions to decide whether "show filter
        /// label" is present. The comparison is a strict greater-than on a double, so a file whose
        /// version reads as 8.013 counts as old, while 8.014 counts as new.
        /// </summary>
        public double m_file_version;

        //Data In File
        public SetInfo m_sets = new SetInfo();
        /// <summary>
        /// The result objects are created with the instance, and the readers only assign the lists
        /// and fields inside them. If a load fails, sections read before the failure stay filled,
        /// the failing section's list holds whatever was added before the throw, and later sections
        /// keep their initial contents.
        /// </summary>
        public UserPlaneInfo m_user_planes= new UserPlaneInfo();
        /// <summary>
        /// Each entry is the concrete ToolsInfo data class chosen by that tool's type code in
        /// ReadTools, held behind the ToolsInfo.ITool interface, in file order.
        /// </summary>
        public ToolsInfo m_tools= new ToolsInfo();
        /// <summary>
        /// Holds one StereonetViewSettings entry per numbered view block, in the order the views
        /// appear.
        /// </summary>
        public ViewSettingsInfo m_view_settings= new ViewSettingsInfo();

        /// <summary>
        /// No file content is read here. Reading starts only when LoadFile is called, and the path
        /// is kept so errors can name it.
        /// </summary>
        public DIPSVS8TextFile (string filename)
            : base(filename)
        {
            m_filename = filename;
        }

        /// <summary>
        /// Only the stream goes to the base reader. The filename serves only to label LoadFile's
        /// error text, so it need not be a real path.
        /// </summary>
        public DIPSVS8TextFile(Stream stream, string filename)
            : base(stream)
        {
            m_filename = filename;
        }

        /// <summary>
        /// Callers see one exception type for every failure. For example, if the sets section
        /// fails, the message reads "Could not load file views.dipsvs. Could not read sets." and
        /// InnerException holds that section's IOException, or a FormatException when a point
        /// coordinate fails to parse.
        /// </summary>
        public void LoadFile()
        {
            // The sections are read in the same order they appear in the file: version, sets, user
            // planes, tools, views. ReadDisplayOptions depends on m_file_version, so the version
            // has to be read first.
            try
            {
                ReadFileVersion() ;
                ReadSets();
                ReadUserPlanes();
                ReadTools();
                ReadViewSettings();
            }
            catch (Exception ex)
            {
                // Every failure, including parse exceptions from inside lambdas, is rethrown as an
                // IOException that names the file. The original exception is kept as the inner
                // exception.
                throw new IOException("Could not load file " + m_filename + ". " + ex.Message, ex);
            }
            finally
            {
                // The stream is closed whether the load succeeds or fails, so any instance can
                // load at most once.
                Close();
            }
        }

        protected void ReadFileVersion()
        {
            // Both lookups share this message, so a missing header and a missing or unreadable
            // version entry produce the same error text.
            String msg = "Could not read file version.";
            // Each block is found by its marker text. Inside a block, entries are read one after
            // another in file order, so reordering any Item call breaks loading unless the writer
            // is changed to match.
            if (!SeekToItem("Dips View States File:")) throw new IOException(msg);
            // The version is read as a double so that a fractional value such as 8.013 keeps its
            // digits for the later comparison in ReadDisplayOptions.
            if (!Item("version",out m_file_version)) throw new IOException(msg);
        }

        /// <summary>
        /// Reads the data-sets section. Each set holds an ID, an outline flag, its windows, then
        /// two mean-plane blocks and two statistics blocks, and every level is wrapped in numbered
        /// or fixed start and end markers. One message covers all failures here except an unknown
        /// window type, which has its own text.
        /// </summary>
        protected void ReadSets()
        {
            string msg = "Could not read sets.";
            if (!SeekToItem("data sets start:")) throw new IOException(msg);
            // The custom interval is read once, before the set count, so it sits at section level
            // rather than inside any set block.
            if (!Item("custom interval", out m_sets.ConfidenceConeCustomInterval)) throw new IOException(msg);
            int num_set;
            if (!Item("num data sets", out num_set)) throw new IOException(msg);
            // Counts serve only as list capacity hints. A negative count makes the List
            // constructor throw, which LoadFile reports as a load failure, and a count of zero
            // simply gives an empty list.
            m_sets.SetList = new List<SetData>(num_set);
            for (int i = 0; i < num_set; i++)
            {
                // The numbered markers are 1-based, so the index i maps to "set i+1 start:".
                if (!SeekToItem("set " + (i + 1) + " start:")) throw new IOException(msg);
                // The mean-plane members of this SetData are filled in place through out
                // arguments, so the constructor has to supply them. If one were null, the first
                // write would throw and fail the load.
                SetData set = new SetData();

                if (!Item("ID", out set.SetID)) throw new IOException(msg);
                // Every set has these two entries before its window count. Nothing checks the ID
                // against other sets, so duplicate IDs are kept as they are.
                if (!Item("show outline", out set.ShowWindowOutline)) throw new IOException(msg);

                int num_wind;
                if (!Item("num windows", out num_wind)) throw new IOException(msg);
                // The "windows start:" and "windows end:" markers are required even when the count
                // is zero, so a set without windows still carries both.
                if (!SeekToItem("windows start:")) throw new IOException(msg);
                set.SetWindows = new List<SetData.ISetWindow>(num_wind);
                for (int j = 0; j < num_wind; j++)
                {
                    // Window numbering restarts at 1 inside every set, so the first window of each
                    // set is sought as "wind 1 start:".
                    if (!SeekToItem("wind " + (j + 1) + " start:")) throw new IOException(msg);
                    SetData.eWindowType wind_type;
                    // The type code picks both the window class and the keys that follow. All
                    // three handled kinds begin with drawing color, line width and wrap, and they
                    // differ only after that.
                    if (!Item("tool type", out wind_type)) throw new IOException(msg);
                    switch (wind_type)
                    {
                        case SetData.eWindowType.CURVED_WINDOW:
                            SetData.CurvedSetWindow curved_set_window = new SetData.CurvedSetWindow();

                            if (!Item("drawing color", out curved_set_window.Color)) throw new IOException(msg);
                            if (!Item("line width", out curved_set_window.LineWidth)) throw new IOException(msg);
                            if (!Item("wrap", out curved_set_window.Wrapped)) throw new IOException(msg);
                            // The curved window's two directions are read as trend1, trend2, then
                            // plunge1, plunge2, not as two trend-plunge pairs, so the keys must
                            // stay in this order.
                            if (!Item("trend1", out curved_set_window.Trend1)) throw new IOException(msg);
                            if (!Item("trend2", out curved_set_window.Trend2)) throw new IOException(msg);
                            if (!Item("plunge1", out curved_set_window.Plunge1)) throw new IOException(msg);
                            if (!Item("plunge2", out curved_set_window.Plunge2)) throw new IOException(msg);

                            set.SetWindows.Add(curved_set_window);
                            break;
                        case SetData.eWindowType.CIRCULAR_WINDOW:
                            SetData.CircularSetWindow circular_set_window = new SetData.CircularSetWindow();

                            if (!Item("drawing color", out circular_set_window.Color)) throw new IOException(msg);
                            if (!Item("line width", out circular_set_window.LineWidth)) throw new IOException(msg);
                            if (!Item("wrap", out circular_set_window.Wrapped)) throw new IOException(msg);
                            // A circular window stores one plunge after the common keys and no
                            // trend.
                            if (!Item("plunge", out circular_set_window.Plunge)) throw new IOException(msg);

                            set.SetWindows.Add(circular_set_window);
                            break;
                        case SetData.eWindowType.FREEHAND_WINDOW:
                            SetData.FreehandSetWindow freehand_set_window = new SetData.FreehandSetWindow();

                            if (!Item("drawing color", out freehand_set_window.Color)) throw new IOException(msg);
                            if (!Item("line width", out freehand_set_window.LineWidth)) throw new IOException(msg);
                            if (!Item("wrap", out freehand_set_window.Wrapped)) throw new IOException(msg);
                            // The cluster-analysis flag comes before the point count and is read
                            // whether or not any points follow.
                            if (!Item("from cluster analysis", out freehand_set_window.IsFromClusterAnalysis)) throw new IOException(msg);
                            int num_points;
                            // The count is only tested against zero. When it is positive, the
                            // number of points comes from the string, so a count of 3 with four
                            // pairs in the string gives four points.
                            if (!Item("num points", out num_points)) throw new IOException(msg);
                            // A freehand window that has zero points has no "points" entry and is
                            // never added to SetWindows, so SetWindows can end up shorter than
                            // "num windows". Even so, the matching "wind N end:" marker is still
                            // required.
                            if (num_points > 0)
                            {
                                string coords;
                                if (!Item("points", out coords)) throw new IOException(msg);
                                // Points are packed into one string as "x:y" pairs separated by
                                // commas, for example "1.5:2,3:4.25," which gives (1.5, 2) and (3,
                                // 4.25). Empty entries, such as the one after a trailing comma,
                                // are skipped. The numbers are parsed with the invariant culture,
                                // so a decimal comma never appears inside a value.
                                freehand_set_window.Points = coords
                                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(p =>
                                    {
                                        // A pair with no ':' leaves parts holding a single
                                        // element, so parts[1] throws. LoadFile then wraps that
                                        // exception in an IOException.
                                        var parts = p.Split(':');
                                        // Extra ":" parts are ignored, so "1:2:3" yields (1, 2). A
                                        // number that double.Parse rejects throws FormatException,
                                        // which LoadFile also wraps.
                                        return (double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                                    }).ToList();
                                set.SetWindows.Add(freehand_set_window);
                            }
                            break;
                        default:
                            // A window type that has no case here aborts the whole load. Nothing
                            // is skipped.
                            throw new IOException("Could not read Set Window.");
                    }
                    // The end marker uses the same 1-based number as the start marker, so both
                    // lookups must use j + 1.
                    if (!SeekToItem("wind " + (j + 1) + " end:")) throw new IOException(msg);
                }
                // After the last window, the set-level "windows end:" marker must appear before
                // the mean-plane blocks.
                if (!SeekToItem("windows end:")) throw new IOException(msg);

                // The mean-plane blocks come unweighted first, then weighted. Both blocks use
                // identical keys, so they are told apart only by their order and markers.
                if (!SeekToItem("mean plane unweighted start:")) throw new IOException(msg);
                // These keys and their order match the user-plane entries in ReadUserPlanes up to
                // and including "show ticks". The user-plane block then adds lineation entries.
                if (!Item("drawing color", out set.MeanSetPlaneStatisticsUnweighted.Color)) throw new IOException(msg);
                if (!Item("line width", out set.MeanSetPlaneStatisticsUnweighted.LineWidth)) throw new IOException(msg);
                if (!Item("trend", out set.MeanSetPlaneStatisticsUnweighted.Trend)) throw new IOException(msg);
                if (!Item("plunge", out set.MeanSetPlaneStatisticsUnweighted.Plunge)) throw new IOException(msg);
                if (!Item("plane id", out set.MeanSetPlaneStatisticsUnweighted.PlaneID)) throw new IOException(msg);
                // Two identifiers, "plane id" and "plane string id", are read into separate
                // fields, and neither is checked against the other.
                if (!Item("plane string id", out set.MeanSetPlaneStatisticsUnweighted.PlaneName)) throw new IOException(msg);

                // The key really is "daylight " with a trailing space. It has to match the file
                // text exactly, so the space must stay.
                if (!Item("daylight ", out set.MeanSetPlaneStatisticsUnweighted.ShowDaylightEnvelope)) throw new IOException(msg);

                if (!Item("label", out set.MeanSetPlaneStatisticsUnweighted.Label)) throw new IOException(msg);
                // Pole and plane flags alternate in pairs: show pole then show plane, then their
                // labels, then their IDs.
                if (!Item("show pole", out set.MeanSetPlaneStatisticsUnweighted.ShowPole)) throw new IOException(msg);
                if (!Item("show plane", out set.MeanSetPlaneStatisticsUnweighted.ShowPlane)) throw new IOException(msg);
                if (!Item("show pole label", out set.MeanSetPlaneStatisticsUnweighted.ShowPoleLabel)) throw new IOException(msg);
                if (!Item("show plane label", out set.MeanSetPlaneStatisticsUnweighted.ShowPlaneLabel)) throw new IOException(msg);
                if (!Item("show pole id", out set.MeanSetPlaneStatisticsUnweighted.ShowPoleID)) throw new IOException(msg);
                if (!Item("show plane id", out set.MeanSetPlaneStatisticsUnweighted.ShowPlaneID)) throw new IOException(msg);
                if (!Item("show ticks", out set.MeanSetPlaneStatisticsUnweighted.ShowMarkerTicks)) throw new IOException(msg);
                if (!SeekToItem("mean plane unweighted end:")) throw new IOException(msg);

                // This block uses the same keys in the same order as the unweighted block but
                // writes into the weighted object. A key change in one block has to be made in the
                // other too.
                if (!SeekToItem("mean plane weighted start:")) throw new IOException(msg);
                if (!Item("drawing color", out set.MeanSetPlaneStatisticsWeighted.Color)) throw new IOException(msg);
                if (!Item("line width", out set.MeanSetPlaneStatisticsWeighted.LineWidth)) throw new IOException(msg);
                if (!Item("trend", out set.MeanSetPlaneStatisticsWeighted.Trend)) throw new IOException(msg);
                if (!Item("plunge", out set.MeanSetPlaneStatisticsWeighted.Plunge)) throw new IOException(msg);
                if (!Item("plane id", out set.MeanSetPlaneStatisticsWeighted.PlaneID)) throw new IOException(msg);
                if (!Item("plane string id", out set.MeanSetPlaneStatisticsWeighted.PlaneName)) throw new IOException(msg);

                if (!Item("daylight ", out set.MeanSetPlaneStatisticsWeighted.ShowDaylightEnvelope)) throw new IOException(msg);

                if (!Item("label", out set.MeanSetPlaneStatisticsWeighted.Label)) throw new IOException(msg);
                if (!Item("show pole", out set.MeanSetPlaneStatisticsWeighted.ShowPole)) throw new IOException(msg);
                if (!Item("show plane", out set.MeanSetPlaneStatisticsWeighted.ShowPlane)) throw new IOException(msg);
                if (!Item("show pole label", out set.MeanSetPlaneStatisticsWeighted.ShowPoleLabel)) throw new IOException(msg);
                if (!Item("show plane label", out set.MeanSetPlaneStatisticsWeighted.ShowPlaneLabel)) throw new IOException(msg);
                if (!Item("show pole id", out set.MeanSetPlaneStatisticsWeighted.ShowPoleID)) throw new IOException(msg);
                if (!Item("show plane id", out set.MeanSetPlaneStatisticsWeighted.ShowPlaneID)) throw new IOException(msg);
                if (!Item("show ticks", out set.MeanSetPlaneStatisticsWeighted.ShowMarkerTicks)) throw new IOException(msg);
                if (!SeekToItem("mean plane weighted end:")) throw new IOException(msg);

                // The statistics blocks fill more fields of the same two mean-plane objects that
                // were filled above. Again the unweighted block precedes the weighted one.
                if (!SeekToItem("statistics unweighted start:")) throw new IOException(msg);
                if (!Item("show confidence", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone)) throw new IOException(msg);
                if (!Item("show variability", out set.MeanSetPlaneStatisticsUnweighted.ShowVariabilityCone)) throw new IOException(msg);
                // The file numbers its levels from 0, and these map onto the 1, 2 and 3
                // standard-deviation cones in turn. Level 3 is the custom interval, whose value is
                // the set-wide ConfidenceConeCustomInterval.
                if (!Item("show level 0", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone1StandardDeviation)) throw new IOException(msg);
                if (!Item("show level 1", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone2StandardDeviation)) throw new IOException(msg);
                if (!Item("show level 2", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone3StandardDeviation)) throw new IOException(msg);
                if (!Item("show level 3", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceConeCustomInterval)) throw new IOException(msg);
                // These cone colours belong to each mean plane. They are separate from the
                // display-wide confidence and variability colours read as "color 7" and "color 8"
                // in ReadDisplayOptions.
                if (!Item("color confidence", out set.MeanSetPlaneStatisticsUnweighted.ConfidenceConeColor)) throw new IOException(msg);
                if (!Item("color variability", out set.MeanSetPlaneStatisticsUnweighted.VariabilityConeColor)) throw new IOException(msg);
                if (!Item("k value", out set.MeanSetPlaneStatisticsUnweighted.FisherK)) throw new IOException(msg);
                if (!SeekToItem("statistics unweighted end:")) throw new IOException(msg);

                // The weighted statistics block repeats the unweighted keys exactly and writes
                // into the weighted mean-plane object.
                if (!SeekToItem("statistics weighted start:")) throw new IOException(msg);
                if (!Item("show confidence", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone)) throw new IOException(msg);
                if (!Item("show variability", out set.MeanSetPlaneStatisticsWeighted.ShowVariabilityCone)) throw new IOException(msg);
                if (!Item("show level 0", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone1StandardDeviation)) throw new IOException(msg);
                if (!Item("show level 1", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone2StandardDeviation)) throw new IOException(msg);
                if (!Item("show level 2", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone3StandardDeviation)) throw new IOException(msg);
                if (!Item("show level 3", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceConeCustomInterval)) throw new IOException(msg);
                if (!Item("color confidence", out set.MeanSetPlaneStatisticsWeighted.ConfidenceConeColor)) throw new IOException(msg);
                if (!Item("color variability", out set.MeanSetPlaneStatisticsWeighted.VariabilityConeColor)) throw new IOException(msg);
                if (!Item("k value", out set.MeanSetPlaneStatisticsWeighted.FisherK)) throw new IOException(msg);
                if (!SeekToItem("statistics weighted end:")) throw new IOException(msg);

                // The set is added before its "set N end:" marker is checked. A missing end marker
                // therefore fails the load with this set already in SetList, while a failure
                // earlier inside the set leaves it out.
                m_sets.SetList.Add(set);
                if (!SeekToItem("set " + (i + 1) + " end:")) throw new IOException(msg);
            }
            // The section end marker is sought after the last set. With a count of zero, this is
            // the next lookup after the count.
            if (!SeekToItem("data sets end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads user planes. Each is a numbered block with the same display keys as a mean plane,
        /// plus a lineation flag and a numbered list of lineations. A plane is added to
        /// UserPlanesList before its end marker is checked, the same way sets are added.
        /// </summary>
        protected void ReadUserPlanes()
        {
            string msg = "Could not read user planes.";
            if (!SeekToItem("user planes start:")) throw new IOException(msg);
            int num_planes;
            if (!Item("num planes", out num_planes)) throw new IOException(msg);
            m_user_planes.UserPlanesList = new List<UserPlaneData>(num_planes);
            for (int i = 0; i < num_planes; i++)
            {
                // The marker is built with string.Format, giving "user plane 1 start:" for the
                // first plane. The set reader builds the same form of marker by concatenation.
                if (!SeekToItem(string.Format("user plane {0} start:", i + 1))) throw new IOException(msg);
                UserPlaneData plane = new UserPlaneData();
                if (!Item("drawing color", out plane.Color)) throw new IOException(msg);
                if (!Item("line width", out plane.LineWidth)) throw new IOException(msg);
                if (!Item("trend", out plane.Trend)) throw new IOException(msg);
                if (!Item("plunge", out plane.Plunge)) throw new IOException(msg);
                if (!Item("plane id", out plane.PlaneID)) throw new IOException(msg);
                if (!Item("plane string id", out plane.PlaneName)) throw new IOException(msg);
                if (!Item("daylight ", out plane.ShowDaylightEnvelope)) throw new IOException(msg);
                if (!Item("label", out plane.Label)) throw new IOException(msg);
                if (!Item("show pole", out plane.ShowPole)) throw new IOException(msg);
                if (!Item("show plane", out plane.ShowPlane)) throw new IOException(msg);
                if (!Item("show pole label", out plane.ShowPoleLabel)) throw new IOException(msg);
                if (!Item("show plane label", out plane.ShowPlaneLabel)) throw new IOException(msg);
                if (!Item("show pole id", out plane.ShowPoleID)) throw new IOException(msg);
                if (!Item("show plane id", out plane.ShowPlaneID)) throw new IOException(msg);
                if (!Item("show ticks", out plane.ShowMarkerTicks)) throw new IOException(msg);
                // The flag is stored separately from the list, so the lineation list is still read
                // even when this flag is false.
                if (!Item("show lineations", out plane.ShowLineations)) throw new IOException(msg);
                int num_lineations;
                if (!Item("num lineations", out num_lineations)) throw new IOException(msg);
                // A count of zero reads no lineation blocks and leaves an empty list. A negative
                // count throws in the List constructor, as with the other counts.
                plane.Lineations = new List<UserPlaneData.Lineation>(num_lineations);
                for (int j = 0; j < num_lineations; j++)
                {
                    // Lineation markers are numbered from 1 inside each plane and restart for
                    // every plane.
                    if (!SeekToItem(string.Format("lineations {0} start:", j + 1))) throw new IOException(msg);
                    UserPlaneData.Lineation lineation = new UserPlaneData.Lineation();
                    if (!Item("lineation", out lineation.LineationAngle)) throw new IOException(msg);
                    // Each lineation holds two entries: an angle under "lineation", then a
                    // direction flag under "lineation direction".
                    if (!Item("lineation direction", out lineation.IsLineationDirectionUp)) throw new IOException(msg);
                    plane.Lineations.Add(lineation);
                    if (!SeekToItem(string.Format("lineations {0} end:", j + 1))) throw new IOException(msg);
                }
                m_user_planes.UserPlanesList.Add(plane);
                if (!SeekToItem(string.Format("user plane {0} end:", i + 1))) throw new IOException(msg);
            }
            if (!SeekToItem("user planes end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads the tools section. Each numbered tool block starts with a type code that selects
        /// the data class. Every handled type then reads view id, drawing color and line width
        /// before its own keys, and the finished object is added before the tool's end marker is
        /// checked.
        /// </summary>
        protected void ReadTools()
        {
            string msg = "Could not read tools.";
            if (!SeekToItem("tools start:")) throw new IOException(msg);
            int num_tools;
            if (!Item("num tools", out num_tools)) throw new IOException(msg);
            m_tools.ToolList = new List<ToolsInfo.ITool>(num_tools);
            // A count of zero skips the loop and goes straight to the "tools end:" lookup.
            for (int i = 0; i < num_tools; i++)
            {
                if (!SeekToItem(string.Format("tool {0} start:", i + 1))) throw new IOException(msg);

                ToolsInfo.eTool tool_type;
                // The code is read straight into ToolsInfo.eTool through Item. The switch below
                // has one case for each member it handles, and any other value reaches the default
                // case.
                if (!Item("tool type", out tool_type)) throw new IOException(msg);
                switch (tool_type)
                {
                    case ToolsInfo.eTool.TEXT:
                        ToolsInfo.TextData text_tool = new ToolsInfo.TextData();
                        // ViewID links the tool to a view, but nothing here checks it against the
                        // views read later in ReadViewSettings.
                        if (!Item("view id", out text_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out text_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out text_tool.LineWidth)) throw new IOException(msg);

                        // For text tools the anchor point is stored under the "pt Current1" keys.
                        if (!Item("pt Current1 x", out text_tool.X)) throw new IOException(msg);
                        if (!Item("pt Current1 y", out text_tool.Y)) throw new IOException(msg);

                        // The background keys map to ShowFill and FillOpacity, and the border key
                        // maps to ShowBorder. All three come before alignment and the line count.
                        if (!Item("show background", out text_tool.ShowFill)) throw new IOException(msg);
                        if (!Item("show border", out text_tool.ShowBorder)) throw new IOException(msg);
                        if (!Item("background opacity", out text_tool.FillOpacity)) throw new IOException(msg);
                        if (!Item("alignment", out text_tool.Alignment)) throw new IOException(msg);

                        int num_text_lines;
                        // This count key is written with underscores, "num_text_lines", unlike the
                        // other count keys here, and must be spelled exactly this way.
                        if (!Item("num_text_lines", out num_text_lines)) throw new IOException(msg);
                        text_tool.TextLines = new List<string>(num_text_lines);
                        for (int j = 0; j < num_text_lines; j++)
                        {
                            string text;
                            if (!Item(string.Format("text line {0}", j + 1), out text)) throw new IOException(msg);
                            text_tool.TextLines.Add(text);
                        }
                        m_tools.ToolList.Add(text_tool);
                        break;
                    case ToolsInfo.eTool.ARROW:
                        ToolsInfo.ArrowData arrow_tool = new ToolsInfo.ArrowData();
                        if (!Item("view id", out arrow_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out arrow_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out arrow_tool.LineWidth)) throw new IOException(msg);

                        // The head is given as a trend and plunge under the trend1 and plunge1
                        // keys, while the tail is an x and y pair, so the two ends are stored in
                        // different forms.
                        if (!Item("trend1", out arrow_tool.HeadTrend)) throw new IOException(msg);
                        if (!Item("plunge1", out arrow_tool.HeadPlunge)) throw new IOException(msg);
                        if (!Item("tail x", out arrow_tool.TailX)) throw new IOException(msg);
                        if (!Item("tail y", out arrow_tool.TailY)) throw new IOException(msg);

                        m_tools.ToolList.Add(arrow_tool);
                        break;
                    case ToolsInfo.eTool.ELLIPSE:
                        ToolsInfo.EllipseData ellipse_tool = new ToolsInfo.EllipseData();
                        if (!Item("view id", out ellipse_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out ellipse_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out ellipse_tool.LineWidth)) throw new IOException(msg);

                        // The ellipse is stored as a center point plus separate x and y radii.
                        if (!Item("center point x", out ellipse_tool.CenterX)) throw new IOException(msg);
                        if (!Item("center point y", out ellipse_tool.CenterY)) throw new IOException(msg);

                        if (!Item("radius x", out ellipse_tool.RadiusX)) throw new IOException(msg);
                        if (!Item("radius y", out ellipse_tool.RadiusY)) throw new IOException(msg);

                        // Ellipse and rectangle both use underscored keys, "fill_color" and
                        // "fill_alpha", while polygon uses "fill color" and "fill alpha" with
                        // spaces. Each key must match its tool exactly.
                        if (!Item("fill_color", out ellipse_tool.FillColor)) throw new IOException(msg);
                        if (!Item("fill_alpha", out ellipse_tool.FillOpacity)) throw new IOException(msg);

                        m_tools.ToolList.Add(ellipse_tool);
                        break;
                    case ToolsInfo.eTool.LINE_SEGMENT:
                        ToolsInfo.LineSegmentData lineseg_tool = new ToolsInfo.LineSegmentData();
                        if (!Item("view id", out lineseg_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out lineseg_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out lineseg_tool.LineWidth)) throw new IOException(msg);

                        // The end points use "first_point" and "second_point", with an underscore
                        // inside the name and a space before the axis letter.
                        if (!Item("first_point x", out lineseg_tool.X1)) throw new IOException(msg);
                        if (!Item("first_point y", out lineseg_tool.Y1)) throw new IOException(msg);

                        if (!Item("second_point x", out lineseg_tool.X2)) throw new IOException(msg);
                        if (!Item("second_point y", out lineseg_tool.Y2)) throw new IOException(msg);

                        m_tools.ToolList.Add(lineseg_tool);
                        break;
                    case ToolsInfo.eTool.RECTANGLE:
                        ToolsInfo.RectangleData rect_tool = new ToolsInfo.RectangleData();
                        if (!Item("view id", out rect_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out rect_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out rect_tool.LineWidth)) throw new IOException(msg);

                        if (!Item("center point x", out rect_tool.CenterX)) throw new IOException(msg);
                        if (!Item("center point y", out rect_tool.CenterY)) throw new IOException(msg);

                        // A rectangle's size is stored under the ellipse's "radius" keys and goes
                        // into LengthX and LengthY.
                        if (!Item("radius x", out rect_tool.LengthX)) throw new IOException(msg);
                        if (!Item("radius y", out rect_tool.LengthY)) throw new IOException(msg);

                        if (!Item("fill_color", out rect_tool.FillColor)) throw new IOException(msg);
                        if (!Item("fill_alpha", out rect_tool.FillOpacity)) throw new IOException(msg);

                        m_tools.ToolList.Add(rect_tool);
                        break;
                    case ToolsInfo.eTool.POLYLINE:
                        ToolsInfo.PolylineData polyline_tool = new ToolsInfo.PolylineData();
                        if (!Item("view id", out polyline_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out polyline_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out polyline_tool.LineWidth)) throw new IOException(msg);

                        int num_polyline_points;
                        // The count comes before "points start:" and alone decides how many
                        // numbered pairs are read. This differs from freehand and fold windows,
                        // where the packed string decides.
                        if (!Item("num points", out num_polyline_points)) throw new IOException(msg);
                        if (!SeekToItem("points start:")) throw new IOException(msg);
                        // The list holds named (X, Y) integer tuples, and each tuple is built from
                        // two separate entries.
                        polyline_tool.Points = new List<(int X, int Y)>(num_polyline_points);
                        for (int j = 0; j < num_polyline_points; j++)
                        {
                            int x, y;
                            // Point keys are 1-based and each coordinate gets its own key, for
                            // example "1 x", "1 y", "2 x". Unlike window points, these are
                            // integers.
                            if (!Item(string.Format("{0} x", j + 1), out x)) throw new IOException(msg);
                            if (!Item(string.Format("{0} y", j + 1), out y)) throw new IOException(msg);
                            polyline_tool.Points.Add((x, y));
                        }
                        if (!SeekToItem("points end:")) throw new IOException(msg);

                        m_tools.ToolList.Add(polyline_tool);
                        break;
                    case ToolsInfo.eTool.POLYGON:
                        ToolsInfo.PolygonData polygon_tool = new ToolsInfo.PolygonData();
                        if (!Item("view id", out polygon_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out polygon_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out polygon_tool.LineWidth)) throw new IOException(msg);

                        if (!Item("fill color", out polygon_tool.FillColor)) throw new IOException(msg);
                        if (!Item("fill alpha", out polygon_tool.FillOpacity)) throw new IOException(msg);

                        int num_polygon_points;
                        if (!Item("num points", out num_polygon_points)) throw new IOException(msg);
                        if (!SeekToItem("points start:")) throw new IOException(msg);
                        polygon_tool.Points = new List<(int X, int Y)>(num_polygon_points);
                        // This loop is identical to the polyline point loop, down to the keys and
                        // markers, so the two loops have to be changed together.
                        for (int j = 0; j < num_polygon_points; j++)
                        {
                            int x, y;
                            if (!Item(string.Format("{0} x", j + 1), out x)) throw new IOException(msg);
                            if (!Item(string.Format("{0} y", j + 1), out y)) throw new IOException(msg);
                            polygon_tool.Points.Add((x, y));
                        }
                        if (!SeekToItem("points end:")) throw new IOException(msg);

                        m_tools.ToolList.Add(polygon_tool);
                        break;
                    case ToolsInfo.eTool.CONE:
                        ToolsInfo.ConeData cone_tool = new ToolsInfo.ConeData();
                        if (!Item("view id", out cone_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out cone_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out cone_tool.LineWidth)) throw new IOException(msg);

                        if (!Item("trend", out cone_tool.Trend)) throw new IOException(msg);
                        if (!Item("plunge", out cone_tool.Plunge)) throw new IOException(msg);
                        // The cone is a direction, trend then plunge, plus an opening angle under
                        // "cone angle".
                        if (!Item("cone angle", out cone_tool.ConeAngle)) throw new IOException(msg);

                        m_tools.ToolList.Add(cone_tool);
                        break;
                    case ToolsInfo.eTool.TREND_LINE:
                        ToolsInfo.TrendLineData trend_line_tool = new ToolsInfo.TrendLineData();
                        if (!Item("view id", out trend_line_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out trend_line_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out trend_line_tool.LineWidth)) throw new IOException(msg);

                        // A trend line stores a single trend, under the underscored key
                        // "trend_to_use", and no plunge.
                        if (!Item("trend_to_use", out trend_line_tool.Trend)) throw new IOException(msg);

                        m_tools.ToolList.Add(trend_line_tool);
                        break;
                    case ToolsInfo.eTool.PITCH_GRID:
                        ToolsInfo.PitchGridData pitch_grid_tool = new ToolsInfo.PitchGridData();
                        if (!Item("view id", out pitch_grid_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out pitch_grid_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out pitch_grid_tool.LineWidth)) throw new IOException(msg);

                        if (!Item("trend", out pitch_grid_tool.Trend)) throw new IOException(msg);
                        // The pitch grid keeps only a trend and a plunge after the common keys.
                        if (!Item("plunge", out pitch_grid_tool.Plunge)) throw new IOException(msg);

                        m_tools.ToolList.Add(pitch_grid_tool);
                        break;
                    case ToolsInfo.eTool.FOLD_ANALYSIS:
                        ToolsInfo.FoldAnalysisData fold_tool = new ToolsInfo.FoldAnalysisData();
                        if (!Item("view id", out fold_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out fold_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out fold_tool.LineWidth)) throw new IOException(msg);

                        // The fold's own number is keyed "id". This is a different key from "plane
                        // id" and "view id", which also appear in this file.
                        if (!Item("id", out fold_tool.FoldID)) throw new IOException(msg);
                        // ShowWindow only records the flag. The window block below is read whether
                        // it is true or false.
                        if (!Item("show window", out fold_tool.ShowWindow)) throw new IOException(msg);
                        // The window block is mandatory for a fold tool. If it is missing, the
                        // load fails just as it would for any other missing entry.
                        if (SeekToItem("window start:"))
                        {
                            int numPoints;
                            if (!Item("num points", out numPoints)) throw new IOException(msg);

                            string points;
                            if (!Item("points", out points)) throw new IOException(msg);
                            // This uses the same "x:y," encoding as freehand set windows. Here
                            // only trailing commas are trimmed, so an empty "points" string, or an
                            // empty entry in the middle, reaches double.Parse and makes the load
                            // fail. The "num points" value is read but never compared against the
                            // number of pairs.
                            fold_tool.Points = points.TrimEnd(',').Split(',')
                                .Select(pair =>
                                {
                                    // For "1:2,3:4,," TrimEnd drops both trailing commas, leaving
                                    // two pairs that give (1, 2) and (3, 4). As with freehand
                                    // points, a pair without ":" throws on parts[1].
                                    var parts = pair.Split(':');
                                    return (double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                                            double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                                }).ToList();

                            if (!SeekToItem("window end:")) throw new IOException(msg);
                        }
                        else
                        {
                            throw new IOException(msg);
                        }

                        // The unweighted and weighted fold planes follow the window, each with
                        // trend, plunge and both identifiers. Like the mean-plane blocks, they
                        // differ only in their markers.
                        if (!SeekToItem("unweighted plane start:")) throw new IOException(msg);
                        if (!Item("trend", out fold_tool.UnweightedFold.Trend)) throw new IOException(msg);
                        if (!Item("plunge", out fold_tool.UnweightedFold.Plunge)) throw new IOException(msg);
                        if (!Item("plane id", out fold_tool.UnweightedFold.PlaneID)) throw new IOException(msg);
                        if (!Item("plane string id", out fold_tool.UnweightedFold.PlaneName)) throw new IOException(msg);
                        if (!SeekToItem("unweighted plane end:")) throw new IOException(msg);

                        if (!SeekToItem("weighted plane start:")) throw new IOException(msg);
                        if (!Item("trend", out fold_tool.WeightedFold.Trend)) throw new IOException(msg);
                        if (!Item("plunge", out fold_tool.WeightedFold.Plunge)) throw new IOException(msg);
                        if (!Item("plane id", out fold_tool.WeightedFold.PlaneID)) throw new IOException(msg);
                        if (!Item("plane string id", out fold_tool.WeightedFold.PlaneName)) throw new IOException(msg);
                        if (!SeekToItem("weighted plane end:")) throw new IOException(msg);

                        m_tools.ToolList.Add(fold_tool);
                        break;
                    case ToolsInfo.eTool.INTERSECTON_CALCULATOR:
                        ToolsInfo.IntersectionCalculatorData intersect_calc_tool = new ToolsInfo.IntersectionCalculatorData();
                        if (!Item("view id", out intersect_calc_tool.ViewID)) throw new IOException(msg);
                        if (!Item("drawing color", out intersect_calc_tool.Color)) throw new IOException(msg);
                        if (!Item("line width", out intersect_calc_tool.LineWidth)) throw new IOException(msg);

                        // Both input directions and the result are read from the file, and nothing
                        // here recomputes the result from the inputs.
                        if (!Item("first_point trend", out intersect_calc_tool.Trend1)) throw new IOException(msg);
                        if (!Item("first_point plunge", out intersect_calc_tool.Plunge1)) throw new IOException(msg);
                        if (!Item("second_point trend", out intersect_calc_tool.Trend2)) throw new IOException(msg);
                        if (!Item("second_point plunge", out intersect_calc_tool.Plunge2)) throw new IOException(msg);

                        if (!Item("result_point trend", out intersect_calc_tool.CalculatedTrend)) throw new IOException(msg);
                        if (!Item("result_point plunge", out intersect_calc_tool.CalculatedPlunge)) throw new IOException(msg);

                        // The same key, "stereonet mode", also appears in the display options,
                        // where it goes to StereonetMode. Here it fills the tool's Type.
                        if (!Item("stereonet mode", out intersect_calc_tool.Type)) throw new IOException(msg);

                        m_tools.ToolList.Add(intersect_calc_tool);
                        break;
                    default:
                        // A tool type that has no case here aborts the whole load.
                        throw new IOException("Could not read Tool.");
                }
                // The tool end marker is numbered like the start marker and is checked after the
                // tool is added to ToolList. A missing end marker therefore fails the load with
                // the tool already in the list.
                if (!SeekToItem(string.Format("tool {0} end:", i + 1))) throw new IOException(msg);
            }
            if (!SeekToItem("tools end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads the views section. Each numbered view holds a type, a GUID and a filter ID,
        /// followed by a stereonet block with six option groups, each read by its own method in a
        /// fixed order.
        /// </summary>
        protected void ReadViewSettings()
        {
            string msg = "Could not view settings.";
            if (!SeekToItem("views start:")) throw new IOException(msg);
            int num_views;
            if (!Item("num views", out num_views)) throw new IOException(msg);
            m_view_settings.StereonetViewList = new List<ViewSettingsInfo.StereonetViewSettings>(num_views);
            for (int i = 0; i < num_views; i++)
            {
                if (!SeekToItem(string.Format("view {0} start:", i + 1))) throw new IOException(msg);
                ViewSettingsInfo.StereonetViewSettings view = new ViewSettingsInfo.StereonetViewSettings();
                if (!Item("view type", out view.Type)) throw new IOException(msg);
                // The GUID is read as stored, and nothing checks that two views have different
                // GUIDs.
                if (!Item("view GUID", out view.GUID)) throw new IOException(msg);
                if (!Item("view filter ID", out view.FilterID)) throw new IOException(msg);

                // The stereonet block wraps all six option groups. Its end marker is sought only
                // after the last group has been read.
                if (!SeekToItem("stereonet start:")) throw new IOException(msg);
                // The stereonet sub-blocks must appear in this order. Each one is found by seeking
                // forward from where the previous one ended.
                ReadDisplayOptions(ref view.Display);
                ReadRosetteOptions(ref view.RosettePlot);
                ReadContourVectorPresets(ref view.ContourVector);
                ReadContourIntersectionPresets(ref view.ContourIntersection);
                ReadSymbolic(ref view.SymbolicPlot);
                ReadKinematicOptions(ref view.Kinematic);
                if (!SeekToItem("stereonet end:")) throw new IOException(msg);

                m_view_settings.StereonetViewList.Add(view);
                // As with tools, the view is added before its end marker is checked.
                if (!SeekToItem(string.Format("view {0} end:", i + 1))) throw new IOException(msg);
            }
            if (!SeekToItem("views end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads one view's display options. These are grid toggles, 29 indexed colours, line
        /// widths, skipped legend entries, a version-dependent filter label, projection and 3D
        /// settings, visibility flags, legend sections and tool visibility. It is the only reader
        /// whose layout depends on m_file_version.
        /// </summary>
        void ReadDisplayOptions(ref ViewSettingsInfo.StereonetViewSettings.DisplayOptions display)
        {
            string msg = "Could not display options.";
            if (!SeekToItem("display options start:")) throw new IOException(msg);
            // The four grid keys map to differently named fields: center to the center cross,
            // outside to the exterior ticks, inside to the cross hairs, and ring to the perimeter
            // circle.
            if (!Item("stereo grid center", out display.ShowStereoGridCenterCross)) throw new IOException(msg);
            if (!Item("stereo grid outside", out display.ShowStereoGridExteriorTicks)) throw new IOException(msg);
            if (!Item("stereo grid inside", out display.ShowStereoGridCrossHairs)) throw new IOException(msg);
            if (!Item("stereo grid ring", out display.ShowStereoGridPerimeterCircle)) throw new IOException(msg);
            // Colours are keyed by their index, "color 0" through "color 28". The mapping from
            // index to field is fixed by this list.
            if (!Item("color 0", out display.Stereonet2DColor)) throw new IOException(msg);
            if (!Item("color 1", out display.BackgroundColor)) throw new IOException(msg);
            if (!Item("color 2", out display.OuterGridColor)) throw new IOException(msg);
            if (!Item("color 3", out display.InnerGridColor)) throw new IOException(msg);
            if (!Item("color 4", out display.OverlayColor)) throw new IOException(msg);
            if (!Item("color 5", out display.RosetteWedgeColor)) throw new IOException(msg);
            if (!Item("color 6", out display.RosetteTextColor)) throw new IOException(msg);
            if (!Item("color 7", out display.ConfidenceConeColor)) throw new IOException(msg);
            if (!Item("color 8", out display.VariabilityConeColor)) throw new IOException(msg);
            if (!Item("color 9", out display.LabelTextColor)) throw new IOException(msg);
            if (!Item("color 10", out display.GlobalMeanColor)) throw new IOException(msg);
            if (!Item("color 11", out display.SetWindowColor)) throw new IOException(msg);
            if (!Item("color 12", out display.TrendLineColor)) throw new IOException(msg);
            if (!Item("color 13", out display.ConeColor)) throw new IOException(msg);
            if (!Item("color 14", out display.PitchGridColor)) throw new IOException(msg);
            if (!Item("color 15", out display.ArrowColor)) throw new IOException(msg);
            if (!Item("color 16", out display.TextColor)) throw new IOException(msg);
            if (!Item("color 17", out display.EllipseColor)) throw new IOException(msg);
            if (!Item("color 18", out display.RectangleColor)) throw new IOException(msg);
            if (!Item("color 19", out display.PolygonColor)) throw new IOException(msg);
            if (!Item("color 20", out display.PolylineColor)) throw new IOException(msg);
            if (!Item("color 21", out display.LineSegmentColor)) throw new IOException(msg);
            if (!Item("color 22", out display.UserPlaneColor)) throw new IOException(msg);
            if (!Item("color 23", out display.MeanSetPlaneColor)) throw new IOException(msg);
            if (!Item("color 24", out display.IntersectionCalculatorColor)) throw new IOException(msg);
            if (!Item("color 25", out display.FoldAnalysisColor)) throw new IOException(msg);
            if (!Item("color 26", out display.GlobalBestFitColor)) throw new IOException(msg);
            if (!Item("color 27", out display.Stereonet3DColor)) throw new IOException(msg);
            if (!Item("color 28", out display.Stereonet3DPolePlaneColor)) throw new IOException(msg);
            // The three grid and overlay widths, the line width and the tick spacing follow
            // directly after the last colour, in this order.
            if (!Item("stereo inner grid width", out display.StereonetInnerGridWidth)) throw new IOException(msg);
            if (!Item("stereo outer grid width", out display.StereonetOuterGridWidth)) throw new IOException(msg);
            if (!Item("stereo overlay width", out display.StereonetOverlayWidth)) throw new IOException(msg);
            if (!Item("stereo line width", out display.StereonetLineWidth)) throw new IOException(msg);
            if (!Item("stereo tick spacing", out display.StereonetTickSpacing)) throw new IOException(msg);
            // The legend values are read only to get past their entries. They are not stored
            // anywhere.
            double legendScale;
            if (!Item("legend scale", out legendScale)) throw new IOException(msg);
            string legendFont;
            if (!Item("legend text font", out legendFont)) throw new IOException(msg);
            int legendFontSize;
            if (!Item("legend text size", out legendFontSize)) throw new IOException(msg);
            System.Drawing.Color legendFontColor;
            if (!Item("legend text color", out legendFontColor)) throw new IOException(msg);
            // The label text size is the one stored value among the legend entries, so it has to
            // stay between "legend text color" and "legend location".
            if (!Item("label text size", out display.LabelTextSize)) throw new IOException(msg);
            int legendLocation;
            if (!Item("legend location", out legendLocation)) throw new IOException(msg);
            // The "show filter label" entry exists only in files newer than version 8.013. Older
            // files leave it out, and the reader defaults it to true so those files still load.
            if (m_file_version > 8.013)
            {
                if (!Item("show filter label", out display.ShowFilterLabel)) throw new IOException(msg);
            }
            else
            {
                display.ShowFilterLabel = true;
            }
            if (!Item("direction labels", out display.DirectionLabels)) throw new IOException(msg);
            if (!Item("projection", out display.Projection)) throw new IOException(msg);
            if (!Item("hemisphere", out display.Hemisphere)) throw new IOException(msg);
            if (!Item("3D sphere type", out display.Stereonet3DSphereType)) throw new IOException(msg);
            if (!Item("3D axis", out display.Stereonet3DShowAxis3D)) throw new IOException(msg);
            if (!Item("3D stereo 2D", out display.Stereonet3DShowStereonet2D)) throw new IOException(msg);
            // The 3D trace keys are shorter than the fields they fill: "inter trace" goes to
            // ShowVectorLines, "joint trace" to ShowPlaneProjection and "pole trace" to
            // ShowVectorProjection.
            if (!Item("3D inter trace", out display.Stereonet3DShowVectorLines)) throw new IOException(msg);
            if (!Item("3D joint trace", out display.Stereonet3DShowPlaneProjection)) throw new IOException(msg);
            if (!Item("3D pole trace", out display.Stereonet3DShowVectorProjection)) throw new IOException(msg);
            if (!Item("stereo overlay show", out display.ShowStereonetOverlay)) throw new IOException(msg);
            // The overlay's plunge comes before its trend, the reverse of most trend-plunge pairs
            // in this file, so these two lines must not be swapped.
            if (!Item("stereo overlay plunge", out display.StereonetOverlayPlunge)) throw new IOException(msg);
            if (!Item("stereo overlay trend", out display.StereonetOverlayTrend)) throw new IOException(msg);
            if (!Item("stereo show vectors", out display.ShowVectors)) throw new IOException(msg);
            if (!Item("stereo show grid data planes", out display.ShowGridDataPlanes)) throw new IOException(msg);
            if (!Item("stereo show legend", out display.ShowLegend)) throw new IOException(msg);
            // "stereo intersect show" sits between the legend flag and the major-plane flag and
            // fills ShowIntersections.
            if (!Item("stereo intersect show", out display.ShowIntersections)) throw new IOException(msg);
            if (!Item("stereo show major planes", out display.ShowMajorPlanes)) throw new IOException(msg);
            if (!Item("stereo show mean planes", out display.ShowMeanSetPlanes)) throw new IOException(msg);
            if (!Item("stereo show user planes", out display.ShowUserPlanes)) throw new IOException(msg);
            if (!Item("stereo show contours", out display.ShowContours)) throw new IOException(msg);
            if (!Item("stereo show set windows", out display.ShowSetWindows)) throw new IOException(msg);
            if (!Item("stereo show all tools", out display.ShowTools)) throw new IOException(msg);
            if (!Item("show global mean", out display.ShowGlobalMean)) throw new IOException(msg);
            if (!Item("show global best fit", out display.ShowGlobalBestFit)) throw new IOException(msg);
            // Three traverse flags follow one another: traverses in general, all points, then the
            // last point.
            if (!Item("show traverses", out display.ShowTraverses)) throw new IOException(msg);
            if (!Item("show traverses all", out display.ShowTraverseAllPoints)) throw new IOException(msg);
            if (!Item("show traverses last", out display.ShowTraverseLastPoint)) throw new IOException(msg);
            // The "stereo weighted" entry fills ApplyTerzaghiWeighting.
            if (!Item("stereo weighted", out display.ApplyTerzaghiWeighting)) throw new IOException(msg);
            if (!Item("overlay type", out display.StereonetOverlayType)) throw new IOException(msg);
            if (!Item("stereonet mode", out display.StereonetMode)) throw new IOException(msg);
            if (!Item("vector type", out display.VectorType)) throw new IOException(msg);
            if (!Item("contour type", out display.ContourType)) throw new IOException(msg);
            // The legend sections are numbered 0 to 4 and map in order to symbols, contours,
            // kinematic, major planes and properties.
            if (!Item("show legend section 0", out display.ShowSymbolsLegend)) throw new IOException(msg);
            if (!Item("show legend section 1", out display.ShowContourLegend)) throw new IOException(msg);
            if (!Item("show legend section 2", out display.ShowKinematicLegend)) throw new IOException(msg);
            if (!Item("show legend section 3", out display.ShowMajorPlanesLegend)) throw new IOException(msg);
            if (!Item("show legend section 4", out display.ShowPropertiesLegend)) throw new IOException(msg);
            // The "show tool N" numbers are tool codes and are not consecutive. Each number is
            // tied to the field listed next to it.
            if (!Item("show tool 1", out display.ShowTrendLine)) throw new IOException(msg);
            if (!Item("show tool 5", out display.ShowPitchGrid)) throw new IOException(msg);
            if (!Item("show tool 11", out display.ShowCone)) throw new IOException(msg);
            if (!Item("show tool 12", out display.ShowArrow)) throw new IOException(msg);
            if (!Item("show tool 13", out display.ShowText)) throw new IOException(msg);
            if (!Item("show tool 14", out display.ShowLineSegment)) throw new IOException(msg);
            if (!Item("show tool 15", out display.ShowRectangle)) throw new IOException(msg);
            if (!Item("show tool 16", out display.ShowEllipse)) throw new IOException(msg);
            if (!Item("show tool 17", out display.ShowPolygon)) throw new IOException(msg);
            if (!Item("show tool 18", out display.ShowPolyline)) throw new IOException(msg);
            if (!Item("show tool 19", out display.ShowFoldAnalysis)) throw new IOException(msg);
            if (!Item("show tool 20", out display.ShowIntersectionCalculator)) throw new IOException(msg);
            // The end marker follows the last tool flag, "show tool 20".
            if (!SeekToItem("display options end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads rosette options, whose keys are CamelCase, unlike most of the file. Plunge is read
        /// before trend here as well.
        /// </summary>
        void ReadRosetteOptions(ref ViewSettingsInfo.StereonetViewSettings.RosetteOptions rosette)
        {
            string msg = "Could not read rosette options.";
            if (!SeekToItem("rosette options start:")) throw new IOException(msg);
            if (!Item("UserDefinedScale", out rosette.UserDefinedScale)) throw new IOException(msg);
            if (!Item("Weighted", out rosette.Weighted)) throw new IOException(msg);
            if (!Item("Plunge", out rosette.SightlineNormalPlunge)) throw new IOException(msg);
            if (!Item("Trend", out rosette.SightlineNormalTrend)) throw new IOException(msg);
            // BinUserMax and WBinUserMax hold the unweighted and weighted versions of the same
            // value and are told apart only by the W prefix.
            if (!Item("BinUserMax", out rosette.NumPlanesPerCircleIncrementUnweighted)) throw new IOException(msg);
            if (!Item("WBinUserMax", out rosette.NumPlanesPerCircleIncrementWeighted)) throw new IOException(msg);
            // The bin start angle and bin size come from "BinStart" and "BinIncr", followed by the
            // angle range, AngleMin then AngleMax.
            if (!Item("BinStart", out rosette.BinStartAngle)) throw new IOException(msg);
            if (!Item("BinIncr", out rosette.BinSize)) throw new IOException(msg);
            if (!Item("AngleMin", out rosette.AngleMin)) throw new IOException(msg);
            if (!Item("AngleMax", out rosette.AngleMax)) throw new IOException(msg);
            if (!SeekToItem("rosette options end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Vector presets and intersection presets have identical layouts and differ only in their
        /// outer markers. If one method changes, the other must change to match.
        /// </summary>
        void ReadContourVectorPresets(ref ViewSettingsInfo.StereonetViewSettings.ContourOptions contour)
        {
            string msg = "Could not read contour options.";
            if (!SeekToItem("contour vector presets start:")) throw new IOException(msg);
            if (!Item("preset_name", out contour.PresetName)) throw new IOException(msg);
            // AutoRange is read before the range fields because its value decides whether they are
            // present. A false value means the next two entries must be custom_min and custom_max,
            // and a true value means num_intervals follows directly.
            if (!Item("auto_range", out contour.AutoRange)) throw new IOException(msg);
            // When auto_range is true, custom_min and custom_max are not stored in the file, and
            // those fields keep whatever value they had before.
            if (!contour.AutoRange)
            {
                if (!Item("custom_min", out contour.CustomMin)) throw new IOException(msg);
                if (!Item("custom_max", out contour.CustomMax)) throw new IOException(msg);
            }
            if (!Item("num_intervals", out contour.NumIntervals)) throw new IOException(msg);
            if (!Item("fill_mode", out contour.FillMode)) throw new IOException(msg);
            if (!Item("clr_min", out contour.ColorMin)) throw new IOException(msg);
            if (!Item("clr_max", out contour.ColorMax)) throw new IOException(msg);
            // The "interpolation" entry fills FillMethod, while "fill_mode" fills FillMode. They
            // are separate settings.
            if (!Item("interpolation", out contour.FillMethod)) throw new IOException(msg);
            if (!Item("fill_below_min", out contour.FillBelowMin)) throw new IOException(msg);
            if (!Item("fill_above_max", out contour.FillAboveMax)) throw new IOException(msg);
            if (!Item("distribution", out contour.DensityCalculationDistribution)) throw new IOException(msg);
            if (!Item("counting circle size", out contour.CountCircleSize)) throw new IOException(msg);
            // The custom colours sit in their own block. Keys are "1 clr", "2 clr" and so on, with
            // "num" as the count.
            if (!SeekToItem("custom colors start:")) throw new IOException(msg);
            int num_colors;
            if (!Item("num", out num_colors)) throw new IOException(msg);
            // CustomColors is replaced by a new list each time, so any earlier contents of the
            // field are discarded. A count of zero leaves it empty.
            contour.CustomColors = new List<System.Drawing.Color>(num_colors);
            for (int i = 0; i < num_colors; i++)
            {
                System.Drawing.Color clr;
                if (!Item(string.Format("{0} clr", i + 1), out clr)) throw new IOException(msg);
                contour.CustomColors.Add(clr);
            }
            if (!SeekToItem("custom colors end:")) throw new IOException(msg);
            // The custom-colours end marker must come before the outer presets end marker, since
            // they are sought in that order.
            if (!SeekToItem("contour vector presets end:")) throw new IOException(msg);
        }

        void ReadContourIntersectionPresets(ref ViewSettingsInfo.StereonetViewSettings.ContourOptions contour)
        {
            string msg = "Could not read contour options.";
            if (!SeekToItem("contour intersection presets start:")) throw new IOException(msg);
            if (!Item("preset_name", out contour.PresetName)) throw new IOException(msg);
            if (!Item("auto_range", out contour.AutoRange)) throw new IOException(msg);
            if (!contour.AutoRange)
            {
                if (!Item("custom_min", out contour.CustomMin)) throw new IOException(msg);
                if (!Item("custom_max", out contour.CustomMax)) throw new IOException(msg);
            }
            if (!Item("num_intervals", out contour.NumIntervals)) throw new IOException(msg);
            if (!Item("fill_mode", out contour.FillMode)) throw new IOException(msg);
            if (!Item("clr_min", out contour.ColorMin)) throw new IOException(msg);
            if (!Item("clr_max", out contour.ColorMax)) throw new IOException(msg);
            if (!Item("interpolation", out contour.FillMethod)) throw new IOException(msg);
            if (!Item("fill_below_min", out contour.FillBelowMin)) throw new IOException(msg);
            if (!Item("fill_above_max", out contour.FillAboveMax)) throw new IOException(msg);
            if (!Item("distribution", out contour.DensityCalculationDistribution)) throw new IOException(msg);
            if (!Item("counting circle size", out contour.CountCircleSize)) throw new IOException(msg);
            if (!SeekToItem("custom colors start:")) throw new IOException(msg);
            int num_colors;
            if (!Item("num", out num_colors)) throw new IOException(msg);
            // Each presets block has its own custom-colours block, and each one fills its own
            // list.
            contour.CustomColors = new List<System.Drawing.Color>(num_colors);
            for (int i = 0; i < num_colors; i++)
            {
                System.Drawing.Color clr;
                if (!Item(string.Format("{0} clr", i + 1), out clr)) throw new IOException(msg);
                contour.CustomColors.Add(clr);
            }
            if (!SeekToItem("custom colors end:")) throw new IOException(msg);
            if (!SeekToItem("contour intersection presets end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads one view's symbolic options in three parts: symbolic settings, scatter settings,
        /// then a count and numbered symbol blocks, all inside the outer symbolic markers.
        /// </summary>
        void ReadSymbolic(ref ViewSettingsInfo.StereonetViewSettings.SymbolicOptions symbolic)
        {
            string msg = "Could not read symbolic options.";
            if (!SeekToItem("symbolic start:")) throw new IOException(msg);
            
            if (!SeekToItem("symbolic settings start:")) throw new IOException(msg);
            if (!Item("datatype", out symbolic.Symbolic.DataType)) throw new IOException(msg);
            // The keys "mind", "maxd" and "defaultdrange" fill Min, Max and DefaultRange in that
            // order.
            if (!Item("mind", out symbolic.Symbolic.Min)) throw new IOException(msg);
            if (!Item("maxd", out symbolic.Symbolic.Max)) throw new IOException(msg);
            if (!Item("defaultdrange", out symbolic.Symbolic.DefaultRange)) throw new IOException(msg);

            if (!Item("qualitative", out symbolic.Symbolic.Qualitative)) throw new IOException(msg);

            if (!Item("logscale", out symbolic.Symbolic.LogScale)) throw new IOException(msg);
            // The number of quantitative intervals is stored as read. It does not size or check
            // the allocated list that follows, which has its own count.
            if (!Item("num_quant_intervals", out symbolic.Symbolic.NumQuantitativeIntervals)) throw new IOException(msg);
            int num_alloc;
            if (!Item("num allocated", out num_alloc)) throw new IOException(msg);
            // A count of zero leaves Allocated empty and moves straight to the settings end
            // marker.
            symbolic.Symbolic.Allocated = new List<string>(num_alloc);
            for (int i = 0; i < num_alloc; i++)
            {
                string alloc;
                // Each allocated entry is keyed only by its 1-based index, for example "1", "2".
                if (!Item((i + 1).ToString(), out alloc)) throw new IOException(msg);
                symbolic.Symbolic.Allocated.Add(alloc);
            }
            if (!SeekToItem("symbolic settings end:")) throw new IOException(msg);


            if (!SeekToItem("scatter settings start:")) throw new IOException(msg);
            // Scatter pairs use 1 for the start and 2 for the end: scale1 and scale2 go to
            // FromScale and ToScale, and c1 and c2 go to the From and To border and fill colours.
            if (!Item("scale1", out symbolic.Scatter.FromScale)) throw new IOException(msg);
            if (!Item("scale2", out symbolic.Scatter.ToScale)) throw new IOException(msg);
            if (!Item("c1_border", out symbolic.Scatter.FromBorderColor)) throw new IOException(msg);
            if (!Item("c2_border", out symbolic.Scatter.ToBorderColor)) throw new IOException(msg);
            if (!Item("c1_fill", out symbolic.Scatter.FromFillColor)) throw new IOException(msg);
            if (!Item("c2_fill", out symbolic.Scatter.ToFillColor)) throw new IOException(msg);
            // The "fill_bk" entry fills Fill and is the last entry before the scatter end marker.
            if (!Item("fill_bk", out symbolic.Scatter.Fill)) throw new IOException(msg);
            if (!SeekToItem("scatter settings end:")) throw new IOException(msg);


            // The symbol count is read after the scatter block ends and outside any sub-block, so
            // it has to come between "scatter settings end:" and the first symbol marker.
            int num_symbols;
            if (!Item("num defined symbols", out num_symbols)) throw new IOException(msg);
            symbolic.SymbolList = new List<ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol>(num_symbols);
            for (int i = 0; i < num_symbols; i++)
            {
                if (!SeekToItem(string.Format("symbol {0} start:", i + 1))) throw new IOException(msg);
                ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol symbol =
                    new ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol();
                if (!Item("style", out symbol.Style)) throw new IOException(msg);
                if (!Item("scale", out symbol.Scale)) throw new IOException(msg);
                // The pen colour becomes the symbol's LineColor and the brush colour becomes its
                // FillColor.
                if (!Item("pen color", out symbol.LineColor)) throw new IOException(msg);
                if (!Item("brush color", out symbol.FillColor)) throw new IOException(msg);
                if (!Item("fill", out symbol.Fill)) throw new IOException(msg);
                if (!Item("line width", out symbol.LineWidth)) throw new IOException(msg);
                // Each symbol is added before its end marker is checked, as in the other numbered
                // lists.
                symbolic.SymbolList.Add(symbol);
                if (!SeekToItem(string.Format("symbol {0} end:", i + 1))) throw new IOException(msg);
            }
            // After the last symbol, "symbolic end:" must close the outer block that began before
            // the settings.
            if (!SeekToItem("symbolic end:")) throw new IOException(msg);
        }

        /// <summary>
        /// Reads one view's kinematic options in a single flat block: flags, colours, widths, two
        /// set IDs and the intersection mode.
        /// </summary>
        void ReadKinematicOptions(ref ViewSettingsInfo.StereonetViewSettings.KinematicOptions kinematic)
        {
            string msg = "Could not read kinematic options.";
            if (!SeekToItem("kinematic options start:")) throw new IOException(msg);
            if (!Item("show in view", out kinematic.ShowInView)) throw new IOException(msg);
            int type;
            if (!Item("type to show", out type)) throw new IOException(msg);
            // The stored integer is cast straight to the enum. A value with no defined member is
            // kept as it is, without any error.
            kinematic.TypeToShow = (ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eKinematicAnalysisType)type;
            // "show tools" fills ShowConstructionLines and "show tools plane" fills
            // ShowSlopePlane. The colour keys further down follow the same naming.
            if (!Item("show tools", out kinematic.ShowConstructionLines)) throw new IOException(msg);
            if (!Item("show tools plane", out kinematic.ShowSlopePlane)) throw new IOException(msg);
            if (!Item("show highlight", out kinematic.ShowHighlight)) throw new IOException(msg);
            if (!Item("show outline", out kinematic.ShowOutline)) throw new IOException(msg);
            if (!Item("hide intersections", out kinematic.HideIntersections)) throw new IOException(msg);
            if (!Item("declination correction", out kinematic.ApplyDeclinationCorrection)) throw new IOException(msg);
            if (!Item("highlight vectors", out kinematic.HighlightCriticalVectors)) throw new IOException(msg);
            // The colour keys use "tools" for the construction lines, and "highlight1" and
            // "highlight2" for the primary and secondary highlight colours.
            if (!Item("color tools", out kinematic.ContructionLinesColor)) throw new IOException(msg);
            if (!Item("color tools plane", out kinematic.SlopePlaneColor)) throw new IOException(msg);
            if (!Item("color highlight1", out kinematic.HighlightPrimaryColor)) throw new IOException(msg);
            if (!Item("color highlight2", out kinematic.HighlightSecondaryColor)) throw new IOException(msg);
            if (!Item("color outline", out kinematic.OutlineColor)) throw new IOException(msg);
            // "alpha highlight" fills HighlightTransparency. The two widths that follow are the
            // outline width and the slope-plane line width.
            if (!Item("alpha highlight", out kinematic.HighlightTransparency)) throw new IOException(msg);
            if (!Item("width outline", out kinematic.OutlineLineWidth)) throw new IOException(msg);
            if (!Item("slope plane line width", out kinematic.SlopePlaneLineWidth)) throw new IOException(msg);
            // Both set IDs are read as stored and are not checked against the IDs of the sets read
            // earlier.
            if (!Item("stereo intersect setid1", out kinematic.SetVersusSetID1)) throw new IOException(msg);
            if (!Item("stereo intersect setid2", out kinematic.SetVersusSetID2)) throw new IOException(msg);
            if (!Item("intersection mode", out kinematic.IntersectionType)) throw new IOException(msg);
            // The kinematic block is the last group inside the stereonet block, so "stereonet
            // end:" is sought right after this marker.
            if (!SeekToItem("kinematic options end:")) throw new IOException(msg);
        }
    }
}
