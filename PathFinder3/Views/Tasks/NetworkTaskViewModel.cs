/*
 * Backs a network-settings task view with bindable flags that decide which controls appear
 * (gateway, Wi-Fi, network combo or label) and with commands that push network settings to
 * devices. Loaded subscribes to change events on the shared DevicesModel and ApplicationModel and
 * refreshes the flags, and Unloaded detaches them. An update command only validates the form and
 * asks ApplicationModel for confirmation, tagged with one of two context strings. The write
 * happens later, when ApplicationModel raises "ConfirmOK" and its stored context matches one of
 * those strings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PathFinder3.Models;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using Ralvinex.Tracer;

namespace PathFinder3.Views.Tasks
{
    class NetworkTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// Tags passed to AskConfirmation and compared in HandleConfirmation: the plain one updates
        /// the selected network, the CHECKED one updates every checked device.
        /// </summary>
        const string CONFIRMATION_CONTEXT = "UPDATENETWORK";
        const string CONFIRMATION_CONTEXT_CHECKED = "UPDATENETWORK_CHECKED";
        /// <summary>
        /// The bound parameter string picks the action in HandleCommand, and EnableCommand decides
        /// whether the command can run.
        /// </summary>
        public ICommand Command { get; set; }

        public DevicesModel Model { get; set; }
        public ApplicationModel ApplicationModel { get; set; }
        public SettingsModel SettingsModel { get; set; }
        /// <summary>
        /// Set by the view; IsFormValid treats a WPF validation error on any of these boxes as an
        /// invalid form.
        /// </summary>
        public TextBox[] ValidatedTextboxes { get; set; }

        bool gatewayEnabled;
        public bool GatewayEnabled
        {
            get { return gatewayEnabled; }
            set
            {
                gatewayEnabled = value;
                NotifyPropertyChanged("GatewayEnabled");
            }
        }

        bool changeWifi;
        public bool ChangeWifi
        {
            get { return changeWifi; }
            set
            {
                changeWifi = value;
                NotifyPropertyChanged("ChangeWifi");
            }
        }

        bool passwordWifi;
        public bool PasswordWifi
        {
            get { return passwordWifi; }
            set
            {
                passwordWifi = value;
                NotifyPropertyChanged("PasswordWifi");
            }
        }

        /// <summary>
        /// True when the selected network's text form starts with "w" in any case; together with
        /// ChangeWifi it decides ConfigWifi.
        /// </summary>
        bool showWifi;
        public bool ShowWifi
        {
            get { return showWifi; }
            set
            {
                showWifi = value;
                NotifyPropertyChanged("ShowWifi");
            }
        }

        bool changeWifiChannel;
        public bool ChangeWifiChannel
        {
            get { return changeWifiChannel; }
            set
            {
                changeWifiChannel = value;
                NotifyPropertyChanged("ChangeWifiChannel");
            }
        }

        /// <summary>
        /// Starts from saved settings and follows the selected network's Ip for non-Wi-Fi networks.
        /// It is saved back on a checked-devices update.
        /// </summary>
        string baseIP;
        public string BaseIP
        {
            get { return baseIP; }
            set
            {
                baseIP = value;
                NotifyPropertyChanged("BaseIP");
            }
        }

        bool showNetworksCombo;
        public bool ShowNetworksCombo
        {
            get { return showNetworksCombo; }
            set
            {
                showNetworksCombo = value;
                NotifyPropertyChanged("ShowNetworksCombo");
            }
        }

        bool showNetworkLabel;
        public bool ShowNetworkLabel
        {
            get { return showNetworkLabel; }
            set
            {
                showNetworkLabel = value;
                NotifyPropertyChanged("ShowNetworkLabel");
            }
        }

        /// <summary>
        /// When false, UpdateCheckedDevices passes null instead of BaseIP to UpdateNetworks.
        /// </summary>
        bool sequentialIP;
        public bool SequentialIP
        {
            get { return sequentialIP; }
            set
            {
                sequentialIP = value;
                NotifyPropertyChanged("SequentialIP");
            }
        }

        public NetworkTaskViewModel()
        {
            // Parameters are cast with "as string", so a non-string parameter arrives as null and
            // matches no case in HandleCommand.
            Command = new DelegateCommand((x) => HandleCommand(x as string), (x) => EnableCommand(x as string));
            Model = DevicesModel.Inst;
            ApplicationModel = ApplicationModel.Inst;
            SettingsModel = SettingsModel.Inst;
            BaseIP = SettingsModel.Inst.Data.BaseIP;
        }
        public bool Loaded()
        {
            try
            {
                // Detaching first means a second Loaded without an Unloaded does not attach each
                // handler twice; removing a handler that was never added does nothing.
                Unloaded();
                Model.PropertyChanged += Model_PropertyChanged;
                ApplicationModel.Inst.PropertyChanged += Application_PropertyChanged;
                // Changes made while the tab was hidden were not seen: read the current state.
                HandleConfig();
                HandleSelectedNetwork();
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
                Model.PropertyChanged -= Model_PropertyChanged;
                ApplicationModel.Inst.PropertyChanged -= Application_PropertyChanged;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        /// <summary>
        /// Only ConfirmOK acts. A cancel needs no undo, because nothing was written when the
        /// confirmation was requested.
        /// </summary>
        void Application_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConfirmOK":
                    HandleConfirmation();
                    break;
                case "ConfirmCancel":
                    break;
                default:
                    break;

            }
        }

        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedNetwork": HandleSelectedNetwork(); break;
                case "Config": HandleConfig(); break;
                default: break;
            }
        }

        /// <summary>
        /// The argument is ignored, so every command action is enabled or disabled together, based
        /// only on whether DevicesModel holds at least one device.
        /// </summary>
        bool EnableCommand(string arg)
        {
            try
            {
                if (DevicesModel.Inst.Devices == null || DevicesModel.Inst.Devices.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }


        bool HandleConfig()
        {
            try
            {
                // The combo appears only with two or more networks. With one network or a null
                // config the label shows instead: Count 1 gives ShowNetworksCombo false and
                // ShowNetworkLabel true.
                ShowNetworksCombo = (Model?.Config?.Networks != null && Model.Config.Networks.Count > 1);
                ShowNetworkLabel = (!ShowNetworksCombo);
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        bool HandleSelectedNetwork()
        {
            try
            {
                // With no selection both the gateway and Wi-Fi controls turn off, and BaseIP keeps
                // its value.
                if (Model.SelectedNetwork == null)
                {
                    GatewayEnabled = false;
                    ShowWifi = false;
                    return true;
                }

                GatewayEnabled = !string.IsNullOrEmpty(Model.SelectedNetwork.Gateway) &&
                    Model.SelectedNetwork.Gateway != "0.0.0.0";

                // Wi-Fi is detected from the ToString text alone: "wlan0" or "WiFi" gives true,
                // "eth0" gives false.
                string p = Model.SelectedNetwork.ToString();
                ShowWifi = (!string.IsNullOrEmpty(p) && p.ToLower().StartsWith("w"));

                // A Wi-Fi network leaves BaseIP at its previous value.
                if (!ShowWifi)
                {
                    BaseIP = Model.SelectedNetwork.Ip;
                }

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        bool HandleCommand(string arg)
        {
            try
            {
                switch (arg)
                {
                    case "Update":
                        HandleUpdate(false);
                        break;
                    case "UpdateChecked":
                        HandleUpdate(true);
                        break;
                    case "Multiples":
                        // Each press flips the flag.
                        ApplicationModel.Multiples = !ApplicationModel.Multiples;
                        break;
                    case "SelectAll":
                        CheckDevices("ALL");
                        break;
                    case "ClearSelections":
                        CheckDevices("NONE");
                        break;
                    case "SelectCompatible":
                        CheckDevices("COMPATIBLE");
                        break;
                    case "Reboot":
                        DevicesModel.Inst.Reboot();
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }
        /// <summary>
        /// Writes nothing itself. It returns false for an invalid form or a pending confirmation,
        /// but returns true after the "select devices" message.
        /// </summary>
        bool HandleUpdate(bool checkedDevices)
        {
            try
            {
                if (!IsFormValid())
                {
                    MessageBox.Show("Form contains invalid values, please verify");
                    return false;
                }

                // Refusing here keeps a pending confirmation's stored context from being replaced
                // before the user answers.
                if (ApplicationModel.Inst.Confirming)
                {
                    return TraceX.ReturnFalse("in confirmation state");
                }
                if (checkedDevices && !DevicesModel.Inst.CheckSelection)
                {
                    MessageBox.Show("Please select devices to update");
                    return true;
                }
                var context = checkedDevices ? CONFIRMATION_CONTEXT_CHECKED : CONFIRMATION_CONTEXT;
                ApplicationModel.Inst.AskConfirmation(context, "Update netework settings for the selected devices ?");

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }
        /// <summary>
        /// Returns false on the first textbox that has any validation error; all boxes must be
        /// clean for true.
        /// </summary>
        bool IsFormValid()
        {
            try
            {
                Exceptions.ThrowOnNull(ValidatedTextboxes, "no validation textboxes");

                foreach (TextBox t in ValidatedTextboxes)
                {
                    if (Validation.GetErrors(t).Count > 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }

        }

        bool HandleConfirmation()
        {
            try
            {
                // Another screen's confirmation is none of this screen's business.
                if (ApplicationModel.Inst.ConfirmationContext != CONFIRMATION_CONTEXT &&
                    ApplicationModel.Inst.ConfirmationContext != CONFIRMATION_CONTEXT_CHECKED)
                    return true;

                // A selected network is needed even for the checked-devices update, because its
                // gateway is adjusted below.
                Exceptions.ThrowOnNull(Model.SelectedNetwork, "no selected network");

                // The gateway is changed on the shared network object before either update runs,
                // so the update uses the cleared value.
                if (!GatewayEnabled)
                {
                    Model.SelectedNetwork.Gateway = "0.0.0.0";
                }

                // The two contexts differ, so at most one of these branches runs per confirmation.
                if (ApplicationModel.Inst.ConfirmationContext == CONFIRMATION_CONTEXT)
                {
                    Exceptions.ThrowOnFalse(UpdateSelectedDevice(), "failed to update selected device");
                }

                if (ApplicationModel.Inst.ConfirmationContext == CONFIRMATION_CONTEXT_CHECKED)
                {
                    Exceptions.ThrowOnFalse(UpdateCheckedDevices(), "failed to update checked devices");
                }

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleConfirmation: " + ex.Message);
            }
        }

        bool UpdateCheckedDevices()
        {
            try
            {
                // BaseIP is saved even when SequentialIP is off, so the next instance of this view
                // model starts with it.
                SettingsModel.Inst.Data.BaseIP = BaseIP;
                SettingsModel.Inst.SaveSettings();
                string baseIP = SequentialIP ? BaseIP : null;
                Model.UpdateNetworks(baseIP);
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }
        bool UpdateSelectedDevice()
        {
            try
            {
                // ConfigWifi is true only for a Wi-Fi network that the user chose to change.
                Model.SelectedNetwork.ConfigWifi = (ShowWifi && ChangeWifi);
                Model.UpdateSelectedNetwork();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        /// <summary>
        /// COMPATIBLE selects the devices whose DeviceCode equals the selected device's. If the
        /// selected code is "A", devices A, B, A become true, false, true. With no selected device
        /// the code is null, so only devices with a null DeviceCode are selected. Any other mode
        /// leaves selections as they were.
        /// </summary>
        bool CheckDevices(string mode)
        {
            try
            {
                string selectedDeviceCode = Model?.SelectedDevice?.DeviceCode;

                foreach (DeviceEntry dev in Model.Devices)
                {
                    switch (mode)
                    {
                        case "ALL":
                            dev.Selected = true;
                            break;
                        case "NONE":
                            dev.Selected = false;
                            break;
                        case "COMPATIBLE":
                            dev.Selected = (dev.DeviceCode == selectedDeviceCode);
                            break;
                        default:
                            break;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }
    }
}
