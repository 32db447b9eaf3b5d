/*
 * Counts errors and warnings from every tracer message. The constructor points TraceX at a log
 * file when none is set and subscribes OnTrace, which parses each record into a TraceItem. Errors
 * also set LastError and are passed to ScriptsModel.Inst. ResetErrors sets both counts to zero and
 * clears LastError.
 */
using Ralvinex.Tracer;
using Treadmill.Data;
using Treadmill.Utilities;

namespace Treadmill.Models
{
    /// <summary>
    /// Counts the tracer's errors and warnings; the errors traced while a script runs join its
    /// current test case.
    /// </summary>
    public class LoggerModel : ModelBase
    {
        public static LoggerModel Inst = new LoggerModel();

        private int errorCount;
        private int warningCount;
        private string lastError;

        public LoggerModel()
        {
            // the traces go to a file that the script window can show
            if (TraceX.TraceFile == null)
                TraceX.TraceFile = Utils.ScriptLogFile;
            TraceX.AddMessage += OnTrace;
        }

        public int ErrorCount
        {
            get { return errorCount; }
            set { errorCount = value; NotifyPropertyChanged(nameof(ErrorCount)); }
        }

        public int WarningCount
        {
            get { return warningCount; }
            set { warningCount = value; NotifyPropertyChanged(nameof(WarningCount)); }
        }

        public string LastError
        {
            get { return lastError; }
            set { lastError = value; NotifyPropertyChanged(nameof(LastError)); }
        }

        /// <summary>
        /// Clears both counts and the last error; each setter raises its own change.
        /// </summary>
        public void ResetErrors()
        {
            ErrorCount = 0;
            WarningCount = 0;
            LastError = null;
        }

        private void OnTrace(string record, int bitmap)
        {
            var item = new TraceItem(record);
            // Severity must equal the flag exactly, so records of any other severity, including an
            // unparsed 0, change nothing.
            if (item.Severity == TraceX.FLAG_ERROR)
            {
                ErrorCount++;
                LastError = item.Text;
                // Only errors reach the script's record; warnings are just counted.
                ScriptsModel.Inst.AddTraceItem(item);
            }
            else if (item.Severity == TraceX.FLAG_WARNING)
            {
                WarningCount++;
            }
        }
    }
}
