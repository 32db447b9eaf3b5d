using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Ralvinex.Tracer;

namespace Treadmill.Models
{
    /// <summary>
    /// What a script calls: each member hands on to ScriptsModel; the line numbers are the
    /// script's own.
    /// </summary>
    public static class Master
    {
        /// <summary>Runs the host's command of that name.</summary>
        public static bool Execute(string command, object param = null, [CallerLineNumber] int line = 0)
        {
            return ScriptsModel.Inst.InvokeCommand(command, param, line);
        }

        /// <summary>Sets the host's property of that name.</summary>
        public static bool Set(string property, object value = null, [CallerLineNumber] int line = 0)
        {
            return ScriptsModel.Inst.SetProperty(property, value, line);
        }

        public static object Get(string property, [CallerLineNumber] int line = 0)
        {
            return ScriptsModel.Inst.GetProperty(property, line);
        }

        /// <summary>Compiles and runs another script file, as a test suite when one is named.</summary>
        public static bool Run(string fileName, string testSuite = null, object argument = null)
        {
            return ScriptsModel.Inst.CompileAndRun(fileName, testSuite, argument);
        }

        /// <summary>Shows the progress: a percentage (a number or its text) and a text.</summary>
        public static void Progress(object value, string text = null)
        {
            ScriptsModel.Inst.ReportProgress(Convert.ToDouble(value, CultureInfo.InvariantCulture), text);
        }

        public static void Iteration(int current, int total, bool start = true)
        {
            ScriptsModel.Inst.ReportIteration(current, total, start);
        }

        public static void LogError(string message)
        {
            ScriptsModel.Inst.LogError(message);
        }

        public static void LogSuccess(string message)
        {
            ScriptsModel.Inst.LogSuccess(message);
        }

        /// <summary>Logs a success when the condition holds, an error otherwise.</summary>
        public static bool Verify(bool condition, string message)
        {
            if (condition)
                LogSuccess(message);
            else
                LogError(message);
            return condition;
        }

        public static bool StartTestCase(string name)
        {
            return ScriptsModel.Inst.StartTestCase(name);
        }

        public static bool EndTestCase()
        {
            return ScriptsModel.Inst.EndTestCase();
        }

        public static bool StartTestSuite(string name)
        {
            return ScriptsModel.Inst.StartTestSuite(name);
        }

        public static bool EndTestSuite()
        {
            return ScriptsModel.Inst.EndTestSuite();
        }

        public static bool Dump(object value)
        {
            return ScriptsModel.Inst.HandleDump(value);
        }

        public static bool Dump(string title, object value)
        {
            return ScriptsModel.Inst.HandleDump(title, value);
        }

        public static bool SendUdp(string ip, int port, string message)
        {
            return ScriptsModel.Inst.SendUdp(ip, port, message);
        }

        public static bool Comment(string comment)
        {
            return ScriptsModel.Inst.Comment(comment);
        }

        public static bool Sleep(int milliseconds, [CallerLineNumber] int line = 0)
        {
            return ScriptsModel.Inst.Sleep(milliseconds, line);
        }

        public static void TraceInfo(string text)
        {
            TraceX.TraceInfo(text);
        }

        public static void TraceWarning(string text)
        {
            TraceX.TraceWarning(text);
        }

        public static void TraceError(string text)
        {
            TraceX.TraceError(text);
        }

        /// <summary>Errors from here on count for ExitOnError.</summary>
        public static bool ResetErrors()
        {
            return ScriptsModel.Inst.ResetErrors();
        }

        /// <summary>Stops the script when errors were traced since ResetErrors.</summary>
        public static bool ExitOnError(string message)
        {
            bool exit = ScriptsModel.Inst.ExitOnError(message);
            if (exit)
                ScriptsModel.Inst.StopScript();
            return exit;
        }
    }
}
