using System;
using System.IO;

namespace DipsProject
{
    /// <summary>
    /// A collection of helper methods for temporary & saved files
    /// </summary>
    public class Persister
    {
        /// <summary>
        /// Subdirectory for all temporary files. Files should go into subdirectories within this.
        /// The user's temporary file directory (e.g. %TEMP%) is pre-fixed automatically.
        /// </summary>
        public const string DIPS9_TEMP_FILE_SUBDIRECTORY = "VendorTempDips9";

        /// <summary>
        /// Subdirectory for Stereonet2D view templates
        /// </summary>
        public const string DIPS9_STEREONET2D_VIEW_TEMPLATE_SUBDIRECTORY = "Stereonet2DViewTemplatesDips9";

        /// <summary>
        /// Subdirectory for Stereonet3D view templates
        /// </summary>
        public const string DIPS9_STEREONET3D_VIEW_TEMPLATE_SUBDIRECTORY = "Stereonet3DViewTemplatesDips9";

        /// <summary>
        /// Subdirectory for Rosette view templates
        /// </summary>
        public const string DIPS9_ROSETTE_VIEW_TEMPLATE_SUBDIRECTORY = "RosetteViewTemplatesDips9";

        /// <summary>
        /// Subdirectory for CSV templates
        /// </summary>
        public const string DIPS9_CSV_TEMPLATE_SUBDIRECTORY = "CSVTemplatesDips9";

        /// <summary>
        /// Returns the temporary file directory.
        /// </summary>
        public static string GetTemporaryFileDirectory(bool createIfNotExist = true)
        {
            string tempDir = Path.Combine(Path.GetTempPath(), DIPS9_TEMP_FILE_SUBDIRECTORY);
            if (!Directory.Exists(tempDir))
            {
                if (createIfNotExist)
                {
                    Directory.CreateDirectory(tempDir);
                }
                else
                {
                    throw new DirectoryNotFoundException("Temporary directory does not exist: " + tempDir);
                }
            }
            return tempDir;
        }

        /// <summary>
        /// Generates a temporary .dips9 file path in the temporary directory
        /// </summary>
        /// <param name="prefix">Prefix for the file name</param>
        public static string GetTemporaryDips9FilePath(string prefix)
        {
            string tempDir = GetTemporaryFileDirectory();
            // The timestamp goes down to milliseconds. Two calls with the same prefix within the
            // same millisecond return the same path.
            string fileName = prefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".dips9";
            return Path.Combine(tempDir, fileName);
        }
    }
}
