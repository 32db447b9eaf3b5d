/*
 * Backs the Nautilus task panel on top of the shared DevicesModel, SettingsModel and
 * ApplicationModel singletons. A select command marks the devices whose Application text shows a
 * running Core and unmarks the rest. A discovery command then queries each marked device over an
 * Ntcp connection on a background worker and publishes a LicenseDevices list that records whether
 * each device reported demo mode. Loaded subscribes to change events and fills Allows, a fixed set
 * of factory-config field names each paired with a BoolField, which is rebuilt whenever
 * DevicesModel reports SelectedNautilus. Errors inside handlers are logged through TraceX and
 * turned into false or null results.
 */
using PathFinder3.Data;
using PathFinder3.Models;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Ralvinex.NTCP;
using Ralvinex.NTCP.Nautilus;
using Ralvinex.Tracer;

namespace PathFinder3.Views.Tasks
{
    class NautilusTaskViewModel : ViewModelBase
    {
        // === PROPERTIES ==========================================================================

        #region PROPERTIES

        Dictionary<string, BoolField> allows;
        List<LicenseDevicesData> licenseDevices;
        LicenseDevicesData selectedLicenseDevices;

        public System.Windows.Input.ICommand SelectNautilusDevicesCommand { get; set; }
        public System.Windows.Input.ICommand DiscoveryDemoDevicesCommand { get; set; }
        public System.Windows.Input.ICommand LicenseDevicesCommand { get; set; }
        public DevicesModel Model { get; set; }

        public ApplicationModel ApplicationModel { get; set; }

        public SettingsModel SettingsModel { get; set; }

        public Dictionary<string, BoolField> Allows
        {
            get
            {
                return allows;
            }
            set
            {
                // This setter notifies on every assignment, even when the same dictionary is
                // assigned again; the two list properties below work the same way.
                allows = value;
                NotifyPropertyChanged("Allows");
            }
        }

        public List<LicenseDevicesData> LicenseDevices
        {
            get
            {
                return licenseDevices;
            }
            set
            {
                licenseDevices = value;
                NotifyPropertyChanged("LicenseDevices");
            }
        }
        public LicenseDevicesData SelectedLicenseDevices
        {
            get
            {
                return selectedLicenseDevices;
            }
            set
            {
                selectedLicenseDevices = value;
                NotifyPropertyChanged("SelectedLicenseDevices");
            }
        }


        private const string UPDATE_CONTEXT = "NAUTILUS_UPDATE";
        private const string UPDATE_CHECKED_CONTEXT = "NAUTILUS_UPDATE_CHECKED";
        private const string REBOOT_CONTEXT = "NAUTILUS_REBOOT";

        #endregion

        // === CTORS ==============================================================================

        #region CTORS

        public NautilusTaskViewModel()
        {
            Model = DevicesModel.Inst;
            SettingsModel = SettingsModel.Inst;
            ApplicationModel = ApplicationModel.Inst;

            // The three commands ignore their parameter; the second delegate of each decides
            // whether the command can run.
            SelectNautilusDevicesCommand = new DelegateCommand(x => HandleSelectNautilusDevicesCommand(), x => EnableSelectNautilusDevicesCommand());
            DiscoveryDemoDevicesCommand = new DelegateCommand(x => HandleDiscoveryDemoDevices(), x => CanDiscoveryDemoDevices());
            LicenseDevicesCommand = new DelegateCommand(x => HandleLicenseDevices(), x => CanLicenseDevices());
        }

        
        #endregion

        // === METHODS =============================================================================

        #region LICENSE DEVICES

        private bool HandleDiscoveryDemoDevices()
        {
            try
            {
                
                // Discovery runs on a BackgroundWorker so the blocking connections in
                // Worker_DoWork stay off the UI thread. No completion handler is attached, so
                // results arrive only through the LicenseDevices property.
                BackgroundWorker bgw = new  BackgroundWorker ();
                bgw.DoWork += new DoWorkEventHandler(Worker_DoWork);
                bgw.RunWorkerAsync();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleDiscoveryDemoDevices : " + ex.Message);
            }
        }

        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try 
	        {
                List<LicenseDevicesData> LicenseDevices = new List<LicenseDevicesData> ();
                LicenseDevicesData ldd;
                // Goes through the shared device collection on the worker thread and queries each
                // selected device in turn.
                foreach (DeviceEntry device in Model.Devices)
                {
                    if (device.Selected)
                    {
                        bool demo = HandleCoreDemo(device.Ip);
                        ldd = new LicenseDevicesData();
                        // A device that reports demo is marked Selected and not Licensed.
                        // HandleCoreDemo also returns false for a device it cannot reach or whose
                        // status fails, so such a device is recorded as Licensed.
                        ldd.Selected = demo;
                        ldd.Licensed = !demo;
                        ldd.MacAddress = device.MacAddress;
                        ldd.SerialNumber = device.SerialNumber.ToString();
                        LicenseDevices.Add(ldd);
                    }
                }
                // When no device is selected, the previous LicenseDevices list is kept rather than
                // cleared. When the list is replaced, the change notification is raised on the
                // worker thread.
                if (LicenseDevices.Count > 0)
                {
                    this.LicenseDevices = LicenseDevices;
                }
            }
	        catch (Exception ex)
	        {
                TraceX.ReturnFalse("Failed to  Worker_DoWork: " + ex.Message);
	        }
            
        }


        private bool HandleCoreDemo(string deviceIp)
        {
            try
            {
                Exceptions.ErrorOnFalse(!string.IsNullOrEmpty(deviceIp), "no device IP");
                StatusCommand statusCmd = ConnectAndStatus(deviceIp);
                // A null status, which comes from a failed connection, a reply of the wrong type
                // or an error reply, counts as not demo.
                if (statusCmd != null)
                    return statusCmd.Demo;
                else
                    return false;
            }
            catch (Exception ex)
            {
                TraceX.ReturnFalse("Failed to ConnectorDiscovery : " + ex.Message);
                return false;
            }
        }

        public StatusCommand ConnectAndStatus(string deviceIp)
        {
            // A new connection is made for every query and always closed in the finally block,
            // including after the early null returns.
            NtcpHost connector = new NtcpHost();
            StatusCommand sc = new StatusCommand();
            try
            {
                // An IP of all zeros returns null before any connection attempt; the finally block
                // still runs.
                if (deviceIp == "0.0.0.0")
                    return null;
                // The lock lets only one connect-and-status exchange run at a time on this view
                // model instance.
                lock (this)
                {               
                    Exceptions.ThrowOnEmptyString(deviceIp, "no ip address");
                    TraceX.TraceInfo(deviceIp + " connecting ...");
                    // Uses the fixed port 32589 for every device.
                    connector.Connect(deviceIp, 32589, false);
                    // Send returns the reply, and as yields null when the reply is not a
                    // StatusCommand; that case and an error reply both map to null.
                    sc = sc.Send(connector, 1000, null) as StatusCommand;
                    if (sc == null)
                        return null;
                    if (sc.IsError())
                        return null;
                }

                return sc;
            }
            catch (Exception ex)
            {
                TraceX.ReturnFalse("Failed to ConnectAndStatus : " + ex.Message);
                return null;
            }
            finally
            {
                connector.Disconnect();
                connector = null;
            }

        }



        public DeviceInfoLicense GetDeviceInfoForLicense()
        {
            return null;
        }




        private bool CanDiscoveryDemoDevices()
        {
            try
            {
                // True when at least one device is selected; a null Devices collection throws and
                // the catch returns false.
                if (Model.Devices.Where(x => x.Selected).FirstOrDefault() != null)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to  CanDiscoveryDemoDevices: " + ex.Message);
            }
        }

        private bool HandleLicenseDevices()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleLicenseDevices  : " + ex.Message);
            }
        }





        private bool CanLicenseDevices()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to CanLicenseDevices : " + ex.Message);
            }
        }










        #endregion

        #region SELECT NAUTILUS DEVICES

        private bool HandleSelectNautilusDevicesCommand()
        {
            try
            {

                
                // Every device gets Selected set, so earlier manual selections are overwritten.
                foreach (DeviceEntry item in Model.Devices)
                {
                    // A device is selected only when Application contains Core anywhere and [RUN]
                    // after its first character. Core 2 [RUN] matches, but [RUN] Core does not,
                    // because IndexOf returns 0 and fails the > 0 test. A null Application throws
                    // and stops the loop, leaving later devices untouched.
                    if ((item.Application.IndexOf("Core", 0) >= 0) && item.Application.IndexOf("[RUN]", 0) > 0)
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        item.Selected = false;
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleSelectNautilusDevicesCommand : " + ex.Message);
            }
        }

        private bool EnableSelectNautilusDevicesCommand()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to EnableSelectNautilusDevicesCommand : " + ex.Message);
            }

        }
        #endregion

        #region LOADED

        public bool Loaded()
        {
            try
            {
                // Removing the handler before adding it keeps exactly one subscription, even when
                // Loaded runs twice without Unloaded.
                ApplicationModel.Inst.PropertyChanged -= Application_PropertyChanged;
                ApplicationModel.Inst.PropertyChanged += Application_PropertyChanged;
                Model.PropertyChanged -= Model_PropertyChanged;
                Model.PropertyChanged += Model_PropertyChanged;
                // Allows is built on load as well as on SelectedNautilus changes, so it is filled
                // even if no selection change follows.
                HandleConfigData();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to Loaded: " + ex.Message);
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A change of the selected Nautilus device rebuilds Allows with fresh BoolField
                // instances.
                case "SelectedNautilus":
                    
                    HandleConfigData();
                    break;
                default:
                    break;
            }
        }
        

        private bool HandleConfigData()
        {
            try
            {
                // With no config, or in scripting mode, Allows keeps its previous value, which is
                // null before the first successful build.
                if (Model.Config == null)
                    return true;

                if (DebugModel.Inst.Scripting)
                    return true;
                // A config without Factory data throws; the catch logs it and Allows is not
                // replaced.
                Exceptions.ThrowOnNull(Model.Config.Factory, "no  config factory data");

                // Nineteen fixed field names: nine general fields plus five for each of the two
                // heads.
                string[] strs = new string[]
                { 
                    "DeviceCode",
                    "DeviceSerial",
                    "BoardCode",
                    "BoardRevision",
                    "BoardSerial",
                    "SubBoardCode",
                    "SubBoardRevision",
                    "SubBoardSerial",
                    "HeadNumber",
                    "Head0_HeadType",
                    "Head0_FocalLenght_decmm",
                    "Head0_BestFocus_mm",
                    "Head0_FNumber_dec",
                    "Head0_SensorCode",
                    "Head1_HeadType",
                    "Head1_FocalLenght_decmm",
                    "Head1_BestFocus_mm",
                    "Head1_FNumber_dec",
                    "Head1_SensorCode",


                };

                // A new dictionary with new BoolField entries replaces the old one, so values set
                // on the previous entries are not carried over. Assigning Allows raises the change
                // notification for bindings.
                Dictionary<string, BoolField> allowed = new Dictionary<string, BoolField>();
                
                foreach (string item in strs)
                {
                    allowed[item] = new BoolField();
                }
                
                Allows = allowed;

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

    



        public bool Unloaded()
        {
            try
            {
                ApplicationModel.Inst.PropertyChanged -= Application_PropertyChanged;
                Model.PropertyChanged -= Model_PropertyChanged;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to Unloaded: " + ex.Message);
            }
        }

        private void Application_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConfirmOK":
                    break;
                case "ConfirmCancel":
                    break;
            }
        }

        #endregion

        #region COMMANDS

        private bool EnableCommand(string arg)
        {
            try
            {
                if (DevicesModel.Inst.Devices == null || DevicesModel.Inst.Devices.Count == 0)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        private bool HandleCommand(string arg)
        {
            try
            {
                switch (arg)
                {
                    case "UpdateChecked":
                        HandleUpdateChecked();
                        break;
                    case "Update":
                        HandleUpdate();
                        break;
                    case "Multiples":
                        // Toggles the Multiples flag on the ApplicationModel instance held by this
                        // view model.
                        ApplicationModel.Multiples = !ApplicationModel.Multiples;
                        break;
                    case "Reboot":
                        ApplicationModel.Inst.AskConfirmation(REBOOT_CONTEXT, "Reboot selected device ?");
                        break;
                    case "UncheckAll":
                        HandleUncheckAll();
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        
        private bool HandleUncheckAll()
        {
            try
            {
                // Sets every BoolField in Allows to false in place and keeps the same dictionary;
                // a null Allows throws and returns false.
                foreach (BoolField bf in Allows.Values)
                {
                    bf.Value = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        private bool HandleUpdateChecked()
        {
            try
            {
                
                // When CheckSelection is false, the user sees a message box and no confirmation is
                // requested.
                if (!DevicesModel.Inst.CheckSelection)
                {
                    MessageBox.Show("Please check devices to update");
                    return true;
                }
                // The update is not started here; only the confirmation under the checked-devices
                // context is requested.
                ApplicationModel.Inst.AskConfirmation(UPDATE_CHECKED_CONTEXT, "Update checked devices ?");

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleUpdateChecked: " + ex.Message);
            }
        }

        private bool HandleUpdate()
        {
            try
            {
                ApplicationModel.Inst.AskConfirmation(UPDATE_CONTEXT, "Update selected device ?");
                
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleUpdate: " + ex.Message);
            }
        }
        
        #endregion

    }
}
