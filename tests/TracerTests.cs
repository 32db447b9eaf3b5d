/*
 * Checks the static tracer's output: each trace call builds one '$'-separated record and hands it
 * to the AddMessage callback, to a UDP datagram the tests receive on loopback port 33333 and to
 * the trace file, depending on which of these are set. The constructor puts the static switches in
 * a known state for each test, and Dispose resets them and deletes the temporary folder. The
 * "Tracer" collection keeps tests that touch this state from running at once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralvinex.Tracer;
using Xunit;

namespace Vision.Tests
{
    /// <summary>The tracer's state is static: its tests run one at a time.</summary>
    [Collection("Tracer")]
    public class TracerTests : IDisposable
    {
        /// <summary>
        /// A new folder per test, since xUnit creates a new class instance for each test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tracer-" + Guid.NewGuid().ToString("N"));

        public TracerTests()
        {
            Directory.CreateDirectory(dir);
            // Traces on, UDP off, no file and no callback, so each test turns on only the outputs
            // it checks.
            TraceX.bWriteTraces = true;
            TraceX.bUseUdp = false;
            TraceX.TraceFile = null;
            TraceX.AddMessage = null;
        }

        public void Dispose()
        {
            TraceX.AddMessage = null;
            TraceX.TraceFile = null;
            TraceX.bUseUdp = true;
            TraceX.bWriteTraces = true;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The record starts with '$', so the first field is empty, the date is f[1], the text f[4]
        /// and the severity f[6].
        /// </summary>
        static string[] Fields(string record) => record.Split('$');

        [Fact]
        public void WriteHandsTheRecordToCallbackUdpAndFile()
        {
            string file = Path.Combine(dir, "trace.log");
            string received = null;
            TraceX.AddMessage = (msg, bmp) => received = msg;
            TraceX.TraceFile = file;
            TraceX.bUseUdp = true;
            // Bound before the trace is written so the datagram has a socket waiting; the 3 s
            // timeout turns a missing datagram into an exception rather than a hang.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 33333)))
            {
                udp.Client.ReceiveTimeout = 3000;
                TraceX.TraceWarning("hello tracer");
                IPEndPoint from = null;
                string datagram = Encoding.ASCII.GetString(udp.Receive(ref from));

                Assert.Equal(received, datagram);
            }
            string[] f = Fields(received);
            // $d/m hh:mm:ss$file;line$method$text$thread$severity$$
            Assert.Equal(9, f.Length);
            Assert.Matches(@"^\d{1,2}/\d{1,2} \d\d:\d\d:\d\d$", f[1]);
            Assert.Equal("WriteHandsTheRecordToCallbackUdpAndFile", f[3]);
            Assert.Equal("hello tracer", f[4]);
            // Severity is written as its flag number; a warning is 2.
            Assert.Equal("2", f[6]);
            Assert.EndsWith("$$", received);
            Assert.Equal(received + Environment.NewLine, File.ReadAllText(file));
        }

        [Fact]
        public void RenameMovesTheFileAndFailsWithoutThrowing()
        {
            string file = Path.Combine(dir, "a.log"), renamed = Path.Combine(dir, "b.log");
            TraceX.TraceFile = file;
            TraceX.TraceInfo("one");

            Assert.True(TraceX.RenameTraceFile(renamed));
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(file));
            // the old name is gone now, so a second move has nothing to move
            Assert.False(TraceX.RenameTraceFile(renamed));
            TraceX.TraceFile = null;
            // With no trace file set there is nothing to rename, and false comes back without an
            // exception.
            Assert.False(TraceX.RenameTraceFile(renamed));
        }

        [Fact]
        public void RemoteCopyGoesToDestinationIpAndABadAddressBecomesNone()
        {
            TraceX.bUseUdp = true;
            TraceX.DestinationIP = "127.0.0.1";
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 33333)))
            {
                udp.Client.ReceiveTimeout = 3000;
                TraceX.TraceInfoRemote("remote");
                IPEndPoint from = null;
                // the local copy, then the remote one sent to DestinationIP (loopback here)
                string first = Encoding.ASCII.GetString(udp.Receive(ref from));
                string second = Encoding.ASCII.GetString(udp.Receive(ref from));
                Assert.Equal(first, second);
                Assert.Equal("remote", Fields(second)[4]);
                Assert.Equal(TraceX.FLAG_INFO.ToString(), Fields(second)[6]);
            }
            // An unparsable address does not throw; the private static field, read here by
            // reflection, becomes IPAddress.None.
            TraceX.DestinationIP = "not an address";
            var field = typeof(TraceX).GetField("ipRemoteLogger", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Equal(IPAddress.None, field.GetValue(null));
        }

        [Fact]
        public void EachHelperWritesItsSeverity()
        {
            var severities = new System.Collections.Generic.List<string>();
            TraceX.AddMessage = (msg, bmp) => severities.Add(Fields(msg)[6]);

            TraceX.TraceInfo("i");
            TraceX.TraceWarning("w");
            TraceX.TraceError("e");
            TraceX.TraceIn("in");
            TraceX.TraceOut("out");
            TraceX.TraceDb("db");
            TraceX.TraceResources("res");
            TraceX.TraceExtra("x");
            Assert.False(TraceX.ReturnFalse("f"));
            Assert.False(TraceX.ReturnFalseW("fw"));
            Assert.False(TraceX.ReturnFalse("silent", -1));
            Assert.Equal(-1, TraceX.ReturnMinus1("m"));
            Assert.Null(TraceX.ReturnNothingW("nw"));
            Assert.Null(TraceX.ReturnNothing("n", 16));

            // Fourteen calls leave thirteen records, so one call writes nothing; the list expects
            // ReturnFalse given -1 to be that one, with ReturnMinus1 at 4, ReturnNothingW at 2 and
            // ReturnNothing at the 16 it was given.
            Assert.Equal(new[] { "1", "2", "4", "8", "16", "32", "32", "4", "4", "2", "4", "2", "16" }, severities);
        }

        [Fact]
        public void LongTextIsCutAndDisabledTracesWriteNothing()
        {
            string received = null;
            TraceX.AddMessage = (msg, bmp) => received = msg;
            // 300 characters are cut to 255 in the text field.
            TraceX.TraceInfo(new string('x', 300));
            Assert.Equal(255, Fields(received)[4].Length);

            received = null;
            string file = Path.Combine(dir, "off.log");
            TraceX.TraceFile = file;
            // With bWriteTraces false nothing reaches the callback, and the file is not even
            // created.
            TraceX.bWriteTraces = false;
            TraceX.TraceError("nothing");
            Assert.Null(received);
            Assert.False(File.Exists(file));
        }
    }
}
