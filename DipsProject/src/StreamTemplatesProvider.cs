using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DipsProject
{
    /// <summary>
    /// This provides a way for the program to store and access a user library of templates (FieldMappingTemplate,
    /// ChartSettings, DisplaySettings).
    /// 
    /// Eg. FieldMappingTemplatesProvider will: store the user's Field Mapping Templates in the FieldMappings
    /// folder in My Documents under the default directory (IDipsDirectories includes a default directory). It
    /// is set in LibraryFactory.
    /// </summary>
    public class StreamTemplatesProvider<T>
    {
        private readonly Action<Stream, T> serializer;
        private readonly Func<Stream, T> deserializer;
        private readonly string directory;
        private readonly string extension;

        public StreamTemplatesProvider(string directory, string extension, Action<Stream, T> serializer, Func<Stream, T> deserializer)
        {
            this.directory = directory;
            this.extension = extension;
            this.serializer = serializer;
            this.deserializer = deserializer;

            // Templates load only from top-level files with the configured extension; a missing
            // folder gives an empty library.
            var allFiles = GetAllFilesInDirectory();
            // A file that fails to deserialize aborts construction, and two files producing equal
            // templates make ToDictionary throw.
            template2File = allFiles
                .Select(x => (LoadFromFile(x), x))
                .ToDictionary(p => p.Item1, p => p.Item2);

            Templates = new ObservableCollection<T>(template2File.Keys);
        }

        /// <summary>
        /// Called when a new column map has been created and used. The column map with its given name is added
        /// to the library of column maps and made ready for use.
        /// </summary>
        /// <param name="template"></param>
        public void Add(T template)
        {
            // A new GUID name avoids collisions, so a template's file name never comes from the
            // template's own content.
            var filename = GetUniqueFilename();
            var filePath = GetFilePath(filename);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            SaveToFile(template, filePath);
            // Add throws if an equal template is already in the library, but only after its file
            // has been written.
            template2File.Add(template, filePath);
            Templates.Add(template);
        }

        /// <summary>
        /// Called when the user deletes a column map from the library. The column map file is deleted.
        /// </summary>
        /// <param name="template"></param>
        public void Remove(T template)
        {
            // An unknown template throws KeyNotFoundException before anything is deleted.
            File.Delete(template2File[template]);
            template2File.Remove(template);
            Templates.Remove(template);
        }

        /// <summary>
        /// Given a name and full path, load that file and add it to the library.
        /// </summary>
        public T ImportFromFile(string filepath) => ImportFromFile(filepath, null);

        /// <summary>
        /// Given a name and full path, load that file and add it to the library.
        /// </summary>
        public T ImportFromFile(string filepath, Action<T> modifyTemplate)
        {
            var template = LoadFromFile(filepath);
            // The change is applied before saving, so the library copy contains it, while the
            // source file stays unchanged.
            modifyTemplate?.Invoke(template);
            Add(template);
            return template;
        }

        /// <summary>
        /// Write the given template to the destination file path.
        /// </summary>
        public void ExportToFile(T template, string destinationFilepath)
        {
            SaveToFile(template, destinationFilepath);
        }

        /// <summary>
        /// Replace an existing template with a new one, writing the new template to the existing template's file.
        /// </summary>
        public void Replace(T oldTemplate, T newTemplate)
        {
            // The new template keeps the old file path, so its on-disk identity carries over.
            var filePath = template2File[oldTemplate];
            SaveToFile(newTemplate, filePath);
            template2File.Remove(oldTemplate);
            // Remove comes before Add so that a new template equal to the old one does not throw
            // on a duplicate key.
            template2File.Add(newTemplate, filePath);

            int index = Templates.IndexOf(oldTemplate);
            if (index >= 0)
            {
                // The index is replaced in place so the list keeps its order, and bound views see
                // a replace, not a remove followed by an add.
                Templates[index] = newTemplate;
            }
        }

        private string GetUniqueFilename() 
        {
            return Guid.NewGuid().ToString() + extension;
        }

        private IEnumerable<string> GetAllFilesInDirectory()
        {
            if (Directory.Exists(directory))
            {
                return Directory.GetFiles(directory, "*" + extension, SearchOption.TopDirectoryOnly);
            }

            return Enumerable.Empty<string>();
        }

        private string GetFilePath(string filename)
        {
            return Path.Combine(directory, filename);
        }

        private void SaveToFile(T newTemplate, string filepath)
        {

            string? directoryPath = Path.GetDirectoryName(filepath);

            // Ensure the directory exists
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath)) 
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Write the file using the serializer
            using (StreamWriter writer = new StreamWriter(filepath, false))
            {
                serializer(writer.BaseStream, newTemplate);
            }
        }

        private T LoadFromFile(string filepath)
        {
            T template;

            if (CanLoadFromFile(filepath))
            {
                using (var reader = new StreamReader(filepath))
                {
                    template = deserializer(reader.BaseStream);
                }
            }
            else
            {
                throw new FileLoadException("Could not load file.", nameof(filepath));
            }

            return template;
        }

        private bool CanLoadFromFile(string filepath)
        {
            // The extension is compared case-insensitively, matching how Windows matches the
            // search pattern.
            if (!string.Equals(Path.GetExtension(filepath), extension, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (!File.Exists(filepath))
            {
                return false;
            }

            return true;
        }

        public ObservableCollection<T> Templates;

        /// <summary>
        /// We need to keep track of filenames since we give them names which can be shorter 
        /// than a file name (Eg, "My Saved Templates", "Templates (old version)" etc.)
        /// 
        /// Also since we don't store the template name in the template itself, we need some way
        /// to relate it back to its filename and path.
        /// </summary>
        private readonly Dictionary<T, string> template2File;
    }
}
