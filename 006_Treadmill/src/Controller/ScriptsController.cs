using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using Ralvinex;
using Ralvinex.Tracer;
using Treadmill.Data;
using Treadmill.Models;
using Treadmill.Views;

namespace Treadmill.Controller
{
    internal partial class ScriptsController : ControllerBase, IController
    {
        /// <summary>
        /// The constructor delegates setup to Initialize, defined in another part of this partial
        /// class.
        /// </summary>
        public ScriptsController()
        {
            Initialize();
        }

        #region Commands
        /// <summary>
        /// The command properties are get-only, so each must be assigned during construction or
        /// they stay null for bindings.
        /// </summary>
        public ICommand RunScriptCommand { get; }
        public ICommand StopScriptCommand { get; }
        public ICommand SaveScriptCommand { get; }
        public ICommand LoadScriptCommand { get; }
        public ICommand LogErrorCommand { get; }
        public ICommand LogSuccessCommand { get; }
        public ICommand StartTestCaseCommand { get; }
        public ICommand EndTestCaseCommand { get; }
        public ICommand UpdateCurrentTestCaseCommand { get; }
        public ICommand SetPropertyCommand { get; }
        public ICommand CompileCommand { get; }
        public ICommand StartTestSuiteCommand { get; }
        public ICommand EndTestSuiteCommand { get; }
        public ICommand DumpCommand { get; }
        public ICommand SendUdpCommand { get; }
        public ICommand BreakAtLineCommand { get; }
        public ICommand StepThrGhuCommand { get; }
        public ICommand SaveScriptAsCommand { get; }
        public ICommand CommentCommand { get; }
        #endregion Commands
    }
}
