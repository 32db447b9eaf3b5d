/*
 * Handles debug-panel commands, where a string parameter picks one action: start or stop
 * DebugModel's factory, write or restore mock files through DevicesModel, or reset trace counters.
 * The DebugModel and DevicesModel singletons are exposed for binding. Each handler traces its
 * exception and returns false instead of throwing.
 */
using PathFinder3.Models;
using PathFinder3.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralvinex.Tracer;

namespace PathFinder3.Views
{
	class DebugViewModel : ViewModelBase
    {

        public ICommand Command { get; set; } 
        public DebugModel Model { get; set; }
		public DevicesModel DevicesModel { get; set; }
        public DebugViewModel()
        {

			this.Model = DebugModel.Inst;

			DevicesModel = DevicesModel.Inst;

			this.Command = new DelegateCommand
			(
					x => HandleCommand(x as string),
					x => true
			);
		}

		/// <summary>
		/// An argument matching no case, including the null that a non-string parameter becomes,
		/// does nothing and returns true.
		/// </summary>
		private bool HandleCommand(string arg)
		{
			try
			{
				switch (arg)
				{
					case "Start":
						Model.FactoryStart();
						break;

					case "Stop":
						Model.FactoryStop();
						break;

					case "GenerateFiles":
						HandleGenerateFiles();
						break;

					case "RestoreFiles":
						HandleRestoreFiles();
						break;
					case "ResetTraceCounters":
						PathFinder3.Models.ApplicationModel.Inst.ResetTraceCounters();
						break;

					case "RestartApplication":
						break;
				}

				return true;
			}
			catch (Exception ex)
			{
				return Ralvinex.Tracer.TraceX.ReturnFalse("Failed to : " + ex.Message);
			}
		}
		/// <summary>
		/// Files are restored first, then trace counters, access flags, updater progress and
		/// configurations are reset, and "Reset" is raised last so listeners read the
		/// already-cleared state.
		/// </summary>
		private bool HandleRestoreFiles()
		{
			try
			{
				DevicesModel.Inst.RestoreFiles();
				PathFinder3.Models.ApplicationModel.Inst.ResetTraceCounters();
				Models.ApplicationModel.Inst.Multiples = true;
				Models.ApplicationModel.Inst.FactoryAccess = false;
				Models.ApplicationModel.Inst.NautilusAccess = false;
				Models.UpdaterModel.Inst.ProgressPercentage = 0;
				Models.UpdaterModel.Inst.ProgressText = string.Empty;
				Models.DevicesModel.Inst.Configurations = null;
				ApplicationModel.Inst.NotifyPropertyChanged("Reset");

				return true;
			}
			catch (Exception ex)
			{
				return Ralvinex.Tracer.TraceX.ReturnFalse("Failed to HandleRestoreFiles: " + ex.Message);
			}
		}

		private bool HandleGenerateFiles()
		{
			try
			{
				// Files are written only after the user answers Yes, and No still returns true
				// without writing anything.
				if (MessageBox.Show("Generate mock files from current view ?", "PathFinder3", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					DevicesModel.Inst.SaveToFiles();
				}

				return true;
			}
			catch (Exception ex)
			{
				return Ralvinex.Tracer.TraceX.ReturnFalse("Failed to HandleGenerateFiles: " + ex.Message);
			}
		}
	}
}
