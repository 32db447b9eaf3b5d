/*
 * Backs the factory-settings task. A scanned barcode string is parsed into the device code and up
 * to two optical heads of Model.Config.Factory, and a per-field flag dictionary records which
 * fields go into an update. The flag dictionary is rebuilt whenever the model raises a Config
 * change, and is created on the first Loaded if it is still missing. The update and reboot
 * commands only ask ApplicationModel for a confirmation; the work runs later, when
 * ApplicationModel raises ConfirmOK and the stored confirmation context matches one of this
 * class's own context strings. An update passes a Clone of the factory data, together with the
 * names of the flagged fields, to DevicesModel.UpdateFactorySettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using PathFinder3.Models;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using PathFinder3.Data;
using Ralvinex.Tracer;

namespace PathFinder3.Views.Tasks
{
    class FactoryTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps each factory field name to the flag that decides whether that field is sent on
        /// update. HandleReadBarcode indexes it with the same names that HandleConfigData creates,
        /// so a name missing here makes the barcode parse fail with a caught exception.
        /// </summary>
        Dictionary<string, BoolField> allows;
        string barcodeRead;

        #region Properties: : : : : : : : : : : : : : : : : : : : : : : : : : : : 

        // for interface ICommand
        public ICommand Command { get; set; }

        /// <summary>
        /// These three refer to the shared singleton instances set in the constructor, so state
        /// changed through them is shared with the other views that use the same instances.
        /// </summary>
        public DevicesModel Model { get; set; }
        public ApplicationModel ApplicationModel { get; set; }
        public SettingsModel SettingsModel { get; set; }

        public Dictionary<string, BoolField> Allows
        {
            get { return allows; }
            set
            {
                allows = value;
                // Raises the change so bindings attach to a new dictionary; a change to a single
                // BoolField's Value does not pass through this setter.
                NotifyPropertyChanged("Allows");
            }
        }

        public string BarcodeRead
        {
            get
            {
                return barcodeRead;
            }
            set
            {
                // Equal text returns early, so entering the same barcode again neither reparses it
                // nor raises a change; to read the same code twice, the text must first change,
                // for example through ClearBarcode.
                if (barcodeRead == value)
                    return;
                barcodeRead = value;
                // The parse result is discarded: text that fails to parse still stays in
                // BarcodeRead and is still announced below.
                HandleReadBarcode();
                NotifyPropertyChanged("BarcodeRead");
            }
        }

        #endregion



        const string UPDATE_CONTEXT = "FACTORY_UPDATE";
        const string UPDATE_CHECKED_CONTEXT = "FACTORY_UPDATE_CHECKED";
        const string REBOOT_CONTEXT = "FACTORY_REBOOT";


        public FactoryTaskViewModel()
        {
            Model = DevicesModel.Inst;
            SettingsModel = SettingsModel.Inst;
            ApplicationModel = ApplicationModel.Inst;
            // The command parameter string selects the action and is also passed to EnableCommand,
            // so one Command serves every button of the view.
            Command = new DelegateCommand((x) => HandleCommand(x as string), (x) => EnableCommand(x as string));
        }

        /// <summary>
        /// Fills head 0 and, for text of 40 characters or more, head 1 from fixed positions in
        /// BarcodeRead, and checks the flag of each field written. Fields are written one by one,
        /// so a parse failure part-way leaves the earlier fields and their flags set. Returns false
        /// on any failure.
        /// </summary>
        bool HandleReadBarcode()
        {
            try
            {
                string code = "";
                string head_type = "";

                string focal_length_text = "";
                double focal_length = 0;

                string focus_text = "";
                int focus = 0;

                string f_number_text = "";
                double f_number = 0;


                // CT9N0011050-0K00003LF0L1.8N2822C00
                // 0123456789ABCDEFGHIJKLMNOPQRSTUV

                Exceptions.ThrowOnNull(DevicesModel.Inst.SelectedDevice, "no selected device");
                Exceptions.ThrowOnFalse(!string.IsNullOrEmpty(BarcodeRead), "no barcode text");
                // 27 characters cover the device code and head 0, whose last field ends at index
                // 22; shorter text fails here, before anything is written.
                Exceptions.ThrowOnFalse(BarcodeRead.Length >= 27, "Wrong barcode text");
                Exceptions.ThrowOnNull(Model.Config.Factory.Heads, "no optical head define");

                // retrieve device code
                code = BarcodeRead.Substring(0, 6);
                // Characters 0 to 5 become the device code, and setting its flag puts DeviceCode
                // into the list that GetAllowedFields returns.
                Model.Config.Factory.DeviceCode = code;
                Allows["DeviceCode"].Value = true;


                #region Head 0 : : : : : : : : : : : : : : : : : : : : : : : : : :

                head_type = BarcodeRead.Substring(6, 6);
                Model.Config.Factory.Heads[0].HeadType = head_type;
                Allows["Head0_HeadType"].Value = true;

                // retrieve focal length as mm in float
                focal_length_text = BarcodeRead.Substring(12, 4);
                // NumberStyles.Any with the invariant culture takes a dot as the decimal separator
                // whatever the machine locale, so "16.5" parses to 16.5 even on a comma-decimal
                // system.
                if (!double.TryParse(focal_length_text, NumberStyles.Any, CultureInfo.InvariantCulture, out focal_length))
                {
                    MessageBox.Show("Barcode Text Wrong focal lenght value for first optic: " + focal_length_text, "Error reading barcode text", MessageBoxButton.OK, MessageBoxImage.Stop);
                    // Returning here leaves the device code and head type already written and
                    // flagged.
                    return false;
                }

                // store focal length as decimm
                Model.Config.Factory.Heads[0].FocalLenght_decmm = Convert.ToInt32(focal_length * 10);
                // The value above is stored times ten, e.g. "16.5" gives 16.5 × 10 = 165;
                // Convert.ToInt32 rounds to the nearest integer rather than truncating.
                Allows["Head0_FocalLenght_decmm"].Value = true;


                // retrieve focus as string
                focus_text = BarcodeRead.Substring(16, 2);
                // Unlike the two double parses, int.TryParse here uses the current culture; two
                // digits such as "05" give 5.
                if (!int.TryParse(focus_text, out focus))
                {
                    MessageBox.Show("Barcode Text Wrong best focus value for first optic: " + focus_text, "Error reading barcode text", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                // store focus as mm
                Model.Config.Factory.Heads[0].BestFocus_mm = focus * 1000;
                // The value stored above is the parsed number times 1000, so "05" becomes 5000.
                Allows["Head0_BestFocus_mm"].Value = true;

                // retrieve iris as string
                f_number_text = BarcodeRead.Substring(20, 3);
                // Three characters hold an f-number with one decimal, e.g. "2.8", which the line
                // after this check stores as 28.
                if (!double.TryParse(f_number_text, NumberStyles.Any, CultureInfo.InvariantCulture, out f_number))
                {
                    MessageBox.Show("Barcode Text Wrong iris value for first optic: " + f_number_text, "Error reading barcode text", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }

                // store iris as tenths
                Model.Config.Factory.Heads[0].FNumber_dec = Convert.ToInt32(f_number * 10);
                Allows["Head0_FNumber_dec"].Value = true;



                #endregion

                #region Head 1 : : : : : : : : : : : : : : : : : : : : : : : : : :

                // The second head sits at the same relative offsets as the first, 17 characters
                // further on, and needs the whole 40 characters.
                if (BarcodeRead.Length >= 40)
                {
                    // Heads[1] must exist in the configuration; indexing a missing entry throws,
                    // and the catch reports it as a false result after head 0 has been written.
                    head_type = BarcodeRead.Substring(23, 6);
                    Model.Config.Factory.Heads[1].HeadType = head_type;
                    Allows["Head1_HeadType"].Value = true;

                    // retrieve focal length as mm in float
                    focal_length_text = BarcodeRead.Substring(29, 4);
                    if (!double.TryParse(focal_length_text, NumberStyles.Any, CultureInfo.InvariantCulture, out focal_length))
                    {
                        MessageBox.Show("Barcode Text Wrong focal lenght value for second optic: " + focal_length_text, "Error reading barcode text", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }

                    // store focal length as decimm
                    Model.Config.Factory.Heads[1].FocalLenght_decmm = Convert.ToInt32(focal_length * 10);
                    Allows["Head1_FocalLenght_decmm"].Value = true;


                    // retrieve focus as string
                    focus_text = BarcodeRead.Substring(33, 2);
                    if (!int.TryParse(focus_text, out focus))
                    {
                        MessageBox.Show("Barcode Text Wrong best focus value for second optic: " + focus_text, "Error reading barcode text", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }

                    // store focus as mm
                    Model.Config.Factory.Heads[1].BestFocus_mm = focus * 1000;
                    Allows["Head1_BestFocus_mm"].Value = true;

                    // retrieve iris as string
                    f_number_text = BarcodeRead.Substring(37, 3);
                    if (!double.TryParse(f_number_text, NumberStyles.Any, CultureInfo.InvariantCulture, out f_number))
                    {
                        MessageBox.Show("Barcode Text Wrong iris value for first second: " + f_number_text, "Error reading barcode text", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return false;
                    }

                    // store iris as tenths
                    Model.Config.Factory.Heads[1].FNumber_dec = Convert.ToInt32(f_number * 10);
                    Allows["Head1_FNumber_dec"].Value = true;
                }
                else
                {
                    // Text of 27 to 39 characters clears head 1 to an empty type and -1 numbers,
                    // the same empty values SetEmptyValue writes, but leaves the Head1 flags as
                    // they were.
                    Model.Config.Factory.Heads[1].HeadType = "";
                    Model.Config.Factory.Heads[1].FocalLenght_decmm = -1;
                    Model.Config.Factory.Heads[1].BestFocus_mm = -1;
                    Model.Config.Factory.Heads[1].FNumber_dec = -1;
                }


                #endregion
                return true;
            }
            catch (Exception e)
            {
                // Exceptions end here as a traced false, including those from the ThrowOn checks,
                // a missing Allows key or a null Allows; fields written before the failure stay.
                return TraceX.ReturnFalse("Failed to HandleReadBarcode : " + e.Message);
            }
        }

        public bool Loaded()
        {
            try
            {
                // Removing before adding keeps a single subscription when Loaded runs more than
                // once, so each ConfirmOK is handled only once.
                ApplicationModel.Inst.PropertyChanged -= Application_PropertyChanged;
                ApplicationModel.Inst.PropertyChanged += Application_PropertyChanged;

                Model.PropertyChanged -= Model_PropertyChanged;
                Model.PropertyChanged += Model_PropertyChanged;

                // A configuration read before the first load has no flags yet; later loads keep
                // the flags, which follow every Config change.
                if (Allows == null)
                    HandleConfigData();

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to Loaded: " + e.Message);
            }
        }

        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any new Config rebuilds the flags, which drops every field checked earlier by a
            // barcode or by hand.
            if (e.PropertyName == "Config")
                HandleConfigData();
        }

        bool HandleConfigData()
        {
            try
            {
                // With no Config, or while scripting, the existing dictionary is kept as it is,
                // and it may still be null.
                if (Model.Config == null)
                    return true;

                if (DebugModel.Inst.Scripting)
                    return true;

                Exceptions.ThrowOnNull(Model.Config.Factory, "no  config factory data");

                // Nineteen names: device, board and sub-board identifiers, the head count, and
                // five fields for each of the two heads. GetAllowedFields returns a subset of
                // these as the update field list.
                string[] fields = 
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
                    "Head1_SensorCode"
                };

                // A fresh dictionary with new BoolField objects replaces the old one rather than
                // resetting it in place; the property assignment below raises the change so
                // bindings attach to the new flags.
                allows = new Dictionary<string, BoolField>();

                foreach (string field in fields)
                {
                    allows[field] = new BoolField();
                }

                Allows = allows;

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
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
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to Unloaded: " + e.Message);
            }
        }

        void Application_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The outcome of a confirmation arrives as a property change on the shared
                // ApplicationModel; HandleConfirmation then reads the context to see which request
                // was confirmed.
                case "ConfirmOK":
                    HandleConfirmation();
                    break;
                case "ConfirmCancel":
                    break;
                case "DumpAllowedFields":
                    DumpAllowedFields();
                    break;
            }
        }

        bool DumpAllowedFields()
        {
            try
            {
                // Stores the checked names on DebugModel when ApplicationModel raises
                // DumpAllowedFields.
                DebugModel.Inst.FactoryAllowedFields =  GetAllowedFields();
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool EnableCommand(string arg)
        {
            try
            {
                // With no devices, every command is disabled; ClearBarcode additionally needs some
                // barcode text.
                if (DevicesModel.Inst.Devices == null || DevicesModel.Inst.Devices.Count == 0)
                    return false;

                if (arg == "ClearBarcode")
                {
                    if (string.IsNullOrEmpty(BarcodeRead))
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleCommand(string arg)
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
                        // Toggles the shared flag on ApplicationModel, which the ini task also
                        // reads to choose between checked devices and the selected one.
                        ApplicationModel.Multiples = !ApplicationModel.Multiples;
                        break;
                    case "Reboot":
                        // The reboot waits for confirmation; it runs in HandleConfirmation on
                        // ConfirmOK with REBOOT_CONTEXT.
                        ApplicationModel.Inst.AskConfirmation(REBOOT_CONTEXT, "Reboot selected device ?");
                        break;
                    case "UncheckAll":
                        HandleUncheckAll();
                        break;

                    case "ClearBarcode":
                        // Setting empty text runs HandleReadBarcode, which stops at its first
                        // checks, so the configuration and the flags stay as they are.
                        BarcodeRead = "";
                        break;

                }
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleUncheckAll()
        {
            try
            {
                // Sets every flag to false, so GetAllowedFields then returns an empty array; a
                // null Allows throws and the method returns false.
                foreach (BoolField value in Allows.Values)
                {
                    value.Value = false;
                }
                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        bool HandleUpdateChecked()
        {
            try
            {
                // With no checked devices, a message is shown and no confirmation is requested,
                // yet the method still returns true.
                if (!DevicesModel.Inst.CheckSelection)
                {
                    MessageBox.Show("Please check devices to update");
                    return true;
                }

                ApplicationModel.Inst.AskConfirmation(UPDATE_CHECKED_CONTEXT, "Update checked devices ?");

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to HandleUpdateChecked: " + e.Message);
            }
        }
        bool HandleUpdate()
        {
            try
            {
                ApplicationModel.Inst.AskConfirmation(UPDATE_CONTEXT, "Update selected device ?");

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to HandleUpdate: " + e.Message);
            }
        }

        bool HandleConfirmation()
        {
            try
            {
                // Each context is compared with this class's own strings, so a confirmation
                // requested by another view, such as the ini task with its INI_ contexts, is
                // ignored here.
                if (ApplicationModel.Inst.ConfirmationContext == UPDATE_CONTEXT)
                {
                    UpdateFactorySettings(false);
                }

                if (ApplicationModel.Inst.ConfirmationContext == UPDATE_CHECKED_CONTEXT)
                {
                    UpdateFactorySettings(true);
                }
                if(ApplicationModel.Inst.ConfirmationContext == REBOOT_CONTEXT)
                {
                    Model.Reboot();
                }

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to HandleConfirmation: " + e.Message);
            }
        }


        bool SetEmptyValue(PropertyInfo pi, object factoryData)
        {
            try
            {
                // Strings become empty and ints become -1; a property of any other type is left
                // unchanged.
                if (pi.PropertyType == typeof(string))
                {
                    pi.SetValue(factoryData, string.Empty);
                }
                if (pi.PropertyType == typeof(int))
                {
                    pi.SetValue(factoryData, -1);
                }

                 return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to : " + e.Message);
            }
        }

        string[] GetAllowedFields()
        {
            try
            {
                Exceptions.ThrowOnNull(Allows, "no allows");

                // Takes the keys whose BoolField is set, in dictionary enumeration order; e.g.
                // with only DeviceCode and Head0_HeadType checked, the array holds those two
                // names.
                var Array = (from allow in Allows where allow.Value.Value select allow.Key).ToArray();
                return Array;
            }
            catch (Exception e)
            {
                return TraceX.ReturnNothing("Failed to GetAllowedFields: " + e.Message) as string[];
            }
        }

        bool UpdateFactorySettings(bool multiples)
        {
            try
            {
                // update

                FactoryData clone = Model.Config.Factory.Clone();

                // The model receives a Clone of the factory data, not the Config.Factory object
                // itself, plus the checked names; multiples is true for the checked-devices
                // confirmation and false for the selected device.
                var fields = GetAllowedFields();

                Model.UpdateFactorySettings(clone, multiples, fields);

                return true;
            }
            catch (Exception e)
            {
                return TraceX.ReturnFalse("Failed to UpdateFactorySettings: " + e.Message);
            }
        }

    }
}
