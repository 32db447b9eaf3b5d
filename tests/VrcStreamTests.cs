using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VRC;
using VRCLibrary.NET;
using VRCLibrary.NET.Streamer;
using Xunit;

namespace Vision.Tests
{
    [Collection("Vrc")]
    public class VrcStreamTests : IDisposable
    {
        readonly VrcFixture vrc;
        readonly VRCLibraryNET lib = new VRCLibraryNET();
        /// <summary>
        /// Set by the stop callback of whichever stream the test builds; the receiver test reuses
        /// it for two receivers, so it resets it in between.
        /// </summary>
        readonly ManualResetEventSlim stopped = new ManualResetEventSlim();

        public VrcStreamTests(VrcFixture vrc)
        {
            this.vrc = vrc;
            // The connection must be open before any stream is built, since every stream except
            // the receiver takes lib.
            lib.OpenConnection(VrcFixture.Ip, VrcFixture.Port);
        }

        /// <summary>
        /// Closes the per-test connection, including after a test that fails mid-stream.
        /// </summary>
        public void Dispose() => lib.CloseConnection();

        /// <summary>Waits for n frames, then for the stop event after Stop.</summary>
        static T[] Collect<T>(BlockingCollection<T> frames, int n)
        {
            var got = new T[n];
            // The 5000 ms timeout fails the test with "no frame" instead of blocking forever;
            // frames come out in arrival order.
            for (int i = 0; i < n; i++) Assert.True(frames.TryTake(out got[i], 5000), "no frame");
            return got;
        }

        [Fact]
        public void LiveImagesCarryTimeAndBitmap()
        {
            var frames = new BlockingCollection<VRCLive.LiveEventArgs>();
            var live = new VRCLive(lib, 1, (s, e) => frames.Add(e), (s, e) => stopped.Set());

            // The size check below shows the last two arguments are width and height, so the
            // frames must be 200 by 100.
            Assert.Equal(0, live.Start(60, 200, 100));
            var got = Collect(frames, 2);
            Assert.Equal(0, live.Stop());

            Assert.True(stopped.Wait(5000));
            Assert.All(got, f => Assert.Equal(new System.Drawing.Size(200, 100), f.Image.Size));
            // The second frame must not be stamped earlier than the first.
            Assert.True(got[1].Timestamp >= got[0].Timestamp);
        }

        [Fact]
        public void QualityAndSizeOutsideTheirRangeAreLeftOut()
        {
            var frames = new BlockingCollection<VRCLive.LiveEventArgs>();
            var live = new VRCLive(lib, 0, (s, e) => frames.Add(e), (s, e) => stopped.Set());
            // quality 3 and a zero height are not sent: the device keeps its defaults
            Assert.Equal(0, live.Start(3, 640, 0));
            Assert.Equal(new System.Drawing.Size(160, 120), Collect(frames, 1)[0].Image.Size);
            live.Stop();
            Assert.True(stopped.Wait(5000));
            // Restarting the same object after Stop, a width of 642 is refused, and the refusal
            // comes back as code 5 from Start rather than as an exception.
            Assert.Equal(5, live.Start(50, 642, 480));
        }

        [Fact]
        public void ARefusedStartGivesTheDeviceCode()
        {
            var live = new VRCLive(lib, 7, (s, e) => { }, (s, e) => { });
            Assert.Equal(VrcDevice.Device.ERR_NO_SUCH_CHANNEL, live.Start());
            var transit = new VRCLiveTransit(lib, 9, (s, e) => { }, (s, e) => { });
            Assert.Equal(VrcDevice.Device.ERR_NO_SUCH_CHANNEL, transit.Start());
            var archive = new VRCVideoArchive(lib, (s, e) => { }, (s, e) => { });
            // The interval ends an hour before it begins.
            Assert.Equal(VrcDevice.Device.ERR_BAD_INTERVAL, archive.Start(DateTime.Now, DateTime.Now.AddHours(-1)));
        }

        [Fact]
        public void TransitFramesCarrySerialNameImageAndTime()
        {
            var frames = new BlockingCollection<VRCLiveTransit.TransitEventArgs>();
            var transit = new VRCLiveTransit(lib, 0, (s, e) => frames.Add(e), (s, e) => stopped.Set());

            Assert.Equal(0, transit.Start(80, 120, 80));
            var frame = Collect(frames, 1)[0];
            transit.Stop();

            Assert.Equal(2001, frame.SerialNumber);
            Assert.Equal("VRC-TEST", frame.NetbiosName);
            // ImageBytes starts with width then height as 4-byte integers, read in machine byte
            // order: 120 and 80 here, matching Start(80, 120, 80), with the picture from offset 8.
            Assert.Equal(120, BitConverter.ToInt32(frame.ImageBytes, 0));
            Assert.Equal(80, BitConverter.ToInt32(frame.ImageBytes, 4));
            Assert.Equal(0xFF, frame.ImageBytes[8]); // a JPEG picture follows
            // Timestamp is compared with local time, so it must be within five seconds of now.
            Assert.True(Math.Abs((DateTime.Now - frame.Timestamp).TotalSeconds) < 5);
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public void DiagnosticFramesCarryEveryItem()
        {
            var frames = new BlockingCollection<VRCDiagnosticLive.DiagnosticEventArgs>();
            var diagnostic = new VRCDiagnosticLive(lib, (s, e) => frames.Add(e), (s, e) => stopped.Set());

            Assert.Equal(0, diagnostic.Start(1000));
            var info = Collect(frames, 1)[0].DiagnosticInfo;
            diagnostic.Stop();

            // Global, humidity and plates-read items are each checked, so a missing item fails.
            Assert.Equal(statusDiagnosticEnum.DIAG_OK, info.DiaGlobal);
            Assert.Equal("humidity 40%", info.DiagHumidity.Description);
            Assert.Contains("plates read", info.DiagPlateRead.Description);
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public void TrafficLightFramesHaveBothLights()
        {
            var frames = new BlockingCollection<VRCLiveSemaphore.LiveSemaphoreEventArgs>();
            var light = new VRCLiveSemaphore(lib, (s, e) => frames.Add(e), (s, e) => stopped.Set());

            Assert.Equal(0, light.Start());
            var got = Collect(frames, 3);
            light.Stop();

            foreach (var f in got)
            {
                // Exactly one of the three status flags may be 1 on each frame, and the red flag
                // must agree with the analysis text.
                Assert.Equal(1, f.SemaphoreGreenStatus + f.SemaphoreYellowStatus + f.SemaphoreRedStatus);
                Assert.Equal(f.SemaphoreAnalysis == "RED" ? 1 : 0, f.SemaphoreRedStatus);
                // the left light has no data: only its index is read
                Assert.Equal("NODATA", f.SemaphoreAnalysis2);
                // Second light: the index starts with "L" while its statuses stay 0 and its time
                // stays DateTime's default.
                Assert.StartsWith("L", f.SemaphoreIndex2);
                Assert.Equal(0, f.SemaphoreGreenStatus2 + f.SemaphoreRedStatus2);
                Assert.Equal(default(DateTime), f.SemaphoreTimestamp2);
            }
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public void AnArchiveStreamsItsFramesAndEnds()
        {
            var frames = new BlockingCollection<VRCVideoArchive.VideoArchiveFrameEventArgs>();
            var archive = new VRCVideoArchive(lib, (s, e) => frames.Add(e), (s, e) => stopped.Set());
            // A fixed start lets the timestamps be checked exactly.
            var from = new DateTime(2026, 1, 1, 8, 0, 0);

            Assert.Equal(0, archive.Start(from, from.AddMinutes(5)));
            // the device ends the stream after its frames, which raises the stop event
            Assert.True(stopped.Wait(5000));
            // The stop event has already fired, so every frame is in the collection and ToArray
            // needs no timeout.
            var got = frames.ToArray();

            Assert.Equal(5, got.Length);
            Assert.Equal(VRCVideoArchive.VideoArchiveFrameEventArgs.VideoFrameType.SC_REC_CODE_VIDEO_H264_I, got[0].FrameType);
            Assert.All(got.Skip(1), f => Assert.Equal(VRCVideoArchive.VideoArchiveFrameEventArgs.VideoFrameType.SC_REC_CODE_VIDEO_H264_P, f.FrameType));
            Assert.Equal(from, got[0].Timestamp);
            Assert.Equal(from.AddMinutes(4), got[4].Timestamp);
            Assert.Equal(64, got[0].FrameStream.Length);
            Assert.Equal(160, got[0].Width);
        }

        [Fact]
        public void ReceiverDecodesStandardResultsAndStrings()
        {
            var decoded = new BlockingCollection<VRCReceiverNET.DecodedEventArgs>();
            var standard = new VRCReceiverNET("127.0.0.1", 3401, 2000, VRCReceiverNET.ReceiverProtocol.STANDARD, Encoding.ASCII, (s, e) => decoded.Add(e), (s, e) => stopped.Set());
            Assert.Equal(0, standard.Start());
            vrc.Device.PushResult("127.0.0.1", 3401, false);
            var result = Collect(decoded, 1)[0].StandardResult;
            Assert.Equal("AB123CD", result.Plate);
            Assert.Equal("VRC-TEST", result.NetBiosName);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { result.ID0Status, result.ID1Status, result.ID2Status, result.ID3Status });
            Assert.Equal(new System.Drawing.Size(160, 120), result.ImageBW.Size);
            // The text form lists each ID status, here "ID 3 STATUS : 4".
            Assert.Contains("ID 3 STATUS : 4", result.GetTextResult());
            Assert.Equal(0, standard.Stop());
            Assert.True(stopped.Wait(5000));

            // The first receiver's stop already set the event, so it must be cleared before
            // waiting again.
            stopped.Reset();
            var text = new VRCReceiverNET("127.0.0.1", 3402, 2000, VRCReceiverNET.ReceiverProtocol.STRING, Encoding.ASCII, (s, e) => decoded.Add(e), (s, e) => stopped.Set());
            Assert.Equal(0, text.Start());
            vrc.Device.PushResult("127.0.0.1", 3402, true);
            var line = Collect(decoded, 1)[0];
            // Under STRING only StringResult is filled.
            Assert.Null(line.StandardResult);
            Assert.StartsWith("PLATE:AB123CD;SERIAL:2001;", line.StringResult);
            // lets the receiver re-arm accept first: under Mono an accept armed while its listener
            // closes can be lost, and with it the stop event
            Thread.Sleep(200);
            Assert.Equal(0, text.Stop());
            Assert.True(stopped.Wait(5000));
            // After Stop nothing listens on 3402, so a connect is refused.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 3402));
        }

        [Fact]
        public void StringReceiverKeepsATimeoutAbove65535()
        {
            var decoded = new BlockingCollection<VRCReceiverNET.DecodedEventArgs>();
            // 66000 is above 65535; cut to 16 bits it would be 66000 - 65536 = 464 ms, and the
            // idle connection would close before the one-second sleep.
            var text = new VRCReceiverNET("127.0.0.1", 3403, 66000, VRCReceiverNET.ReceiverProtocol.STRING, Encoding.ASCII, (s, e) => decoded.Add(e), (s, e) => stopped.Set());
            Assert.Equal(0, text.Start());
            byte[] line = Encoding.ASCII.GetBytes("PLATE:XY987;");
            // 66000 ms leaves an idle connection open for more than a second
            using (var idle = new TcpClient("127.0.0.1", 3403))
            {
                Thread.Sleep(1000);
                idle.GetStream().Write(line, 0, line.Length);
                Assert.Equal("PLATE:XY987;", Collect(decoded, 1)[0].StringResult);
            }
            // The event is not waited on here, since nothing later in the test depends on it.
            Assert.Equal(0, text.Stop());
        }
    }
}
