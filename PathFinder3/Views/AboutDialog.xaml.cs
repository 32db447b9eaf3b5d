/*
 * Shows the executing assembly's version in the about window, and opens the vendor web page
 * through the shell when its link is clicked.
 */
using PathFinder3.Models;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Ralvinex.Tracer;

namespace PathFinder3.Views
{
	/// <summary>
	///Logica di interazione per AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog : Window
	{
		public AboutDialog()
		{
			InitializeComponent();
			string versionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			versionText.Text = versionNumber;
		}

		private void Ralvinex_Click(object sender, RoutedEventArgs e)
		{
			LaunchIExplorer(@"www.ralvinex.com");
		}

		private bool LaunchIExplorer(string IpAddress)
		{
			try
			{
				Process myProcess = new Process();
				myProcess.StartInfo.UseShellExecute = true;
				// The caller passes a bare host, so the scheme is prepended; with UseShellExecute
				// the system's default URL handler opens the address, and a failure is traced and
				// gives false.
				myProcess.StartInfo.FileName = "http://" + IpAddress;
				myProcess.Start();

				return true;
			}
			catch (Exception ex)
			{
				return Ralvinex.Tracer.TraceX.ReturnFalse("Failed to LaunchIExplorer : " + ex.Message);
			}

		}
	}
}
