/*
 * Uses a NautilusTaskViewModel as its DataContext and forwards Loaded and Unloaded to it. It also
 * holds a text-input handler that limits typed text to digits.
 */
using PathFinder3.Data;
using PathFinder3.Models;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace PathFinder3.Views.Tasks
{
    /// <summary>
    /// Interaction logic for NautilusTaskView.xaml
    /// </summary>
    public partial class NautilusTaskView : UserControl
    {

        private NautilusTaskViewModel vm = new NautilusTaskViewModel();
       
        public NautilusTaskView()
        {
            DataContext = vm;
            InitializeComponent();
            Loaded += (s, e) => vm.Loaded();
            Unloaded += (s, e) => vm.Unloaded();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters, and setting Handled to true
            // cancels the input: typing 7 passes, while 7a or a minus sign is rejected.
            var regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);

        }

        private void checks_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
