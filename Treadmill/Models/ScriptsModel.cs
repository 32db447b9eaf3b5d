/*
 * Holds the state and the calls a compiled script uses while it runs against the application's
 * client object. RunScript compiles the text with ScriptCompiler and runs the assembly on a
 * background thread. The script calls back into the shared Inst to invoke client commands, read
 * and set client properties, log, sleep and report progress. Results are gathered as test suites
 * holding test cases, where starting a case replaces the open one. When the thread ends, its
 * finally block closes the suite, writes the report and sets State to Done on the UI dispatcher.
 * Initialize must run before InvokeCommand, GetCommands or GetProperties, because it fills their
 * dictionaries.
 */
using System;
using System.Threading;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Ralvinex.Tracer;
using Ralvinex;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Treadmill.Data;
using Treadmill.Utilities;
using System.Windows.Input;
using Treadmill.Controller;
using System.Windows;
using System.Windows.Threading;
using Treadmill.Views;
namespace Treadmill.Models
{
    internal class ScriptsModel : ModelBase
    {
        /// <summary>
        /// Shared instance. The static thread body, and parts of ReportIteration and
        /// ReportProgress, reach the model only through this field.
        /// </summary>
        public static ScriptsModel Inst = new ScriptsModel();
        private ScriptCompiler compiler = new ScriptCompiler();
        private States state;
        /// <summary>
        /// Client commands keyed by property name, built by Initialize and looked up by
        /// InvokeCommand after trimming the name.
        /// </summary>
        private Dictionary<string, ICommand> commands;
        /// <summary>
        /// Client properties whose type is not named ICommand, keyed by name, used by GetProperties
        /// to list what a script can read or set.
        /// </summary>
        private Dictionary<string, PropertyInfo> properties;
        /// <summary>
        /// Worker thread that runs the compiled assembly. RunScript replaces it on each run, and
        /// StopScript aborts it while it is alive.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Set by PreProcess to the script's folder with a trailing separator, then written into
        /// the script text as a verbatim string literal.
        /// </summary>
        public string SCRIPT_DIRECTORY = string.Empty;

        #region API
        /// <summary>
        /// Snapshot of LoggerModel's error count taken by ResetErrors. ExitOnError compares the
        /// live count against it to see whether errors were added since.
        /// </summary>
        public int ErrorCounter { get; set; }
        /// <summary>
        /// True only while State is Running, that is, from the start of a run until the thread's
        /// completion callback sets Done.
        /// </summary>
        public bool FromScript { get { return State == States.Running; } }

        public States State
        {
            get => state;
            set
            {
                state = value;

                NotifyPropertyChanged(nameof(State));
            }
        }

        private int sleepPercentage;
        public int SleepPercentage
        {
            get => sleepPercentage;
            set
            {
                sleepPercentage = value;
                NotifyPropertyChanged(nameof(SleepPercentage));
            }
        }

        public ScriptCompiler Compiler { get => compiler; }


        public string AutoScript { get; set; }
        public bool ShutdownWhenDone { get; set; }

        /// <summary>
        /// Milliseconds InvokeCommand sleeps before every command. Initialize reads it from the
        /// setting SleepBetweenScriptCommands, with 0 as the default.
        /// </summary>
        public int SleepBetweenCommands { get; set; }

        /// <summary>
        /// Time budget in milliseconds for WaitForCanExecute. A value of 0 turns off the wait
        /// entirely.
        /// </summary>
        public int RetryCommands { get; set; }

        public ObservableCollection<LogData> Logs { get; set; }

        /// <summary>
        /// Finished suites in the order they were closed. RunScript clears the list, EndTestSuite
        /// adds to it, and the thread's finally block hands it to the reporter.
        /// </summary>
        private List<TestSuiteData> TestSuites { get; set; }

        /// <summary>
        /// Null whenever no suite is open. EndTestCase files a case only while this is set.
        /// </summary>
        private TestSuiteData CurrentTestSuite { get; set; }

        private string dump;

        public ObservableCollection<string> Dumps { get; set; }

        public string Dump
        {
            get => dump;
            set
            {
                dump = value;
                NotifyPropertyChanged(nameof(Dump));
            }
        }

        #region Fields
        private string scriptFileName;

        private List<CompilerError> compilationErrors;

        public string ScriptFileName
        {
            get => scriptFileName;
            set
            {
                scriptFileName = value;
                NotifyPropertyChanged(nameof(ScriptFileName));
            }
        }

        public List<CompilerError> CompilationErrors
        {
            get => compilationErrors;
            set
            {
                compilationErrors = value;
                NotifyPropertyChanged(nameof(CompilationErrors));
            }
        }

        private int iterationValue;

        public int IterationValue
        {
            get => iterationValue;
            set
            {
                iterationValue = value;
                NotifyPropertyChanged(nameof(IterationValue));
            }
        }

        private int iterations;
        public int Iterations
        {
            get => iterations;
            set
            {
                iterations = value;
                NotifyPropertyChanged(nameof(Iterations));
            }
        }

        private double progressValue;

        public double ProgressValue
        {
            get => progressValue;
            set
            {
                // The equality guard keeps repeated reports of the same value from raising change
                // notifications.
                if (progressValue == value)
                    return;

                progressValue = value;
                NotifyPropertyChanged(nameof(ProgressValue));
            }
        }

        private string progressText;

        public string ProgressText
        {
            get => progressText;
            set
            {
                if (progressText == value)
                    return;

                progressText = value;
                NotifyPropertyChanged(nameof(ProgressText));
            }
        }

        private int executionLine;

        public int ExecutionLine
        {
            get => executionLine;
            set
            {
                executionLine = value;

                NotifyPropertyChanged(nameof(ExecutionLine));
            }
        }

        private string executingScript;

        public string ExecutingScript
        {
            get => executingScript;
            set
            {
                executingScript = value;
                NotifyPropertyChanged(nameof(ExecutingScript));
            }
        }

        private string executingScriptFile;

        public string ExecutingScriptFile
        {
            get => executingScriptFile;
            set
            {
                executingScriptFile = value;
                NotifyPropertyChanged(nameof(ExecutingScriptFile));
            }
        }

        private string currentSuiteName;

        public string CurrentSuiteName
        {
            get => currentSuiteName;
            set
            {
                currentSuiteName = value;
                NotifyPropertyChanged(nameof(CurrentSuiteName));
            }
        }

        public string CurrentTestCaseName
        {
            // Gives null while no test case is open.
            get => CurrentTestCase == null ? null : CurrentTestCase.Name;
        }

        private int suiteCount;

        public int SuiteCount
        {
            get => suiteCount;
            set
            {
                suiteCount = value;
                NotifyPropertyChanged(nameof(SuiteCount));
            }
        }

        private int suiteIndex;

        public int SuiteIndex
        {
            get => suiteIndex;
            set
            {
                suiteIndex = value;
                NotifyPropertyChanged(nameof(SuiteIndex));
            }
        }

        private DateTime startTime;

        public DateTime StartTime
        {
            get => startTime;
            set
            {
                startTime = value;
                NotifyPropertyChanged(nameof(StartTime));
            }
        }

        private Dictionary<string, string> scriptInfo;

        public Dictionary<string, string> ScriptInfo
        {
            get => scriptInfo;
            set
            {
                scriptInfo = value;

                NotifyPropertyChanged(nameof(ScriptInfo));
            }
        }

        public bool FreezeWindowTitle { get; set; }

        /// <summary>
        /// Reads the file from disk on every get instead of caching it. Gives null when no file
        /// name is set or the file is missing. On an error, the as cast gives null unless
        /// TraceX.ReturnNothing returns a string.
        /// </summary>
        public string LoadedScript
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(ScriptFileName) == true)
                        return null;

                    if (File.Exists(ScriptFileName) == false)
                        return null;

                    return File.ReadAllText(ScriptFileName);
                }
                catch(Exception error)
                {
                    return TraceX.ReturnNothing($"failed to get loaded script: {error.Message}") as string;
                }
            }
        }


        /// <summary>
        /// Returns the path of a folder named GeneratedProduct beside the current script, for
        /// example scripts\a.cs gives scripts\GeneratedProduct. Any existing folder at that path is
        /// deleted recursively first, so the caller gets a path that no longer exists on disk. With
        /// no script name it returns null.
        /// </summary>
        public string GetGeneratedProductName()
        {
            try
            {
                if (string.IsNullOrEmpty(ScriptFileName))
                    return null;

                var result = Path.Combine(Path.GetDirectoryName(scriptFileName), "GeneratedProduct");

                if (Directory.Exists(result) == true)
                    Directory.Delete(result, recursive: true);

                return result;
            }
            catch(Exception error)
            {
                return TraceX.ReturnNothing("Failed to : " + error.Message) as string;
            }
        }

        public DateTime ScriptStartTime { get; set; }

        private TestCaseData currentTestCase;

        public TestCaseData CurrentTestCase
        {
            get => currentTestCase;
            set
            {
                if (currentTestCase == value)
                    return;

                currentTestCase = value;

                NotifyPropertyChanged(nameof(CurrentTestCase));
            }
        }
        #endregion Fields
        #endregion API

        /// <summary>
        /// Maps each command name to its Description attribute text, or to the name itself when the
        /// property has none. Filled by Initialize and read by GetCommands.
        /// </summary>
        private Dictionary<string, string> commandToDescription = new Dictionary<string, string>();
        ScriptsReporter reporter = new ScriptsReporter();
        public ScriptsModel()
        {
            Logs = new ObservableCollection<LogData>();
            TestSuites = new List<TestSuiteData>();
            Dumps = new ObservableCollection<string>();
        }

        /// <summary>
        /// Runs another script file from inside a running script. A relative fileName is resolved
        /// against the folder of ScriptFileName, so with a.cs in tests, sub\b.cs becomes
        /// tests\sub\b.cs. A missing file returns false before anything runs. Passing testSuite
        /// opens a new suite, which closes the current case and suite first.
        /// </summary>
        public bool CompileAndRun(string fileName, string testSuite=null, object argument=null)
        {
            try
            {
                if (Path.IsPathRooted(fileName) == false)
                    fileName = Path.Combine(Path.GetDirectoryName(ScriptFileName), fileName);

                if (File.Exists(fileName) == false)
                    return TraceX.ReturnFalse($"file not found: {fileName}");
                
                var code = File.ReadAllText(fileName);

                // The executing-script properties are bound, so they are set on the UI thread.
                // Invoke blocks until they are set, so the display matches the file before it
                // runs.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ExecutingScript = code;
                    ExecutingScriptFile = fileName;
                    CurrentSuiteName = testSuite;
                });

                //Currently, nested testsuites are not supported, must be one-at-a-time
                if (testSuite != null)
                    StartTestSuite(testSuite);

                // Runs synchronously on the calling thread, which is the script's worker thread
                // when a script calls this method.
                var result = compiler.CompileAndRun(code, argument);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // SuiteIndex goes up once per nested run, even when that run failed. It starts
                    // again from 0 in RunScript and in ReportIteration when start is true.
                    SuiteIndex++;
                });

                Exceptions.ErrorOnFalse(result, $"failed to CompileAndRun:{fileName}");

                return true;
            }
            catch (Exception error)
            {
                // An exception with this HResult counts as success here. The thread body, Sleep,
                // InvokeCommand and WaitForCanExecute make the same check.
                if (error.HResult == unchecked((int)0x80131530))
                    return true;

                return TraceX.ReturnFalse($"Failed to CompileAndRun: {error.Message}Hresult: {error.HResult}");
            }
        }
        
        /// <summary>
        /// An empty name makes ThrowOnEmptyString throw, and the catch returns false before
        /// anything is closed.
        /// </summary>
        public bool StartTestSuite(string suiteName)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(suiteName, $"no suiteName");

                EndTestCase(); //End current testcase before we end testsuite

                EndTestSuite(); //Must end testsuite before we start new one

                // StartTime is taken here. EndTime and TotalErrorCount are filled in later by
                // EndTestSuite.
                CurrentTestSuite = new TestSuiteData
                {
                    Name = suiteName,
                    StartTime = DateTime.Now,
                };

                StartTestCase("Default testcase"); //Always start with default testcase. User can add their own...

                // Writes to standard output only. It adds nothing to the Logs collection.
                Console.Out.WriteLine($"Testsuite: {suiteName}");

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to : {error.Message}");
            }
        }

        /// <summary>
        /// Calling this with no suite open is harmless: it still closes a case if one can be filed,
        /// then returns true.
        /// </summary>
        public bool EndTestSuite()
        {
            try
            {
                //Always end a possible active testcase before we end testsuite
                EndTestCase(); 

                //No active testsuite is OK...
                if (CurrentTestSuite == null)
                    return true;

                CurrentTestSuite.EndTime = DateTime.Now;

                // Stores LoggerModel's running total at this moment, not a count for this suite
                // alone. RunScript resets that total once per run, so later suites include the
                // errors of earlier ones.
                CurrentTestSuite.TotalErrorCount = LoggerModel.Inst.ErrorCount;

                // Once filed, the suite stays in TestSuites until the next RunScript clears the
                // list.
                TestSuites.Add(CurrentTestSuite);

                CurrentTestSuite = null;

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to EndTestSuite: {error.Message}");
            }
        }

        public bool StartTestCase(string name)
        {
            try
            {
                //We have to end possible current testcase before starting a new one
                EndTestCase();

                // CurrentTestCase is replaced even when EndTestCase could not file the old case
                // because no suite was open.
                CurrentTestCase = new TestCaseData
                {
                    Name = name,
                    StartTime = DateTime.Now
                };

                Console.Out.WriteLine($"Testcase: {name}");

                return true;

            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to StartTestCase: {error.Message}");
            }
        }

        /// <summary>
        /// Stores the script's info dictionary as given, null included. A change notification is
        /// raised for bindings.
        /// </summary>
        public bool StartScript(Dictionary<string, string> info)
        {
            try
            {
                ScriptInfo = info;

                return true;
            }
            catch(Exception error)
            {
                return TraceX.ReturnFalse($"Failed to StartScript: {error.Message}");
            }
        }

        /// <summary>
        /// Formats the dump as time, title, colon and text. For example, title x with a string
        /// array of a and b gives the current time, then x: a, b. Unlike the one-argument overload,
        /// this sets Dump on the calling thread.
        /// </summary>
        public bool HandleDump(string title, object dumpObject)
        {
            try
            {
                var dump = GetDumpString(dumpObject);

                Dump = $"{DateTime.Now} {title}: {dump}";

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to HandleDump: {error.Message}");
            }
        }

        public bool HandleDump(object dumpObject)
        {
            try
            {
                var dump = GetDumpString(dumpObject);

                // The bound property is set on the UI thread, as in the other calls from scripts.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Dump = dump;
                });

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to Dump: {error.Message}");
            }
        }

        /// <summary>
        /// Null gives null, and a string array is joined with a comma and a space. Every other
        /// object uses its ToString, so other arrays and collections print their type name, not
        /// their items.
        /// </summary>
        private string GetDumpString(object dumpObject)
        {
            try
            {
                if (dumpObject == null)
                    return null;

                if (dumpObject is string[])
                    return string.Join(", ", dumpObject as string[]);

                return dumpObject.ToString();
            }
            catch (Exception error)
            {
                return TraceX.ReturnNothing($"Failed to GetDumpString: {error.Message}") as string;
            }
        }

        /// <summary>
        /// IPAddress.Parse throws on text that is not an address, and the catch returns false.
        /// Connect only fixes the default remote end for UDP, and Encoding.ASCII replaces
        /// characters outside ASCII with a question mark. The client is disposed as soon as the
        /// datagram is sent.
        /// </summary>
        public bool SendUdp(string ip, int port, string message)
        {
            try
            {
                using (var client = new System.Net.Sockets.UdpClient())
                {
                    var endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ip), port);

                    client.Connect(endPoint);

                    var data = System.Text.Encoding.ASCII.GetBytes(message);

                    client.Send(data, data.Length);
                }

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to SendUdp: {error.Message}");
            }
        }

        public bool Comment(string comment)
        {
            try
            {
                // With no open test case, the comment is dropped and the call still reports
                // success.
                if (CurrentTestCase == null)
                    return true;

                Exceptions.ThrowOnNull(CurrentTestCase.Comments, $"failed to initialize comments");

                CurrentTestCase.Comments.Add(comment);

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to Comment: {error.Message}");
            }
        }

        /// <summary>
        /// Does nothing when either the case or the suite is missing. With no suite open, the case
        /// stays current and is never filed.
        /// </summary>
        public bool EndTestCase()
        {
            try
            {
                if (CurrentTestCase == null || CurrentTestSuite == null)
                    return true;

                CurrentTestCase.EndTime = DateTime.Now;

                // Like the suite, the case stores LoggerModel's running total at the moment it
                // closes.
                CurrentTestCase.TotalErrorCount = LoggerModel.Inst.ErrorCount;

                CurrentTestSuite.TestCases.Add(CurrentTestCase);

                CurrentTestCase = null;

                return true;
            }
            catch(Exception error)
            {
                return TraceX.ReturnFalse($"Failed to end testcase: {error.Message}");
            }
        }


        /// <summary>
        /// Initialize command dictionary
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            try
            {
                // Loads the recent-scripts list and settings before the client is scanned.
                MruModel.Inst.LoadMru();

                SleepBetweenCommands = SettingsModel.Inst.GetInt("SleepBetweenScriptCommands", 0);

                // Commands are picked by the simple type name ICommand, so any property whose type
                // is called ICommand counts, whatever its namespace.
                var commandProps = AppModel.Inst.ClientProps.Where(x => (x.PropertyType.Name == "ICommand")).ToList();

                var newCommands = new Dictionary<string, ICommand>();

                foreach (var item in commandProps)
                {
                    // The command instance is read once here. A client that later replaces a
                    // command property keeps serving the old instance until Initialize runs again.
                    newCommands[item.Name] = item.GetValue(AppModel.Inst.Client) as ICommand;

                    commandToDescription[item.Name] = item.Name;

                    var description = item.GetCustomAttribute(typeof(DescriptionAttribute), true) as DescriptionAttribute;

                    if (description != null)
                        commandToDescription[item.Name] = description.Description;
                }

                // Both dictionaries are built in full and then swapped in, so a failure partway
                // leaves the previous ones in use. commandToDescription, however, is updated in
                // place.
                commands = newCommands;

                var newProperties = new Dictionary<string, PropertyInfo>();

                foreach (var item in AppModel.Inst.ClientProps.Where(x => (x.PropertyType.Name != "ICommand")).ToList())
                    newProperties[item.Name] = item;

                properties = newProperties;

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to Initialize: {error.Message}");
            }
        }

        /// <summary>
        /// Only the BreakingStep property name is acted on. Every other name falls through without
        /// effect.
        /// </summary>
        private void Inst_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BreakingStep":
                    HandleBreakingStep();
                    break;

                default:
                    break;
            }
        }

        private bool HandleBreakingStep()
        {
            try
            {
                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to : {error.Message}");
            }
        }

        /// <summary>
        /// An empty name throws and the method returns false before anything is written. Otherwise
        /// the old file is backed up, then overwritten, and the name becomes the current script and
        /// is added to the recent list.
        /// </summary>
        public bool SaveScript(string script, string fileName)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(fileName, "no script file");

                Backup(fileName);

                File.WriteAllText(fileName, script);

                ScriptFileName = fileName;

                MruModel.Inst.AppendScript(fileName, true);

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to SaveScript: {error.Message}");
            }
        }

        /// <summary>
        /// A file that does not exist yet needs no backup and counts as success. For a.cs the copy
        /// is a.cs.bak, and it replaces the previous backup, so only one earlier version is kept.
        /// </summary>
        private bool Backup(string fileName)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(fileName, "no fileName");

                if (File.Exists(fileName) == false)
                    return true;

                var backupFile = $"{fileName}.bak";

                File.Copy(fileName, backupFile, overwrite: true);

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to Backup scriptFile: {error.Message}");
            }
        }

        public bool AddTraceItem(TraceItem trace)
        {
            try
            {
                // Traces are kept only during a run with an open test case. All other traces are
                // ignored and still report success.
                if (State != States.Running  || CurrentTestCase == null)
                    return true;

                // Only the first trace of a case stores the script file and the execution line
                // current at that moment. Later traces add only their text.
                if (CurrentTestCase.Traces.Count == 0)
                {
                    CurrentTestCase.ScriptFile = executingScriptFile;
                    CurrentTestCase.TracedExecutionLine = ExecutionLine;
                }

                CurrentTestCase.Traces.Add(trace.ToString());

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to AddTraceItem: {error.Message}");
            }
        }

        /// <summary>
        /// An empty name throws, and the catch turns that into null. A missing file also returns
        /// null, without changing ScriptFileName or the recent list.
        /// </summary>
        public string LoadScript(string fileName)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(fileName, "no script file");

                if (File.Exists(fileName) == false)
                    return null;

                ScriptFileName = fileName;

                MruModel.Inst.AppendScript(fileName, false);

                return File.ReadAllText(fileName);
            }
            catch(Exception error)
            {
                TraceX.TraceError($"failed to load script: {error.Message}");
                return null;
            }
        }

        public bool StopScript()
        {
            try
            {
                // Message suppression is turned off before the abort, so it is off even when no
                // thread is alive.
                AppModel.Inst.SuppressMessages = false;

                if (thread != null && thread.IsAlive)
                {
                    thread.Abort();
                }

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to StopScript: {error.Message}");
            }
        }

        /// <summary>
        /// Resets the run's state in order: errors, logs, suites, a fresh suite named after the
        /// script, the logger's error total and the progress fields. Only then is the script
        /// compiled and handed to a new thread.
        /// </summary>
        public bool RunScript(string script)
        {
            try
            {
                CompilationErrors = null;

                Logs.Clear();

                TestSuites.Clear();

                //The script executed by this method is the...testsuite
                //where all testcases can be found (as methods within the same class)
                StartTestSuite(ScriptFileName);

                CurrentSuiteName = ScriptFileName;

                LoggerModel.Inst.ResetErrors();

                ProgressText = null;

                ProgressValue = 0;

                // Suites are counted in the text before PreProcess rewrites it.
                SuiteCount = GetSuiteCount(script);

                SuiteIndex = 0;

                script = PreProcess(script); // Handle #directives

                Assembly result = compiler.Compile(script);

                // On a compile failure the compiler's errors are published for the view and false
                // is returned. State stays as it was and no thread starts.
                if (result == null)
                {
                    CompilationErrors = compiler.CompilationErrors;

                    return TraceX.ReturnFalse("failed to generate assembly");
                }

                Inst.ScriptStartTime = DateTime.Now;

                thread = new Thread(RunScript);

                // Below-normal priority keeps the script thread behind the UI thread it keeps
                // calling into.
                thread.Priority = ThreadPriority.BelowNormal;

                // Messages stay suppressed for the whole run, until StopScript turns suppression
                // off.
                AppModel.Inst.SuppressMessages = true;

                State = States.Running;

                ExecutingScript = script;

                ExecutingScriptFile = ScriptFileName;

                // Started once the run's state is set, so the script's first traces are kept.
                thread.Start(result);

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to  run script: {error.Message}");
            }
        }

        /// <summary>
        /// Counts lines whose trimmed text starts with Master.Run. Splitting on both CR and LF
        /// leaves empty entries for CRLF endings, and those never match. A script with two such
        /// calls gives 2, and a line commented out with // gives nothing. An empty script makes the
        /// check throw, and 0 is returned.
        /// </summary>
        private int GetSuiteCount(string scriptText)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(scriptText, "no scriptText");

                var lines = scriptText.Split(new char[] { '\r', '\n' }).Count(x => (x.Trim().StartsWith("Master.Run")));

                return lines;
            }
            catch(Exception error)
            {
                TraceX.TraceError($"failed to get suite count: {error.Message}");
                return 0;
            }
        }

        private string PreProcess(string script)
        {
            try
            {
                // The folder comes from the current ScriptFileName, not from the text being
                // processed.
                SCRIPT_DIRECTORY = Path.GetDirectoryName(scriptFileName) + Path.DirectorySeparatorChar;

                // Every occurrence of the token is replaced, including inside strings and longer
                // identifiers. A script in folder tests gets @"tests\" on Windows, and the
                // verbatim literal keeps the backslashes intact.
                script = script.Replace("SCRIPT_DIRECTORY", "@\"" + SCRIPT_DIRECTORY + "\"");

                return script;
            }
            catch(Exception error)
            {
                return TraceX.ReturnNothing($"failed to preProcess script: {error.Message}") as string;
            }
        }

        /// <summary>
        /// Thread body. It runs the compiled assembly through the shared compiler and turns a false
        /// result into an error trace. The finally block runs on every path, including the early
        /// return in the catch.
        /// </summary>
        private static void RunScript(object data)
        {
            try
            {
                var result = data as Assembly;

                Exceptions.ThrowOnNull(result, "no assembly");

                Exceptions.ThrowOnFalse(Inst.Compiler.RunScript(result, null), "the script returned false");

                return;
            }
            catch (Exception error)
            {
                if (error.HResult == unchecked((int)0x80131530))
                    return;

                TraceX.TraceError($"failed to run script: {error.Message} {error.HResult}");
                return;
            }
            finally
            {
                // Closing the suite here files the last open case and suite before the report is
                // written.
                Inst.EndTestSuite();

                // The report is written on the worker thread, before the UI is told that the run
                // is done.
                Inst.reporter.WriteReport(Inst.TestSuites);

                // BeginInvoke queues the callback and lets the worker thread end without waiting
                // for the UI.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Inst.State = States.Done;

                    // Shutdown happens only when ShutdownWhenDone is set and no debugger is
                    // attached, so a debugging session keeps the application open.
                    var shundown = Inst.ShutdownWhenDone && !Debugger.IsAttached;

                    TraceX.TraceInfo($"script done, shutdown: {shundown}");

                    if (shundown)
                        Application.Current.Shutdown();
                }));

            }
        }


        /// <summary>
        /// Lists each client property with its type name cut to the last dot-separated part, so
        /// System.Boolean becomes Boolean. Returns null if the list cannot be built, for instance
        /// before Initialize has run.
        /// </summary>
        public List<CommandData> GetProperties()
        {
            try
            {
                var result = new List<CommandData>();

                foreach (var key in properties.Keys)
                {
                    var returnType = properties[key].PropertyType.ToString();

                    returnType = returnType.Split(new char[] { '.' }).Last();

                    result.Add(new CommandData(key, returnType, "Properties"));
                }

                return result;
            }
            catch (Exception error)
            {
                TraceX.TraceError($"failed to get properties: {error.Message}");
                return null;
            }
        }

        /// <summary>
        /// The description from commandToDescription goes in the second argument, where
        /// GetProperties puts the type name. Returns null if the list cannot be built.
        /// </summary>
        public List<CommandData> GetCommands()
        {
            try
            {
                var result = new List<CommandData>();

                foreach (var key in commands.Keys)
                {
                    string tooltip = null;

                    commandToDescription.TryGetValue(key, out tooltip);

                    result.Add(new CommandData(key, tooltip, "Commands"));
                }

                return result;
            }
            catch (Exception error)
            {
                TraceX.TraceError($"failed to get command: {error.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns a fixed list of twelve entries in the group Meta commands, in the order they are
        /// added below, none with a second value.
        /// </summary>
        public List<CommandData> GetMetaCommands()
        {
            try
            {
                var result = new List<CommandData>();

                var progress = new CommandData("Progress", null, "Meta commands");

                var run = new CommandData("Run", null, "Meta commands");

                var logError = new CommandData("LogError", null, "Meta commands");

                var logSuccess = new CommandData("LogSuccess", null, "Meta commands");

                var startTestCase = new CommandData("StartTestCase", null, "Meta commands");

                var endTestCase = new CommandData("EndTestCase", null, "Meta commands");

                var startTestSuite = new CommandData("StartTestSuite", null, "Meta commands");

                var endTestSuite = new CommandData("EndTestSuite", null, "Meta commands");

                var dump = new CommandData("Dump", null, "Meta commands");

                var verify = new CommandData("Verify", null, "Meta commands");

                var sendUdp = new CommandData("SendUdp", null, "Meta commands");

                var comment = new CommandData("Comment", null, "Meta commands");

                result.Add(progress);
                result.Add(run);
                result.Add(logError);
                result.Add(logSuccess);
                result.Add(startTestCase);
                result.Add(endTestCase);
                result.Add(startTestSuite);
                result.Add(endTestSuite);
                result.Add(dump);
                result.Add(verify);
                result.Add(sendUdp);
                result.Add(comment);

                return result;
            }
            catch (Exception error)
            {
                return TraceX.ReturnNothing($"failed to get metaCommands: {error.Message}") as List<CommandData>;
            }
        }

        /// <summary>
        /// Used by script to log error
        /// </summary>
        /// <param name="errorString"></param>
        public void LogError(string errorString)
        {
            try
            {
                // The log entry is added through Log, which blocks until the UI thread has added
                // it. A failure is recorded only when a test case is open.
                Log(errorString, LogData.Severities.Error);

                if (CurrentTestCase != null)
                    CurrentTestCase.AddFailure(errorString);

            }
            catch (Exception error)
            {
                TraceX.TraceError($"failed to log error: {error.Message}");
            }
        }

        /// <summary>
        /// Used by script to log success
        /// </summary>
        /// <param name="successString"></param>
        public void LogSuccess(string successString)
        {
            // Only adds a log entry. Unlike LogError, it records nothing on the current test case.
            Log(successString, LogData.Severities.Success);
        }

        /// <summary>
        /// Invoke is synchronous, so the calling script thread waits until the entry is in Logs.
        /// </summary>
        private void Log(string log, LogData.Severities severity)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AddLog(log, severity);
                });
            }
            catch (Exception error)
            {
                TraceX.TraceError($"failed to log: {error.Message}");
            }
        }

        /// <summary>
        /// With start true and current 0, StartTime is reset as the first iteration begins. Any
        /// start report also resets SuiteIndex and ProgressValue, so the suite counter restarts for
        /// each iteration.
        /// </summary>
        public void ReportIteration(int current, int total, bool start)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (start == true && current == 0)
                        StartTime = DateTime.Now;

                    Inst.IterationValue = current;

                    Inst.Iterations = total;

                    if (start)
                    {
                        Inst.SuiteIndex = 0;

                        Inst.ProgressValue = 0;
                    }
                });
            }
            catch (Exception error)
            {
                // The value from ReturnNothing is discarded, and the failure is only reported
                // through TraceX.
                TraceX.ReturnNothing($"Failed to : {error.Message}");
            }
        }

        public void ReportProgress(double value, string text)
        {
            try
            {
                // Both fields are set in one blocking call on the UI thread, so the bar and its
                // text change together.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Inst.ProgressValue = value;

                    Inst.ProgressText = text;
                });
            }
            catch (Exception error)
            {
                TraceX.TraceError($"failed to report progress: {error.Message}");
            }
        }

        /// <summary>
        /// The execution line is posted without waiting, then the property is set synchronously on
        /// the UI thread by a reflection lookup on the client's runtime type. An unknown name is
        /// skipped without a log entry, and errors inside are only traced. In both cases the method
        /// still returns true.
        /// </summary>
        public bool SetProperty(string propertyName, object value, int lineNumber = 0)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExecutionLine = lineNumber;
                }));

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var property = AppModel.Inst.Client.GetType().GetProperty(propertyName);

                        if (property == null)
                            return;

                        property.SetValue(AppModel.Inst.Client, value);

                        AddLog(string.Format("Set {0} Value: {1}", propertyName, value == null ? "NULL" : value.ToString()), LogData.Severities.Info);
                    }
                    catch(Exception error)
                    {
                        TraceX.TraceError($"failed to set property: {error.Message}");
                    }
                });

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to SetProperty: {error.Message}");
            }
        }

        /// <summary>
        /// Works like SetProperty, but the value is captured by the closure. Invoke blocks until
        /// the lookup has run, so result is final when it is returned. An unknown name or an error
        /// inside gives null.
        /// </summary>
        public object GetProperty(string propertyName, int lineNumber = 0)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExecutionLine = lineNumber;
                }));

                object result = null;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var property = AppModel.Inst.Client.GetType().GetProperty(propertyName);

                        if (property == null)
                            return;

                        result = property.GetValue(AppModel.Inst.Client);

                        Log(string.Format("Get {0} Value: {1}", propertyName, result == null ? "NULL" : result.ToString()), LogData.Severities.Info);
                    }
                    catch (Exception error)
                    {
                        TraceX.TraceError($"failed to set property: {error.Message}");
                    }
                });

                return result;
            }
            catch (Exception error)
            {
                // On an outer failure, whatever ReturnFalse yields is returned boxed as object,
                // not null.
                return TraceX.ReturnFalse($"Failed to SetProperty: {error.Message}");
            }
        }

        public bool ResetErrors()
        {
            try
            {
                // Snapshot that later ExitOnError calls compare against. Call it at the point from
                // which new errors should count.
                ErrorCounter = LoggerModel.Inst.ErrorCount;

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to ResetErrors: {error.Message}");
            }
        }

        public bool Sleep(int millseconds, int lineNumber)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExecutionLine = lineNumber;
                }));

                // Waits of 1000 ms or less are a single sleep with no progress updates. A value of
                // -1 is Timeout.Infinite and blocks until the thread is interrupted or aborted,
                // while other negative values throw and the method returns false.
                if (millseconds <= 1000)
                {
                    Thread.Sleep(millseconds);
                    return true;
                }

                var index = 0;
                while(index < millseconds)
                {
                    // The last step sleeps only what is left.
                    var step = Math.Min(500, millseconds - index);

                    Thread.Sleep(step);

                    index += step;

                    // Integer math. For 1200 ms the steps give 41, 83 and 100, and 1200 ms are
                    // slept in total. 100 * index overflows int above roughly 21 million ms.
                    var percentage = 100 * index / millseconds;
                    
                    // Posted without waiting, so the script thread is not held up by progress
                    // updates.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SleepPercentage = percentage;
                    }));
                }

                // Resets the progress display after the last step.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SleepPercentage = 0;
                }));

                return true;
            }
            catch (Exception error)
            {
                if (error.HResult == unchecked((int)0x80131530))
                    return true;

                return TraceX.ReturnFalse($"Failed to Sleep: {error.Message}");
            }
        }

        /// <summary>
        /// Returns false when no errors were added since the last ResetErrors. Otherwise it traces
        /// and logs the message as an error, which also records a failure on the open test case,
        /// and returns true.
        /// </summary>
        public bool ExitOnError(string message)
        {
            try
            {
                if (ErrorCounter == LoggerModel.Inst.ErrorCount)
                    return false;

                TraceX.TraceError($"Script ExitOnError:{message}");

                LogError(message);

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to : {error.Message}");
            }
        }

        /// <summary>
        /// Posts the line, sleeps for SleepBetweenCommands, then looks up the trimmed name. An
        /// unknown name or a null command throws and returns false. A wait that times out only logs
        /// a warning and returns true. CanExecute is checked again on the UI thread right before
        /// Execute, because it can change after the wait. A command that then refuses also gets
        /// only a warning, and true is returned.
        /// </summary>
        public bool InvokeCommand(string commandName, object param = null, int lineNumber = 0)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExecutionLine = lineNumber;
                }));

                Thread.Sleep(SleepBetweenCommands);

                commandName = commandName.Trim();

                Exceptions.ThrowOnFalse(commands.ContainsKey(commandName), "unknown command");

                var cmd = commands[commandName];

                Exceptions.ThrowOnNull(cmd, $"Command delegate is null: {commandName}");

                if (WaitForCanExecute(cmd, param) == false)
                {
                    Log($"Timedout on canExecute: {commandName}", LogData.Severities.Warning);
                    return true;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (cmd.CanExecute(param) == true)
                    {
                        cmd.Execute(param);

                        AddLog(string.Format("Invoke {0}, Param: {1}", commandName, param == null ? "NULL" : param.ToString()), LogData.Severities.Info);
                    }
                    else
                        AddLog(string.Format("Can't execute {0}, Param: {1}", commandName, param == null ? "NULL" : param.ToString()), LogData.Severities.Warning);
                });

                return true;
            }
            catch (Exception error)
            {
                if (error.HResult == unchecked((int)0x80131530))
                    return true;

                return TraceX.ReturnFalse($"Failed to InvokeCommand: {error.Message}");
            }
        }

        /// <summary>
        /// Polls CanExecute on the UI thread every 100 ms until it is true or more than
        /// RetryCommands ms have passed. With 250, checks run at about 0, 100, 200 and 300 ms, and
        /// after a failing fourth check the method returns false. An exception from CanExecute
        /// counts as false for that round.
        /// </summary>
        private bool WaitForCanExecute(ICommand cmd, object param)
        {
            try
            {
                // With no retry budget, the decision is left to the single CanExecute check in
                // InvokeCommand.
                if (RetryCommands == 0)
                    return true;

                var watch = new Stopwatch();

                watch.Start();

                while (true)
                {
                    var canExecute = false;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try { canExecute = cmd.CanExecute(param); }
                        catch (Exception error)
                        {
                            if (error.HResult == unchecked((int)0x80131530))
                                return;

                            TraceX.TraceError($"failed on canExecute: {error.Message}");
                        }
                    });

                    if (canExecute == true)
                        return true;

                    if (watch.ElapsedMilliseconds > RetryCommands)
                        return false;

                    Thread.Sleep(100);
                }
            }
            catch (Exception error)
            {
                if (error.HResult == unchecked((int)0x80131530))
                    return true;

                return TraceX.ReturnFalse($"Failed to WaitForCanExecute: {error.Message}");
            }
        }

        /// <summary>
        /// Puts each entry at index 0, so Logs lists the newest entry first. It changes the bound
        /// collection, and every caller in this file reaches it on the dispatcher thread. Each
        /// entry stores the logger's error total, its last error and the script name without its
        /// extension.
        /// </summary>
        private bool AddLog(string log, LogData.Severities severity = LogData.Severities.Info)
        {
            try
            {
                Logs.Insert(0, new LogData(log)
                {
                    TotalErrors = LoggerModel.Inst.ErrorCount,
                    LastError = LoggerModel.Inst.LastError,
                    Severity = severity,
                    Script = Path.GetFileNameWithoutExtension(ScriptFileName),
                });

                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to AddLog: {error.Message}");
            }
        }

        #region SetupCache
        public bool SaveEmulatorSettings()
        {
            try
            {
                return true;
            }
            catch(Exception error)
            {
                return TraceX.ReturnFalse($"Failed to SaveEmulatorSettings: {error.Message}");
            }
        }

        public bool LoadEmulatorSettings()
        {
            try
            {
                return true;
            }
            catch (Exception error)
            {
                return TraceX.ReturnFalse($"Failed to LoadEmulatorSettings: {error.Message}");
            }
        }

        #endregion SetupCache

        /// <summary>
        /// Idle is the default value of the state field, because no code here assigns it. RunScript
        /// sets Running, and the thread's completion callback sets Done.
        /// </summary>
        public enum States
        {
            Idle,
            Running,
            Done,
        }
    }
}
