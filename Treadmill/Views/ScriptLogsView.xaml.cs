using System.ComponentModel;
using System.Windows.Controls;

namespace Treadmill.Views
{
    /// <summary>
    /// The past reports and their lines; choosing a failure raises ScriptLineSelected with its
    /// script file and line.
    /// </summary>
    public partial class ScriptLogsView : UserControl, INotifyPropertyChanged
    {
        private readonly ScriptLogsViewModel vm = new ScriptLogsViewModel();

        public event PropertyChangedEventHandler PropertyChanged;

        public ScriptLogsView()
        {
            DataContext = vm;
            InitializeComponent();
            vm.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
        }

        public string ScriptFileName => vm.ScriptFileName;

        public int LineNumber => vm.LineNumber;

        public bool Update()
        {
            return vm.Update();
        }
    }
}
