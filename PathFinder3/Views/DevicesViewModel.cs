/*
 * Backs the device list. The string passed as the Command parameter chooses between adding a typed
 * address and searching again. A double-click opens the details window for whatever
 * DevicesModel.Inst has selected. Adding checks the text, reuses an entry with the same text or
 * appends a new manual TCP entry, then selects it and clears the input. Errors in either path are
 * traced through TraceX and become a false result.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using PathFinder3.Models;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using Ralvinex.Tracer;

namespace PathFinder3.Views
{
    /// <summary>
    /// The device list: devices added by address, and the details of the one double-clicked.
    /// </summary>
    class DevicesViewModel : ViewModelBase
    {
        private string addIp;

        public DevicesViewModel()
        {
            Model = DevicesModel.Inst;
            // Every parameter is enabled, and HandleCommand's bool result is dropped because
            // DelegateCommand takes an Action.
            Command = new DelegateCommand(x => HandleCommand(x as string), x => true);
        }

        public ICommand Command { get; set; }

        public DevicesModel Model { get; set; }

        /// <summary>
        /// The address typed to add a device: an IP, optionally followed by ":port".
        /// </summary>
        public string AddIp
        {
            get { return addIp; }
            set { addIp = value; NotifyPropertyChanged("AddIp"); }
        }

        private bool HandleCommand(string arg)
        {
            try
            {
                // Parameters other than AddOk and Refresh fall through and count as success.
                switch (arg)
                {
                    case "AddOk":
                        return HandleAddOk();
                    case "Refresh":
                        Model.Search();
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleCommand: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the typed address as a device reached over TCP, and selects it.
        /// </summary>
        private bool HandleAddOk()
        {
            string text = (AddIp ?? string.Empty).Trim();
            string[] parts = text.Split(':');
            IPAddress ip;
            int port = 0;
            if (parts.Length > 2 || !IPAddress.TryParse(parts[0], out ip) || parts[0].Count(c => c == '.') != 3
                || (parts.Length == 2 && (!int.TryParse(parts[1], out port) || port <= 0 || port > 65535)))
            {
                MessageBox.Show("Please type an IP address, optionally followed by :port");
                return TraceX.ReturnFalse("invalid device address: " + text);
            }
            DeviceEntry entry = Model.Devices.FirstOrDefault(x => x.Ip == text);
            if (entry == null)
            {
                entry = new DeviceEntry { Ip = text, Manual = true, Tcp = true };
                // A new list is assigned rather than added to, so the Devices setter runs.
                Model.Devices = Model.Devices.Concat(new[] { entry }).ToList();
            }
            Model.SelectedDevice = entry;
            AddIp = string.Empty;
            return true;
        }

        /// <summary>
        /// Opens the details of the selected device.
        /// </summary>
        public bool HandleDeviceDoubleClick()
        {
            try
            {
                // Having nothing selected is not an error: nothing opens and true is returned.
                if (Model.SelectedDevice == null)
                    return true;
                // The window is modeless and owned by the main window, so each double-click opens
                // another one.
                new DetailsView { Owner = Application.Current.MainWindow }.Show();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleDeviceDoubleClick: " + ex.Message);
            }
        }
    }
}
