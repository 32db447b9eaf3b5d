/*
 * Keeps the configuration screen's state in one shared instance: a loaded ConfigData, a status
 * text and two flags that the UI follows through property-change notifications. Load reads a JSON
 * file into ConfigData, marks its device as coming from a file and only then enables updating,
 * while Save writes a ConfigData back out as JSON. Start runs a BackgroundWorker that goes through
 * the selected devices of DevicesModel.Inst one at a time and sets each one's UpdateStatus. Stop
 * asks for cancellation, which is checked between devices. Start raises Updating, and the worker's
 * completion clears it.
 */
using PathFinderSDK.Data;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Ralvinex.Tracer;
using PathFinder3.Utils;

namespace PathFinder3.Models
{
    /// <summary>
    /// Configuration UI model
    /// </summary>
    class ConfigsModel : ModelBase
    {
        // Singleton
        public static ConfigsModel Inst = new ConfigsModel();

        #region Fields

        /// <summary>
        /// Holds the last successfully loaded configuration and stays null until a Load succeeds.
        /// </summary>
        private ConfigData config;
        private string status;
        private bool updating;
        private bool canUpdate;
        /// <summary>
        /// A single worker is shared by Start and Stop, so at most one update run exists at a time.
        /// </summary>
        private BackgroundWorker worker;

        #endregion

        #region Properties

        public ConfigData Config
        {
            get { return config; }
            set
            {
                config = value;
                NotifyPropertyChanged("Config");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public bool Updating
        {
            get { return updating; }
            set
            {
                updating = value;
                NotifyPropertyChanged("Updating");
            }
        }

        public bool CanUpdate
        {
            get { return canUpdate; }
            set
            {
                canUpdate = value;
                NotifyPropertyChanged("CanUpdate");
            }
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigsModel()
        {
            worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // CancelAsync throws InvalidOperationException unless WorkerSupportsCancellation is
            // true, so Stop depends on this setting.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            // Stays false until a Load succeeds. Start itself does not read it.
            canUpdate = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// All work done
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork returns, whether the run finished, was cancelled or ended in an
            // exception, so Updating is always cleared. Status keeps its last text.
            Updating = false;
        }

        /// <summary>
        /// Progress changed
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Work
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread, so the Status and UpdateStatus setters called below raise
            // their change notifications from that thread.
            DoUpdate();
        }

        // Do update
        private bool DoUpdate()
        {
            try
            {
                Status = "Updating";

                // Clears every device, selected or not, so only this run's results are shown. The
                // selected devices are then copied with ToList before the loop.
                foreach (var device in DevicesModel.Inst.Devices)
                {
                    device.UpdateStatus = string.Empty;
                }

                // Foreach selected
                foreach (var entry in DevicesModel.Inst.Devices.Where(x => x.Selected).ToList())
                {
                    // Check stopped
                    if (worker.CancellationPending)
                    {
                        // A cancelled run also returns true. Selected devices not yet reached keep
                        // an empty status.
                        return true;
                    }

                    // Update
                    Update(entry);
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception ends the loop, and the remaining selected devices are not updated.
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        // Update a device
        private bool Update(DeviceEntry entry)
        {
            try
            {
                // Each device shows "Updating ..." for two seconds. Three selected devices take
                // about six seconds, and a Stop only takes effect once the current device's wait
                // has ended.
                entry.UpdateStatus = "Updating ...";

                // Wait
                System.Threading.Thread.Sleep(2000);

                entry.UpdateStatus = "Updated";
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to Update: " + ex.Message);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start updating
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            try
            {
                // Busy
                if (worker.IsBusy)
                {
                    // A second Start during a run is refused rather than queued.
                    return TraceX.ReturnFalse("failed to start - worker is busy");
                }

                // Set before the worker starts, so the UI shows the busy state at once.
                // Worker_RunWorkerCompleted clears it.
                Updating = true;
                worker.RunWorkerAsync();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to start: " + ex.Message);
            }
        }

        /// <summary>
        /// Stop updating
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            try
            {
                if (!worker.IsBusy)
                {
                    return true;
                }
                // The worker sees the request only at its next device boundary, so this text stays
                // visible until then.
                Status = "Cancelling";

                worker.CancelAsync();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to Stop: " + ex.Message);
            }
        }

        /// <summary>
        /// Save the settings data
        /// </summary>
        public bool Save(ConfigData data, string fileName)
        {
            try
            {
                var js = new JavaScriptSerializer();
                var json = js.Serialize(data);
                // JavaScriptSerializer writes a null object as the text "null", so this check
                // catches a null data argument and writes no file.
                if (json == "null")
                {
                    return TraceX.ReturnFalse("failed to save settings");
                }
                // Replaces the file if it already exists.
                File.WriteAllText(fileName, json);
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to save config data: " + ex.Message);
            }
        }

        /// <summary>
        /// Load settings data
        /// </summary>
        public bool Load(string fileName)
        {
            try
            {
                // Validate
                Exceptions.ThrowOnEmptyString(fileName, "no file to load");
                // Both checks throw, which sends control to the catch below and leaves Config
                // unchanged.
                Exceptions.ThrowOnMissingFile(fileName, "config file not found");

                // Load content
                var json = File.ReadAllText(fileName);
                // An empty file fails here, before deserialization.
                Exceptions.ThrowOnEmptyString(json, "no settings data");

                // Deserialize
                var config = new JavaScriptSerializer().Deserialize(json, typeof(ConfigData)) as ConfigData;

                // Mod for display
                config.Device.MacAddress = string.Empty;
                config.Device.Ip = Path.GetFileName(fileName);
                config.Device.ConfigFile = true;

                // Only reached after deserializing and the display edits succeed. A failed load
                // leaves Config and CanUpdate unchanged.
                Config = config;
                CanUpdate = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure returns false and leaves the previous Config and CanUpdate in place.
                return TraceX.ReturnFalse("Failed to load config: " + ex.Message);
            }
        }

        #endregion
    }
}
