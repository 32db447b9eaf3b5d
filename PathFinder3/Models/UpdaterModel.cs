/*
 * Runs a firmware update on the checked devices one after the other on a worker thread. Meanwhile,
 * it copies the client's GPG progress values into its own bindable properties. Updating is set on
 * the calling thread before the work starts and cleared when it ends, whatever the outcome.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using Ralvinex.Tracer;

namespace PathFinder3.Models
{
    /// <summary>
    /// Firmware update of the checked devices, one after the other, relaying the progress the
    /// SDK client reports.
    /// </summary>
    public class UpdaterModel : ModelBase
    {
        // Singleton
        public static UpdaterModel Inst = new UpdaterModel();

        private int progressPercentage;
        private string progressText = string.Empty;
        private bool updating;

        public UpdaterModel()
        {
            // Reading DevicesModel.Inst here means DevicesModel is constructed before this model
            // and its Client already exists.
            DevicesModel.Inst.Client.PropertyChanged += Client_PropertyChanged;
        }

        public int ProgressPercentage
        {
            get { return progressPercentage; }
            set { progressPercentage = value; NotifyPropertyChanged("ProgressPercentage"); }
        }

        public string ProgressText
        {
            get { return progressText; }
            set { progressText = value; NotifyPropertyChanged("ProgressText"); }
        }

        public bool Updating
        {
            get { return updating; }
            set { updating = value; NotifyPropertyChanged("Updating"); }
        }

        /// <summary>
        /// The progress values are copied on whichever thread the client raises its event from.
        /// </summary>
        private void Client_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var client = DevicesModel.Inst.Client;
            if (e.PropertyName == "GpgProgressPercentage")
                ProgressPercentage = client.GpgProgressPercentage;
            if (e.PropertyName == "GpgProgressText")
                ProgressText = client.GpgProgressText;
        }

        /// <summary>
        /// Updates every checked device from the .gpg file's bytes.
        /// </summary>
        public Task<bool> Update(byte[] gpgBytes, bool keepCurrentSettings)
        {
            var devices = DevicesModel.Inst.Devices.Where(x => x.Selected).ToList();
            // Set before the task starts, so bindings on Updating change at once on the calling
            // thread.
            Updating = true;
            return Task.Run(() =>
            {
                try
                {
                    // An empty list throws, the catch turns that into false, and finally still
                    // clears Updating.
                    Exceptions.ThrowOnFalse(devices.Count > 0, "no checked device");
                    bool all = true;
                    foreach (DeviceEntry device in devices)
                    {
                        device.UpdateStatus = "Updating ...";
                        bool ok = DevicesModel.Inst.Client.UpdateGpg(device, gpgBytes, keepCurrentSettings);
                        device.UpdateStatus = ok ? "Updated" : "Failed";
                        // A failure does not stop the loop; the result is true only if every
                        // device updated.
                        all &= ok;
                    }
                    return all;
                }
                catch (Exception ex)
                {
                    return TraceX.ReturnFalse("Failed to Update: " + ex.Message);
                }
                finally
                {
                    Updating = false;
                }
            });
        }
    }
}
