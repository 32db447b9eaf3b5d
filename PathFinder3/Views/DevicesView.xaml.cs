/*
 * Code-behind for the device grid that keeps the user's chosen sort across list updates.
 * DataGrid_Sorting records the clicked column's index and the next direction, and when
 * DevicesModel.Inst reports "Filtered", SortDataGrid reapplies that sort. Enter in the add-IP box
 * runs the view model's "AddOk" command, and a double click on the grid is passed to the view
 * model.
 */
using PathFinder3.Models;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PathFinder3.Views
{
	/// <summary>
	///Logica di interazione per DevicesView.xaml
	/// </summary>
	public partial class DevicesView : UserControl
	{
		private const int IP_COLUMN = 4;
		/// <summary>
		/// Defaults to Ascending, so before any header click the grid reapplies an ascending sort
		/// on the IP column.
		/// </summary>
		private ListSortDirection sortDirection;
		private DevicesViewModel vm = new DevicesViewModel();

		/// <summary>
		/// Starts on the IP column; DataGrid_Sorting replaces it with the clicked column's index in
		/// Columns.
		/// </summary>
		private int sortColumn = IP_COLUMN;

		public DevicesView()
		{

			DataContext = vm;

			InitializeComponent();

			DevicesModel.Inst.PropertyChanged += Inst_PropertyChanged;
		}

		private void Inst_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Filtered")
			{
				SortDataGrid(sortColumn, sortDirection);
			}
		}

		private void AddIp_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				vm.Command.Execute("AddOk");
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}

		private void checks_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			vm.HandleDeviceDoubleClick();
		}

		/// <summary>
		/// Sorting is rebuilt from scratch with one SortDescription on the column's SortMemberPath,
		/// and the arrow is cleared from every header except this one. An out-of-range index throws
		/// at Columns before anything is cleared, so the error is traced and the grid keeps its
		/// order.
		/// </summary>
		public void SortDataGrid(int columnIndex = 0, ListSortDirection sortDirection = ListSortDirection.Ascending)
		{
			try
			{
				var column = devicesGrid.Columns[columnIndex];

				// Clear current sort descriptions
				devicesGrid.Items.SortDescriptions.Clear();

				// Add the new sort description
				devicesGrid.Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, sortDirection));

				// Apply sort
				foreach (var col in devicesGrid.Columns)
				{
					col.SortDirection = null;
				}
				column.SortDirection = sortDirection;

				// Refresh
				devicesGrid.Items.Refresh();
			}
			catch (Exception ex)
			{
				Ralvinex.Tracer.TraceX.TraceError("failed to sort: " + ex.Message);
			}
		}

		/// <summary>
		/// Direction cycles from null to Ascending, from Ascending to Descending, and from
		/// Descending back to Ascending; e.Handled stays false, so the grid's own sort also runs.
		/// </summary>
		private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			sortColumn = devicesGrid.Columns.IndexOf(e.Column);

			// Toggle the sort direction
			if (e.Column.SortDirection == null)
			{
				sortDirection = ListSortDirection.Ascending;
			}
			else if (e.Column.SortDirection == ListSortDirection.Ascending)
			{
				sortDirection = ListSortDirection.Descending;
			}
			else
			{
				sortDirection = ListSortDirection.Ascending;
			}
		}


	}
}
