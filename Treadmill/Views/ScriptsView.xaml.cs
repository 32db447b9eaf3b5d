/*
 * Window code-behind that makes a ScriptsViewModel its DataContext and hands the view model the
 * text editor. It forwards "ScriptLineSelected" from the logs viewer to vm.LoadScript, and
 * refreshes the logs when the vm reports that the script state is Done. It also rebuilds the MRU
 * menu each time it opens, and stores a chosen MRU entry as the LastScript setting.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;

using Ralvinex.Tracer;

using Treadmill.Utilities;
using Treadmill.Models;

namespace Treadmill.Views
{
    public partial class ScriptsView : Window
    {
        private ScriptsViewModel vm = new ScriptsViewModel();

        public ScriptsView()
        {
            // The DataContext is set before InitializeComponent, so bindings resolve against vm as
            // the XAML is built.
            this.DataContext = vm;            
            InitializeComponent();

            // textEditor exists only after InitializeComponent, so this assignment must follow it.
            vm.Editor = textEditor;

            logsViewer.PropertyChanged += logsViewer_PropertyChanged;

            this.Loaded += (s, e) => 
            {
                // vm.Initialize is deferred until the window has loaded.
                vm.Initialize();
                DispatchWindowHandle();
             
            };
            vm.PropertyChanged += vm_PropertyChanged;
        }
        private bool DispatchWindowHandle()
        {
            try
            {
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to : " + e.Message); }
        }

        void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScriptState":
                    // The refresh depends on ScriptsModel.Inst.State, not the event sender. Other
                    // states leave the logs untouched.
                    if (ScriptsModel.Inst.State == ScriptsModel.States.Done)
                        logsViewer.Update();
                    break;
            }
        }

        void logsViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScriptLineSelected":
                    // The logs viewer sets ScriptFileName and LineNumber before raising this
                    // event, so both are current here.
                    vm.LoadScript(logsViewer.ScriptFileName, logsViewer.LineNumber);
                    break;
            }
        }

        private void Mru_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu is cleared on every open so entries are not duplicated. A null MRU list
                // leaves it empty.
                mruMenu.Items.Clear();
                if (MruModel.Inst.ScriptMrus == null)
                    return;
                foreach (string s in MruModel.Inst.ScriptMrus)
                {
                    MenuItem item = new MenuItem() { Header = s };
                    item.Click += MruItem_Click;
                    mruMenu.Items.Add(item);
                }
            }
            catch (Exception ex) { TraceX.TraceError("failed to handle mru: " + ex.Message); }
        }

        private void MruItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string source = (e.Source as MenuItem).Header as string;
                mruButton.IsOpen = false;

                // A line number of 0 is passed here, while a log selection always passes a
                // positive line. The script is loaded before LastScript is written and saved.
                Exceptions.ThrowOnFalse(vm.LoadScript(source, 0), "failed to load script");
                
                SettingsModel.Inst.SetString("LastScript", source);
                SettingsModel.Inst.SaveSettings();
            }
            catch (Exception ex) { TraceX.TraceError("failed to handle item click: " + ex.Message); }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The command runs with a null parameter, and CanExecute is not checked.
            vm.DoubleClickCommand.Execute(null);
        }
    }
}
