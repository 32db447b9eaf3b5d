/*
 * Declares the command surface of the scripts controller, one read-only ICommand property per
 * script action, for views to bind to. The constructor's only step is a call to Initialize. Only
 * code inside this class can assign these properties, so any instance a view binds to is the one
 * set here.
 */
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
        /// Constructing the controller is all a caller has to do before binding. Initialize runs
        /// inside the constructor, so the command properties are filled before the first binding
        /// reads them.
        /// </summary>
        public ScriptsController()
        {
            Initialize();
        }

        #region Commands
        /// <summary>
        /// The command properties are assigned by Initialize, during construction.
        /// </summary>
        public ICommand RunScriptCommand { get; private set; }
        /// <summary>
        /// Every setter is private, so a binding that reads one of these properties always gets the
        /// instance this class created.
        /// </summary>
        public ICommand StopScriptCommand { get; private set; }
        public ICommand SaveScriptCommand { get; private set; }
        public ICommand LoadScriptCommand { get; private set; }
        public ICommand LogErrorCommand { get; private set; }
        public ICommand LogSuccessCommand { get; private set; }
        public ICommand StartTestCaseCommand { get; private set; }
        public ICommand EndTestCaseCommand { get; private set; }
        public ICommand UpdateCurrentTestCaseCommand { get; private set; }
        public ICommand SetPropertyCommand { get; private set; }
        public ICommand CompileCommand { get; private set; }
        public ICommand StartTestSuiteCommand { get; private set; }
        public ICommand EndTestSuiteCommand { get; private set; }
        public ICommand DumpCommand { get; private set; }
        public ICommand SendUdpCommand { get; private set; }
        public ICommand BreakAtLineCommand { get; private set; }
        public ICommand StepThrGhuCommand { get; private set; }
        public ICommand SaveScriptAsCommand { get; private set; }
        public ICommand CommentCommand { get; private set; }
        #endregion Commands
    }
}
