namespace PathFinder3.Views.Tasks
{
    using System.Windows;
    using System.Windows.Controls;
    using Ralvinex.Tracer;

    /// <summary>
    /// Logica di interazione per IniTaskView.xaml
    /// </summary>
    public partial class IniTaskView : UserControl
    {
        IniTaskViewModel vm = new IniTaskViewModel();

        public IniTaskView()
        {
            DataContext = vm;
            InitializeComponent();

            // give TextBox a way to comunicate with control
            vm.FileTextBox = fileTextBox;

            // Loaded uses FileTextBox, so FileTextBox is assigned above, after InitializeComponent
            // has created fileTextBox.
            Loaded += (s, e) => vm.Loaded();
            Unloaded += (s, e) => vm.Unloaded();
        }
    }
}
