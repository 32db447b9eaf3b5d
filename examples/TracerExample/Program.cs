using System;
using System.IO;
using Ralvinex.Tracer;

// Writes a few trace records to the file named on the command line, then renames it.
// usage: mono TracerExample.exe <trace file> <new name>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: TracerExample <trace file> <new name>");
            return 1;
        }
        TraceX.TraceFile = args[0];
        TraceX.AddMessage = (msg, bmp) => Console.WriteLine("record: " + msg);
        TraceX.TraceInfo("example started");
        TraceX.TraceWarning("a warning");
        TraceX.TraceError("an error");
        Console.WriteLine(File.ReadAllText(args[0]));
        Console.WriteLine("renamed: " + TraceX.RenameTraceFile(args[1]));
        return 0;
    }
}
