using System;
using Ralvinex.Tracer;

namespace PathFinder3.Models
{
    /// <summary>
    /// Application-wide state: the confirmation prompt, the access flags, the selected task tab and
    /// the trace counters of the status bar.
    /// </summary>
    public class ApplicationModel : ModelBase
    {
        // Singleton
        public static ApplicationModel Inst = new ApplicationModel();

        private string confirmationContext;
        private string confirmationMessage;
        private bool confirming;
        private bool multiples;
        private bool factoryAccess;
        private bool nautilusAccess;
        private int selectedTabIndex;
        private int errorCount;
        private int warningCount;
        private int infoCount;

        public ApplicationModel()
        {
            // Counts every trace record by its severity, the sixth '$' field.
            TraceX.AddMessage += CountTrace;
        }

        public string ConfirmationContext
        {
            get { return confirmationContext; }
            set { confirmationContext = value; NotifyPropertyChanged("ConfirmationContext"); }
        }

        public string ConfirmationMessage
        {
            get { return confirmationMessage; }
            set { confirmationMessage = value; NotifyPropertyChanged("ConfirmationMessage"); }
        }

        public bool Confirming
        {
            get { return confirming; }
            set { confirming = value; NotifyPropertyChanged("Confirming"); }
        }

        /// <summary>
        /// Whether the tasks act on the checked devices rather than the selected one.
        /// </summary>
        public bool Multiples
        {
            get { return multiples; }
            set { multiples = value; NotifyPropertyChanged("Multiples"); }
        }

        public bool FactoryAccess
        {
            get { return factoryAccess; }
            set { factoryAccess = value; NotifyPropertyChanged("FactoryAccess"); }
        }

        public bool NautilusAccess
        {
            get { return nautilusAccess; }
            set { nautilusAccess = value; NotifyPropertyChanged("NautilusAccess"); }
        }

        /// <summary>
        /// The task tab shown: 0 device info, 1 network, 2 INI, 3 factory, 4 update, 5 Nautilus.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set { selectedTabIndex = value; NotifyPropertyChanged("SelectedTabIndex"); }
        }

        public int ErrorCount
        {
            get { return errorCount; }
            set { errorCount = value; NotifyPropertyChanged("ErrorCount"); }
        }

        public int WarningCount
        {
            get { return warningCount; }
            set { warningCount = value; NotifyPropertyChanged("WarningCount"); }
        }

        public int InfoCount
        {
            get { return infoCount; }
            set { infoCount = value; NotifyPropertyChanged("InfoCount"); }
        }

        /// <summary>
        /// Shows the prompt; the answer is raised as "ConfirmOK" or "ConfirmCancel", and each
        /// listener acts only on its own context.
        /// </summary>
        public void AskConfirmation(string context, string message)
        {
            ConfirmationContext = context;
            ConfirmationMessage = message;
            Confirming = true;
        }

        public void ConfirmOk()
        {
            Confirming = false;
            NotifyPropertyChanged("ConfirmOK");
        }

        public void ConfirmCancel()
        {
            Confirming = false;
            NotifyPropertyChanged("ConfirmCancel");
        }

        public void ResetTraceCounters()
        {
            ErrorCount = 0;
            WarningCount = 0;
            InfoCount = 0;
        }

        private void CountTrace(string record, int bitmap)
        {
            string[] fields = record.Split('$');
            int severity;
            if (fields.Length < 7 || !int.TryParse(fields[6], out severity))
                return;
            if (severity == TraceX.FLAG_ERROR)
                ErrorCount++;
            else if (severity == TraceX.FLAG_WARNING)
                WarningCount++;
            else if (severity == 1)
                InfoCount++;
        }
    }
}
