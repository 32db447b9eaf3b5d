/*
 * Builds the script commands from ScriptsModel.Inst by wrapping each operation in a
 * DelegateCommand whose parameter is cast to the type the operation takes. Casting with "as" turns
 * a parameter of the wrong type into null. The SetProperty and SendUdp commands instead report
 * CanExecute false for parameters of the wrong shape.
 */
using System.Collections.Generic;
using Treadmill.Models;
using Treadmill.ViewModels;

namespace Treadmill.Controller
{
    internal partial class ScriptsController
    {
        /// <summary>
        /// Each command runs the ScriptsModel operation of the same name with the command's
        /// parameter; BreakAtLine and StepThrGhu have no such operation and stay null.
        /// </summary>
        private void Initialize()
        {
            var model = ScriptsModel.Inst;
            // Run and Stop split on the model State: Run is enabled in every state but Running,
            // Stop only in Running.
            RunScriptCommand = new DelegateCommand(x => model.RunScript(x as string), x => model.State != ScriptsModel.States.Running);
            StopScriptCommand = new DelegateCommand(x => model.StopScript(), x => model.State == ScriptsModel.States.Running);
            // Save writes the parameter text to the current ScriptFileName. Save As writes the
            // loaded script to the file named by the parameter.
            SaveScriptCommand = new DelegateCommand(x => model.SaveScript(x as string, model.ScriptFileName), x => true);
            SaveScriptAsCommand = new DelegateCommand(x => model.SaveScript(model.LoadedScript, x as string), x => true);
            LoadScriptCommand = new DelegateCommand(x => model.LoadScript(x as string), x => true);
            LogErrorCommand = new DelegateCommand(x => model.LogError(x as string), x => true);
            LogSuccessCommand = new DelegateCommand(x => model.LogSuccess(x as string), x => true);
            StartTestCaseCommand = new DelegateCommand(x => model.StartTestCase(x as string), x => true);
            EndTestCaseCommand = new DelegateCommand(x => model.EndTestCase(), x => true);
            // Enabled only while a test case exists, since its Name is set directly.
            UpdateCurrentTestCaseCommand = new DelegateCommand(x => model.CurrentTestCase.Name = x as string, x => model.CurrentTestCase != null);
            // The parameter must be a KeyValuePair<string, object> giving the property name and
            // its value.
            SetPropertyCommand = new DelegateCommand(x => { var p = (KeyValuePair<string, object>)x; model.SetProperty(p.Key, p.Value); }, x => x is KeyValuePair<string, object>);
            CompileCommand = new DelegateCommand(x => model.Compiler.Compile(x as string), x => true);
            StartTestSuiteCommand = new DelegateCommand(x => model.StartTestSuite(x as string), x => true);
            EndTestSuiteCommand = new DelegateCommand(x => model.EndTestSuite(), x => true);
            DumpCommand = new DelegateCommand(x => model.HandleDump(x), x => true);
            // Needs a string array of IP, port text and message. The port goes through int.Parse,
            // so text that is not a number throws.
            SendUdpCommand = new DelegateCommand(x => { var m = (string[])x; model.SendUdp(m[0], int.Parse(m[1]), m[2]); }, x => x is string[] && ((string[])x).Length == 3);
            CommentCommand = new DelegateCommand(x => model.Comment(x as string), x => true);
        }
    }
}
