/*
 * View model exposing the DevicesModel singleton as Model for binding, with a command whose
 * handler takes any string argument and returns true without acting on it.
 */
using PathFinder3.Models;
using PathFinder3.Utils;
using System;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Ralvinex.Tracer;

namespace PathFinder3.Views
{
    internal class DetailsViewModel : ViewModelBase
    {
		/// <summary>
		/// CanExecute always returns true, so bound controls stay enabled.
		/// </summary>
		public ICommand Command { get; set; }
		#region props
		public PathFinder3.Models.DevicesModel Model { get; set; }

		#endregion

		#region constructor and command handling

		public DetailsViewModel()
		{
			//Init the command
			Command = new DelegateCommand
			(
					x => HandleCommand(x as string),

					x => true
			);

			Model = PathFinder3.Models.DevicesModel.Inst;
		}

		private bool HandleCommand(string arg)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
			{
				return Ralvinex.Tracer.TraceX.ReturnFalse("Failed to : " + ex.Message);
			}
		}
		#endregion

	}

}
