using System;
using System.Windows;
using System.Windows.Input;
using PathFinder3.Models;
using PathFinder3.Utils;
using Ralvinex.Tracer;

namespace PathFinder3.Views
{
    /// <summary>
    /// The main window's view model: its commands, and the models its parts bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
            SearchCommand = new DelegateCommand(x => DevicesModel.Inst.Search(), x => !DevicesModel.Inst.Searching);
            AboutCommand = new DelegateCommand(x => new AboutDialog { Owner = Application.Current.MainWindow }.ShowDialog(), x => true);
            ResetTraceCountersCommand = new DelegateCommand(x => ApplicationModel.Inst.ResetTraceCounters(), x => true);
            DebugCommand = new DelegateCommand(x => new DebugView { Owner = Application.Current.MainWindow }.Show(), x => true);
            ConfigsCommand = new DelegateCommand(x => new ConfigsView { Owner = Application.Current.MainWindow }.Show(), x => true);
            ScriptsCommand = new DelegateCommand(x => OpenScripts(), x => true);
        }

        public DevicesModel DevicesModel => DevicesModel.Inst;

        public ApplicationModel ApplicationModel => ApplicationModel.Inst;

        /// <summary>Discovers the devices again (F5).</summary>
        public ICommand SearchCommand { get; private set; }

        public ICommand AboutCommand { get; private set; }

        public ICommand ResetTraceCountersCommand { get; private set; }

        public ICommand DebugCommand { get; private set; }

        public ICommand ConfigsCommand { get; private set; }

        /// <summary>Opens Treadmill's script window: this view model's commands become its script commands.</summary>
        public ICommand ScriptsCommand { get; private set; }

        private void OpenScripts()
        {
            Treadmill.Models.AppModel.Inst.Client = this;
            new Treadmill.Views.ScriptsView { Owner = Application.Current.MainWindow }.Show();
        }

        /// <summary>
        /// The window is shown: the devices are searched for the first time.
        /// </summary>
        public bool Loaded()
        {
            try
            {
                DevicesModel.Inst.Search();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to Loaded: " + ex.Message);
            }
        }
    }
}
