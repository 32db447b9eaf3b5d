/*
 * Uses a NetworkTaskViewModel, forwards Loaded and Unloaded to it, and opens the checks button's
 * context menu on mouse down. It also passes the IP, netmask and gateway text boxes to the view
 * model.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace PathFinder3.Views.Tasks
{
    /// <summary>
    /// Interaction logic for NetworkTaskView.xaml
    /// </summary>
    public partial class NetworkTaskView : UserControl
    {

        private NetworkTaskViewModel vm = new NetworkTaskViewModel();
       
        

        public NetworkTaskView()
        {
            DataContext = vm;
            InitializeComponent();
            Loaded += (s, e) => vm.Loaded();
            Unloaded += (s, e) => vm.Unloaded();

            // A ContextMenu lies outside the button's visual tree and does not inherit its
            // DataContext, so it is set explicitly. This must come after InitializeComponent,
            // which creates checksButton.
            checksButton.ContextMenu.DataContext = vm;

            vm.ValidatedTextboxes = new TextBox[] { ipTextBox, netmaskTextBox, gatewayTextBox };
        }


        private void checks_MouseDown(object sender, MouseButtonEventArgs e)
        {
            checksButton.ContextMenu.IsOpen = true;
        }
    }



    
}
