using System.Windows;

namespace PathFinder3.Views
{
    /// <summary>
    /// Debug and stress runs.
    /// </summary>
    public partial class DebugView : Window
    {
        public DebugView()
        {
            DataContext = new DebugViewModel();
            InitializeComponent();
        }
    }
}
