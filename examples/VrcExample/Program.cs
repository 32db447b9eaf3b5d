/*
 * Command-line example that drives a VRC device through VRCLibraryNET over one connection. After
 * opening it, it calls one function of each group in turn: device info, diagnostics, writing and
 * reading a file and reading a missing one, a configuration read, a trigger, list A, an output and
 * I/O read, a snapshot, the clock, a signature, strobe configuration and a firmware upload with a
 * progress query. It then runs a broadcast search, streams live images for half a second and runs
 * a results receiver on the local port for ten seconds before closing. Only a failed open ends the
 * run early; the other calls' codes are printed or ignored.
 */
using System;
using System.Text;
using System.Threading;
using VRC;
using VRCLibrary.NET;
using VRCLibrary.NET.Streamer;

// Runs a few jobs of each group against the VRC device at the address given, then a live-image
// run and a results receiver on the local port given.
// usage: mono VrcExample.exe <device ip> <device port> <broadcast port> <receiver port>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.WriteLine("usage: VrcExample <device ip> <device port> <broadcast port> <receiver port>");
            return 1;
        }
        var lib = new VRCLibraryNET();
        // A non-zero code is treated as failure and ends the run with exit code 2 after it is
        // printed.
        int rc = lib.OpenConnection(args[0], ushort.Parse(args[1]));
        Console.WriteLine("open: {0}, connected {1}, nop {2}", rc, lib.IsConnected(), lib.VRC_NOP());
        if (rc != 0) return 2;

        lib.VRC_GetDeviceInfo(out C_GetDeviceInfo info);
        Console.WriteLine("device: serial {0}, board {1} rev {2}, {3}, {4} channels", info.SerialNumber, info.BoardCode, info.BoardRevision, info.Description, info.NumHardwareChannel);
        lib.VRC_GetDiagnostic(out C_GetDiagnostic diag);
        Console.WriteLine("diagnostic: {0}, temperature: {1}", diag.DiaGlobal, diag.DiagTemperature.Description);
        Console.WriteLine("write file: {0}", lib.VRC_WriteFile("hello.txt", "hello VRC"));
        lib.VRC_ReadFile("hello.txt", out string text);
        Console.WriteLine("read file: {0}", text);
        Console.WriteLine("read missing file: {0}", lib.VRC_ReadFile("missing.txt", out string none));
        // Both start null and are passed by ref for VRC_ReadConf to fill, with the filter "name"
        // as the output line says.
        C_Configuration cfg = null;
        C_ConfigurationMetadata meta = null;
        lib.VRC_ReadConf(ref cfg, ref meta, true, "name");
        Console.WriteLine("configuration (filter \"name\"): {0} / {1}", cfg.cfgDevice, meta.metaDevice);
        Console.WriteLine("trigger: {0} {1}", lib.VRC_TriggerStart(500, 0, "ev1"), lib.VRC_TriggerStop("ev1"));
        lib.VRC_GetListA(out string listA, out int countA);
        Console.WriteLine("list A: {0} plates", countA);
        lib.VRC_OutputOn(2);
        lib.VRC_ReadIO(out C_IOStatus inputs, out C_IOStatus outputs);
        Console.WriteLine("output 2 on: {0}", outputs.Status[2]);
        // The bitmap may be null, so its size is read with ?. and prints blank in that case.
        rc = lib.VRC_GetImage(80, 0, 320, 240, out DateTime stamp, out System.Drawing.Bitmap image);
        Console.WriteLine("snapshot: {0}, {1}x{2} at {3}", rc, image?.Width, image?.Height, stamp);
        lib.VRC_ReadDateTime(out DateTime now, out int zone, out int daylight);
        Console.WriteLine("clock: {0}, zone {1}, daylight {2}", now, zone, daylight);
        Console.WriteLine("signature: {0}", lib.VRC_WriteSignature("example"));
        lib.VRC_GetStroboConfig(out C_StroboConfig strobo);
        Console.WriteLine("strobe status: {0}", strobo.InternalStroboStatus);
        Console.WriteLine("firmware upload: {0}", lib.VRC_UpdateInstallPack(new byte[] { 1, 2, 3 }, UpdateTypeEnum.UPDATE_FIRMWARE));
        // The pause gives the upload time to progress before its state is queried.
        Thread.Sleep(600);
        lib.VRC_GetUpdateState(out UpdateStatusEnum state, out int percent);
        Console.WriteLine("firmware state: {0} {1}%", state, percent);
        VRCLibraryNET.VRC_BCSearchAll(out C_SearchAllItem[] found, int.Parse(args[2]), "0.0.0.0", 500);
        // A null search result is replaced by an empty array, so the loop runs zero times.
        foreach (var item in found ?? new C_SearchAllItem[0])
            Console.WriteLine("broadcast search: {0} {1} {2}", item.IPAddress, item.MacAddress, item.NetbiosName);

        int frames = 0;
        // frames counts every frame, but only the first prints its size; the stop handler reports
        // the total.
        var live = new VRCLive(lib, 0, (s, e) => { if (frames++ == 0) Console.WriteLine("live frame {0}x{1}", e.Image.Width, e.Image.Height); },
            (s, e) => Console.WriteLine("live stopped after {0} frames", frames));
        Console.WriteLine("live start: {0}", live.Start(50, 160, 120));
        Thread.Sleep(500);
        live.Stop();
        // The pause after Stop gives the stop event time to print before the receiver starts.
        Thread.Sleep(200);

        var receiver = new VRCReceiverNET("127.0.0.1", ushort.Parse(args[3]), 2000, VRCReceiverNET.ReceiverProtocol.STANDARD, Encoding.ASCII,
            (s, e) => Console.WriteLine("result received:\n" + e.StandardResult.GetTextResult()), (s, e) => Console.WriteLine("receiver stopped"));
        Console.WriteLine("receiver start: {0}; waiting 10 s for a result (VrcDevice.exe --push 127.0.0.1:{1})", receiver.Start(), args[3]);
        Thread.Sleep(10000);
        receiver.Stop();
        lib.CloseConnection();
        return 0;
    }
}
