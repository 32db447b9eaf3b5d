/*
 * Lists report files from a folder as ScriptLogData entries, newest first, and shows the lines of
 * the selected report as LineItem rows with icons. Selecting a log reads its file. Selecting a
 * failure line parses it as XML, stores its scriptFile and lineNumber in ScriptFileName and
 * LineNumber, and then raises "ScriptLineSelected" for the hosting view. Toggling ServerLogs or
 * deleting a file runs Update again. Handlers catch exceptions and return false through TraceX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ralvinex.Tracer;
using System.IO;
using Treadmill.Utilities;
using Treadmill.ViewModels;
using System.Xml.Linq;
using ICSharpCode.AvalonEdit;
using Treadmill.Models;
using System.Reflection;


namespace Treadmill.Views
{
    class ScriptLogsViewModel : ViewModelBase
    {
        /// <summary>
        /// Reports are read from the ScriptLogsDirectory setting, this folder when none is set; if
        /// it is missing, Update leaves the list as it was and still returns true.
        /// </summary>
        const string REPORT_DIRECTORY = @"C:\Ralvinex\Opossum\Treadmill\Reports";

        public ICommand LogLineDoubleClickCommand { get; set; }
        public ICommand DeleteFileCommand { get; set; }
        public ICommand LogSourceCommand { get; set; }

        List<ScriptLogData> logs;
        /// <summary>
        /// Update assigns a whole new list rather than editing this one, so the setter's
        /// notification is what refreshes the binding.
        /// </summary>
        public List<ScriptLogData> Logs
        {
            get { return logs; }
            set { logs = value; NotifyPropertyChanged("Logs"); }
        }

        ScriptLogData selectedLog;
        /// <summary>
        /// Assigning a log loads its lines at once. A null selection fails the checks in
        /// HandleSelectedLog, which returns false and leaves LogLines as it was.
        /// </summary>
        public ScriptLogData SelectedLog
        {
            get { return selectedLog; }
            set
            {
                selectedLog = value;
                NotifyPropertyChanged("SelectedLog");
                HandleSelectedLog();
            }
        }

        List<LineItem> logLines;
        public List<LineItem> LogLines
        {
            get { return logLines; }
            set { logLines = value; NotifyPropertyChanged("LogLines"); }
        }

        LineItem selectedLogLine;
        /// <summary>
        /// Assigning a line parses it in HandleSelectedLogLine, which may raise
        /// "ScriptLineSelected".
        /// </summary>
        public LineItem SelectedLogLine
        {
            get { return selectedLogLine; }
            set
            {
                selectedLogLine = value;
                NotifyPropertyChanged("SelectedLogLine");
                HandleSelectedLogLine();
            }
        }

        bool serverLogs = false;
        /// <summary>
        /// LogSourceCommand flips this flag. Every assignment runs Update, even when the value is
        /// unchanged.
        /// </summary>
        public bool ServerLogs
        {
            get { return serverLogs; }
            set
            {
                serverLogs = value;
                NotifyPropertyChanged("ServerLogs");
                Update();
            }
        }

        private System.Windows.Media.Imaging.BitmapImage AcceptIcon;
        private System.Windows.Media.Imaging.BitmapImage ErrorIcon;

        /// <summary>
        /// These hold the last failure line parsed by HandleSelectedLogLine, and listeners read
        /// them when "ScriptLineSelected" is raised.
        /// </summary>
        public string ScriptFileName { get; set; }
        public int LineNumber { get; set; }

        public ScriptLogsViewModel()
        {
            // All three commands ignore their parameter and can always execute.
            LogLineDoubleClickCommand = new DelegateCommand(x => HandleLogLineDoubleClick(), p => true);
            DeleteFileCommand = new DelegateCommand(x => HandleDeleteFile(), p => true);
            LogSourceCommand = new DelegateCommand(x => ServerLogs = !ServerLogs, p => true);
            // Update does not use the icons, so it can run before they are built. Only
            // HandleSelectedLog reads them.
            Update();

            // String.Format has no placeholders here, so the pack URI passes through unchanged. It
            // names an embedded image in the executing assembly.
            AcceptIcon = new System.Windows.Media.Imaging.BitmapImage(new
            Uri(String.Format("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/accept.png")));
            
            ErrorIcon = new System.Windows.Media.Imaging.BitmapImage(new
            Uri(String.Format("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/cancel.png")));
        }

        public bool Update()
        {
            try
            {
                string directory = SettingsModel.Inst.GetString("ScriptLogsDirectory", REPORT_DIRECTORY);
                if (!Directory.Exists(directory))
                    return true;

                // Every file in the folder becomes an entry, whatever its extension. A name that
                // fails to parse still yields an entry with default values.
                string[] filenames = Directory.GetFiles(directory);
                Exceptions.ThrowOnNull(filenames, "failed to get log files");

                List<ScriptLogData> logs = new List<ScriptLogData>();
                foreach (string filename in filenames)
                {
                    ScriptLogData log = new ScriptLogData(filename);
                    logs.Add(log);
                }

                // Sort uses ScriptLogData.CompareTo, which orders entries newest first.
                logs.Sort();
                Logs = logs;
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to : " + e.Message); }
        }

        private bool HandleDeleteFile()
        {
            try
            {
                // Having no selection, or a file that is already gone, counts as success.
                if (SelectedLog == null)
                    return true;

                if (!File.Exists(SelectedLog.FileName))
                    return true;

                File.Delete(SelectedLog.FileName);
                // The list is rebuilt from disk so the deleted entry drops out of it.
                Exceptions.ErrorOnFalse(Update(), "failed to update list");
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to HandleDeleteFile: " + e.Message); }
        }

        private bool HandleSelectedLog()
        {
            try
            {
                // A failed check jumps to the catch block, so the method returns false and
                // LogLines keeps its old contents.
                Exceptions.ThrowOnNull(SelectedLog, "no selected log");
                Exceptions.ThrowOnEmptyString(SelectedLog.FileName, "no selected log FileName");
                Exceptions.ThrowOnFalse(File.Exists(SelectedLog.FileName), "selected log file not found: " + SelectedLog.FileName);
                string[] lines = File.ReadAllLines(SelectedLog.FileName);
                Exceptions.ThrowOnNull(lines, "failed to read log lines");

                List<LineItem> items = new List<LineItem>();
                // Only non-empty lines are counted. File lines "a", "", "b" therefore become items
                // 1 and 2, not 1 and 3.
                int lineNumber = 1;
                foreach (string line in lines)
                {
                    if (string.IsNullOrEmpty(line)) continue;

                    System.Windows.Media.ImageSource icon = null;

                    // A trimmed line starting with "<failure" gets the error icon. A line not
                    // starting with "<" gets the accept icon. Any other tag, such as "<run>", gets
                    // no icon.
                    if (line.Trim().StartsWith("<failure"))
                        icon = ErrorIcon;

                    if (!line.Trim().StartsWith("<"))
                        icon = AcceptIcon;

                    items.Add(new LineItem() { Icon = icon, Text = line, LineNumber = lineNumber++ });
                }
                LogLines = items;
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to HandleSelectedLog: " + e.Message); }
        }

        private bool HandleSelectedLogLine()
        {
            try
            {
                if (SelectedLogLine == null)
                    return true;

                string line = SelectedLogLine.Text;
                if (string.IsNullOrEmpty(line))
                    return true;

                // Lines without "<failure" return false without a trace, while the other early
                // exits return true.
                if (!line.Contains("<failure")) return false;
                
                // A lone opening tag is turned into a self-closing one for XElement.Parse:
                // <failure a="1"> becomes <failure a="1"/>. Every ">" in the line is replaced.
                if (!line.Trim().EndsWith("/>"))
                    line = line.Replace(">", "/>");

                XElement xl = XElement.Parse(line);

                // Contains can match "<failure" anywhere in the line. The element name check makes
                // sure the root element itself is failure.
                if (xl.Name != "failure")
                    return true;

                // Both properties are overwritten before validation, so a line without usable
                // values still replaces the previous ones.
                ScriptFileName = xl.GetAttribute("scriptFile");
                LineNumber = xl.GetAttributeInt("lineNumber");

                if (String.IsNullOrEmpty(ScriptFileName) || LineNumber <= 0)
                    return true;

                // "ScriptLineSelected" is not a property here. Raising it signals ScriptsView,
                // which calls LoadScript with ScriptFileName and LineNumber.
                NotifyPropertyChanged("ScriptLineSelected");
                return true;

            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to HandleSelectedLogLine: " + e.Message); }
        }

        private bool HandleLogLineDoubleClick()
        {
            try
            {
                if (SelectedLogLine == null || String.IsNullOrEmpty(SelectedLogLine.Text))
                    return true;

                // Only lines not starting with "<" are passed on, which are the ones shown with
                // the accept icon.
                if (SelectedLogLine.Text.Trim().StartsWith("<"))
                    return true;

                OpenVisualStudio(SelectedLogLine.Text);
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to HandleLogLineDoubleClick: " + e.Message); }
        }

        public void OpenVisualStudio(string sSrc)
        {
           
        }

       
    }

    /// <summary>
    /// Each instance builds its own pair of icon images.
    /// </summary>
    public class ScriptLogData : IComparable<ScriptLogData>
    {
        public string Name { get; set; }
        public DateTime Time { get; set; }
        public int Failures { get; set; }
        public string FileName { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }

        public ScriptLogData() { }

        System.Windows.Media.Imaging.BitmapImage AcceptIcon = new
            System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/accept.png"));

        System.Windows.Media.Imaging.BitmapImage ErrorIcon = new
            System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/cancel.png"));

        /// <summary>
        /// Name shows the short date, the short time and the failure count in parentheses. If
        /// parsing fails, it shows the default DateTime and 0.
        /// </summary>
        public ScriptLogData(string fileName)
        {
            this.FileName = fileName;
            ParseFileName(fileName);
            Name = string.Format("{0} {1} ({2})", Time.ToShortDateString(), Time.ToShortTimeString(), Failures);
        }

        /// <summary>
        /// The name is split on underscores. Parts 1 to 5 are year, month, day, hour and minute,
        /// and part 6 is the failure count. Part 0 and any parts after 6 are ignored. For example,
        /// a sixth part of "3" gives Failures 3 and the error icon.
        /// </summary>
        private bool ParseFileName(string fileName)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(fileName, "no fileName");

                fileName = Path.GetFileNameWithoutExtension(fileName);
                string[] ss = fileName.Split('_');

                // With fewer than seven parts, a non-numeric part or an invalid date, the catch
                // block returns false. Time, Failures and Icon then keep whatever they held, which
                // on a fresh instance is the default time, 0 and null.
                Exceptions.ThrowOnFalse(ss.Length >= 7, "fileName format error");
                int[] digits = new int[6];
                for (int i = 0; i < 6; i++)
                {
                    digits[i] = int.Parse(ss[i + 1]);

                }
                // Seconds are always zero, because the name carries none.
                Time = new DateTime(digits[0], digits[1], digits[2], digits[3], digits[4], 0);
                Failures = digits[5];

                Icon = Failures == 0 ? AcceptIcon : ErrorIcon;
                return true;
            }
            catch (Exception e) { return TraceX.ReturnFalse("Failed to ParseFileName: " + e.Message); }
        }

        public int CompareTo(ScriptLogData other)
        {
            // Negating the comparison reverses the order, so List.Sort puts later times first.
            return -Time.CompareTo(other.Time);
        }
    }

    /// <summary>
    /// LineNumber counts position among non-empty lines of the file, not the raw file line.
    /// </summary>
    public class LineItem
    {
        public int LineNumber { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }
        public string Text { get; set; }

    }
}
