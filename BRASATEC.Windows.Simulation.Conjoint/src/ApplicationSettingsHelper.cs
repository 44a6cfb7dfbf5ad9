using System;
using System.IO;
using System.Xml.Serialization;

namespace BRASATEC.Windows.Application
{
    /// <summary>
    /// The program's user settings, kept from one run to the next in a file in the user's local
    /// application data.
    /// </summary>
    public static class ApplicationSettingsHelper
    {
        private static readonly string settingsfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRASATEC", "SimulatorSettings.xml");
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
        private static SerializableDictionary<string, string> settings;

        private static SerializableDictionary<string, string> Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = new SerializableDictionary<string, string>();
                    if (File.Exists(settingsfile))
                    {
                        using (var stream = File.OpenRead(settingsfile))
                            settings = (SerializableDictionary<string, string>)serializer.Deserialize(stream);
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// The setting's value, or defaultvalue where it has none.
        /// </summary>
        public static string Get(string key, string defaultvalue)
        {
            lock (serializer)
            {
                string value;
                return Settings.TryGetValue(key, out value) ? value : defaultvalue;
            }
        }

        /// <summary>
        /// Sets the setting and saves all of them.
        /// </summary>
        public static void AddOrUpdate(string key, string value)
        {
            lock (serializer)
            {
                Settings[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(settingsfile));
                using (var stream = File.Create(settingsfile))
                    serializer.Serialize(stream, Settings);
            }
        }
    }
}
