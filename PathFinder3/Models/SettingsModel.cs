using System;
using System.IO;
using System.Web.Script.Serialization;
using Ralvinex.Tracer;

namespace PathFinder3.Models
{
    /// <summary>
    /// The user's settings, kept as JSON in the application data folder; read when first used,
    /// which is before any view that shows them is built.
    /// </summary>
    public class SettingsModel : ModelBase
    {
        public class SettingsData
        {
            /// <summary>
            /// First address given to the checked devices when the network tab numbers them.
            /// </summary>
            public string BaseIP { get; set; }
        }

        // Singleton
        public static SettingsModel Inst = new SettingsModel();

        public static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PathFinder3", "settings.json");

        public SettingsData Data { get; set; }

        public SettingsModel()
        {
            Data = new SettingsData { BaseIP = string.Empty };
            LoadSettings();
        }

        public bool LoadSettings()
        {
            try
            {
                if (!File.Exists(SettingsFile))
                    return true;
                Data = new JavaScriptSerializer().Deserialize<SettingsData>(File.ReadAllText(SettingsFile)) ?? Data;
                NotifyPropertyChanged("Data");
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to LoadSettings: " + ex.Message);
            }
        }

        public bool SaveSettings()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, new JavaScriptSerializer().Serialize(Data));
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to SaveSettings: " + ex.Message);
            }
        }
    }
}
