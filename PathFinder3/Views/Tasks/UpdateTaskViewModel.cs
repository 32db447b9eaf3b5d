/*
 * Drives the firmware update tab. Browse picks a .gpg file, and Update checks that the file exists
 * and asks ApplicationModel for confirmation under its own context. Only a later ConfirmOK change
 * for that context reads the file and passes its bytes and KeepSettings to UpdaterModel. The
 * listener is attached between Loaded and Unloaded, so a confirmation arriving while the tab is
 * unloaded starts nothing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using PathFinder3.Models;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using Ralvinex.Tracer;

namespace PathFinder3.Views.Tasks
{
    /// <summary>
    /// The firmware update tab: a .gpg file written to the checked devices after confirmation.
    /// </summary>
    class UpdateTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// Tags this tab's confirmation request, so a ConfirmOK raised for another question is
        /// ignored.
        /// </summary>
        const string UPDATE_CONTEXT = "FIRMWARE_UPDATE";

        private string fileName;
        private bool keepSettings = true;

        public UpdateTaskViewModel()
        {
            Model = UpdaterModel.Inst;
            DevicesModel = DevicesModel.Inst;
            Command = new DelegateCommand(x => HandleCommand(x as string), x => EnableCommand(x as string));
        }

        public ICommand Command { get; set; }

        public UpdaterModel Model { get; set; }

        public DevicesModel DevicesModel { get; set; }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; NotifyPropertyChanged("FileName"); }
        }

        /// <summary>Keep the device's settings through the update.</summary>
        public bool KeepSettings
        {
            get { return keepSettings; }
            set { keepSettings = value; NotifyPropertyChanged("KeepSettings"); }
        }

        public bool Loaded()
        {
            // Detaching first keeps a single subscription when Loaded fires again without an
            // Unloaded in between.
            ApplicationModel.Inst.PropertyChanged -= Application_PropertyChanged;
            ApplicationModel.Inst.PropertyChanged += Application_PropertyChanged;
            return true;
        }

        public bool Unloaded()
        {
            ApplicationModel.Inst.PropertyChanged -= Application_PropertyChanged;
            return true;
        }

        void Application_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The file is read at confirmation time, so the bytes sent are those on disk then, not
            // when Update was clicked.
            if (e.PropertyName == "ConfirmOK" && ApplicationModel.Inst.ConfirmationContext == UPDATE_CONTEXT)
                Model.Update(File.ReadAllBytes(FileName), KeepSettings);
        }

        bool EnableCommand(string arg)
        {
            // Update needs no update running, a chosen file and DevicesModel.CheckSelection. Every
            // other command is enabled once a device exists, and Browse is always enabled.
            if (arg == "Update")
                return !Model.Updating && !string.IsNullOrEmpty(FileName) && DevicesModel.CheckSelection;
            return DevicesModel.Devices.Count > 0 || arg == "Browse";
        }

        bool HandleCommand(string arg)
        {
            try
            {
                switch (arg)
                {
                    case "Browse":
                        var dialog = new OpenFileDialog { Filter = "Firmware (*.gpg)|*.gpg" };
                        // ShowDialog returns bool?, so comparing with true treats a cancel and a
                        // null result alike.
                        if (dialog.ShowDialog() == true)
                            FileName = dialog.FileName;
                        break;
                    case "Update":
                        // A missing file throws here and is traced by the catch, so no
                        // confirmation is asked.
                        Exceptions.ThrowOnMissingFile(FileName, "firmware file not found");
                        ApplicationModel.Inst.AskConfirmation(UPDATE_CONTEXT, "Update the firmware of the checked devices ?");
                        break;
                    case "SelectAll":
                    case "ClearSelections":
                        // Both cases share this loop: Selected becomes true for SelectAll and
                        // false for ClearSelections.
                        foreach (DeviceEntry device in DevicesModel.Devices)
                            device.Selected = arg == "SelectAll";
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleCommand: " + ex.Message);
            }
        }
    }
}
