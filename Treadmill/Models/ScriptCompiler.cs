using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralvinex.Tracer;
using Treadmill.Utilities;
using System.Windows;

namespace Treadmill.Models
{
    /// <summary>
    /// Wraps a script snippet in an IScript class, compiles it in memory and runs it with an
    /// optional argument.
    /// </summary>
    class ScriptCompiler
    {
        /// <summary>
        /// The snippet becomes the body of RunScript inside class test, so it may use only the
        /// namespaces imported here unless it writes fully qualified names.
        /// </summary>
        const string PREFIX = "using System; using System.Threading; " +
                             "using System.Collections.Generic; " +
                             "using System.Text; " +
                             "namespace Treadmill.Models {public class test : Treadmill.Models.IScript"+
                             "{public object Argument {set; get;} " +
                             "public bool RunScript(){";

        /// <summary>
        /// Closes RunScript, the class and the namespace; a snippet that falls through without
        /// returning reports true.
        /// </summary>
        const string SUFFIX = "return true;}}}";

        const int OperationCanceledHResult = -2146233029;

        public List<CompilerError> CompilationErrors
        {
            get;
            set;
        }

        public Assembly Compile(string code)
        {
            try
            {
                // User line numbers in compiler errors are shifted by nothing, since PREFIX has no
                // line breaks, but column numbers on the first line include the PREFIX length.
                code = PREFIX + code + SUFFIX;
                var provider = new Microsoft.CSharp.CSharpCodeProvider();
                var param = new CompilerParameters();

                // zero executable
                param.GenerateExecutable = false;

                // generate in memory
                param.GenerateInMemory = true;

                // reference loaded Treadmill assembly
                param.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

                // reference System Assemblies
                param.ReferencedAssemblies.Add("System.dll");
                // the PathFinder and WPF assemblies, as loaded in this process
                foreach (var name in new[] { "PathFinder3", "PathFinderSDK", "System.Xaml", "WindowsBase", "PresentationFramework" })
                {
                    var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == name);
                    if (loaded != null)
                        param.ReferencedAssemblies.Add(loaded.Location);
                }

                // compile to assembly from source code
                var result = provider.CompileAssemblyFromSource(param, code);

                // CompilationErrors is set only on this path; a later successful compile leaves
                // the previous errors in place, and an exception leaves it unchanged.
                if (result.Errors.HasErrors)
                {
                    var errors = new List<CompilerError>();
                    foreach (CompilerError CompErr in result.Errors)
                    {
                        errors.Add(CompErr);
                    }

                    CompilationErrors = errors;
                    TraceX.TraceError("failed to compile");
                    return null;
                }

                return result.CompiledAssembly;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("failed to compile: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Compile and run code
        /// </summary>
        /// <param name="code">script code</param>
        /// <param name="argument">function argument</param>
        public bool CompileAndRun(string code, object argument = null)
        {
            try
            {
                Exceptions.ThrowOnEmptyString(code, "no script content");
                var assembly = Compile(code);
                Exceptions.ThrowOnNull(assembly, "failed to create assembly: ");
                // A script that returns false, or throws, fails the run.
                Exceptions.ThrowOnFalse(RunScript(assembly, argument), "failed to run assembly: ");
                return true;
            }
            catch (Exception ex)
            {
                // This HResult is the one carried by OperationCanceledException; a script that
                // stops by cancelling, or is aborted by Stop, counts as a successful run.
                if (ex.HResult == OperationCanceledHResult || ex is System.Threading.ThreadAbortException)
                    return true;

                return TraceX.ReturnFalse("Failed to CompileAndRun: " + ex.Message);
            }
        }

        /// <summary>
        /// Run Script assembly
        /// </summary>
        /// <param name="script">assembly</param>
        /// <param name="argument">function argument</param>
        public bool RunScript(Assembly script, object argument = null)
        {
            bool result = true;
            Type[] types = script.GetExportedTypes();
            foreach (Type t in types)
            {
                Type[] interfaces = t.GetInterfaces();
                foreach (Type inter in interfaces)
                {
                    if (inter == typeof(IScript))
                    {
                        // Only types with a public parameterless constructor are instantiated;
                        // others implementing IScript are silently skipped.
                        var constructor = t.GetConstructor(Type.EmptyTypes);
                        if (constructor != null &&
                            constructor.IsPublic)
                        {
                            // Every exported IScript type in the assembly runs, each getting the
                            // same argument object; the wrapper above produces exactly one. The
                            // run fails when any of them returns false.
                            var obj = constructor.Invoke(null) as IScript;
                            if (obj != null)
                            {
                                obj.Argument = argument;
                                result &= obj.RunScript();
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
