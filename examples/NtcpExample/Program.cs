/*
 * Command-line example that opens one NTCP connection and sends five commands over it, each with a
 * 2000 ms timeout: ping, device info, status, a file write and a read of the same file name. Each
 * Send result is cast back to its command type to read the reply fields. After connecting, only a
 * failed ping ends the run early, with exit code 2; the file steps print the error message in
 * place of their result.
 */
using System;
using System.IO;
using System.Text;
using Ralvinex.NTCP;
using Ralvinex.NTCP.Nautilus;

// Talks NTCP to the device at the address given: ping, device info, status, then a file written
// and read back.  usage: mono NtcpExample.exe <device ip> [file name] [file text]
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: NtcpExample <device ip> [file name] [file text]");
            return 1;
        }
        // The file name and text have defaults, so only the device address is required.
        string name = args.Length > 1 ? args[1] : "example.txt";
        string text = args.Length > 2 ? args[2] : "written by NtcpExample";
        // The host is disposed when the block ends, including on the early return after a failed
        // ping.
        using (var host = new NtcpHost())
        {
            host.Connect(args[0], NtcpHost.PORT);

            var ping = (PingCommand<string>)new PingCommand<string> { Message = "hello" }.Send(host, 2000);
            if (ping.IsError()) { Console.WriteLine("ping failed: " + ping.ErrorMessage()); return 2; }
            Console.WriteLine("ping: {0} (length {1})", ping.Message, ping.Length);

            var info = (DeviceInfoCommand)new DeviceInfoCommand().Send(host, 2000);
            Console.WriteLine("device info: board {0} rev {1}, serial {2}, system {3}, inputs {4}, outputs {5}",
                info.BoardCode, info.BoardRevision, info.BoardSerial, info.SystemVersion, info.NumInputs, info.NumOutputs);

            var status = (StatusCommand)new StatusCommand().Send(host, 2000);
            Console.WriteLine("status: core {0}, program {1} {2}, demo {3}, channels {4}",
                status.CoreVersion, status.ProductName, status.StatusProgram, status.Demo, status.Channels.Count);

            // The text is UTF-8 encoded into a memory stream that serves as the file body.
            var write = new FileCommand { Operation = FileCommand.Operations.WRITE, Filename = name,
                File = new MemoryStream(Encoding.UTF8.GetBytes(text)) }.Send(host, 2000);
            Console.WriteLine("file write: " + (write.IsError() ? write.ErrorMessage() : "ok"));

            var read = (FileCommand)new FileCommand { Operation = FileCommand.Operations.READ, Filename = name }.Send(host, 2000);
            Console.WriteLine("file read: " + (read.IsError() ? read.ErrorMessage() : new StreamReader(read.File).ReadToEnd()));
        }
        return 0;
    }
}
