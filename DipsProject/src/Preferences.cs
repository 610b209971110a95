namespace DipsProject
{
    using LORRAVIA.CommonCode;
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;
    /// <summary>
    /// For saving and loading preferences data as WCF DataContract
    /// </summary>
    [DataContract]
    public abstract class Preferences<T> where T : Preferences<T>
    {
        /// <summary>
        /// Abstract method, designed to copy properties from another instance [other]
        /// </summary>
        protected abstract void copyProperties(T other);

        /// <summary>
        /// Constructor for the Preferences class.
        /// </summary>
        /// <param name="systemInformation">System information</param>
        /// <param name="filenameWithoutPath">Name of the preferences file, without path</param>
        protected Preferences(ISystemInformation systemInformation, string filenameWithoutPath)
        {
            // The application info is needed first because RegistryInfo is built from it, and the
            // file location depends on both.
            appInformation = HelpCommands.GetApplicationInfo(systemInformation);
            registryInfo = new RegistryInfo(appInformation);
            // The location is the local app-data path joined with the given file name by a
            // backslash; with no path this still yields a leading backslash plus the name.
            PreferencesFileLocation = registryInfo?.LocalAppDataPath + "\\" + filenameWithoutPath;
        }

        /// <summary>
        /// Fields marked IgnoreDataMember stay out of the XML, so only members a derived type marks
        /// as data members are saved.
        /// </summary>
        [IgnoreDataMember]
        private IAppInformation appInformation;
        [IgnoreDataMember]
        private RegistryInfo registryInfo;


        [IgnoreDataMember]
        public string PreferencesFileLocation { get; }

        /// <summary>
        /// Returns True if the preferences data file exists at the default preferences file location
        /// </summary>
        public bool PreferencesExist()
        {
            return PreferencesExist(PreferencesFileLocation);
        }

        /// <summary>
        /// Returns True if the preferences data file exists at the location [fileLocation]
        /// </summary>
        public bool PreferencesExist(string fileLocation)
        {
            // Null or empty locations are treated as no file rather than passed to File.Exists.
            if (string.IsNullOrEmpty(fileLocation))
                return false;

            if (!File.Exists(fileLocation))
                return false;

            return true;
        }

        /// <summary>
        /// Load serialized data from the preferences file, and copies the data to this instance
        /// </summary>
        public void LoadPreferences()
        {
            LoadPreferences(PreferencesFileLocation);
        }

        /// <summary>
        /// Load serialized data from the preferences file, specified by [fileLocation], and copies the data to this instance
        /// </summary>
        public void LoadPreferences(string fileLocation)
        {
            // A missing file is the normal first-run case and leaves this instance at its
            // constructed defaults.
            if (string.IsNullOrEmpty(fileLocation) || !File.Exists(fileLocation))
            {
                // File doesn't exist so this is the first time the application is run
            }
            else
            {
                // Any read or deserialization failure is swallowed, so a corrupt file also leaves
                // the current values untouched.
                try
                {
                    using (FileStream fs = new FileStream(fileLocation, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Deserialize returns null on bad XML, so copyProperties must accept a
                        // null argument or the exception is swallowed here.
                        T data = Preferences<T>.Deserialize(fs);
                        copyProperties(data);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Serializes this instance's data to XML in the preferences data file.
        /// The file will be created or overwritten at the specified location
        /// </summary>
        public void SavePreferences()
        {
            // Only a null location is skipped here; the overload handles everything else.
            if ((PreferencesFileLocation != null))
            {
                SavePreferences(PreferencesFileLocation);
            }
        }

        /// <summary>
        /// Serializes this instance's data to XML in the data file specified by [fileLocation].
        /// The file will be created or overwritten at the specified location
        /// </summary>
        public void SavePreferences(string fileLocation)
        {
            try
            {
                // A path with no directory part yields null and nothing is written.
                string dirName = Path.GetDirectoryName(fileLocation);
                if (dirName != null)
                {
                    // CreateDirectory succeeds when the folder already exists, so saving works on
                    // first run too.
                    Directory.CreateDirectory(dirName);

                    // FileMode.Create truncates any existing file, so a failed write can leave a
                    // partial or empty file.
                    using (FileStream fs = new FileStream(fileLocation, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // The cast is valid because T is constrained to derive from
                        // Preferences<T>; this writes the live instance, not a copy.
                        T preferencesCopy = (T)this;
                        Preferences<T>.Serialize(preferencesCopy, fs);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serializes generic data to an XML file stream
        /// </summary>
        /// <param name="data">Data to be serialized</param>
        /// <param name="stream">file stream to serialize the data to</param>
        /// <returns>Returns false when not successful, true otherwise.</returns>
        public static bool Serialize(T data, Stream stream)
        {
            // Serialization failures are reported through the return value, which SavePreferences
            // ignores.
            try
            {
                DataContractSerializerSettings settings = new DataContractSerializerSettings();
                DataContractSerializer contractSerializer = new DataContractSerializer(typeof(T), settings);
                contractSerializer.WriteObject(stream, data);
                stream.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deserializes data of type T from an XML file stream
        /// </summary>
        /// <param name="stream">file stream specifying the file to deserialze from</param>
        /// <param name="settings">Optional parameter specifying how to deserialize the data. Null by default</param>
        /// <returns>The deserialized data</returns>
        public static T Deserialize(System.IO.Stream stream, DataContractSerializerSettings? settings = null)
        {
            var contractSerializer = settings != null
                ? new DataContractSerializer(typeof(T), settings)
                : new DataContractSerializer(typeof(T));

            // Raising MaxArrayLength lets large arrays in saved preferences load past the default
            // reader quota.
            var quotas = new XmlDictionaryReaderQuotas
            {
                MaxArrayLength = int.MaxValue
            };

            XmlDictionaryReader textReader = XmlDictionaryReader.CreateTextReader(stream, quotas);

            // Both the reader and the caller's stream are closed on success and failure, so the
            // stream cannot be reused afterwards.
            try
            {
                var data = (T)contractSerializer.ReadObject(textReader);
                textReader.Close();
                stream.Close();
                return data;
            }
            catch (Exception)
            {
                textReader.Close();
                stream.Close();
            }
            // Reached only when ReadObject throws; callers get null instead of an exception.
            return null;
        }
    }

}
