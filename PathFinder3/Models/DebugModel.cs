/*
 * Runs a repeated debug script on a BackgroundWorker, performing one action per iteration against
 * DevicesModel.Inst. The action depends on ApplicationModel.Inst.SelectedTabIndex, which is read
 * on every iteration. Index 1 pushes network settings, and index 3 clones the current factory
 * data, uses reflection to increment the fields named in FactoryAllowedFields and pushes the
 * clone. Any other index only advances CurrentIteration. FactoryStart checks its preconditions and
 * starts the worker, while FactoryStop asks for cancellation, which is checked before each
 * iteration and again inside each action. FactoryStart raises Scripting, and the worker's
 * completion clears it.
 */
using PathFinderSDK.Data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ralvinex.Tracer;
using PathFinder3.Utils;

namespace PathFinder3.Models
{
    /// <summary>
    /// Debug UI Model
    /// </summary>
    class DebugModel : ModelBase
    {
        // Singleton
        public static DebugModel Inst = new DebugModel();

        #region Fields

        private BackgroundWorker worker;
        /// <summary>
        /// Defaults to 10 runs and is read again on every loop pass, so changing it during a run
        /// moves the point where the loop stops.
        /// </summary>
        private int iterations = 10;
        private int currentIteration;
        /// <summary>
        /// Plain names are matched against FactoryData properties. A name such as "Head0_X" targets
        /// property X of Heads[0].
        /// </summary>
        private string[] factoryAllowedFields;
        private bool scripting;

        #endregion

        #region Properties

        /// <summary>
        /// Iterations to run
        /// </summary>
        public int Iterations
        {
            get { return iterations; }
            set
            {
                iterations = value;
                NotifyPropertyChanged("Iterations");
            }
        }

        /// <summary>
        /// Current running iteration
        /// </summary>
        public int CurrentIteration
        {
            get { return currentIteration; }
            set
            {
                currentIteration = value;
                NotifyPropertyChanged("CurrentIteration");
            }
        }

        /// <summary>
        /// Property of the factory object to change
        /// </summary>
        public string[] FactoryAllowedFields
        {
            get { return factoryAllowedFields; }
            set
            {
                factoryAllowedFields = value;
                NotifyPropertyChanged("FactoryAllowedFields");
            }
        }

        /// <summary>
        /// Busy scripting
        /// </summary>
        public bool Scripting
        {
            get { return scripting; }
            set
            {
                scripting = value;
                NotifyPropertyChanged("Scripting");
            }
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public DebugModel()
        {
            worker = new BackgroundWorker();
            // Cancellation support is required for FactoryStop's CancelAsync call to succeed.
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            worker.DoWork += FactoryWorker_DoWork;
            worker.ProgressChanged += FactoryWorker_ProgressChanged;
            worker.RunWorkerCompleted += FactoryWorker_RunWorkerCompleted;
        }

        #endregion

        #region Private Methods

        // Worker for factory settings
        private void FactoryWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork returns, whether it finished, was cancelled or threw.
            Scripting = false;
        }

        // Factory worker progress
        private void FactoryWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        // Factory Worker
        private void FactoryWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            for (var i = 0; i < Iterations; i++)
            {
                if (worker.CancellationPending)
                {
                    return;
                }

                // Read on every pass, so switching tabs during a run changes the action partway
                // through.
                switch (ApplicationModel.Inst.SelectedTabIndex)
                {
                    // Network
                    case 1:
                        NetworkDo(i);
                        break;

                    // Dump
                    case 3:
                        FactoryDo(i);
                        break;
                }
                // Zero-based, so a run of 10 iterations ends with CurrentIteration at 9. It is set
                // even when the action failed or did nothing. The setter is called on the worker
                // thread.
                CurrentIteration = i;
            }
        }

        /// <summary>
        /// Do a single iteration (factory assume selected)
        /// </summary>
        private bool FactoryDo(int iteration)
        {
            try
            {
                // Checked again here because the loop's own check may pass just before Stop is
                // requested.
                if (worker.CancellationPending)
                {
                    return true;
                }

                // Wait for searching to end
                while (DevicesModel.Inst.Searching)
                {
                    // Polls every 100 ms with no time limit until the device search ends, and
                    // cancellation is not checked during this wait.
                    Thread.Sleep(100);
                }

                // Validate
                Exceptions.ThrowOnNull(DevicesModel.Inst.Config, "no config data");

                // Get current factory data
                FactoryData cloned = DevicesModel.Inst.Config.Factory.Clone();

                // Increment the settings
                Exceptions.ThrowOnFalse(IncrementFields(cloned), "failed to increment fields");

                // Update to the network
                DevicesModel.Inst.UpdateFactorySettings(cloned, true, FactoryAllowedFields).Wait();

                // The factory update task is waited on above, so each iteration finishes its push
                // before the next one starts.
                return true;
            }
            catch (Exception ex)
            {
                // A failure is only traced. FactoryWorker_DoWork ignores the result and goes on to
                // the next iteration.
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        // Prepare the next factory range
        private bool IncrementFields(FactoryData cloned)
        {
            try
            {
                Exceptions.ThrowOnNull(cloned, "failed to clone factory data");
                // Top-level FactoryData properties are incremented first, and then each head's
                // properties below.
                Exceptions.ThrowOnFalse(IncrementProperties(cloned, FactoryAllowedFields), "failed to update properties");

                // Get per-head fields
                for (var i = 0; i < cloned.HeadNumber; i++)
                {
                    // For example, with i = 1 the prefix is "Head1_", so "Head1_Gain" becomes
                    // "Gain" for Heads[1]. "Head10_Gain" does not match, because its character
                    // after "Head1" is "0". If Heads has fewer entries than HeadNumber, the index
                    // throws and the method returns false.
                    var prefix = "Head" + i + "_";

                    // Get the fields
                    var fields = FactoryAllowedFields.Where(x => x.StartsWith(prefix)).Select(x => x.Replace(prefix, string.Empty)).ToArray();

                    // Do all per head
                    Exceptions.ThrowOnFalse(IncrementProperties(cloned.Heads[i], fields), "failed to update properties");
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        // Increment the allowed properties of the data
        private bool IncrementProperties(object data, string[] allowed)
        {
            try
            {
                // Goes through every public property and changes only those whose exact name
                // appears in the allowed list.
                var properties = data.GetType().GetProperties();
                foreach (var property in properties)
                {
                    if (allowed.Contains(property.Name))
                    {
                        var val = property.GetValue(data);
                        // An int property is raised by one, for example 7 becomes 8.
                        if (property.PropertyType == typeof(int))
                        {
                            val = ((int)val) + 1;
                        }

                        // Properties of other types are read and written back unchanged.
                        if (property.PropertyType == typeof(string))
                        {
                            int number;
                            // Every "F0" is removed before parsing. An unparsable rest gives 0.
                            // E.g. "F05" gives "F06", "F09" gives "F010", and "X" or null gives "F01".
                            int.TryParse((val as string ?? string.Empty).Replace("F0", string.Empty), out number);
                            val = "F0" + (number + 1);
                        }

                        // A matching property without a setter throws here, and the whole
                        // increment then reports failure.
                        property.SetValue(data, val);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to UpdateProperties: " + ex.Message);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start script
        /// </summary>
        public bool FactoryStart()
        {
            try
            {
                // Busy
                if (worker.IsBusy)
                {
                    // Unlike the config model's Start, a busy worker is reported as a warning and
                    // returns false.
                    TraceX.TraceWarning("worker is busy");
                    return false;
                }

                // Validate dump chosen
                if (ApplicationModel.Inst.SelectedTabIndex == 3)
                {
                    // Update
                    ApplicationModel.Inst.NotifyPropertyChanged("DumpAllowedFields");
                    // On the dump tab, the DumpAllowedFields notification is raised first. A null
                    // or empty field list then ends the call without a run but still returns true.
                    if (FactoryAllowedFields == null || FactoryAllowedFields.Length == 0)
                    {
                        return true;
                    }
                }

                // No iterations
                if (Iterations <= 0)
                {
                    // Zero or a negative count starts nothing and still counts as success.
                    return true;
                }

                // The field is written directly, with no notification, so the UI keeps showing the
                // previous value until the first iteration sets CurrentIteration.
                currentIteration = 0;
                // Set before the worker starts. FactoryWorker_RunWorkerCompleted clears it.
                Scripting = true;
                worker.RunWorkerAsync();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to FactoryStart: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancel any factory script
        /// </summary>
        public bool FactoryStop()
        {
            try
            {
                // Not running
                if (!worker.IsBusy)
                {
                    return true;
                }

                // The loop stops at its next check, so any action already in progress runs to its
                // end first.
                worker.CancelAsync();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        #endregion

        #region Network Methods

        private bool InitializeNetwork()
        {
            try
            {
                return true;
            }

            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        /// <summary>
        /// Perform a network loop
        /// </summary>
        private bool NetworkDo(int index)
        {
            try
            {
                // Same cancellation and search-wait sequence as FactoryDo.
                if (worker.CancellationPending)
                {
                    return true;
                }

                // Wait for searching to end
                while (DevicesModel.Inst.Searching)
                {
                    Thread.Sleep(100);
                }

                // Validate
                Exceptions.ThrowOnNull(DevicesModel.Inst.Config, "no config data");

                // Update to the network
                DevicesModel.Inst.UpdateNetworks(null).Wait();

                // The Wait above blocks the worker until the network update task completes.
                return true;
            }
            catch (Exception ex)
            {
                // The failure is traced, and the loop goes on to its next iteration.
                return TraceX.ReturnFalse("Failed to NetworkDo: " + ex.Message);
            }
        }

        #endregion
    }
}
