using PathFinder3.Models;
using PathFinder3.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PathFinder3
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		private MainViewModel vm = new MainViewModel();

		public MainWindow()
		{
			// Set before InitializeComponent so bindings see the view model while the XAML loads.
			DataContext = vm;

			InitializeComponent();

			//Get assembly version and set as window text
			string versionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			this.Title = "Ralvinex PathFinder Version " + versionNumber;

			// Attach the handler that will call Loaded of the ViewModel
			Loaded += (s, e) =>
			{
				// Runs once the window has loaded rather than from the constructor.
				vm.Loaded();
			};

		}

		public void ExecuteRefresh(object sender, ExecutedRoutedEventArgs e)
		{
			DevicesModel.Inst.Search();
		}
	}
}
