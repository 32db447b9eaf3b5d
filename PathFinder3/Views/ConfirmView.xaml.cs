using System.Windows.Controls;

namespace PathFinder3.Views
{
    /// <summary>
    /// The confirmation prompt, shown while ApplicationModel is confirming.
    /// </summary>
    public partial class ConfirmView : UserControl
    {
        public ConfirmView()
        {
            DataContext = new ConfirmViewModel();
            InitializeComponent();
        }
    }
}
