/*
 * Tests the NTCP client against the fixture's devices on the command port and on the event port. A
 * command is filled in with request properties and then sent either with Send, which returns the
 * command filled from the reply or marked as an error, or with SendMessage, which returns the raw
 * NtcpMessage to be read field by field with getCode and then disposed. Other tests build reply
 * messages locally and Fill commands from them, or check event subscriptions, per-thread socket
 * use and image fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Ralvinex.NTCP;
using Ralvinex.NTCP.Nautilus;
using Xunit;

namespace Vision.Tests
{
    [Collection("Devices")]
    public class NtcpTests
    {
        /// <summary>
        /// The result of Connect is not checked here. A bad address only shows up later, as
        /// Connected being false and commands failing.
        /// </summary>
        static NtcpHost Connect(string ip, int port = NtcpHost.PORT, bool events = false)
        {
            var host = new NtcpHost();
            host.Connect(ip, port, events);
            return host;
        }

        [Fact]
        public void CommandsSentToADeviceComeBackFilled()
        {
            using (var host = Connect(DeviceFixture.Core))
            {
                // Send returns the base command type, so the result is cast back to read the
                // reply's values. The expected Length of 5 equals the length of "hello".
                var ping = (PingCommand<string>)new PingCommand<string> { Message = "hello" }.Send(host, 2000);
                Assert.False(ping.IsError());
                Assert.Equal("hello", ping.Message);
                Assert.Equal(5, ping.Length);

                var info = (DeviceInfoCommand)new DeviceInfoCommand().Send(host, 2000);
                Assert.Equal(120, info.BoardCode);
                Assert.Equal("Nautilus OS 2.1", info.SystemVersion);

                var status = (StatusCommand)new StatusCommand().Send(host, 2000);
                Assert.True(status.Demo);
                Assert.Equal(StatusCommand.Status.RUNNING, status.StatusProgram);
                Assert.Equal(640, Assert.Single(status.Channels).ImageWidth);
                // The float is compared exactly, so the reply must carry exactly 41.5.
                Assert.Equal(41.5f, status.Temperature);

                var write = new FileCommand { Operation = FileCommand.Operations.WRITE, Filename = "a.txt", File = new MemoryStream(Encoding.ASCII.GetBytes("content")) }.Send(host, 2000);
                Assert.False(write.IsError());
                // The read is a separate command. Its File stream holds what the earlier write
                // stored under the same name on the same device.
                var read = (FileCommand)new FileCommand { Operation = FileCommand.Operations.READ, Filename = "a.txt" }.Send(host, 2000);
                Assert.Equal("content", new StreamReader(read.File).ReadToEnd());

                // The raw reply keeps the Ping code 60956, which the event test also expects, and
                // it echoes the integer in field 0x10000.
                using (var raw = new PingCommand<int> { Message = 42 }.SendMessage(host, 2000))
                {
                    Assert.Equal(60956, raw.CommandCode);
                    Assert.True(raw.getCode(0x10000, out int echoed));
                    Assert.Equal(42, echoed);
                }
            }
            // the other device keeps its own state
            using (var host = Connect(DeviceFixture.CoreNoDemo))
                Assert.False(((StatusCommand)new StatusCommand().Send(host, 2000)).Demo);
        }

        [Fact]
        public void ErrorRepliesAndMissingDevices()
        {
            using (var host = Connect(DeviceFixture.Core))
            {
                var read = new FileCommand { Operation = FileCommand.Operations.READ, Filename = "missing.txt" }.Send(host, 2000);
                Assert.True(read.IsError());
                // An error reply sets Result to the NtcpCommandErrors value as an int and
                // ErrorMessage to the device's text. The raw message below reports the same text.
                Assert.Equal((int)NtcpCommandErrors.ErrFileNotFound, read.Result);
                Assert.Equal("File not found: missing.txt", read.ErrorMessage());

                var raw = new FileCommand { Operation = FileCommand.Operations.READ, Filename = "missing.txt" }.SendMessage(host, 2000);
                Assert.True(raw.IsError());
                Assert.Equal("File not found: missing.txt", raw.ErrorMessage());

                // a reply larger than the command's buffer is reported as such, not as a timeout
                new FileCommand { Operation = FileCommand.Operations.WRITE, Filename = "big.bin", File = new MemoryStream(new byte[20000]) }.Send(host, 2000);
                // The result of the 20000-byte write is not checked. Only the read that brings the
                // data back is checked, and it is expected to fail with BUFFER_TOO_SMALL.
                var big = new FileCommand { Operation = FileCommand.Operations.READ, Filename = "big.bin" }.Send(host, 2000);
                Assert.Equal(NtcpExceptionCode.BUFFER_TOO_SMALL, big.Result);
                Assert.Equal("Buffer too small", big.ErrorMessage());

                // a host moved to another device hands out no socket of the old connection
                host.Connect(DeviceFixture.CoreNoDemo, NtcpHost.PORT);
                // Demo being false shows that the status came from CoreNoDemo, not from the
                // connection to Core.
                Assert.False(((StatusCommand)new StatusCommand().Send(host, 2000)).Demo);
            }
            using (var host = Connect(DeviceFixture.Nobody))
            {
                // the exchange fails with its own error, not as a timeout
                var ping = new PingCommand<string> { Message = "x" }.Send(host, 500);
                Assert.True(ping.IsError());
                // With no device at Nobody, the 500 ms exchange ends with SOCKET_CLOSED as the
                // Result of the returned command. Nothing is thrown.
                Assert.Equal(NtcpExceptionCode.SOCKET_CLOSED, ping.Result);
            }
            // an address that is no address gives no host at all
            using (var host = Connect("not-an-ip"))
            {
                Assert.False(host.Connected);
                // Send on a host that never connected does not throw; it returns a command marked
                // as an error with this message.
                var ping = new PingCommand<string> { Message = "x" }.Send(host, 500);
                Assert.True(ping.IsError());
                Assert.Equal("Unable to get the socket to a not connected host", ping.ErrorMessage());
            }
        }

        [Fact]
        public void StringsLongerThanTheFirstBufferAreReadWhole()
        {
            // The message is 300 one-byte characters, so its length is the same whether it is
            // counted in characters or in UTF-8 bytes.
            string text = new string('n', 300);
            using (var host = Connect(DeviceFixture.Core))
            {
                var ping = (PingCommand<string>)new PingCommand<string> { Message = text }.Send(host, 2000);
                Assert.Equal(text, ping.Message);
                // UTF-8 text comes back as it went
                ping = (PingCommand<string>)new PingCommand<string> { Message = "Grüße, 温度" }.Send(host, 2000);
                // "Grüße, 温度" has 9 characters but 13 UTF-8 bytes: 5 ASCII bytes, 2 each for ü and
                // ß, and 3 each for the two CJK characters. It only comes back equal if it is
                // encoded and measured in bytes consistently.
                Assert.Equal("Grüße, 温度", ping.Message);
            }
        }

        [Fact]
        public void RequestListsTravelAsSubBuffers()
        {
            // Each Context is expected back in the reply as its own sub-message under field
            // 0x10005, holding its name in 0x10006 and its type in 0x10002.
            var evaluate = new EvaluateCommand { Expression = "a+b", Contexts = new List<EvaluateCommand.Context> { new EvaluateCommand.Context("a", "int"), new EvaluateCommand.Context("b", "float") } };
            using (var host = Connect(DeviceFixture.Core))
            using (var reply = evaluate.SendMessage(host, 2000))
            {
                var names = new List<string>();
                // getCode with an index reads that occurrence of the field and returns false past
                // the last one, which ends the loop. Each sub-message is disposed after it is
                // read.
                for (int i = 0; reply.getCode(0x10005, out NtcpMessage context, i); i++)
                    using (context)
                    {
                        Assert.True(context.getCode(0x10006, out string name));
                        Assert.True(context.getCode(0x10002, out string type));
                        names.Add(name + ":" + type);
                    }
                // The contexts are expected back in the order they were sent.
                Assert.Equal(new[] { "a:int", "b:float" }, names);
            }
        }

        [Fact]
        public void ReplyListsFillNestedObjects()
        {
            var reply = new NtcpMessage(4096) { CommandCode = new StatisticsCommand().GetCommandCode() };
            // Field 1 is where the event test reads the error code 1000009 from an error reply;
            // here it is set to 0.
            reply.addCode(1, 0);
            for (int t = 0; t < 2; t++)
                using (var thread = new NtcpMessage(reply))
                {
                    // Thread t gets t+1 steps, named "step"+t+s with count 10*t+s. For t=1, s=1
                    // this gives "step11" and 11, the values checked below.
                    for (int s = 0; s <= t; s++)
                        using (var step = new NtcpMessage(thread))
                        {
                            // Each nested message is built from its parent, added to it with
                            // addCode, and then disposed by its using block.
                            step.addCode(0x10002, "step" + t + s);
                            step.addCode(0x10004, 10 * t + s);
                            thread.addCode(0x10001, step);
                        }
                    reply.addCode(0x10005, thread);
                }

            var stats = new StatisticsCommand();
            // Fill maps the fields onto properties: 0x10005 becomes Threads, 0x10001 inside a
            // thread becomes Steps, and in each step 0x10002 becomes the Steps string and 0x10004
            // becomes Count.
            stats.Fill(reply);

            Assert.Equal(2, stats.Threads.Count);
            Assert.Single(stats.Threads[0].Steps);
            Assert.Equal(2, stats.Threads[1].Steps.Count);
            Assert.Equal("step11", stats.Threads[1].Steps[1].Steps);
            Assert.Equal(11, stats.Threads[1].Steps[1].Count);

            // a string array holds each occurrence of its field
            reply.addCode(0x10009, "first");
            // A second addCode with the same field adds another occurrence instead of replacing
            // the first. NamesReply reads only 0x10009 and ignores the fields added earlier.
            reply.addCode(0x10009, "second");
            var names = new NamesReply();
            names.Fill(reply);
            Assert.Equal(new[] { "first", "second" }, names.Names);
        }

        /// <summary>
        /// NamesReply is a minimal command that is never sent. Its NtcpResponse attribute names the
        /// field that Fill copies into the string array.
        /// </summary>
        class NamesReply : AbstractNtcpCommand
        {
            public override int GetCommandCode() => 1;

            [NtcpResponse(0x10009)]
            public string[] Names { get; set; }
        }

        [Fact]
        public void PropertyValueOfAGetReplyIsFilled()
        {
            using (var host = Connect(DeviceFixture.Core))
            {
                // The reply to the GET is expected to report type int and value 12. ToString joins
                // the name and value as "gain=12".
                var reply = (PropertyCommand)new PropertyCommand { Operation = PropertyCommand.Operations.GET, Name = "gain", Value = 12, Type = "int" }.Send(host, 2000);
                Assert.Equal("int", reply.Type);
                Assert.Equal(12, reply.Value);
                Assert.Equal("gain=12", reply.ToString());
            }
        }

        [Fact]
        public void EventsReachSubscribersWhoseFilterMatches()
        {
            using (var events = Connect(DeviceFixture.CoreNoDemo, NtcpHost.PORT_EVENTS, true))
            using (var all = events.GetSocket("", 10))
            using (var infoOnly = events.GetSocket(new DeviceInfoCommand().GetCommandCode().ToString(), 10))
            using (var host = Connect(DeviceFixture.CoreNoDemo))
            {
                // The pause gives the subscriptions time to be set up before the two commands are
                // sent.
                Thread.Sleep(200);
                Assert.NotNull(new PingCommand<string> { Message = "event" }.Send(host, 2000));
                Assert.NotNull(new DeviceInfoCommand().Send(host, 2000));

                using (var m = new NtcpMessage(4096))
                {
                    // The unfiltered socket receives both messages in send order: the ping
                    // carrying its text, then DeviceInfo with code 60957.
                    Assert.True(m.Recv(all, 2000));
                    Assert.Equal(60956, m.CommandCode);
                    Assert.True(m.getCode(0x10000, out string text));
                    Assert.Equal("event", text);
                    Assert.True(m.Recv(all, 2000));
                    Assert.Equal(60957, m.CommandCode);
                }
                // the filtered socket skipped the ping; reading it as a Ping is a reply with another code
                var wrong = new PingCommand<string>().Recv(infoOnly, 2000);
                Assert.True(wrong.IsError());
                // A code mismatch gives an error command, not null. The error code 1000009 is read
                // from field 1.
                Assert.Equal(1000009, wrong.getCode(1, out int code) ? code : 0);
                Assert.Equal("Received a command with code 60957, expected 60956", wrong.ErrorMessage());
                // nothing more is published: a plain timeout
                Assert.Null(new DeviceInfoCommand().Recv(all, 300));

            }
        }

        [Fact]
        public void ASocketUsedOnAnotherThreadIsRefused()
        {
            using (var events = Connect(DeviceFixture.Core, NtcpHost.PORT_EVENTS, true))
            using (var sock = events.GetSocket("", 10))
            using (var m = new NtcpMessage())
            {
                NtcpException error = null;
                // The socket was created on the test thread, so Recv on another thread throws. The
                // exception is captured in the lambda and checked after Join.
                var other = new Thread(() => { try { m.Recv(sock, 100); } catch (NtcpException e) { error = e; } });
                other.Start();
                other.Join();
                Assert.Equal(NtcpExceptionCode.RECV_SOCKET_INVALID_THREAD, error.Code);
            }
            using (var client = Connect(DeviceFixture.Core))
                Assert.Equal(NtcpExceptionCode.WRONG_SOCKET_TYPE, Assert.Throws<NtcpException>(() => client.GetSocket("", 1)).Code);
        }

        [Fact]
        public void ImageFieldsGoOutAndComeBackAsBitmaps()
        {
            // rows of 15 bytes: the bitmap pads each to a stride of 16
            const int width = 5, height = 2, bpp = 3;
            byte[] pixels = new byte[width * height * bpp];
            // i*7 stays below 256 for all 30 bytes (at most 203), so each byte is distinct and a
            // misplaced byte changes the result.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i * 7);
            // The array is pinned so the address in dataToSend stays valid while the command is
            // sent. It is released in the finally block even if a check fails.
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                var image = new ImageInfo { width = width, height = height, bpp = bpp, dataToSend = handle.AddrOfPinnedObject() };
                using (var host = Connect(DeviceFixture.Core))
                using (var reply = new SendImageCommand { Name = "img", Image = image }.SendMessage(host, 2000))
                {
                    Assert.True(reply.GetImageInfo(0x10001, out ImageInfo info));
                    // info.size is expected to be 16 more than the 30 pixel bytes, that is 46.
                    Assert.Equal(new[] { width, height, bpp, 16 + pixels.Length }, new[] { info.width, info.height, info.bpp, info.size });
                    byte[] back = new byte[pixels.Length];
                    // info.Data is expected to hold the 30 bytes unpadded and in row order.
                    Marshal.Copy(info.Data, back, 0, back.Length);
                    Assert.Equal(pixels, back);

                    using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                    {
                        Assert.True(reply.Fill(bitmap, 0x10001));
                        Color c = bitmap.GetPixel(1, 1);
                        // o = 5*3 + 3 = 18 is the first byte of pixel (1,1) in the packed data.
                        // Format24bppRgb keeps blue, green, red in memory, so pixels[o+2] is the
                        // red channel.
                        int o = width * bpp + bpp;
                        Assert.Equal(Color.FromArgb(pixels[o + 2], pixels[o + 1], pixels[o]), Color.FromArgb(c.R, c.G, c.B));
                    }
                    using (var wrongSize = new Bitmap(width + 1, height, PixelFormat.Format24bppRgb))
                        Assert.False(reply.Fill(wrongSize, 0x10001));
                    using (var wrongFormat = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                        Assert.False(reply.Fill(wrongFormat, 0x10001));
                }
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
