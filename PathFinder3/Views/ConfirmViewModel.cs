/*
 * Routes the confirm dialog's button commands to ApplicationModel.Inst, where the string parameter
 * "ConfirmOk" or "ConfirmCancel" selects the call.
 */
using PathFinder3.Models;
using PathFinder3.Utils;
using System;
using System.Windows.Input;
using Ralvinex.Tracer;

namespace PathFinder3.Views
{
	class ConfirmViewModel : ViewModelBase
	{
		public ICommand Command { get; set; }
		public ApplicationModel Model { get; set; }

		public ConfirmViewModel()
		{
			Command = new DelegateCommand
			(
					x => HandleCommand(x as string),
					x => true
			);

			Model = ApplicationModel.Inst;
		}

		/// <summary>
		/// A null or unknown argument falls through the switch and still returns true, while an
		/// exception is traced and gives false.
		/// </summary>
		private bool HandleCommand(string arg)
		{
			try
			{
				switch (arg)
				{
					case "ConfirmOk":
						ApplicationModel.Inst.ConfirmOk();
						break;
					case "ConfirmCancel":
						ApplicationModel.Inst.ConfirmCancel();
						break;
				}

				return true;
			}
			catch (Exception ex)
			{
				return Ralvinex.Tracer.TraceX.ReturnFalse("Failed to HandleCommand: " + ex.Message);
			}
		}

	}

}
