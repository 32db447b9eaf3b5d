/*
 * Backs a WPF script editor built on an AvalonEdit TextEditor: it loads, saves and runs scripts
 * through the shared ScriptsModel.Inst and mirrors that model's state into bindable properties.
 * The constructor builds the commands and the grouped command list and subscribes to model and
 * logger change events. Initialize must be called once Editor is assigned, because it hooks
 * completion, drag and drop and both timers onto the editor. Typing "." or "(" opens a completion
 * window chosen by the word before the caret, and entries from the command list can be
 * double-clicked or dragged in as script lines. During a run, a one-minute timer records memory
 * samples that can be copied to the clipboard together with the script text, and most methods
 * catch their own exceptions, trace them and return false or null instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ralvinex.Tracer;
using Treadmill.Models;
using Treadmill.Utilities;
using Microsoft.Win32;
using System.Windows.Data;
using System.Collections.Generic;
using Treadmill.Data;
using System.CodeDom.Compiler;
using System.Diagnostics;

using AvalonEdit = ICSharpCode.AvalonEdit;
using Document = ICSharpCode.AvalonEdit.Document;
using AvalonEditCompletion = ICSharpCode.AvalonEdit.CodeCompletion;
using AvalonEditUtils = ICSharpCode.AvalonEdit.Utils;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows.Controls;
using Treadmill.ViewModels;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Document;

namespace Treadmill.Views
{
    partial class ScriptsViewModel : ViewModelBase, IDragSource
    {
        #region FIELDS
        /// <summary>
        /// Holds the open completion popup; TextArea_TextEntered creates it and its Closed handler
        /// sets the field back to null.
        /// </summary>
        private CompletionWindow completionWindow;
        private string windowTitle = "Script editor";
        private string showLineNumbers;
        /// <summary>
        /// Starts false, becomes true on any typed text and returns to false after a load or a
        /// successful save; it drives the asterisk in the window title.
        /// </summary>
        private bool scriptModified = false;
        /// <summary>
        /// The last compiler error list copied from the model; a null or empty list leaves the
        /// selected tab as it is.
        /// </summary>
        private List<System.CodeDom.Compiler.CompilerError> compilationErrors;
        private System.CodeDom.Compiler.CompilerError selectedCompilationError;
        /// <summary>
        /// The iteration counters are filled together from one model notification, so count, total
        /// and text stay in step.
        /// </summary>
        private int currentIteration;
        private int totalIterations;
        private string iterationText;
        /// <summary>
        /// Collapsed until the model reports a total number of iterations above zero.
        /// </summary>
        private Visibility iterationsVisibility = Visibility.Collapsed;
        private string elapsedTime;
        private double progressValue;
        private double suiteProgress;
        private string scriptState;
        private string progressText;
        private double sleepPercentage;
        private string executingScriptFile;
        private int selectedTabIndex;
        private int memoryUsage;
        /// <summary>
        /// The private working set in megabytes, capped at 1000 by the five-second status timer in
        /// Initialize.
        /// </summary>
        private int memoryUsageLimited;
        private int managedMemory;
        /// <summary>
        /// Gainsboro when idle; HandleScriptState switches it to AntiqueWhite while the model state
        /// is Running.
        /// </summary>
        private Brush editorBackground = Brushes.Gainsboro;
        private string currentSuite;
        private int errorCount;
        private int warningCount;
        /// <summary>
        /// Indexes of the tabs in the view's tab control; only the execution and compilation
        /// indexes are selected by code here.
        /// </summary>
        private const int EXECUTION_TAB_INDEX = 0;
        private const int LOGGER_TAB_INDEX = 1;
        private const int COMPILATION_TAB_INDEX = 2;
        private const int SETTINGS_TAB_INDEX = 3;
        private const int LOGS_TAB_INDEX = 4;
        private bool serverLogs;
        /// <summary>
        /// Text of the dump view, filled either from the model's Dump string or by joining every
        /// line of the model's Dumps collection.
        /// </summary>
        private string dump;
        /// <summary>
        /// Commands sorted by name; the grouped view adds properties and meta commands, but this
        /// list holds only commands.
        /// </summary>
        private List<CommandData> commands;
        private CommandData selectedCommand;
        private ListCollectionView groupedCommands;
        /// <summary>
        /// Both values are read from the settings store in the constructor, written back by
        /// SaveSettings and copied into the model just before each run.
        /// </summary>
        private int sleepBetweenCommands;
        private int retryCommands;
        /// <summary>
        /// Persisted under "ScriptLogsDirectory" and chosen through a folder browser in
        /// HandleLogsDirectory.
        /// </summary>
        private string logsDirectory;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Bound by the view; Save, Run and Stop get can-execute checks that depend on whether the
        /// model state is Running.
        /// </summary>
        public ICommand NewCommand { get; set; }
        public ICommand LoadCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand RunCommand { get; set; }
        public ICommand StopCommand { get; set; }
        public ICommand SaveAsCommand { get; set; }
        public ICommand ShowLogCommand { get; set; }
        public ICommand LogsDirectoryCommand { get; set; }
        public ICommand DoubleClickCommand { get; set; }
        public ICommand ShowLoggerCommand { get; set; }
        public ICommand NotifyPropertyChangesCommand { get; set; }
        public ICommand MemoryToClipboardCommand { get; set; }
        public ICommand CommentCommand { get; set; }
        /// <summary>
        /// The AvalonEdit control this view model drives; it must be set before Initialize, and
        /// ScriptText reads and writes straight through it.
        /// </summary>
        public AvalonEdit.TextEditor Editor { get; set; }
        public string WindowTitle { get { return windowTitle; } set { windowTitle = value; NotifyPropertyChanged("WindowTitle"); } }
        public string ShowLineNumbers { get { return showLineNumbers; } set { showLineNumbers = value; NotifyPropertyChanged("ShowLineNumbers"); } }
        /// <summary>
        /// The equality check keeps repeated keystrokes from raising notifications and rebuilding
        /// the title on every character.
        /// </summary>
        public bool ScriptModified { get { return scriptModified; } set { if (value == scriptModified) { return; } scriptModified = value; NotifyPropertyChanged("ScriptModified"); UpdateWindowTitle(); } }
        public List<System.CodeDom.Compiler.CompilerError> CompilationErrors { get { return compilationErrors; } set { compilationErrors = value; NotifyPropertyChanged("CompilationErrors"); } }
        /// <summary>
        /// Setting this has a side effect: the editor selection moves to the chosen error's line.
        /// </summary>
        public System.CodeDom.Compiler.CompilerError SelectedCompilationError { get { return selectedCompilationError; } set { selectedCompilationError = value; NotifyPropertyChanged("SelectedCompilationError"); HandleSelectedCompilationError(); } }
        public int CurrentIteration { get { return currentIteration; } set { currentIteration = value; NotifyPropertyChanged("CurrentIteration"); } }
        public int TotalIterations { get { return totalIterations; } set { totalIterations = value; NotifyPropertyChanged("TotalIterations"); } }
        public string IterationText { get { return iterationText; } set { iterationText = value; NotifyPropertyChanged("IterationText"); } }
        public Visibility IterationsVisibility { get { return iterationsVisibility; } set { iterationsVisibility = value; NotifyPropertyChanged("IterationsVisibility"); } }
        public string ElapsedTime { get { return elapsedTime; } set { elapsedTime = value; NotifyPropertyChanged("ElapsedTime"); } }
        /// <summary>
        /// Equal values are skipped, so repeated progress reports from the model raise no extra
        /// notifications.
        /// </summary>
        public double ProgressValue { get { return progressValue; } set { if (progressValue == value) { return; } progressValue = value; NotifyPropertyChanged("ProgressValue"); } }
        public double SuiteProgress { get { return suiteProgress; } set { suiteProgress = value; NotifyPropertyChanged("SuiteProgress"); } }
        public string ScriptState { get { return scriptState; } set { scriptState = value; NotifyPropertyChanged("ScriptState"); } }
        public string ProgressText { get { return progressText; } set { progressText = value; NotifyPropertyChanged("ProgressText"); } }
        public double SleepPercentage { get { return sleepPercentage; } set { sleepPercentage = value; NotifyPropertyChanged("SleepPercentage"); } }
        /// <summary>
        /// There is no backing field: the getter returns the editor's current text, or null while
        /// Editor is unset, and the setter does nothing in that case.
        /// </summary>
        public string ScriptText { get { if (Editor != null) return Editor.Text; return null; } set { if (Editor == null) return; Editor.Text = value; NotifyPropertyChanged("ScriptText"); } }
        public string ExecutingScriptFile { get { return executingScriptFile; } set { executingScriptFile = value; NotifyPropertyChanged("ExecutingScriptFile"); } }
        public int SelectedTabIndex { get { return selectedTabIndex; } set { selectedTabIndex = value; NotifyPropertyChanged("SelectedTabIndex"); } }
        public int MemoryUsage { get { return memoryUsage; } set { memoryUsage = value; NotifyPropertyChanged("MemoryUsage"); } }
        public int MemoryUsageLimited { get { return memoryUsageLimited; } set { memoryUsageLimited = value; NotifyPropertyChanged("MemoryUsageLimited"); } }
        public int ManagedMemory { get { return managedMemory; } set { managedMemory = value; NotifyPropertyChanged("ManagedMemory"); } }
        public string CurrentSuite { get { return currentSuite; } set { currentSuite = value; NotifyPropertyChanged("CurrentSuite"); } }
        public int ErrorCount { get { return errorCount; } set { errorCount = value; NotifyPropertyChanged("ErrorCount"); } }
        public int WarningCount { get { return warningCount; } set { warningCount = value; NotifyPropertyChanged("WarningCount"); } }
        public bool ServerLogs { get { return serverLogs; } set { serverLogs = value; NotifyPropertyChanged("ServerLogs"); } }
        public string Dump { get { return dump; } set { dump = value; NotifyPropertyChanged("Dump"); } }
        public List<CommandData> Commands { get { return commands; } set { commands = value; NotifyPropertyChanged("Commands"); } }
        public CommandData SelectedCommand { get { return selectedCommand; } set { selectedCommand = value; NotifyPropertyChanged("SelectedCommand"); } }
        public ListCollectionView GroupedCommands { get { return groupedCommands; } set { groupedCommands = value; NotifyPropertyChanged("GroupedCommands"); } }
        public int SleepBetweenCommands { get { return sleepBetweenCommands; } set { sleepBetweenCommands = value; NotifyPropertyChanged("SleepBetweenCommands"); } }
        public int RetryCommands { get { return retryCommands; } set { retryCommands = value; NotifyPropertyChanged("RetryCommands"); } }
        public string LogsDirectory { get { return logsDirectory; } set { logsDirectory = value; NotifyPropertyChanged("LogsDirectory"); } }
        public Brush EditorBackground { get { return editorBackground; } set { editorBackground = value; NotifyPropertyChanged("EditorBackground"); } }
        /// <summary>
        /// Caret position captured on each mouse press in the editor; double-click insertion uses
        /// its line, and before any press it holds the default position.
        /// </summary>
        private AvalonEdit.TextViewPosition LastPosition { get; set; }
        #endregion
        #region METHODS
        /// <summary>
        /// Order matters: the model is initialized before its commands, properties and meta
        /// commands are read, and the settings are loaded after the event handlers are attached.
        /// </summary>
        public ScriptsViewModel()
        {
            // Must run first, since every later step reads command, property or settings data
            // through the model.
            ScriptsModel.Inst.Initialize();
            NewCommand = new DelegateCommand((x) => HandleNew(), (p) => true);
            LoadCommand = new DelegateCommand((x) => HandleLoad(), (p) => true);
            SaveCommand = new DelegateCommand((x) => HandleSave(), (p) => CanSave());
            SaveAsCommand = new DelegateCommand((x) => HandleSaveAs(), (p) => true);
            RunCommand = new DelegateCommand((x) => HandleRun(), (p) => CanRun());
            StopCommand = new DelegateCommand((x) => HandleStop(), (p) => CanStop());
            ShowLogCommand = new DelegateCommand((x) => HandleShowLog(), (p) => true);
            DoubleClickCommand = new DelegateCommand((x) => HandleCommandDoubleClick(), (p) => true);
            LogsDirectoryCommand = new DelegateCommand((x) => HandleLogsDirectory(), (p) => true);
            ShowLoggerCommand = new DelegateCommand((x) => ShowLogger(), (p) => true);
            NotifyPropertyChangesCommand = new DelegateCommand((x) => NotifyPropertyChangesCounter(), (p) => true);
            MemoryToClipboardCommand = new DelegateCommand((x) => MemoryTrackingToClipboard(), (p) => true);
            CommentCommand = new DelegateCommand((x) => HandleComments(x as string), (x) => true);
            InitializeProductDump();
            Commands = ScriptsModel.Inst.GetCommands().OrderBy(x => x.Name).ToList();
            var properties = ScriptsModel.Inst.GetProperties().OrderBy(x => x.Name).ToList();
            var metaCommands = ScriptsModel.Inst.GetMetaCommands().OrderBy(x => x.Name).ToList();
            var allCommands = new List<CommandData>();
            // Reads the field just set through Commands, so the grouped list starts with the
            // name-sorted commands, then the properties, then the meta commands, each sorted
            // within its own group.
            allCommands.AddRange(commands);
            allCommands.AddRange(properties);
            allCommands.AddRange(metaCommands);
            var view = new ListCollectionView(allCommands);
            // Rows are grouped by each entry's Category string; GetInsertionLine later uses the
            // same Category to choose the text to insert.
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(CommandData.Category)));
            NotifyPropertyChanged("StartGroupedSteps");
            GroupedCommands = view;
            InitializeLogger();
            // Each handler is removed before it is added, so this instance ends up subscribed at
            // most once to each model event.
            ScriptsModel.Inst.PropertyChanged -= ScriptModel_PropertyChanged;
            ScriptsModel.Inst.PropertyChanged += ScriptModel_PropertyChanged;
            ScriptsModel.Inst.Dumps.CollectionChanged -= Dumps_CollectionChanged;
            ScriptsModel.Inst.Dumps.CollectionChanged += Dumps_CollectionChanged;
            LoggerModel.Inst.PropertyChanged -= Logger_PropertyChanged;
            LoggerModel.Inst.PropertyChanged += Logger_PropertyChanged;
            // Both settings default to 0 when no value is stored.
            SleepBetweenCommands = SettingsModel.Inst.GetInt("SleepBetweenScriptCommands", 0);
            RetryCommands = SettingsModel.Inst.GetInt("RetryScriptCommands", 0);
            LogsDirectory = SettingsModel.Inst.GetString("ScriptLogsDirectory");
            InitializePropertyChanges();
        }

        /// <summary>
        /// On each added item, rebuilds the whole Dump text from every entry in the model's Dumps
        /// collection, one line per entry; removals and resets leave Dump unchanged.
        /// </summary>
        private void Dumps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    var sb = new StringBuilder();
                    foreach (var line in ScriptsModel.Inst.Dumps)
                    {
                        sb.AppendLine(line);
                    }
                    Dump = sb.ToString();
                }
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to handle dump: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the logger's error and warning counts into this view model's bindable counters;
        /// other logger properties are ignored.
        /// </summary>
        private void Logger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LoggerModel.ErrorCount): ErrorCount = LoggerModel.Inst.ErrorCount; break;
                case nameof(LoggerModel.WarningCount): WarningCount = LoggerModel.Inst.WarningCount; break;
            }

        }

        private bool NotifyPropertyChangesCounter()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to NotifyPropertyChangesCounter: " + ex.Message);
            }
        }

        private bool ShowLogger()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to ShowLogger: " + ex.Message);
            }
        }

        /// <summary>
        /// Routes each model property change, by name, to the matching view property or handler;
        /// unlisted names are ignored, and an exception is traced instead of being raised back into
        /// the model.
        /// </summary>
        private void ScriptModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ScriptsModel.CompilationErrors): HandleCompilationErrors(); break;
                    // Both names share one branch, so a change to either refreshes count, total
                    // and text together. With IterationValue 3 and Iterations 10 the text reads
                    // "3/10", and the visibility comes from ToVisibility applied to whether the
                    // total is above zero.
                    case nameof(ScriptsModel.Iterations):
                    case nameof(ScriptsModel.IterationValue):
                        {
                            CurrentIteration = ScriptsModel.Inst.IterationValue;
                            TotalIterations = ScriptsModel.Inst.Iterations;
                            IterationText = $"{CurrentIteration}/{totalIterations}";
                            IterationsVisibility = (TotalIterations > 0).ToVisibility();
                        }
                        break;
                    case nameof(ScriptsModel.ProgressValue): ProgressValue = ScriptsModel.Inst.ProgressValue; break;
                    case nameof(ScriptsModel.ProgressText): ProgressText = ScriptsModel.Inst.ProgressText; break;
                    case nameof(ScriptsModel.ScriptFileName): UpdateWindowTitle(); break;
                    // The model reports a line number; 0 means no line and leaves the selection
                    // alone.
                    case nameof(ScriptsModel.ExecutionLine): HighlightExecutionLine(ScriptsModel.Inst.ExecutionLine); break;
                    case nameof(ScriptsModel.State): HandleScriptState(); break;
                    // While a script runs, the editor shows the model's executing script text;
                    // HandleStop later puts the loaded script back.
                    case nameof(ScriptsModel.ExecutingScript): ScriptText = ScriptsModel.Inst.ExecutingScript; break;
                    case nameof(ScriptsModel.ExecutingScriptFile): {
                            var file = ScriptsModel.Inst.ExecutingScriptFile;
                            // Only the file name part of the path is kept; a null or empty path
                            // gives null.
                            ExecutingScriptFile = string.IsNullOrEmpty(file) ? null : Path.GetFileName(file);
                            UpdateWindowTitle(); break;
                        }
                    case nameof(ScriptsModel.CurrentSuiteName): CurrentSuite = ScriptsModel.Inst.CurrentSuiteName; break;
                    // A null test case leaves the previous progress text in place.
                    case nameof(ScriptsModel.CurrentTestCase): if (ScriptsModel.Inst.CurrentTestCase == null) break; ProgressText = ScriptsModel.Inst.CurrentTestCase.Name; break;
                    case nameof(ScriptsModel.SuiteIndex): HandleSuiteIndex(); break;
                    case nameof(ScriptsModel.Dump): HandleDumps(); break;
                    case nameof(ScriptsModel.SleepPercentage): SleepPercentage = ScriptsModel.Inst.SleepPercentage; break;
                }
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to handle scriptsModel notifications: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the model's complete Dump string, replacing any text built from the Dumps
        /// collection.
        /// </summary>
        private bool HandleDumps()
        {
            try
            {
                Dump = ScriptsModel.Inst.Dump;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleDumps: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds or removes a "// " prefix on every line the selection touches. The argument
        /// "Comment" adds it; any other value removes it, and lines that do not start with exactly
        /// "// " are left unchanged.
        /// </summary>
        private bool HandleComments(string arg)
        {
            try
            {
                var textEditor = Editor;
                var document = textEditor.Document;
                // The end line comes from the selection's end offset, so a selection ending at the
                // very start of a line also includes that line, and an empty selection affects
                // only the caret's line.
                var startLine = document.GetLineByOffset(textEditor.SelectionStart);
                var endLine = document.GetLineByOffset(textEditor.SelectionStart + textEditor.SelectionLength);

                bool comment = arg == "Comment";

                // RunUpdate batches all the edits into one document update, so the whole change is
                // undone as a single step.
                using (document.RunUpdate())
                {
                    // Looping until endLine.NextLine makes the end line inclusive; for the
                    // document's last line NextLine is null and the loop stops once line becomes
                    // null. Line objects keep tracking their lines while inserts shift offsets, so
                    // each prefix lands at the current line start.
                    for (var line = startLine; line != endLine.NextLine; line = line.NextLine)
                    {
                        if (comment)
                        {
                            document.Insert(line.Offset, "// ");
                        }
                        else
                        {
                            if (document.GetText(line.Offset, 3) == "// ")
                                document.Remove(line.Offset, 3);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleComments: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns the model's suite index and suite count into a percentage for the suite progress
        /// bar.
        /// </summary>
        private bool HandleSuiteIndex()
        {
            try
            {
                var value = ScriptsModel.Inst.SuiteIndex;
                var count = ScriptsModel.Inst.SuiteCount;

                // A zero index or count gives 0, which also avoids dividing by zero.
                if (value == 0 || count == 0)
                {
                    SuiteProgress = 0;
                    return true;
                }
                // Index 3 of 4 suites gives 100 * 0.75 = 75; an index past the count is held at
                // 100.
                SuiteProgress = Math.Min(100 * ((double)value / count), 100);
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleSuiteIndex: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens a folder browser at the current logs directory; on OK the new path is stored and
        /// all three script settings are saved at once. Cancel keeps the old value and still
        /// returns true.
        /// </summary>
        private bool HandleLogsDirectory()
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = "Select a logs directory";
                dialog.SelectedPath = LogsDirectory;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    LogsDirectory = dialog.SelectedPath;
                    SaveSettings();
                }


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleLogsDirectory: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors the model state as text and as the editor color. When the state becomes Done,
        /// HandleStop runs the same cleanup as the Stop command, ending memory tracking and
        /// restoring the loaded script text.
        /// </summary>
        private bool HandleScriptState()
        {
            try
            {
                ScriptState = ScriptsModel.Inst.State.ToString();
                EditorBackground = ScriptsModel.Inst.State == ScriptsModel.States.Running ? Brushes.AntiqueWhite : Brushes.Gainsboro;
                if (ScriptsModel.Inst.State == ScriptsModel.States.Done)
                    HandleStop();


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleScriptState: " + ex.Message);
            }
        }

        /// <summary>
        /// shows the compilation error line in the editor window
        /// </summary>
        private bool HandleSelectedCompilationError()
        {
            try
            {
                // When the selection is cleared to null this throws, and the catch only traces it.
                Exceptions.ThrowOnNull(SelectedCompilationError, "no selectedCompilationError");
                Exceptions.ThrowOnFalse(HighlightExecutionLine(SelectedCompilationError.Line), "failed to highlight compilation error line");


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleSelectedCompilationError: " + ex.Message);
            }
        }

        /// <summary>
        /// Selects the whole text of the given 1-based line and scrolls so it sits near the top of
        /// the view. A number outside the document makes GetLineByNumber throw, which is traced and
        /// returns false.
        /// </summary>
        private bool HighlightExecutionLine(int line)
        {
            try
            {
                // 0 stands for no line.
                if (line == 0)
                    return true;

                var docLine = Editor.Document.GetLineByNumber(line);
                Editor.Select(docLine.Offset, docLine.Length);

                //scroll to position
                line = Math.Max(line - 2, 1);
                var lineGestTop = Editor.TextArea.TextView.GetVisualTopByDocumentLine(line);
                Editor.ScrollToVerticalOffset(lineGestTop);

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HighlightExecutionLine: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds "Script: " plus the model's script file name, an asterisk when modified and, when
        /// a different file is executing, a dash and that file's name without extension. Nothing
        /// changes while the model has FreezeWindowTitle set.
        /// </summary>
        private bool UpdateWindowTitle()
        {
            try
            {

                if (ScriptsModel.Inst.FreezeWindowTitle)
                    return true;

                var executingScript = ScriptsModel.Inst.ExecutingScriptFile;
                if (!string.IsNullOrEmpty(executingScript))
                    executingScript = Path.GetFileNameWithoutExtension(executingScript);
                WindowTitle = "Script: " + ScriptsModel.Inst.ScriptFileName + (ScriptModified ? "*" : string.Empty);
                // The comparison uses the model's full executing path, not the stripped name.
                // Example: a modified "main.script" while "lib.script" executes gives "Script:
                // main.script*-lib".
                if (ScriptsModel.Inst.ScriptFileName != ScriptsModel.Inst.ExecutingScriptFile && !string.IsNullOrEmpty(executingScript))
                    WindowTitle += "-" + executingScript;


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to  UpdateWindowTitle: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the file named by Utils.ScriptLogFile in Notepad; a missing file is not treated as
        /// an error and returns true.
        /// </summary>
        private bool HandleShowLog()
        {
            try
            {
                var log = Utils.ScriptLogFile;
                if (!File.Exists(log))
                    return true;

                Process.Start("notepad.exe", log);


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleShowLog: " + ex.Message);
            }
        }

        /// <summary>
        /// Inserts the selected command's script text at the start of the line where the editor was
        /// last clicked.
        /// </summary>
        private bool HandleCommandDoubleClick()
        {
            try
            {
                if (SelectedCommand == null)
                    return TraceX.ReturnFalse("no selected command");

                var insertionLine = GetInsertionLine(SelectedCommand);

                var pos = new AvalonEdit.TextViewPosition();
                if (Editor.Document.LineCount == 0)
                {
                    return true;
                }
                pos.Column = 0;
                // Column 0, and the line passed through Limit with 1 and the document's line
                // count, so a default or stale LastPosition still maps to an existing line.
                pos.Line = LastPosition.Line.Limit(1, Editor.Document.LineCount);
                var startOffset = Editor.Document.GetOffset(pos);
                // The inserted text begins and ends with a newline, so the call ends up on its own
                // line, after an empty line, ahead of the clicked line's text.
                Editor.Document.Insert(startOffset, insertionLine);

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleCommandDoubleClick: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps a command to its script text by Category. A command named Reset in "Commands" gives
        /// a newline, Master.Execute("Reset"); and another newline; a "Properties" entry gives
        /// Master.Set with its name in the same way, and any other category gives null.
        /// </summary>
        private string GetInsertionLine(CommandData command)
        {
            try
            {
                var insertionLine = command.Category;
                switch (insertionLine)
                {
                    case "Commands": insertionLine = $"{Environment.NewLine}Master.Execute(\"{command.Name}\");{Environment.NewLine}"; break;
                    case "Properties": insertionLine = $"{Environment.NewLine}Master.Set(\"{command.Name}\");{Environment.NewLine}"; break;
                    default: insertionLine = null; break;
                }
                return insertionLine;
            }
            catch (Exception ex)
            {
                // A failure here, such as a null command, is traced.
                return TraceX.ReturnNothing("failed to get insertionLine :" + ex.Message) as string;
            }
        }

        /// <summary>
        /// Copies the model's compiler error list into the bound property.
        /// </summary>
        private bool HandleCompilationErrors()
        {
            try
            {
                CompilationErrors = ScriptsModel.Inst.CompilationErrors;
                // Any compile error switches to the compilation tab.
                if (CompilationErrors != null && CompilationErrors.Count > 0)
                    SelectedTabIndex = COMPILATION_TAB_INDEX;


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleCompilationErrors: " + ex.Message);
            }
        }

        /// <summary>
        /// Must run after Editor is set, since it hooks completion and drag and drop onto the
        /// editor and adds a background renderer. It also hands any AutoScript to RunAutoScript,
        /// creates the memory timer, stops scripts on application exit and starts a five-second
        /// status timer.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                if (!string.IsNullOrEmpty(ScriptsModel.Inst.AutoScript))
                {
                    var scriptFile = ScriptsModel.Inst.AutoScript;
                    RunAutoScript(scriptFile);
                }

                Exceptions.ThrowOnFalse(InitializeCompletion(), "failed to initialize completions");
                Exceptions.ThrowOnFalse(InitializeMemory(), "failed to initialize memory");
                // Application exit runs HandleStop, so the model's StopScript is called and memory
                // tracking ends.
                Application.Current.Exit += (s, e) => HandleStop();
                Editor.TextArea.TextView.BackgroundRenderers.Add(new XBackgroundRenderer(Editor));
                ScriptState = ScriptsModel.Inst.State.ToString();
                // The status timer refreshes managed memory, private memory and elapsed time every
                // five seconds and runs until the application ends.
                var timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(5) };
                timer.Tick += (s, e) =>
                {
                    try
                    {
                        //show managed memory
                        var memory = GC.GetTotalMemory(false);
                        // Integer division by 1024 twice gives whole megabytes; 5,767,168 bytes
                        // gives 5.
                        ManagedMemory = (int)(memory / 1024 / 1024);
                        //show private memory
                        var processName = Process.GetCurrentProcess().ProcessName;
                        // A new counter is opened on every tick and disposed after it is read. The
                        // lookup by process name picks the first instance when several processes
                        // share that name.
                        using (var ramCounter = new PerformanceCounter("Process", "Working Set - Private", processName))
                            MemoryUsage = (int)(ramCounter.RawValue / 1024 / 1024);
                        // Caps the value at 1000, so 1200 MB shows as 1000 while MemoryUsage keeps
                        // 1200.
                        MemoryUsageLimited = Math.Min(MemoryUsage, 1000);
                        //show elapsed Time
                        var elapsedTime = DateTime.Now.Subtract(ScriptsModel.Inst.StartTime);
                        // TimeSpan.Hours is only the hours component, 0 to 23, so days are not
                        // shown; 1 h 2 min 3 s reads "01:02:03".
                        ElapsedTime = $"{elapsedTime.Hours:00}:{elapsedTime.Minutes:00}:{elapsedTime.Seconds:00}";

                    }
                    catch (Exception ex)
                    {
                        TraceX.TraceError("failed to update memory usage: " + ex.Message);
                    }
                };
                timer.Start();


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to Initialize: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes the sleep, retry and logs directory values to the settings store and saves it to
        /// disk.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                SettingsModel.Inst.SetInt("SleepBetweenScriptCommands", SleepBetweenCommands);
                SettingsModel.Inst.SetInt("RetryScriptCommands", RetryCommands);
                SettingsModel.Inst.SetString("ScriptLogsDirectory", LogsDirectory);
                SettingsModel.Inst.SaveSettings();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to SaveSettings: " + ex.Message);
            }
        }

        private bool RunAutoScript(string fileName)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to RunAutoScript: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows an open dialog filtered to .script files, starting in Utils.ScriptsPath only when
        /// no script is open. After a successful load, the modified flag is cleared and the path is
        /// saved as "LastScript"; cancel returns true.
        /// </summary>
        private bool HandleLoad()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.FileName = ScriptsModel.Inst.ScriptFileName;
                dlg.Filter = "*.script|*.script";
                if (string.IsNullOrEmpty(dlg.FileName)) dlg.InitialDirectory = Utils.ScriptsPath;
                if (dlg.ShowDialog() != true)
                    return true;

                Exceptions.ThrowOnFalse(LoadScript(dlg.FileName), "failed to load script");
                ScriptModified = false;
                SettingsModel.Inst.SetString("LastScript", dlg.FileName);
                SettingsModel.Inst.SaveSettings();


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleLoad: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads through the model, puts the text into the editor and, when lineNumber is above 0,
        /// selects that line. The null check reads the text back through the editor, so without an
        /// editor the load is reported as failed.
        /// </summary>
        public bool LoadScript(string scriptFile, int lineNumber = 0)
        {
            try
            {
                ScriptText = ScriptsModel.Inst.LoadScript(scriptFile);
                Exceptions.ThrowOnNull(ScriptText, "failed to load script");
                if (lineNumber > 0)
                    HighlightExecutionLine(lineNumber);


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to LoadScript: " + ex.Message);
            }
        }

        /// <summary>
        /// Save stays disabled while the editor is empty and while the model state is Running.
        /// </summary>
        private bool CanSave()
        {
            try
            {
                if (string.IsNullOrEmpty(ScriptText)) return false;
                if (ScriptsModel.Inst.State == ScriptsModel.States.Running) return false;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to CanSave: " + ex.Message);
            }
        }

        /// <summary>
        /// With no file name yet, saving goes through Save As. While running it returns true
        /// without saving, which HandleRun treats as success.
        /// </summary>
        private bool HandleSave()
        {
            try
            {
                if (ScriptsModel.Inst.State == ScriptsModel.States.Running)
                    return true;

                if (string.IsNullOrEmpty(ScriptsModel.Inst.ScriptFileName))
                    return HandleSaveAs();

                // Saves the editor text under the model's current file name; a false result from
                // the model throws into the catch and returns false.
                Exceptions.ThrowOnFalse(ScriptsModel.Inst.SaveScript(ScriptText, ScriptsModel.Inst.ScriptFileName), "failed to save script");
                ScriptModified = false;


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleSave: " + ex.Message);
            }
        }

        /// <summary>
        /// A cancelled dialog returns true and leaves the modified flag set.
        /// </summary>
        private bool HandleSaveAs()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "*.script|*.script";
                dlg.FileName = ScriptsModel.Inst.ScriptFileName;
                if (dlg.ShowDialog() != true)
                    return true;

                Exceptions.ThrowOnFalse(ScriptsModel.Inst.SaveScript(ScriptText, dlg.FileName), "failed to save script");
                ScriptModified = false;


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleSaveAs: " + ex.Message);
            }
        }

        /// <summary>
        /// Run is allowed in every state except Running.
        /// </summary>
        private bool CanRun()
        {
            try
            {
                return !(ScriptsModel.Inst.State == ScriptsModel.States.Running);
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        /// <summary>
        /// Saves first and aborts if saving fails. It then selects the execution tab, starts memory
        /// sampling, copies the sleep and retry values into the model and hands the editor text to
        /// the model to run.
        /// </summary>
        private bool HandleRun()
        {
            try
            {
                if (!HandleSave())
                    return false;

                // The execution tab, so progress shows while the run goes on.
                SelectedTabIndex = EXECUTION_TAB_INDEX;
                StartMemoryTracking();

                // An empty script throws into the catch, and the run is reported as failed.
                Exceptions.ThrowOnEmptyString(ScriptText, "no script");
                ScriptsModel.Inst.SleepBetweenCommands = SleepBetweenCommands;
                ScriptsModel.Inst.RetryCommands = RetryCommands;
                ScriptsModel.Inst.RunScript(ScriptText);


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleRun: " + ex.Message);
            }
        }

        private bool CanStop()
        {
            try
            {
                return ScriptsModel.Inst.State == ScriptsModel.States.Running;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to CanStop: " + ex.Message);
            }
        }

        /// <summary>
        /// Used by the Stop command, the Done state and application exit. It clears the model's
        /// AutoScript, stops the model, records the closing memory sample and restores the editor
        /// to the model's LoadedScript, replacing the executing script shown during the run.
        /// </summary>
        private bool HandleStop()
        {
            try
            {
                TraceX.TraceInfo("Stopping scripts ...");
                ScriptsModel.Inst.AutoScript = null;
                ScriptsModel.Inst.StopScript();
                StopMemoryTracking();

                ScriptText = ScriptsModel.Inst.LoadedScript;


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleStop: " + ex.Message);
            }
        }

        private bool HandleNew()
        {
            try
            {
                // The editor and the file name are cleared first, so after a cancelled Save As
                // the new script is not saved over the old file.
                ScriptText = string.Empty;
                ScriptsModel.Inst.ScriptFileName = null;
                HandleSaveAs();


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to HandleNew: " + ex.Message);
            }
        }

        /// <summary>
        /// Drag source for the command list: the dragged data is the same text a double-click
        /// inserts, and the editor's Drop handler reads it back as a string.
        /// </summary>
        public void StartDrag(DragInfo dragInfo)
        {
            dragInfo.Data = GetInsertionLine(SelectedCommand);
            dragInfo.Effects = DragDropEffects.All;
        }
        #endregion
        #region Completion
        /// <summary>
        /// Wires the editor's text input, mouse and drag and drop events; a second call would
        /// attach every handler again.
        /// </summary>
        private bool InitializeCompletion()
        {
            try
            {
                Editor.TextArea.TextEntering += TextArea_TextEntering;
                Editor.TextArea.TextEntered += TextArea_TextEntered;
                // The preview event fires before the editor handles the press, so this stores the
                // caret position as it stood before the click moves it.
                Editor.PreviewMouseDown += (s, e) => { LastPosition = Editor.TextArea.Caret.Position; };

                // Both drag handlers set Copy and mark the event handled, so the editor accepts
                // any drag over it.
                Editor.DragEnter += (s, e) =>
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                };

                Editor.DragOver += (s, e) =>
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                };

                Editor.Drop += (s, e) =>
                {
                    var dropPoint = e.GetPosition(Editor);
                    var position = Editor.GetPositionFromPoint(dropPoint);
                    // A drop on a point with no text position is ignored.
                    if (!position.HasValue) return;
                    var offset = Editor.Document.GetOffset(position.Value.Location);
                    e.Effects = DragDropEffects.Copy;
                    var formats = e.Data.GetFormats();
                    // Only the first data format offered is read. If that format is not a string,
                    // there is no text and nothing is inserted.
                    var text = e.Data.GetData(formats[0]) as string;
                    if (text == null) return;
                    Editor.Document.Insert(offset, text);
                    e.Handled = true;
                };

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to InitializeCompletion: " + ex.Message);
            }
        }


        private void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Any typed text marks the script modified. After "." or "(", the word just before that
        /// character picks the completion list: "Master." lists the Master members and "Execute("
        /// lists each command as "Name");. An unknown word offers one entry made of the word plus
        /// "();", so "Foo." offers "Foo();".
        /// </summary>
        private void TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            try
            {
                ScriptModified = true;
                if (e.Text == "." || e.Text == "(")
                {
                    var word = GetCurrentWord();
                    // A non-alphanumeric character, or nothing, before the typed character gives
                    // no word and no window.
                    if (string.IsNullOrEmpty(word)) return;
                    completionWindow = new CompletionWindow(Editor.TextArea);
                    var completions = completionWindow.CompletionList.CompletionData;
                    var newData = new List<CompletionData>();
                    switch (word)
                    {
                        case "Nautilus": newData = GetNautilusCompletionData(); break;
                        case "Master": newData = GetMasterCompletionData(); break;
                        case "Execute": newData = GetExecutionCompletions(); break;
                        case "Set": newData = GetPropertiesCompletions(); break;
                        case "Get": newData = GetPropertiesCompletions(); break;
                        case "Progress": newData.Add(new CompletionData("Progress(\"0\");")); break;
                        default: newData.Add(new CompletionData(word + "();")); break;
                    }

                    // The list getters return null after a failure; then nothing is added, and the
                    // window is not shown because the list is empty.
                    if (newData != null)
                        foreach (var newItem in newData)
                        {
                            completions.Add(newItem);
                        }

                    if (completions == null || completions.Count == 0) return;
                    completionWindow.Show();
                    // Clearing the field on close lets the next trigger create a fresh window.
                    completionWindow.Closed += (o, args) => { completionWindow = null; };
                }
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to handle text entered: " + ex.Message);
            }
        }

        /// <summary>
        /// The fixed member names offered after "Master."; each entry inserts the bare name.
        /// </summary>
        private List<CompletionData> GetMasterCompletionData()
        {
            try
            {
                var data = new List<CompletionData>
            {
                new CompletionData("Execute"),
                new CompletionData("Set"),
                new CompletionData("Get"),
                new CompletionData("Run"),
                new CompletionData("Progress"),
                new CompletionData("LogError"),
                new CompletionData("LogSuccess"),
                new CompletionData("StartTestCase"),
                new CompletionData("EndTestCase"),
                new CompletionData("StartTestSuite"),
                new CompletionData("EndTestSuite"),
                new CompletionData("Dump"),
                new CompletionData("Verify"),
                new CompletionData("Iteration"),
                new CompletionData("SendUdp"),
                new CompletionData("Comment"),
                new CompletionData("Sleep"),
                new CompletionData("TraceInfo"),
                new CompletionData("TraceWarning"),
                new CompletionData("TraceError"),
                new CompletionData("ResetErrors"),
                new CompletionData("ExitOnError"),
            };
                return data;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to GetMasterCompletionData: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Used for both Set and Get. Each property becomes its quoted name followed by ");", so a
        /// property Speed turns Master.Set( into Master.Set("Speed");.
        /// </summary>
        private List<CompletionData> GetPropertiesCompletions()
        {
            try
            {
                var data = new List<CompletionData>();
                foreach (var properties in ScriptsModel.Inst.GetProperties())
                {
                    data.Add(new CompletionData("\"" + properties.Name + "\");"));
                }
                return data;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to GetNautilusCompletionData: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same format as the property list, built from the model's commands and offered after
        /// "Execute(".
        /// </summary>
        private List<CompletionData> GetExecutionCompletions()
        {
            try
            {
                var data = new List<CompletionData>();
                foreach (var command in ScriptsModel.Inst.GetCommands())
                {
                    data.Add(new CompletionData("\"" + command.Name + "\");"));
                }
                return data;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to GetNautilusCompletionData: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Offers the single entry "Model.Master" after "Nautilus.".
        /// </summary>
        private List<CompletionData> GetNautilusCompletionData()
        {
            try
            {
                var data = new List<CompletionData>
            {
                new CompletionData("Model.Master")
            };
                return data;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to GetNautilusCompletionData: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Walks back from the caret over letters and digits and returns them as the word. The
        /// first step back skips the character just typed: with "Master." and the caret at offset
        /// 7, the scan starts at offset 5 and collects r, e, t, s, a and M, giving "Master".
        /// </summary>
        private string GetCurrentWord()
        {
            try
            {
                var position = Editor.TextArea.Caret.Location;
                var index = Editor.Document.GetOffset(position);
                index--;
                // A caret at offset 0 or 1 leaves no room for a word and returns null.
                if (index <= 0) return null;
                var sb = new StringBuilder();
                // The scan stops at offset 0 or at the first character that is not a letter or
                // digit, which is left out of the word.
                while (index > 0)
                {
                    var c = Editor.Document.GetCharAt(--index);
                    if (!Char.IsLetterOrDigit(c)) break;
                    sb.Insert(0, c);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to get current word: " + ex.Message);
            }
            return null;
        }
        #endregion
        #region LOGGER

        public ICommand FilterLoggerCommand { get; set; }
        /// <summary>
        /// Assigned in InitializeLogger to the model's own collection, so entries the model adds
        /// appear here directly.
        /// </summary>
        public ObservableCollection<LogData> Logs { get { return logs; } set { logs = value; NotifyPropertyChanged("Logs"); } }
        public List<LogData> FilteredLogs { get { return filteredLogs; } set { filteredLogs = value; NotifyPropertyChanged("FilteredLogs"); } }
        public bool ShowErrors { get { return showErrors; } set { showErrors = value; NotifyPropertyChanged("ShowErrors"); } }
        public bool ShowWarnings { get { return showWarnings; } set { showWarnings = value; NotifyPropertyChanged("ShowWarnings"); } }
        public bool ShowInfos { get { return showInfos; } set { showInfos = value; NotifyPropertyChanged("ShowInfos"); } }
        public bool ShowSuccesses { get { return showSuccesses; } set { showSuccesses = value; NotifyPropertyChanged("ShowSuccesses"); } }
        private ObservableCollection<LogData> logs;
        private List<LogData> filteredLogs;
        /// <summary>
        /// All four severity filters start enabled.
        /// </summary>
        private bool showErrors = true;
        private bool showWarnings = true;
        private bool showInfos = true;
        private bool showSuccesses = true;


        private bool UpdateLogger()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to update: " + ex.Message);
            }
        }

        private bool InitializeLogger()
        {
            try
            {
                // Shares the model's collection object rather than building a separate list.
                Logs = ScriptsModel.Inst.Logs;
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to InitializeLogger: " + ex.Message);
            }
        }

        /// <summary>
        /// Flips one severity flag by name: "Errors", "Warnings", "Infos" or "Successes"; any other
        /// value changes no flag.
        /// </summary>
        private bool HandleFilterLogger(object param)
        {
            try
            {
                switch (param as string)
                {
                    case "Errors": ShowErrors = !ShowErrors; break;
                    case "Warnings": ShowWarnings = !ShowWarnings; break;
                    case "Infos": ShowInfos = !ShowInfos; break;
                    case "Successes": ShowSuccesses = !ShowSuccesses; break;
                }

                UpdateLogger();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        /// <summary>
        /// Only added items are handled: each one that passes the severity filters is inserted at
        /// the front of FilteredLogs, so the newest entry comes first. Removals and resets are
        /// ignored.
        /// </summary>
        private void Logs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (LogData item in e.NewItems)
                            if (PassedFilter(item))
                                FilteredLogs.Insert(0, item);
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to handle logs collection changes: " + ex.Message);
            }
        }

        /// <summary>
        /// A log passes when the flag for its severity is on; a severity outside these four never
        /// passes.
        /// </summary>
        private bool PassedFilter(LogData log)
        {
            try
            {
                if (log.Severity == LogData.Severities.Error && ShowErrors)
                    return true;

                if (log.Severity == LogData.Severities.Warning && ShowWarnings)
                    return true;

                if (log.Severity == LogData.Severities.Info && ShowInfos)
                    return true;

                if (log.Severity == LogData.Severities.Success && ShowSuccesses)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to PassedFilter: " + ex.Message);
            }
        }
        #endregion
        #region MEMORY
        /// <summary>
        /// Memory samples for the current run, cleared each time tracking starts.
        /// </summary>
        public ObservableCollection<MemoryEntry> MemoryData
        { get { return memoryData; } set { memoryData = value; NotifyPropertyChanged("MemoryData"); } }
        private ObservableCollection<MemoryEntry> memoryData = new ObservableCollection<MemoryEntry>();
        private DispatcherTimer memoryTimer;

        /// <summary>
        /// Creates a one-minute timer for memory samples without starting it; StartMemoryTracking
        /// and StopMemoryTracking start and stop it.
        /// </summary>
        public bool InitializeMemory()
        {
            try
            {
                memoryTimer = new DispatcherTimer();
                memoryTimer.Interval = TimeSpan.FromMinutes(1);
                memoryTimer.Tick += memoryTimer_Tick; ;

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to : " + ex.Message);
            }
        }

        /// <summary>
        /// Before Initialize there is no timer, and tracking is refused with a warning. Otherwise
        /// the list is cleared and a "Start" sample is added at once, so the first timed sample
        /// follows one minute later.
        /// </summary>
        private bool StartMemoryTracking()
        {
            try
            {
                if (memoryTimer == null)
                    return TraceX.ReturnFalseW("no memmory timer");

                memoryTimer.Start();
                MemoryData.Clear();
                AddEntry("Start");

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to StartMemory: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds an "End of script" sample and stops the timer; HandleStop calls this on every stop,
        /// including the Done state.
        /// </summary>
        private bool StopMemoryTracking()
        {
            try
            {
                AddEntry("End of script");
                memoryTimer.Stop();

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to StopMemory: " + ex.Message);
            }
        }

        /// <summary>
        /// Puts the script text and every memory sample, one per line, on the clipboard. The script
        /// text is appended without a line break, so the memory header starts on a new line only
        /// when the script ends with one.
        /// </summary>
        public bool MemoryTrackingToClipboard()
        {
            try
            {
                if (MemoryData == null)
                    return true;

                var sb = new System.Text.StringBuilder();
                sb.AppendLine("======== Script text =============");
                sb.Append(ScriptText);
                sb.AppendLine("======== Memory tracking =============");
                foreach (var entry in MemoryData)
                {
                    sb.AppendLine(entry.ToString());
                }
                System.Windows.Clipboard.SetText(sb.ToString());
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to MemoryTrackingToClipboard: " + ex.Message);
            }
        }

        /// <summary>
        /// Each one-minute tick adds an unlabelled sample, which records the current suite and test
        /// case names.
        /// </summary>
        void memoryTimer_Tick(object sender, EventArgs e)
        {
            AddEntry();
        }

        /// <summary>
        /// With no label the sample carries the model's current suite and test case names; with a
        /// label such as "Start", the label goes into TestSuite and TestCase is empty. Both memory
        /// values are whole megabytes.
        /// </summary>
        private bool AddEntry(string label = null)
        {
            try
            {
                var entry = new MemoryEntry();
                entry.TestSuite = label == null ? ScriptsModel.Inst.CurrentSuiteName : label;
                entry.TestCase = label == null ? ScriptsModel.Inst.CurrentTestCaseName : string.Empty;
                entry.Time = DateTime.Now;
                // Check managed memory usage
                var memory = GC.GetTotalMemory(false);
                entry.Managed = (int)(memory / 1024 / 1024);
                // Check Unmanaged Memory Usage
                var processName = Process.GetCurrentProcess().ProcessName;
                // The counter is opened for each sample, looked up by process name and disposed
                // after one read, as in the status timer.
                using (var ramCounter = new PerformanceCounter("Process", "Working Set - Private", processName))
                    entry.Unmanaged = (int)(ramCounter.RawValue / 1024 / 1024);

                MemoryData.Add(entry);


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to AddEntry: " + ex.Message);
            }
        }

        #endregion
        #region Logger properties
        public ICommand PropertyChangesAddCommand { get; set; }
        public ICommand PropertyChangesClearCommand { get; set; }
        public List<PropertyChangesEntry> PropertyChanges { get { return propertyChanges; } set { propertyChanges = value; NotifyPropertyChanged("PropertyChanges"); } }
        private List<PropertyChangesEntry> propertyChanges;

        public int PropertyChangesIndex { get { return propertyChangesIndex; } set { propertyChangesIndex = value; NotifyPropertyChanged("PropertyChangesIndex"); } }
        private int propertyChangesIndex;

        /// <summary>
        /// Called at the end of the constructor to create the two property-change commands.
        /// </summary>
        private bool InitializePropertyChanges()
        {
            try
            {
                PropertyChangesAddCommand = new DelegateCommand((x) => AddPropertyChanges(), (p) => true);
                PropertyChangesClearCommand = new DelegateCommand((x) => ClearPropertyChanges(), (p) => true);


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to InitializePropertyChanges: " + ex.Message);
            }
        }

        private bool AddPropertyChanges()
        {
            return true;
        }

        /// <summary>
        /// Sets the list to null and resets the index to 0.
        /// </summary>
        private bool ClearPropertyChanges()
        {
            try
            {
                PropertyChanges = null;
                propertyChangesIndex = 0;


                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to ClearPropertyChanges: " + ex.Message);
            }
        }
        #endregion
    }
}
