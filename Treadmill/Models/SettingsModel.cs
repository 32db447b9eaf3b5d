/*
 * Holds string settings by key. They are read once in the constructor from the setting elements of
 * settings.xml and written back whole by SaveSettings. Numbers are stored as text. An empty value
 * reads as missing, so a null saved as an empty attribute comes back as the caller's default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ralvinex.Tracer;
using Treadmill.Utilities;

namespace Treadmill.Models
{
    /// <summary>
    /// Treadmill's settings by key (SleepBetweenScriptCommands, RetryScriptCommands,
    /// ScriptLogsDirectory, LastScript), kept in an XML file of the application data folder.
    /// </summary>
    public class SettingsModel : ModelBase
    {
        public static SettingsModel Inst = new SettingsModel();

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string SettingsFile { get; set; }

        public SettingsModel()
        {
            SettingsFile = Path.Combine(Utils.DataPath, "settings.xml");
            try
            {
                // A later setting with the same key overwrites an earlier one. A load failure is
                // traced, and whatever was read before it is kept.
                if (File.Exists(SettingsFile))
                    foreach (XElement e in XDocument.Load(SettingsFile).Root.Elements("setting"))
                        values[e.GetAttribute("key")] = e.GetAttribute("value");
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to load settings: " + ex.Message);
            }
        }

        /// <summary>
        /// The value of the key; the default when it is missing or empty.
        /// </summary>
        public string GetString(string key, string defaultValue = null)
        {
            string value;
            // A missing key and an empty value both yield defaultValue.
            return values.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            int value;
            // GetString gets no default here, so a missing key gives null, which fails to parse
            // and returns defaultValue.
            return int.TryParse(GetString(key), out value) ? value : defaultValue;
        }

        public void SetString(string key, string value)
        {
            values[key] = value;
            // Listeners see the key itself as the changed property name.
            NotifyPropertyChanged(key);
        }

        public void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public bool SaveSettings()
        {
            try
            {
                Utils.EnsurePath(Path.GetDirectoryName(SettingsFile));
                // Every key is written, with a null value saved as an empty attribute.
                new XDocument(new XElement("settings", values.Select(pair =>
                    new XElement("setting", new XAttribute("key", pair.Key), new XAttribute("value", pair.Value ?? string.Empty)))))
                    .Save(SettingsFile);
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to SaveSettings: " + ex.Message);
            }
        }
    }
}
