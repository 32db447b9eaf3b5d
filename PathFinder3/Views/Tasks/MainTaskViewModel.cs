/*
 * Drives the main task panel through one command that takes a string argument and dispatches it to
 * getting device info, opening the selected device's web page, copying the device info list to the
 * clipboard, or asking to reboot. Rebooting takes two steps: the command only asks the shared
 * ApplicationModel for confirmation under a context name. The reboot runs later, when
 * ApplicationModel reports ConfirmOK with that same context. That report is received only between
 * Loaded and Unloaded, which add and remove the PropertyChanged handler. The handlers catch their
 * exceptions, log them through TraceX and return false.
 */
using Ralvinex.Tracer;
using PathFinder3.Data;
using PathFinder3.Models;
using PathFinder3.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace PathFinder3.Views.Tasks
{
    class MainTaskViewModel
    {

        // === PROPERTIES ==========================================================================

        #region PROPERTIES

        private const string REBOOT_CONTEXT = "MAIN_REBOOT";

        public ICommand Command { get; set; }
        public DevicesModel Model { get; set; }

        public SettingsModel SettingsModel { get; set; }

        #endregion

        // === CTORS ==============================================================================

        #region CTORS

        public MainTaskViewModel()
        {
            // Both delegates turn the command parameter into a string with as, so a parameter that
            // is not a string becomes null and falls to the default branch, which does nothing.
            Command = new DelegateCommand(x => HandleCommand(x as string), x => EnableCommand(x as string));

            Model = DevicesModel.Inst;

            SettingsModel = SettingsModel.Inst;

        }

        #endregion

        // === METHODS =============================================================================

        #region LOADED

        public bool Loaded()
        {
            try
            {
                // Each call adds one subscription and Unloaded removes one, so the two must be
                // called in pairs for ConfirmOK to be handled once.
                ApplicationModel.Inst.PropertyChanged += AppModel_PropertyChanged;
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
                ApplicationModel.Inst.PropertyChanged -= AppModel_PropertyChanged;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        private void AppModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConfirmOK":
                    HandleConfirmation();
                    break;
                case "ConfirmCancel":
                    break;
            }
        }

        private bool HandleConfirmation()
        {
            try
            {
                // ApplicationModel's confirmation is also used by other views, so only a
                // confirmation raised under this view's reboot context starts the reboot; the
                // others are ignored.
                if (ApplicationModel.Inst.ConfirmationContext == REBOOT_CONTEXT)
                {
                    Model.Reboot();
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleConfirmation: " + ex.Message);
            }
        }

        #endregion

        #region COMMANDS

        private bool EnableCommand(string arg)
        {
            try
            {
                // A null or empty device list disables every command, whatever the argument.
                if (DevicesModel.Inst.Devices == null || DevicesModel.Inst.Devices.Count == 0)
                    return false;
                // The web pages are those of the selected device.
                if (arg == "OpenWebPages" && Model.SelectedDevice == null)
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
                    case "GetInfo":
                        HandleGetInfo();
                        break;
                    case "OpenWebPages":
                        HandleWebPages();
                        break;
                    case "CopyToClipboard":
                        CopyToClipboard();
                        break;
                    case "Reboot":
                        // This only requests confirmation; the reboot itself happens in
                        // HandleConfirmation once ConfirmOK arrives.
                        ApplicationModel.Inst.AskConfirmation(REBOOT_CONTEXT, "Reboot selected device ?");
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

        private bool HandleGetInfo()
        {
            try
            {

                // With no device selected, this returns true without asking for info.
                if (Model.SelectedDevice == null)
                    return true;
               
                Model.GetInfo();
                
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }




        private bool CopyToClipboard()
        {
            try
            {

                // A null list throws here; the catch logs it and returns false, and the clipboard
                // is left unchanged.
                Exceptions.ThrowOnNull(Model.DeviceInfoList, "no device info list");


                StringBuilder sb = new StringBuilder();
                foreach (NameValueData nv in Model.DeviceInfoList)
                {
                    // Each entry goes on its own line through its ToString, so the clipboard text
                    // has as many lines as the list has items.
                    sb.AppendLine(nv.ToString());
                }

                Clipboard.SetText(sb.ToString());

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to CopyToClipboard: " + ex.Message);
            }
        }


        private bool HandleWebPages()
        {
            try
            {
                Process.Start(String.Format("http://{0}", Model.SelectedDevice.Ip));
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }


        #endregion



    }
}
