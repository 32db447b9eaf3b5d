using System.Windows;

namespace PathFinder3.Views
{
    /// <summary>
    /// The details of the selected device.
    /// </summary>
    public partial class DetailsView : Window
    {
        public DetailsView()
        {
            DataContext = new DetailsViewModel();
            InitializeComponent();
        }
    }
}
