/*
 * The window for saving and loading device configurations. It binds to ConfigsModel.Inst and
 * passes it the save, load, start and stop requests. Saving takes the configuration DevicesModel
 * last read for the selected device, and the file dialogs open in the application data folder.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using PathFinder3.Models;

namespace PathFinder3.Views
{
    /// <summary>
    /// Saves the selected device's configuration as JSON, and loads one back to show it.
    /// </summary>
    public partial class ConfigsView : Window
    {
        public ConfigsView()
        {
            // DataContext is set before InitializeComponent, so the bindings created there find
            // it.
            DataContext = ConfigsModel.Inst;
            InitializeComponent();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var device = DevicesModel.Inst.SelectedDevice;
            if (DevicesModel.Inst.Config == null || device == null)
            {
                MessageBox.Show("Please select a device first");
                return;
            }
            // The default name is the device's Ip with ':' replaced by '_', since Windows file
            // names cannot hold a colon; "host:port" gives "host_port.json".
            var dialog = new SaveFileDialog { Filter = "*.json|*.json", InitialDirectory = DevicesModel.DataDirectory, FileName = device.Ip.Replace(':', '_') + ".json" };
            // ShowDialog returns a nullable bool, so a cancelled dialog skips the save; the
            // message appears only when Save returns false.
            if (dialog.ShowDialog() == true && !ConfigsModel.Inst.Save(DevicesModel.Inst.Config, dialog.FileName))
                MessageBox.Show("Failed to save " + dialog.FileName);
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "*.json|*.json", InitialDirectory = DevicesModel.DataDirectory };
            // Only a file confirmed in the dialog is loaded; the error shows its name without the
            // folder.
            if (dialog.ShowDialog() == true && !ConfigsModel.Inst.Load(dialog.FileName))
                MessageBox.Show("Failed to load " + Path.GetFileName(dialog.FileName));
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            ConfigsModel.Inst.Start();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ConfigsModel.Inst.Stop();
        }
    }
}
