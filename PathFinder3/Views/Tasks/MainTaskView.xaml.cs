/*
 * Uses a MainTaskViewModel as its DataContext, assigned before InitializeComponent so bindings are
 * built against it. It forwards Loaded and Unloaded so the view model listens for application
 * events only while the control is shown.
 */
using PathFinder3.Data;
using PathFinder3.Models;
using System.Windows.Controls;

namespace PathFinder3.Views.Tasks
{
    /// <summary>
    /// Interaction logic for MainTaskView.xaml
    /// </summary>
    public partial class MainTaskView : UserControl
    {
        private MainTaskViewModel vm = new MainTaskViewModel();
        public MainTaskView()
        {
            DataContext = vm;
            InitializeComponent();
            Loaded += (s, e) => vm.Loaded();
            Unloaded += (s, e) => vm.Unloaded();
        }
    }
}
