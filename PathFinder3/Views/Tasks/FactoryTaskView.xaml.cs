using System.Windows.Controls;

namespace PathFinder3.Views.Tasks
{
    /// <summary>
    /// The factory tab: barcode, factory fields and the ones to write.
    /// </summary>
    public partial class FactoryTaskView : UserControl
    {
        private FactoryTaskViewModel vm = new FactoryTaskViewModel();

        public FactoryTaskView()
        {
            DataContext = vm;
            InitializeComponent();
            Loaded += (s, e) => vm.Loaded();
            Unloaded += (s, e) => vm.Unloaded();
        }
    }
}
