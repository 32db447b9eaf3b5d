using System.ComponentModel;
using System.Diagnostics;
using System.CodeDom.Compiler;
using Microsoft.VisualBasic.Devices;

namespace Ralvinex.Tracer.My
{
    [EditorBrowsable (EditorBrowsableState.Never)]
    [GeneratedCode ("MyTemplate", "8.0.0.0")]
    internal class MyComputer : Computer
    {
        [DebuggerHidden()]
        [EditorBrowsable (EditorBrowsableState.Never)]
        public MyComputer () {}
    }
}
