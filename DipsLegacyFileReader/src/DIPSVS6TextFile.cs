/*
 * Loads a text view-state file into a version number and four public result objects by walking a
 * forward-only keyed stream once. LoadFile runs five section readers in a fixed order. Each reader
 * seeks to a marker, reads keyed values in the order the file writes them, and in most cases seeks
 * past a matching end marker, so each reader starts where the one before it stopped. Counts read
 * from the file presize lists and drive numbered loops whose markers count from 1. Any false
 * result from Item or SeekToItem becomes an IOException with a section message, which LoadFile
 * wraps with the file name before the stream is closed.
 */
using DipsLegacyFileReader.Data;
using System.Collections.Generic;
using System.Linq;

namespace DipsLegacyFileReader;

/// <summary>
/// Reads a DIPS Version 6.x .dipsvs file.
/// </summary>
public class DIPSVS6TextFile : DipsTextFileStreamReader
{
    /// <summary>
    /// Extension of the view-state files this reader handles; nothing in this class checks it
    /// against the file name.
    /// </summary>
    public const string DIPS_EXT_DIPSVS = ".dipsvs";

    /// <summary>
    /// Kept only to name the file in load errors; for the stream constructor it need not match any
    /// file on disk.
    /// </summary>
    private string m_filename;

    /// <summary>
    /// Holds the number read from the header's version item. Nothing in this class branches on it,
    /// so every file is parsed with the same key layout whatever version it states.
    /// </summary>
    public double m_file_version;
    /// <summary>
    /// Results of the data-set section. ReadSets writes the shared custom interval into this object
    /// and assigns a new SetList to it, rather than appending to an existing list.
    /// </summary>
    public SetInfo m_sets = new SetInfo();
    /// <summary>
    /// Results of the user plane section. ReadUserPlanes assigns a new UserPlanesList here and then
    /// fills it in file order.
    /// </summary>
    public UserPlaneInfo m_user_planes = new UserPlaneInfo();
    /// <summary>
    /// Results of the tools section. ReadTools assigns a new ToolList holding each tool as its
    /// concrete data class, in the order the tool markers appear.
    /// </summary>
    public ToolsInfo m_tools = new ToolsInfo();
    /// <summary>
    /// Results of the views section. ReadViewSettings assigns a new StereonetViewList with one
    /// entry per view block.
    /// </summary>
    public ViewSettingsInfo m_view_settings = new ViewSettingsInfo();

    /// <summary>
    /// The path is passed to the base reader and also kept for error text. No section is parsed
    /// until LoadFile runs.
    /// </summary>
    public DIPSVS6TextFile(string filename)
        : base(filename)
    {
        m_filename = filename;
    }

    /// <summary>
    /// The stream overload lets callers read from memory or an archive entry; the name is used in
    /// error text only.
    /// </summary>
    public DIPSVS6TextFile(System.IO.Stream stream, string filename)
        : base(stream)
    {
        m_filename = filename;
    }

    /// <summary>
    /// Reads every section in file order: version, sets, user planes, tools, views. The stream only
    /// moves forward, so reordering these calls makes each later seek miss its marker or land on
    /// the wrong item.
    /// </summary>
    public void LoadFile()
    {
        // Any failure, whether a missing marker, a bad value or a parse exception from a point
        // list, is rethrown as one IOException naming the file, with the first cause kept as the
        // inner exception.
        try
        {
            ReadFileVersion();
            // Each call leaves the stream just past its own section, and that position is where
            // the next reader begins its search.
            ReadSets();
            ReadUserPlanes();
            ReadTools();
            // View settings are read last, after the tools section has been passed.
            ReadViewSettings();
        }
        catch (System.Exception e)
        {
            // The outer message joins the file name with the inner message, for example "Could not
            // load file a.dipsvs. Could not read sets.".
            throw new System.IO.IOException($"Could not load file {m_filename}. {e.Message}", e);
        }
        finally
        {
            // The stream is closed whether loading succeeded or not, so an instance can be loaded
            // only once.
            Close();
        }
    }

    /// <summary>
    /// Fills m_file_version from the header. It throws an IOException with one fixed message when
    /// either the header marker or its version item is not found.
    /// </summary>
    protected void ReadFileVersion()
    {
        // Both failure points share this message, so the error text does not say whether the
        // header or the version item was missing.
        string exception_text = "Could not read file version.";

        // The version is taken from the first "version" item after this header; every later
        // section is found by seeking forward from here, so this must run before any other reader.
        if (!SeekToItem("Dips View States File:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The value is written straight into the public field through out. C# requires Item to
        // assign it before returning, so the field changes even when the call returns false and
        // the load is stopped.
        if (!Item("version", out m_file_version))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Read the sets metadata.
    /// </summary>
    protected void ReadSets()
    {
        // Every failure in the set section uses this text except an unknown window type.
        // LoadFile's wrapped message therefore names the section that failed, but not the item.
        string exception_text = "Could not read sets.";

        // The search starts from wherever ReadFileVersion stopped, so the set section must come
        // after the header in the file.
        if (!SeekToItem("data sets start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The custom confidence interval is stored once for all sets, not per set, and must come
        // before the set count.
        if (!Item("custom interval", out m_sets.ConfidenceConeCustomInterval))
        {
            throw new System.IO.IOException(exception_text);
        }
        // num_of_sets sizes the list and also bounds the loop. For example, a value of 2 means
        // "set 1 start:" and then "set 2 start:" must follow, in that order.
        if (!Item("num data sets", out int num_of_sets))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The count only presizes the list; a negative count makes the List constructor throw,
        // which LoadFile reports as a load failure. A count of zero reads no set blocks and goes
        // straight to the end marker.
        m_sets.SetList = new List<SetData>(num_of_sets);
        for (int i = 0; i < num_of_sets; i++)
        {
            // Set markers are numbered from 1, so the first set starts at "set 1 start:"; a file
            // whose numbering skips or repeats a number fails here.
            if (!SeekToItem("set " + (i + 1).ToString() + " start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // A new SetData is built for each set. Its nested mean-plane statistics objects
            // receive values through out arguments below, so they must already be usable once the
            // constructor returns.
            SetData set = new SetData();
            // The set header is ID, show outline and then the window count, read in the order the
            // file writes them.
            if (!Item("ID", out set.SetID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show outline", out set.ShowWindowOutline))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("num windows", out int window_count))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The window count is read before the "windows start:" marker, so the count sits in
            // the set header rather than inside the window block.
            if (!SeekToItem("windows start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The window count presizes the list just as the set count does. A count of zero reads
            // no window blocks and goes straight on to "windows end:".
            set.SetWindows = new List<SetData.ISetWindow>(window_count);
            for (int j = 0; j < window_count; j++)
            {
                // Window markers count from 1 within each set, so every set starts again at "wind
                // 1 start:". For a set with 3 windows, the loop seeks wind 1, then 2, then 3.
                if (!SeekToItem($"wind {j + 1} start:"))
                {
                    throw new System.IO.IOException(exception_text);
                }
                // The window type decides which keys follow; each window kind has its own item
                // order, and an unknown type ends the load.
                if (!Item("tool type", out SetData.eWindowType tool_type))
                {
                    throw new System.IO.IOException(exception_text);
                }

                // Each case builds the concrete window class, fills it and adds it as
                // SetData.ISetWindow, so the list keeps the file order of windows whatever their
                // kinds.
                switch (tool_type)
                {
                    case SetData.eWindowType.CURVED_WINDOW:
                        // All three window kinds begin with drawing color, line width and wrap,
                        // read in that order, before any keys specific to the kind.
                        SetData.CurvedSetWindow curved_window = new SetData.CurvedSetWindow();
                        if (!Item("drawing color", out curved_window.Color))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("line width", out curved_window.LineWidth))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("wrap", out curved_window.Wrapped))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // Curved windows store both trends before both plunges, so the keys are
                        // read as trend1, trend2, plunge1, plunge2, not as two trend/plunge pairs.
                        if (!Item("trend1", out curved_window.Trend1))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("trend2", out curved_window.Trend2))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("plunge1", out curved_window.Plunge1))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("plunge2", out curved_window.Plunge2))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // The curved window is added only after all seven of its items have been
                        // read. A failure inside the case therefore leaves no half-filled window
                        // in the list.
                        set.SetWindows.Add(curved_window);
                        break;
                    case SetData.eWindowType.CIRCULAR_WINDOW:
                        SetData.CircularSetWindow circular_window = new SetData.CircularSetWindow();
                        if (!Item("drawing color", out circular_window.Color))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("line width", out circular_window.LineWidth))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("wrap", out circular_window.Wrapped))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // A circular window carries a single plunge as its extent and no trend.
                        if (!Item("plunge", out circular_window.Plunge))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // A circular window has four items in all, the fewest of the three kinds.
                        set.SetWindows.Add(circular_window);
                        break;
                    case SetData.eWindowType.FREEHAND_WINDOW:
                        // A freehand window adds a cluster-analysis flag and a point string after
                        // the three shared items.
                        SetData.FreehandSetWindow freehand_window = new SetData.FreehandSetWindow();
                        if (!Item("drawing color", out freehand_window.Color))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item("line width", out freehand_window.LineWidth))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if(!Item("wrap", out freehand_window.Wrapped))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // The flag is stored as read. It does not change how the point string
                        // below is parsed.
                        if (!Item("from cluster analysis", out freehand_window.IsFromClusterAnalysis))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // Freehand points come as a single string item rather than numbered keys,
                        // and no separate count is read for them. The number of pairs is therefore
                        // known only after parsing.
                        if (!Item("points", out string points_str))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // Points come as "a:b" pairs joined by commas, and the trailing comma is
                        // removed first so no empty pair is parsed. For example "10.5:20,30:40,"
                        // gives (10.5, 20) and (30, 40). An empty string or a pair without a colon
                        // throws during parsing, and that aborts the whole load. Invariant culture
                        // is used so a decimal point parses the same under any system locale.
                        freehand_window.Points = points_str.TrimEnd(',')
                                                           .Split(',')  // Split by comma
                                                           .Select(pair => pair.Split(':'))
                                                           .Select(parts => (
                                                               double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                                                               double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)
                                                           ))
                                                           .ToList();
                        // Points holds (double, double) tuples in the order the pairs appear in
                        // the string.
                        set.SetWindows.Add(freehand_window);
                        break;
                    // An unrecognised window type stops the load here instead of skipping the
                    // block, because the keys that follow cannot be known.
                    default:
                        // This case uses its own message rather than exception_text. The wrapped
                        // error then reads "Could not read Set Window." instead of naming the set
                        // section.
                        throw new System.IO.IOException("Could not read Set Window.");
                }
                // Seeking to the window end marker steps past any extra keys a window may hold, so
                // the next window search starts in the right place.
                if (!SeekToItem($"wind {j + 1} end:"))
                {
                    throw new System.IO.IOException(exception_text);
                }
            }
            // This marker closes the window block after the last window. With zero windows, it is
            // found right after "windows start:".
            if (!SeekToItem("windows end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The unweighted mean plane block must come before the weighted one. Both fill the
            // same kind of structure with an identical key order.
            if (!SeekToItem("mean plane unweighted start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // A mean plane block holds fifteen keys, from drawing color through show ticks. The
            // unweighted and weighted blocks each read all fifteen into their own statistics
            // object.
            if (!Item("drawing color", out set.MeanSetPlaneStatisticsUnweighted.Color))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("line width", out set.MeanSetPlaneStatisticsUnweighted.LineWidth))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("trend", out set.MeanSetPlaneStatisticsUnweighted.Trend))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plunge", out set.MeanSetPlaneStatisticsUnweighted.Plunge))
            {
                throw new System.IO.IOException(exception_text);
            }
            // Both a numeric plane id and a plane string id are stored. Nothing here checks that
            // they agree with each other.
            if (!Item("plane id", out set.MeanSetPlaneStatisticsUnweighted.PlaneID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plane string id", out set.MeanSetPlaneStatisticsUnweighted.PlaneName))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The key "daylight " ends in a space, and the match needs that space; the same key
            // appears in the weighted block and in user planes.
            if (!Item("daylight ", out set.MeanSetPlaneStatisticsUnweighted.ShowDaylightEnvelope))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("label", out set.MeanSetPlaneStatisticsUnweighted.Label))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The six display flags come in pairs: show, then label, then id, each time first for
            // the pole and then for the plane.
            if (!Item("show pole", out set.MeanSetPlaneStatisticsUnweighted.ShowPole))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane", out set.MeanSetPlaneStatisticsUnweighted.ShowPlane))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole label", out set.MeanSetPlaneStatisticsUnweighted.ShowPoleLabel))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane label", out set.MeanSetPlaneStatisticsUnweighted.ShowPlaneLabel))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole id", out set.MeanSetPlaneStatisticsUnweighted.ShowPoleID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane id", out set.MeanSetPlaneStatisticsUnweighted.ShowPlaneID))
            {
                throw new System.IO.IOException(exception_text);
            }
            // Show ticks is the last key of the unweighted block. After it, the reader looks for
            // the unweighted end marker.
            if (!Item("show ticks", out set.MeanSetPlaneStatisticsUnweighted.ShowMarkerTicks))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!SeekToItem("mean plane unweighted end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The weighted block must follow the unweighted one, because the seek only searches
            // forward from the current position.
            if (!SeekToItem("mean plane weighted start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The weighted block uses the same fifteen keys in the same order, written into the
            // weighted statistics object. Any change to one key list has to be made to the other
            // as well.
            if (!Item("drawing color", out set.MeanSetPlaneStatisticsWeighted.Color))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("line width", out set.MeanSetPlaneStatisticsWeighted.LineWidth))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("trend", out set.MeanSetPlaneStatisticsWeighted.Trend))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plunge", out set.MeanSetPlaneStatisticsWeighted.Plunge))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plane id", out set.MeanSetPlaneStatisticsWeighted.PlaneID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plane string id", out set.MeanSetPlaneStatisticsWeighted.PlaneName))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("daylight ", out set.MeanSetPlaneStatisticsWeighted.ShowDaylightEnvelope))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("label", out set.MeanSetPlaneStatisticsWeighted.Label))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole", out set.MeanSetPlaneStatisticsWeighted.ShowPole))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane", out set.MeanSetPlaneStatisticsWeighted.ShowPlane))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole label", out set.MeanSetPlaneStatisticsWeighted.ShowPoleLabel))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane label", out set.MeanSetPlaneStatisticsWeighted.ShowPlaneLabel))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole id", out set.MeanSetPlaneStatisticsWeighted.ShowPoleID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane id", out set.MeanSetPlaneStatisticsWeighted.ShowPlaneID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show ticks", out set.MeanSetPlaneStatisticsWeighted.ShowMarkerTicks))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!SeekToItem("mean plane weighted end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // Cone statistics go into the same objects as the mean planes above, so these blocks
            // add to those objects and do not replace them.
            if (!SeekToItem("statistics unweighted start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // Each statistics block holds nine keys: two show flags, then four level flags, then
            // two cone colors, then the k value.
            if (!Item("show confidence", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show variability", out set.MeanSetPlaneStatisticsUnweighted.ShowVariabilityCone))
            {
                throw new System.IO.IOException(exception_text);
            }
            // Levels 0 to 2 map to the one, two and three standard deviation cones, and level 3
            // maps to the custom interval read at the start of the section.
            if (!Item("show level 0", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone1StandardDeviation))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 1", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone2StandardDeviation))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 2", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone3StandardDeviation))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 3", out set.MeanSetPlaneStatisticsUnweighted.ShowConfidenceConeCustomInterval))
            {
                throw new System.IO.IOException(exception_text);
            }
            // These cone colors belong to this statistics object. They are separate from the
            // drawing color read in the mean plane block.
            if (!Item("color confidence", out set.MeanSetPlaneStatisticsUnweighted.ConfidenceConeColor))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("color variability", out set.MeanSetPlaneStatisticsUnweighted.VariabilityConeColor))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The k value is taken from the file and stored in FisherK for this set and weighting.
            // Nothing here computes it.
            if (!Item("k value", out set.MeanSetPlaneStatisticsUnweighted.FisherK))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!SeekToItem("statistics unweighted end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!SeekToItem("statistics weighted start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The weighted cone block matches the unweighted one key for key, writing into the
            // weighted statistics object.
            if (!Item("show confidence", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show variability", out set.MeanSetPlaneStatisticsWeighted.ShowVariabilityCone))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 0", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone1StandardDeviation))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 1", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone2StandardDeviation))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 2", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceCone3StandardDeviation))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show level 3", out set.MeanSetPlaneStatisticsWeighted.ShowConfidenceConeCustomInterval))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("color confidence", out set.MeanSetPlaneStatisticsWeighted.ConfidenceConeColor))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("color variability", out set.MeanSetPlaneStatisticsWeighted.VariabilityConeColor))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("k value", out set.MeanSetPlaneStatisticsWeighted.FisherK))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!SeekToItem("statistics weighted end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The set is added before its end marker is checked, but a missing marker still aborts
            // the whole load, so a partly read list is never returned.
            m_sets.SetList.Add(set);
            // The end marker uses the same number as the start marker, so the set that began at
            // "set 2 start:" must end at "set 2 end:".
            if (!SeekToItem("set " + (i + 1).ToString() + " end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        // This marker closes the set section. The user plane reader begins its search after this
        // point.
        if (!SeekToItem("data sets end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Read the user planes data.
    /// </summary>
    protected void ReadUserPlanes()
    {
        // Failures anywhere in the user plane section, including inside lineations, share this
        // message.
        string exception_text = "Could not read user planes.";

        if (!SeekToItem("user planes start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("num planes", out int num_planes))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The plane count only presizes the list. As with sets, zero planes is allowed and a
        // negative count fails the load.
        m_user_planes.UserPlanesList = new List<UserPlaneData>(num_planes);
        for (int i = 0; i < num_planes; i++)
        {
            // User plane markers count from 1 across the file. For example, two planes need "user
            // plane 1 start:" and then "user plane 2 start:".
            if (!SeekToItem($"user plane {i + 1} start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // A user plane reads the same fifteen display keys as a mean set plane, in the same
            // order, and then adds a lineation flag and a lineation list.
            UserPlaneData user_plane = new UserPlaneData();
            if (!Item("drawing color", out user_plane.Color))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("line width", out user_plane.LineWidth))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("trend", out user_plane.Trend))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plunge", out user_plane.Plunge))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plane id", out user_plane.PlaneID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("plane string id", out user_plane.PlaneName))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("daylight ", out user_plane.ShowDaylightEnvelope))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("label", out user_plane.Label))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole", out user_plane.ShowPole))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane", out user_plane.ShowPlane))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole label", out user_plane.ShowPoleLabel))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane label", out user_plane.ShowPlaneLabel))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show pole id", out user_plane.ShowPoleID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show plane id", out user_plane.ShowPlaneID))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("show ticks", out user_plane.ShowMarkerTicks))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The show lineations flag is stored apart from the list. Lineations are read below
            // whatever value this flag holds.
            if (!Item("show lineations", out user_plane.ShowLineations))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The lineation count comes after all of the plane's display flags; each lineation
            // then has its own numbered start and end markers.
            if (!Item("num lineations", out int num_lineations))
            {
                throw new System.IO.IOException(exception_text);
            }
            // A lineation count of zero leaves an empty list and goes straight on to the plane's
            // end marker.
            user_plane.Lineations = new List<UserPlaneData.Lineation>(num_lineations);
            for (int j = 0; j < num_lineations; j++)
            {
                // Lineation markers start again at 1 in every plane. The second lineation of any
                // plane is found at "lineations 2 start:".
                if (!SeekToItem($"lineations {j + 1} start:"))
                {
                    throw new System.IO.IOException(exception_text);
                }
                UserPlaneData.Lineation lineation = new UserPlaneData.Lineation();
                // Each lineation holds one angle followed by its direction flag.
                if (!Item("lineation", out lineation.LineationAngle))
                {
                    throw new System.IO.IOException(exception_text);
                }
                // The direction flag is read into a bool field, so its text form must be one that
                // Item accepts for booleans.
                if (!Item("lineation direction", out lineation.IsLineationDirectionUp))
                {
                    throw new System.IO.IOException(exception_text);
                }
                user_plane.Lineations.Add(lineation);
                if (!SeekToItem($"lineations {j + 1} end:"))
                {
                    throw new System.IO.IOException(exception_text);
                }
            }
            // The plane is added after its lineation loop has finished, so its Lineations list is
            // complete when it enters the result.
            m_user_planes.UserPlanesList.Add(user_plane);

            if (!SeekToItem($"user plane {i + 1} end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        if (!SeekToItem("user planes end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Read the tool data.
    /// </summary>
    protected void ReadTools()
    {
        // Failures in every tool kind share this message, except an unknown tool type, which uses
        // its own.
        string exception_text = "Could not read tools.";

        if (!SeekToItem("tools start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // num_tools bounds the loop. For example, a value of 3 means the markers "tool 1 start:",
        // "tool 2 start:" and "tool 3 start:" are expected in that order.
        if (!Item("num tools", out int num_tools))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Each tool is read according to its type, and every type begins with view id, drawing
        // color and line width in that order.
        m_tools.ToolList = new List<ToolsInfo.ITool>(num_tools);
        for (int i = 0; i < num_tools; i++)
        {
            if (!SeekToItem($"tool {i + 1} start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The type is read right after the start marker, before any shared key, because it
            // decides which data class is built and which keys are read next.
            if (!Item("tool type", out ToolsInfo.eTool tool_type))
            {
                throw new System.IO.IOException(exception_text);
            }
            switch (tool_type)
            {
                case ToolsInfo.eTool.TEXT:
                    // Text tools hold the most keys: a point position, background and border
                    // flags, opacity, alignment, and a list of lines.
                    ToolsInfo.TextData text = new ToolsInfo.TextData();
                    if (!Item("view id", out text.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out text.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out text.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The text anchor is stored as a point, unlike the trend and plunge positions
                    // that other tools use.
                    if (!Item("pt Current1 x", out text.X))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("pt Current1 y", out text.Y))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Show background goes into ShowFill and background opacity into FillOpacity,
                    // so the text tool uses the same fill field names as the shape tools.
                    if (!Item("show background", out text.ShowFill))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("show border", out text.ShowBorder))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("background opacity", out text.FillOpacity))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("alignment", out text.Alignment))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Unlike most lists in the file, text lines have no per-line markers; each is
                    // a keyed item "text line N" counting from 1.
                    if (!Item("num_text_lines", out int num_lines))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // A line count of zero gives an empty list. Each line string is stored as Item
                    // returned it.
                    text.TextLines = new List<string>(num_lines);
                    for (int j = 0; j < num_lines; j++)
                    {
                        if (!Item($"text line {j + 1}", out string line))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        text.TextLines.Add(line);
                    }
                    m_tools.ToolList.Add(text);
                    break;
                case ToolsInfo.eTool.ARROW:
                    // Arrow tools read the three shared keys and then four values describing the
                    // two ends.
                    ToolsInfo.ArrowData arrow = new ToolsInfo.ArrowData();
                    if (!Item("view id", out arrow.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out arrow.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out arrow.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The arrow head is a trend and plunge, while its tail is a position, so the
                    // two ends use different coordinate kinds.
                    if (!Item("trend1", out arrow.HeadTrend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plunge1", out arrow.HeadPlunge))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("tail x", out arrow.TailX))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("tail y", out arrow.TailY))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(arrow);
                    break;
                case ToolsInfo.eTool.ELLIPSE:
                    // Ellipse keys give the center, then the radii, then the fill, in that order.
                    // The fill keys are written with underscores.
                    ToolsInfo.EllipseData ellipse = new ToolsInfo.EllipseData();
                    if (!Item("view id", out ellipse.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out ellipse.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out ellipse.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The center is read as x and y values, not as a trend and plunge.
                    if (!Item("center point x", out ellipse.CenterX))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("center point y", out ellipse.CenterY))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("radius x", out ellipse.RadiusX))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("radius y", out ellipse.RadiusY))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The fill_alpha key fills FillOpacity, the same field name text tools use for
                    // background opacity.
                    if (!Item("fill_color", out ellipse.FillColor))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("fill_alpha", out ellipse.FillOpacity))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(ellipse);
                    break;
                case ToolsInfo.eTool.LINE_SEGMENT:
                    // A line segment is two points, read as first point x and y, then second point
                    // x and y.
                    ToolsInfo.LineSegmentData line_segmrnt = new ToolsInfo.LineSegmentData();
                    if (!Item("view id", out line_segmrnt.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out line_segmrnt.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out line_segmrnt.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("first_point x", out line_segmrnt.X1))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("first_point y", out line_segmrnt.Y1))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("second_point x", out line_segmrnt.X2))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("second_point y", out line_segmrnt.Y2))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(line_segmrnt);
                    break;
                case ToolsInfo.eTool.RECTANGLE:
                    // Rectangles read the same keys as ellipses, in the same order.
                    ToolsInfo.RectangleData rectangle = new ToolsInfo.RectangleData();
                    if (!Item("view id", out rectangle.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out rectangle.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out rectangle.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("center point x", out rectangle.CenterX))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("center point y", out rectangle.CenterY))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Rectangle sizes are stored under the "radius" keys that ellipses use, and
                    // they are read into length fields without any conversion.
                    if (!Item("radius x", out rectangle.LengthX))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("radius y", out rectangle.LengthY))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("fill_color", out rectangle.FillColor))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("fill_alpha", out rectangle.FillOpacity))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(rectangle);
                    break;
                case ToolsInfo.eTool.POLYLINE:
                    // Polylines read a point count, then the points between their own start and
                    // end markers.
                    ToolsInfo.PolylineData polyline = new ToolsInfo.PolylineData();
                    if (!Item("view id", out polyline.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out polyline.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out polyline.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("num points", out int num_points))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!SeekToItem("points start:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Polyline and polygon points are whole numbers, read as "N x" and "N y" pairs
                    // counting from 1, unlike the comma-separated decimal pairs used by windows.
                    polyline.Points = new List<(int, int)>(num_points);
                    for (int j = 0; j < num_points; j++)
                    {
                        // For 2 points, the keys read are "1 x", "1 y", "2 x" and then "2 y", and
                        // each coordinate is read as an int.
                        if (!Item($"{j + 1} x", out int x))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item($"{j + 1} y", out int y))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // Points are stored as (x, y) int tuples in file order.
                        polyline.Points.Add((x, y));
                    }
                    // The points block has to close before the search for the tool end marker
                    // begins.
                    if (!SeekToItem("points end:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(polyline);
                    break;
                case ToolsInfo.eTool.POLYGON:
                    // Polygons read their fill keys before the point count, whereas ellipses and
                    // rectangles read their fill keys last.
                    ToolsInfo.PolygonData polygon = new ToolsInfo.PolygonData();
                    if (!Item("view id", out polygon.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out polygon.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out polygon.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Polygon fill keys use spaces ("fill color", "fill alpha"), while ellipse and
                    // rectangle use underscores; each must match its own tool type exactly.
                    if (!Item("fill color", out polygon.FillColor))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("fill alpha", out polygon.FillOpacity))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The point count variable from the polyline case is reused here, because
                    // switch sections share one scope.
                    if (!Item("num points", out num_points))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!SeekToItem("points start:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Point reading from here on matches the polyline case: numbered x and y keys
                    // between "points start:" and "points end:".
                    polygon.Points = new List<(int, int)>(num_points);
                    for (int j = 0; j < num_points; j++)
                    {
                        if (!Item($"{j + 1} x", out int x))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        if (!Item($"{j + 1} y", out int y))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        polygon.Points.Add((x, y));
                    }
                    if (!SeekToItem("points end:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(polygon);
                    break;
                case ToolsInfo.eTool.CONE:
                    // A cone tool stores an axis as trend and plunge, plus a cone angle.
                    ToolsInfo.ConeData cone = new ToolsInfo.ConeData();
                    if (!Item("view id", out cone.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out cone.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out cone.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("trend", out cone.Trend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plunge", out cone.Plunge))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("cone angle", out cone.ConeAngle))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(cone);
                    break;
                case ToolsInfo.eTool.TREND_LINE:
                    // A trend line holds only a trend, read from the key trend_to_use rather than
                    // from "trend".
                    ToolsInfo.TrendLineData trend_line = new ToolsInfo.TrendLineData();
                    if (!Item("view id", out trend_line.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out trend_line.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out trend_line.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("trend_to_use", out trend_line.Trend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(trend_line);
                    break;
                case ToolsInfo.eTool.PITCH_GRID:
                    // A pitch grid holds an orientation as trend and plunge, with no angle or
                    // points.
                    ToolsInfo.PitchGridData pitch_grid = new ToolsInfo.PitchGridData();
                    if (!Item("view id", out pitch_grid.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out pitch_grid.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out pitch_grid.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("trend", out pitch_grid.Trend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plunge", out pitch_grid.Plunge))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(pitch_grid);
                    break;
                case ToolsInfo.eTool.FOLD_ANALYSIS:
                    // Fold analysis has the deepest layout: header keys, then a window block, then
                    // an unweighted and a weighted plane block, each between its own markers.
                    ToolsInfo.FoldAnalysisData fold = new ToolsInfo.FoldAnalysisData();
                    if (!Item("view id", out fold.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out fold.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out fold.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // This key is "id", distinct from "view id" read above, and it fills FoldID.
                    if (!Item("id", out fold.FoldID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The window block below is read whatever value show window holds.
                    if (!Item("show window", out fold.ShowWindow))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The fold window block is required; if it is missing the load fails just as
                    // it does when a marker is not found elsewhere.
                    if (SeekToItem("window start:"))
                    {
                        // The point count in this block is read only to keep the reader in step;
                        // the number of points actually comes from the parsed string.
                        if (!Item("num points", out int num))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // The pair count comes from this string, not from num. For example, num of
                        // 3 with a string holding two pairs gives a list of two points.
                        if (!Item("points", out string points))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                        // Parsed in the same "a:b," form as freehand window points, with the same
                        // failure on malformed pairs.
                        fold.Points = points.TrimEnd(',')
                                            .Split(',')  // Split by comma
                                            .Select(pair => pair.Split(':'))
                                            .Select(parts => (
                                                double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                                                double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)
                                            ))
                                            .ToList();
                        // The fold window block closes here, before the plane blocks are searched
                        // for.
                        if (!SeekToItem("window end:"))
                        {
                            throw new System.IO.IOException(exception_text);
                        }
                    }
                    else
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Fold planes hold only orientation and identity, with none of the display
                    // flags that mean set planes have.
                    if (!SeekToItem("unweighted plane start:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // Each fold plane reads only four keys: trend, plunge, plane id and plane
                    // string id.
                    if (!Item("trend", out fold.UnweightedFold.Trend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plunge", out fold.UnweightedFold.Plunge))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plane id", out fold.UnweightedFold.PlaneID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plane string id", out fold.UnweightedFold.PlaneName))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!SeekToItem("unweighted plane end:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The weighted plane block must follow the unweighted one in the file.
                    if (!SeekToItem("weighted plane start:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("trend", out fold.WeightedFold.Trend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plunge", out fold.WeightedFold.Plunge))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plane id", out fold.WeightedFold.PlaneID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("plane string id", out fold.WeightedFold.PlaneName))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!SeekToItem("weighted plane end:"))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The fold is added only after both plane blocks have been read.
                    m_tools.ToolList.Add(fold);
                    break;
                case ToolsInfo.eTool.INTERSECTON_CALCULATOR:
                    // The intersection calculator stores two input orientations, a result
                    // orientation, and a stereonet mode value that goes into Type.
                    ToolsInfo.IntersectionCalculatorData intersection = new ToolsInfo.IntersectionCalculatorData();
                    if (!Item("view id", out intersection.ViewID))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("drawing color", out intersection.Color))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("line width", out intersection.LineWidth))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("first_point trend", out intersection.Trend1))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("first_point plunge", out intersection.Plunge1))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("second_point trend", out intersection.Trend2))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("second_point plunge", out intersection.Plunge2))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    // The result point is taken from the file. Nothing here recalculates it from
                    // the two inputs.
                    if (!Item("result_point trend", out intersection.CalculatedTrend))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("result_point plunge", out intersection.CalculatedPlunge))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    if (!Item("stereonet mode", out intersection.Type))
                    {
                        throw new System.IO.IOException(exception_text);
                    }
                    m_tools.ToolList.Add(intersection);
                    break;
                // An unknown tool type ends the load, because the layout of the block cannot be
                // known.
                default:
                    // Like the set window default, this case uses its own message instead of the
                    // tool section text.
                    throw new System.IO.IOException("Could not read Tool.");
            }

            // Seeking to the numbered tool end marker steps past any keys the tool kind has beyond
            // those read above.
            if (!SeekToItem($"tool {i + 1} end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        if (!SeekToItem("tools end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Read the view setting data.
    /// </summary>
    protected void ReadViewSettings()
    {
        // This text covers failures in this method itself. Each sub-reader called below raises its
        // own message.
        string exception_text = "Could not view settings.";

        if (!SeekToItem("views start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // num_views gives the number of view blocks. Zero views leaves an empty list and goes
        // straight on to "views end:".
        if (!Item("num views", out int num_views))
        {
            throw new System.IO.IOException(exception_text);
        }
        m_view_settings.StereonetViewList = new List<ViewSettingsInfo.StereonetViewSettings>(num_views);
        for (int i = 0; i < num_views; i++)
        {
            if (!SeekToItem($"view {i + 1} start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // Each view gets a new settings object, and the sub-readers fill its nested option
            // groups in place.
            ViewSettingsInfo.StereonetViewSettings stereonet_view_settings = new ViewSettingsInfo.StereonetViewSettings();
            // The view type and GUID are read before the stereonet block opens, and the GUID is
            // stored as Item returns it.
            if (!Item("view type", out stereonet_view_settings.Type))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("view GUID", out stereonet_view_settings.GUID))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The sub-readers below each find their own start marker and must run in file order:
            // display, rosette, vector contours, intersection contours, symbolic, kinematic.
            if (!SeekToItem("stereonet start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // The settings are passed by ref because they are fields of the view object being
            // filled, so each sub-reader writes straight into it.
            ReadDisplayOptions(ref stereonet_view_settings.Display);
            ReadRosetteOptions(ref stereonet_view_settings.RosettePlot);
            ReadContourVectorPresets(ref stereonet_view_settings.ContourVector);
            ReadContourIntersectionPresets(ref stereonet_view_settings.ContourIntersection);
            ReadSymbolic(ref stereonet_view_settings.SymbolicPlot);
            // Kinematic options are read last, so they must be the final settings group in each
            // view's stereonet block.
            ReadKinematicOptions(ref stereonet_view_settings.Kinematic);
            // This marker is searched for only after the kinematic options end marker has been
            // passed.
            if (!SeekToItem("stereonet end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            // As with sets, each view is added before its end marker is checked.
            m_view_settings.StereonetViewList.Add(stereonet_view_settings);
            if (!SeekToItem($"view {i + 1} end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        if (!SeekToItem("views end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Fills one view's display options from their block: four grid flags, twenty-six numbered
    /// colors, five width and spacing values, twelve tool visibility flags, and then a run of layer
    /// flags, modes and legend flags.
    /// </summary>
    private void ReadDisplayOptions(ref ViewSettingsInfo.StereonetViewSettings.DisplayOptions display)
    {
        // This text is shared by every failure in the display options block.
        string exception_text = "Could not display options.";

        if (!SeekToItem("display options start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The four grid flags come first. The "outside" key fills the exterior ticks flag, and the
        // "inside" key fills the cross hairs flag.
        if (!Item("stereo grid center", out display.ShowStereoGridCenterCross))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo grid outside", out display.ShowStereoGridExteriorTicks))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo grid inside", out display.ShowStereoGridCrossHairs))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo grid ring", out display.ShowStereoGridPerimeterCircle))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The numbered color keys map by position to named colors; changing this mapping moves
        // colors between elements without any error.
        if (!Item("color 0", out display.Stereonet2DColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 1", out display.BackgroundColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 2", out display.OuterGridColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 3", out display.InnerGridColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 4", out display.OverlayColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 5", out display.RosetteWedgeColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 6", out display.RosetteTextColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 7", out display.ConfidenceConeColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 8", out display.VariabilityConeColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 9", out display.LabelTextColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Colors 10 to 25 cover the global mean, set windows, each tool kind and the plane kinds.
        // Their order differs from the tool numbers in the show tool keys below, so a color number
        // cannot be worked out from a tool number.
        if (!Item("color 10", out display.GlobalMeanColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 11", out display.SetWindowColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 12", out display.TrendLineColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 13", out display.ConeColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 14", out display.PitchGridColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 15", out display.ArrowColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 16", out display.TextColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 17", out display.EllipseColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 18", out display.RectangleColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 19", out display.PolygonColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 20", out display.PolylineColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 21", out display.LineSegmentColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 22", out display.UserPlaneColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 23", out display.MeanSetPlaneColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 24", out display.FoldAnalysisColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color 25", out display.GlobalBestFitColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The widths and spacing follow the colors in this order: inner grid, outer grid, overlay,
        // line, tick spacing.
        if (!Item("stereo inner grid width", out display.StereonetInnerGridWidth))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo outer grid width", out display.StereonetOuterGridWidth))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo overlay width", out display.StereonetOverlayWidth))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo line width", out display.StereonetLineWidth))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo tick spacing", out display.StereonetTickSpacing))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The tool numbers in these keys are file identifiers and are not tool list indices;
        // numbers that are not read here are ignored.
        if (!Item("show tool 1", out display.ShowTrendLine))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 5", out display.ShowPitchGrid))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 11", out display.ShowCone))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 12", out display.ShowArrow))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 13", out display.ShowText))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 14", out display.ShowLineSegment))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 15", out display.ShowRectangle))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 16", out display.ShowEllipse))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 17", out display.ShowPolygon))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 18", out display.ShowPolyline))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 19", out display.ShowFoldAnalysis))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show tool 20", out display.ShowIntersectionCalculator))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The overlay is read as show flag, then plunge, then trend. This is the reverse of the
        // trend-then-plunge order used for planes and cones.
        if (!Item("stereo overlay show", out display.ShowStereonetOverlay))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo overlay plunge", out display.StereonetOverlayPlunge))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo overlay trend", out display.StereonetOverlayTrend))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The flags from here through "stereo show all tools" switch individual plot layers for
        // this view.
        if (!Item("stereo show vectors", out display.ShowVectors))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show grid data planes", out display.ShowGridDataPlanes))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show legend", out display.ShowLegend))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo intersect show", out display.ShowIntersections))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show major planes", out display.ShowMajorPlanes))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show mean planes", out display.ShowMeanSetPlanes))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show user planes", out display.ShowUserPlanes))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show contours", out display.ShowContours))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show set windows", out display.ShowSetWindows))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo show all tools", out display.ShowTools))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The "stereo weighted" key holds the Terzaghi weighting flag for this view.
        if (!Item("stereo weighted", out display.ApplyTerzaghiWeighting))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The label, mode, type, projection and hemisphere keys are read into typed fields. Their
        // text must be a form that Item accepts for each field's type.
        if (!Item("direction labels", out display.DirectionLabels))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("overlay type", out display.StereonetOverlayType))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereonet mode", out display.StereonetMode))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("vector type", out display.VectorType))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("contour type", out display.ContourType))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("projection", out display.Projection))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("hemisphere", out display.Hemisphere))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show global mean", out display.ShowGlobalMean))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show global best fit", out display.ShowGlobalBestFit))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Legend sections 0 to 4 map, in order, to the symbols, contour, kinematic, major planes
        // and properties legends.
        if (!Item("show legend section 0", out display.ShowSymbolsLegend))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show legend section 1", out display.ShowContourLegend))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show legend section 2", out display.ShowKinematicLegend))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show legend section 3", out display.ShowMajorPlanesLegend))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show legend section 4", out display.ShowPropertiesLegend))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("display options end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Fills the rosette settings from ten keys between the rosette markers. These keys use
    /// capitalised names, unlike the rest of the file.
    /// </summary>
    private void ReadRosetteOptions(ref ViewSettingsInfo.StereonetViewSettings.RosetteOptions rosette)
    {
        string exception_text = "Could not read rosette options.";

        if (!SeekToItem("rosette options start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("UserDefinedScale", out rosette.UserDefinedScale))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("Weighted", out rosette.Weighted))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The rosette file keys "Plunge" and "Trend" hold the sightline normal, and BinIncr holds
        // the bin size.
        if (!Item("Plunge", out rosette.SightlineNormalPlunge))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("Trend", out rosette.SightlineNormalTrend))
        {
            throw new System.IO.IOException(exception_text);
        }
        // BinUserMax fills the unweighted value and WBinUserMax the weighted one.
        if (!Item("BinUserMax", out rosette.NumPlanesPerCircleIncrementUnweighted))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("WBinUserMax", out rosette.NumPlanesPerCircleIncrementWeighted))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("BinStart", out rosette.BinStartAngle))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("BinIncr", out rosette.BinSize))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The angle range is read as minimum and then maximum. Nothing here checks that the
        // minimum is the smaller value.
        if (!Item("AngleMin", out rosette.AngleMin))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("AngleMax", out rosette.AngleMax))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("rosette options end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Fills the vector contour settings. The same ContourOptions layout is read again, between
    /// other markers, for intersection contours.
    /// </summary>
    private void ReadContourVectorPresets(ref ViewSettingsInfo.StereonetViewSettings.ContourOptions contour)
    {
        string exception_text = "Could not read contour options.";

        if (!SeekToItem("contour vector presets start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("preset_name", out contour.PresetName))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("auto_range", out contour.AutoRange))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Custom minimum and maximum are present only when auto range is off. If they are read
        // when auto range is on, the reader goes out of step with the file.
        if (!contour.AutoRange)
        {
            // When auto range is on, this branch is skipped, and CustomMin and CustomMax keep
            // whatever values they held before the call.
            if (!Item("custom_min", out contour.CustomMin))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("custom_max", out contour.CustomMax))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        // The keys from here on are read whether or not auto range is on.
        if (!Item("num_intervals", out contour.NumIntervals))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_mode", out contour.FillMode))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("clr_min", out contour.ColorMin))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("clr_max", out contour.ColorMax))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The interpolation key fills FillMethod, while fill_mode above fills FillMode. These are
        // two separate settings.
        if (!Item("interpolation", out contour.FillMethod))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_below_min", out contour.FillBelowMin))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_above_max", out contour.FillAboveMax))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Distribution and counting circle size are the last two keys before the end marker.
        if (!Item("distribution", out contour.DensityCalculationDistribution))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("counting circle size", out contour.CountCircleSize))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("contour vector presets end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// This matches the vector preset reader except for its section markers; the two must be kept
    /// in step if the key layout changes.
    /// </summary>
    private void ReadContourIntersectionPresets(ref ViewSettingsInfo.StereonetViewSettings.ContourOptions contour)
    {
        string exception_text = "Could not read contour options.";

        if (!SeekToItem("contour intersection presets start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("preset_name", out contour.PresetName))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("auto_range", out contour.AutoRange))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The same auto range rule applies as in the vector reader. Custom minimum and maximum are
        // read only when auto range is off; otherwise both fields keep their earlier values.
        if (!contour.AutoRange)
        {
            if (!Item("custom_min", out contour.CustomMin))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("custom_max", out contour.CustomMax))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        if (!Item("num_intervals", out contour.NumIntervals))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_mode", out contour.FillMode))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("clr_min", out contour.ColorMin))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("clr_max", out contour.ColorMax))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("interpolation", out contour.FillMethod))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_below_min", out contour.FillBelowMin))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_above_max", out contour.FillAboveMax))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("distribution", out contour.DensityCalculationDistribution))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("counting circle size", out contour.CountCircleSize))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("contour intersection presets end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Fills the symbolic plot settings in three parts: data settings with an allocated value list,
    /// scatter scales and colors, and a numbered symbol list.
    /// </summary>
    private void ReadSymbolic(ref ViewSettingsInfo.StereonetViewSettings.SymbolicOptions symbolic)
    {
        string exception_text = "Could not read symbolic options.";

        if (!SeekToItem("symbolic start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The symbolic section nests a settings block and a scatter block before the symbol list,
        // and each must come in that order.
        if (!SeekToItem("symbolic settings start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The keys mind and maxd fill Min and Max, and defaultdrange fills DefaultRange.
        if (!Item("datatype", out symbolic.Symbolic.DataType))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("mind", out symbolic.Symbolic.Min))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("maxd", out symbolic.Symbolic.Max))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("defaultdrange", out symbolic.Symbolic.DefaultRange))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("qualitative", out symbolic.Symbolic.Qualitative))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("logscale", out symbolic.Symbolic.LogScale))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The quantitative interval count is only stored. It does not size any list read here.
        if (!Item("num_quant_intervals", out symbolic.Symbolic.NumQuantitativeIntervals))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("num allocated", out int num_allocated))
        {
            throw new System.IO.IOException(exception_text);
        }
        // num_allocated presizes the list, and zero reads no entries. For 3, the keys read are
        // "1", "2" and then "3".
        symbolic.Symbolic.Allocated = new List<string>(num_allocated);
        for (int i = 0; i < num_allocated; i++)
        {
            // Allocated entries are keyed only by their index from 1, such as "1" and "2", with no
            // prefix.
            if (!Item((i + 1).ToString(), out string item))
            {
                throw new System.IO.IOException(exception_text);
            }
            symbolic.Symbolic.Allocated.Add(item);
        }
        if (!SeekToItem("symbolic settings end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("scatter settings start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Scatter values are read as from/to pairs: the scales, then the border colors, then the
        // fill colors, and finally the fill flag.
        if (!Item("scale1", out symbolic.Scatter.FromScale))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("scale2", out symbolic.Scatter.ToScale))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("c1_border", out symbolic.Scatter.FromBorderColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("c2_border", out symbolic.Scatter.ToBorderColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("c1_fill", out symbolic.Scatter.FromFillColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("c2_fill", out symbolic.Scatter.ToFillColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("fill_bk", out symbolic.Scatter.Fill))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("scatter settings end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The symbol count is read after the scatter block has closed and before the first symbol
        // marker.
        if (!Item("num defined symbols", out int num))
        {
            throw new System.IO.IOException(exception_text);
        }
        // Zero symbols leaves an empty list, and the next seek then finds "symbolic end:"
        // directly.
        symbolic.SymbolList = new List<ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol>(num);
        for (int i = 0; i < num; i++)
        {
            if (!SeekToItem($"symbol {i + 1} start:"))
            {
                throw new System.IO.IOException(exception_text);
            }
            ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol symbol = new ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol();
            // Each symbol has five keys. The pen color key fills LineColor and the brush color key
            // fills FillColor.
            if (!Item("style", out symbol.Style))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("scale", out symbol.Scale))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("pen color", out symbol.LineColor))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("brush color", out symbol.FillColor))
            {
                throw new System.IO.IOException(exception_text);
            }
            if (!Item("fill", out symbol.Fill))
            {
                throw new System.IO.IOException(exception_text);
            }
            symbolic.SymbolList.Add(symbol);
            if (!SeekToItem($"symbol {i + 1} end:"))
            {
                throw new System.IO.IOException(exception_text);
            }
        }
        if (!SeekToItem("symbolic end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }

    /// <summary>
    /// Fills the kinematic settings from sixteen keys between the kinematic markers. It is the last
    /// sub-reader called for each view.
    /// </summary>
    private void ReadKinematicOptions(ref ViewSettingsInfo.StereonetViewSettings.KinematicOptions kinematic)
    {
        string exception_text = "Could not read kinematic options.";

        if (!SeekToItem("kinematic options start:"))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show in view", out kinematic.ShowInView))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("type to show", out int type_to_show))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The type is read as an int and cast without a range check, so an out-of-range number
        // becomes an unnamed enum value instead of an error.
        kinematic.TypeToShow = (ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eKinematicAnalysisType)type_to_show;
        // Show tools fills ShowConstructionLines and color tools fills ContructionLinesColor, so
        // "tools" in these keys refers to construction lines.
        if (!Item("show tools", out kinematic.ShowConstructionLines))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show highlight", out kinematic.ShowHighlight))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("show outline", out kinematic.ShowOutline))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("hide intersections", out kinematic.HideIntersections))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("highlight vectors", out kinematic.HighlightCriticalVectors))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color tools", out kinematic.ContructionLinesColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color highlight1", out kinematic.HighlightPrimaryColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color highlight2", out kinematic.HighlightSecondaryColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("color outline", out kinematic.OutlineColor))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The alpha highlight value is stored in HighlightTransparency as read, with no conversion
        // applied here.
        if (!Item("alpha highlight", out kinematic.HighlightTransparency))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("width outline", out kinematic.OutlineLineWidth))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The two set IDs pick the pair of sets used for set versus set intersections.
        if (!Item("stereo intersect setid1", out kinematic.SetVersusSetID1))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!Item("stereo intersect setid2", out kinematic.SetVersusSetID2))
        {
            throw new System.IO.IOException(exception_text);
        }
        // The intersection mode is the last kinematic key and is read into IntersectionType before
        // the end marker.
        if (!Item("intersection mode", out kinematic.IntersectionType))
        {
            throw new System.IO.IOException(exception_text);
        }
        if (!SeekToItem("kinematic options end:"))
        {
            throw new System.IO.IOException(exception_text);
        }
    }
}
