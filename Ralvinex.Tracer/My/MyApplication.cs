using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;
using Microsoft.VisualBasic.ApplicationServices;

namespace Ralvinex.Tracer.My
{
    // Application class for extending the application base support.
    // 
    // This class allows you to handle specific events on the application.
    [EditorBrowsable (EditorBrowsableState.Never)]
    [GeneratedCode ("MyTemplate", "8.0.0.0")]
    internal class MyApplication : ApplicationBase
    {
        [DebuggerNonUserCode()]
        public MyApplication () {}
    }
}
