/*
 * Picks a loader from the file's extension and merges the results of two readers into one DipsData
 * value. Paths ending in .dips8 or .dips7 are opened as zip archives whose entries hold the main
 * data and the companion .dipsvs data. A .dips6 path is read as a plain text file with a .dipsvs
 * file beside it on disk. In both routes the main-data reader fills project settings, kinematic,
 * traverses, grid and filters, and the planes reader fills sets, user planes, tools and view
 * settings. The .dip, .dwp and unknown extensions are rejected with an IOException before any file
 * is opened.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DipsLegacyFileReader.Data;


namespace DipsLegacyFileReader;

public static class DipsFileReader
{
    public const string DIPS_EXT_DIPS5 = ".dip";
    public const string DIPS_EXT_DWP = ".dwp";


    /// <summary>
    /// Returned by value, and any field that no reader reached keeps its default. The five
    /// main-data fields and the four planes fields come from two separate readers.
    /// </summary>
    public struct DipsData
    {
        public ProjectSettingsInfo ProjectSettings;

        public TraverseInfo Traverses;

        public GridDataInfo GridData;

        public SetInfo Sets;

        public UserPlaneInfo UserPlanes;

        public KinematicInfo Kinematic;

        public ToolsInfo Tools;

        public ViewSettingsInfo ViewSettings;

        public FilterInfo FilterInfo;
    }


    // FILE (INPUT) ---------

    public static DipsData LoadFile(string filename)
    {
        // GetExtension keeps the dot and the case, e.g. "C:\p\Site.DIPS8" gives ".DIPS8", which
        // each ignore-case comparison below still matches.
        string extension = Path.GetExtension(filename);

        // Both .dips8 and .dips7 are treated as zip archives here, and the extension picks which
        // reader pair OpenZipReadOnly uses.
        if (extension.Equals(DIPS8TextFile.DIPS_EXT_DIPS8, StringComparison.CurrentCultureIgnoreCase))
            return OpenZipReadOnly(filename,
                extension,
                ".dipsvs",
                read_main_data: true,
                read_planes_data: true);

        if (extension.Equals(DIPS7TextFile.DIPS_EXT_DIPS7, StringComparison.CurrentCultureIgnoreCase))
            return OpenZipReadOnly(filename,
                extension,
                ".dipsvs",
                read_main_data: true,
                read_planes_data: true);

        // A .dips6 project is read from two loose files on disk instead of an archive.
        if (extension.Equals(".dips6", StringComparison.CurrentCultureIgnoreCase))
            return OpenTextFiles(filename,
                extension,
                ".dipsvs",
                read_planes_data: true);

        // Older extensions get their own message so they are not reported as simply unknown.
        if (extension.Equals(DIPS_EXT_DIPS5, StringComparison.CurrentCultureIgnoreCase)
            || extension.Equals(DIPS_EXT_DWP, StringComparison.CurrentCultureIgnoreCase))
            throw new IOException("Dips version 5 and older files (.dip and .dwp) are not supported.");

        // Any other extension, including a path with no extension, ends here, and the path is
        // appended on a new line of the message.
        throw new IOException(string.Format("Could not load the file. Not a valid Dips extension.\n{0}", filename));
    }

    /// <summary>
    /// Reads a main file and its sibling planes file from disk. LoadFile only reaches the .dips6
    /// branch, though .dips8 and .dips7 are handled here as plain text files too.
    /// </summary>
    private static DipsData OpenTextFiles(
        string filename,
        string ensure_extension_main,
        string ensure_extension_planes,
        bool read_planes_data = true)
    {
        DipsData data = new DipsData();

        // Forces the expected extension. For the .dips6 path that LoadFile passes in, the name is
        // unchanged.
        filename = Path.ChangeExtension(filename, ensure_extension_main);

        // Checked before a reader is built, so a missing file surfaces as a FileNotFoundException
        // carrying its path rather than as a parse error.
        if (File.Exists(filename) == false)
            throw new FileNotFoundException("File does not exist.", filename);

        if (ensure_extension_main.Equals(DIPS8TextFile.DIPS_EXT_DIPS8, StringComparison.CurrentCultureIgnoreCase))
        {
            DIPS8TextFile file = new DIPS8TextFile(filename);
            // LoadFile must finish before the fields are copied, since they stay null until the
            // reader fills them.
            file.LoadFile();

            data.ProjectSettings = file.m_project_settings;
            data.Kinematic = file.m_kinematic;
            data.Traverses = file.m_traverses;
            data.GridData = file.m_grid_data;
            data.FilterInfo = file.m_filter_info;

            if (read_planes_data)
            {
                // The planes file shares the folder and base name and must exist too, e.g.
                // "C:\p\site.dips8" becomes "C:\p\site.dipsvs".
                filename = Path.ChangeExtension(filename, ensure_extension_planes);

                if (File.Exists(filename) == false)
                    throw new FileNotFoundException("File does not exist.", filename);

                // Only .dipsvs is accepted as the planes extension; any other value throws after
                // the existence check.
                if (ensure_extension_planes.Equals(".dipsvs", StringComparison.CurrentCultureIgnoreCase))
                {
                    DIPSVS8TextFile file_planes = new DIPSVS8TextFile(filename);
                    file_planes.LoadFile();

                    data.Sets = file_planes.m_sets;
                    data.UserPlanes = file_planes.m_user_planes;
                    data.Tools = file_planes.m_tools;
                    data.ViewSettings = file_planes.m_view_settings;
                }
                else
                    throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");
            }
        }
        else if (ensure_extension_main.Equals(DIPS7TextFile.DIPS_EXT_DIPS7, StringComparison.CurrentCultureIgnoreCase))
        {
            DIPS7TextFile file = new DIPS7TextFile(filename);
            file.LoadFile();

            data.ProjectSettings = file.m_project_settings;
            data.Kinematic = file.m_kinematic;
            data.Traverses = file.m_traverses;
            data.GridData = file.m_grid_data;
            data.FilterInfo = file.m_filter_info;

            if (read_planes_data)
            {
                filename = Path.ChangeExtension(filename, ensure_extension_planes);

                if (File.Exists(filename) == false)
                    throw new FileNotFoundException("File does not exist.", filename);

                if (ensure_extension_planes.Equals(".dipsvs", StringComparison.CurrentCultureIgnoreCase))
                {
                    DIPSVS7TextFile file_planes = new DIPSVS7TextFile(filename);
                    file_planes.LoadFile();

                    data.Sets = file_planes.m_sets;
                    data.UserPlanes = file_planes.m_user_planes;
                    data.Tools = file_planes.m_tools;
                    data.ViewSettings = file_planes.m_view_settings;
                }
                else
                    throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");
            }
        }
        else if (ensure_extension_main.Equals(".dips6", StringComparison.CurrentCultureIgnoreCase))
        {
            DIPS6TextFile file = new DIPS6TextFile(filename);
            file.LoadFile();

            data.ProjectSettings = file.m_project_settings;
            data.Kinematic = file.m_kinematic;
            data.Traverses = file.m_traverses;
            data.GridData = file.m_grid_data;
            data.FilterInfo = file.m_filter_info;

            if (read_planes_data)
            {
                filename = Path.ChangeExtension(filename, ensure_extension_planes);

                if (File.Exists(filename) == false)
                    throw new FileNotFoundException("File does not exist.", filename);

                if (ensure_extension_planes.Equals(".dipsvs", StringComparison.CurrentCultureIgnoreCase))
                {
                    DIPSVS6TextFile file_planes = new DIPSVS6TextFile(filename);
                    file_planes.LoadFile();

                    data.Sets = file_planes.m_sets;
                    data.UserPlanes = file_planes.m_user_planes;
                    data.Tools = file_planes.m_tools;
                    data.ViewSettings = file_planes.m_view_settings;
                }
                else
                    throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");
            }
        }
        else
            throw new IOException("Could not load file " + filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");

        return data;
    }

    /// <summary>
    /// Reads both parts from entries of one zip archive, opened read-only. The archive and its file
    /// stream stay open until both readers are done, because each reader takes a stream opened from
    /// one of its entries.
    /// </summary>
    private static DipsData OpenZipReadOnly(
        string filename,
        string ensure_extension_main,
        string ensure_extension_planes,
        bool read_main_data = true,
        bool read_planes_data = true)
    {
        DipsData data = new DipsData();

        using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // Materialised once and searched twice: first for the main entry, then for the
                // planes entry.
                var entries = archive.Entries.ToList();

                // If read_main_data is false, or the extension is neither .dips8 nor .dips7,
                // nothing is read and every field of the result stays at its default.
                if (read_main_data)
                {
                    if (ensure_extension_main.Equals(DIPS8TextFile.DIPS_EXT_DIPS8, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Takes the first entry whose full name ends with the extension, ignoring
                        // case and wherever it sits in the archive. Later matches are ignored.
                        var entry = entries.FirstOrDefault(entry => entry.FullName.EndsWith(ensure_extension_main, StringComparison.OrdinalIgnoreCase));

                        // An archive with no such entry is reported as an invalid Dips file, not
                        // as a missing one.
                        if (entry == null)
                            throw new IOException("Could not load file " + filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");

                        Stream? zip_stream = entry.Open();

                        if (zip_stream == null)
                            throw new IOException("Could not load file " + filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");

                        // The reader gets the archive's own name, e.g. "site.dips8" from
                        // "C:\p\site.dips8", so its extension check passes whatever the entry
                        // itself is called.
                        DIPS8TextFile file = new DIPS8TextFile(zip_stream, Path.GetFileName(filename));
                        file.LoadFile();

                        data.ProjectSettings = file.m_project_settings;
                        data.Kinematic = file.m_kinematic;
                        data.Traverses = file.m_traverses;
                        data.GridData = file.m_grid_data;
                        data.FilterInfo = file.m_filter_info;

                        if (read_planes_data)
                        {
                            // The planes entry is required as well: without a .dipsvs entry the
                            // load throws even though the main data has already been parsed.
                            var entry2 = entries.Where(entry => entry.FullName.EndsWith(ensure_extension_planes, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                            if (entry2 == null)
                                throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");

                            Stream? zip_stream2 = entry2.Open();

                            if (zip_stream2 == null)
                                throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");

                            DIPSVS8TextFile file_planes = new DIPSVS8TextFile(zip_stream2, Path.GetFileName(filename));
                            file_planes.LoadFile();

                            data.Sets = file_planes.m_sets;
                            data.UserPlanes = file_planes.m_user_planes;
                            data.Tools = file_planes.m_tools;
                            data.ViewSettings = file_planes.m_view_settings;
                        }
                    }
                    else if (ensure_extension_main.Equals(DIPS7TextFile.DIPS_EXT_DIPS7, StringComparison.CurrentCultureIgnoreCase))
                    {
                        var entry = entries.FirstOrDefault(entry => entry.FullName.EndsWith(ensure_extension_main, StringComparison.OrdinalIgnoreCase));

                        if (entry == null)
                            throw new IOException("Could not load file " + filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");

                        Stream? zip_stream = entry.Open();

                        if (zip_stream == null)
                            throw new IOException("Could not load file " + filename + ". Invalid Dips (.dips6, .dips7, .dips8) file.");

                        // Same flow as the .dips8 branch, using the version 7 readers.
                        DIPS7TextFile file = new DIPS7TextFile(zip_stream, Path.GetFileName(filename));
                        file.LoadFile();

                        data.ProjectSettings = file.m_project_settings;
                        data.Kinematic = file.m_kinematic;
                        data.Traverses = file.m_traverses;
                        data.GridData = file.m_grid_data;
                        data.FilterInfo = file.m_filter_info;

                        if (read_planes_data)
                        {
                            var entry2 = entries.Where(entry => entry.FullName.EndsWith(ensure_extension_planes, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                            if (entry2 == null)
                                throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");

                            Stream? zip_stream2 = entry2.Open();

                            if (zip_stream2 == null)
                                throw new IOException("Could not load file " + filename + ". Invalid Dips (.dipsvs) file.");

                            DIPSVS7TextFile file_planes = new DIPSVS7TextFile(zip_stream2, Path.GetFileName(filename));
                            file_planes.LoadFile();

                            data.Sets = file_planes.m_sets;
                            data.UserPlanes = file_planes.m_user_planes;
                            data.Tools = file_planes.m_tools;
                            data.ViewSettings = file_planes.m_view_settings;
                        }
                    }
                }
            }
        }

        // Returned after the using blocks have disposed the archive and file stream, by which
        // point the parsed sections are already held in the struct.
        return data;
    }
}
