/*
 * Tests the scripting side that runs without WPF: ScriptCompiler compiles C# script text and runs
 * it with an Argument, and ScriptsModel gathers commands and properties from the view model set on
 * AppModel.Inst.Client. ScriptsReporter writes suite results as XML into the folder named by the
 * ScriptLogsDirectory setting. The class sits in the "Tracer" collection because scripts write
 * through the static tracer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ralvinex.Tracer;
using Treadmill.Data;
using Treadmill.Models;
using Xunit;

namespace Vision.Tests
{
    /// <summary>The parts of a Treadmill run that need no WPF: compiling and running a script,
    /// and the report it leaves.</summary>
    [Collection("Tracer")]
    public class TreadmillTests
    {
        [Fact]
        public void AScriptIsCompiledAndRunWithItsArgument()
        {
            var output = new List<string>();
            var traces = new List<string>();
            // Added with += so a callback already set keeps working, and removed in finally so it
            // does not outlive the test.
            TraceX.OnAddMessage collect = (msg, bmp) => traces.Add(msg);
            TraceX.AddMessage += collect;
            try
            {
                var compiler = new ScriptCompiler();
                Assert.True(compiler.CompileAndRun(
                    "var list = (List<string>)Argument;\nlist.Add(\"ran\");\nMaster.TraceInfo(\"from the script\");", output));
                Assert.Equal(new[] { "ran" }, output);
                // The text sits between '$' separators in a record, so the match looks for it as a
                // whole field.
                Assert.Contains(traces, t => t.Contains("$from the script$"));
            }
            finally
            {
                TraceX.AddMessage -= collect;
            }
        }

        [Fact]
        public void TheHostsMainViewModelGivesTheScriptCommandsAndProperties()
        {
            Assert.True(ScriptsModel.Inst.Initialize());
            // With no client set, Initialize still succeeds but finds no commands.
            Assert.Empty(ScriptsModel.Inst.GetCommands());

            AppModel.Inst.Client = new PathFinder3.Views.MainViewModel();
            try
            {
                Assert.True(ScriptsModel.Inst.Initialize());
                Assert.Contains("SearchCommand", ScriptsModel.Inst.GetCommands().Select(c => c.Name));
                Assert.Contains("ScriptsCommand", ScriptsModel.Inst.GetCommands().Select(c => c.Name));
                // The property is offered under its own name, with that same name as its
                // description.
                Assert.Contains(ScriptsModel.Inst.GetProperties(), p => p.Name == "DevicesModel" && p.Description == "DevicesModel");
            }
            finally
            {
                // Client is cleared and Initialize runs again, so the singleton goes back to
                // offering no commands.
                AppModel.Inst.Client = null;
                ScriptsModel.Inst.Initialize();
            }
        }

        [Fact]
        public void CompileErrorsKeepTheScriptLinesAndAFailingScriptIsFalse()
        {
            var compiler = new ScriptCompiler();

            Assert.Null(compiler.Compile("int a = 1;\nint b = a;\nundefined();"));
            // The single error is reported at the script's third line, where undefined() is
            // called.
            Assert.Equal(3, Assert.Single(compiler.CompilationErrors).Line);

            Assert.False(compiler.CompileAndRun("throw new Exception(\"boom\");"));
            // An empty script and one that returns false both count as failures.
            Assert.False(compiler.CompileAndRun(""));
            Assert.False(compiler.CompileAndRun("return false;"));
            // a script that cancels itself has run as it should
            Assert.True(compiler.CompileAndRun("throw new OperationCanceledException();"));
        }

        [Fact]
        public void TheReportGoesToTheChosenFolderWithItsFailures()
        {
            string dir = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
            // The report folder is a fresh temporary one, set through the shared settings and
            // cleared in finally.
            SettingsModel.Inst.SetString("ScriptLogsDirectory", dir);
            try
            {
                var testCase = new TestCaseData { Name = "case 1", StartTime = DateTime.Now, EndTime = DateTime.Now, ScriptFile = "a.script", TracedExecutionLine = 7 };
                testCase.Failures.Add(new FailureData("value wrong", "a.script", 4));
                testCase.Traces.Add("12:00 Run: device lost");
                testCase.Comments.Add("first try");
                var suite = new TestSuiteData { Name = "suite", StartTime = DateTime.Now, EndTime = DateTime.Now };
                suite.TestCases.Add(testCase);

                Assert.True(new ScriptsReporter().WriteReport(new List<TestSuiteData> { suite }));

                string report = Assert.Single(Directory.GetFiles(dir));
                Assert.EndsWith("_2.xml", report);
                var failures = XDocument.Load(report).Descendants("failure").ToList();
                // The recorded failure gives lineNumber 4 and TracedExecutionLine gives a second
                // one at 7, so the suite counts 2.
                Assert.Equal(new[] { "4", "7" }, failures.Select(f => (string)f.Attribute("lineNumber")));
                Assert.Equal("2", (string)XDocument.Load(report).Root.Element("testsuite").Attribute("failures"));
                // the report list recognises failures by the lines that start with <failure
                Assert.Equal(2, File.ReadAllLines(report).Count(l => l.Trim().StartsWith("<failure")));
            }
            finally
            {
                SettingsModel.Inst.SetString("ScriptLogsDirectory", null);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
