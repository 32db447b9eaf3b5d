/*
 * Calls each group of VRCLibraryNET commands against the device VrcFixture serves at VrcFixture.Ip
 * and Port: connection handling, engine and trigger control, status reads, files, configuration,
 * lists, outputs, images, clock and strobe settings, firmware update and the UDP broadcast search.
 * Each test gets its own library object, whose connection the constructor opens and Dispose
 * closes. Commands return 0 on success, a Constants.NET_ERROR code from the library, or the
 * device's own code passed through. Some checks read the fixture's Device object directly, and one
 * decodes a hand-built reply with no connection. Tests change device state that later tests read,
 * so several set values back.
 */
using System;
using System.Drawing;
using System.Threading;
using ntcpsdk.NET;
using VRC;
using VRCLibrary.NET;
using Xunit;

namespace Vision.Tests
{
    [Collection("Vrc")]
    public class VrcCommandTests : IDisposable
    {
        readonly VrcFixture vrc;
        /// <summary>
        /// A new library object per test, since xUnit creates the class for each test.
        /// </summary>
        readonly VRCLibraryNET lib = new VRCLibraryNET();

        public VrcCommandTests(VrcFixture vrc)
        {
            this.vrc = vrc;
            // Opening in the constructor fails the test before it starts if the device does not
            // answer.
            Assert.Equal(0, lib.OpenConnection(VrcFixture.Ip, VrcFixture.Port));
        }

        /// <summary>
        /// Closes this test's connection; its return code is not checked.
        /// </summary>
        public void Dispose() => lib.CloseConnection();

        [Fact]
        public void ConnectionOpensChecksAndCloses()
        {
            var other = new VRCLibraryNET();
            Assert.False(other.IsConnected());
            // The third argument is true here; the check is that the connection works afterwards,
            // through a NOP.
            Assert.Equal(0, other.OpenConnection(VrcFixture.Ip, VrcFixture.Port, true));
            Assert.True(other.IsConnected());
            Assert.Equal(0, other.VRC_NOP());
            // Opening again on an open object, with a fourth address argument, still returns 0.
            Assert.Equal(0, other.OpenConnection(VrcFixture.Ip, VrcFixture.Port, false, "127.0.0.1"));
            Assert.Equal(0, other.CloseConnection());
            Assert.False(other.IsConnected());
            // An address with no device at the port gives NET_ERROR.
            Assert.Equal(Constants.NET_ERROR, other.OpenConnection("127.0.0.11", VrcFixture.Port));
        }

        [Fact]
        public void DeviceControlCommandsChangeTheDevice()
        {
            // Disabling the engine turns the process diagnostic into a warning; enabling it again
            // restores "engine running" for later tests.
            Assert.Equal(0, lib.VRC_DisableEngine());
            lib.VRC_GetDiagnostic(out C_GetDiagnostic diag);
            Assert.Equal(statusDiagnosticEnum.DIAG_WARNING, diag.DiagProcessStatus.Status);
            Assert.Equal(0, lib.VRC_EnableEngine());
            lib.VRC_GetDiagnostic(out diag);
            Assert.Equal("engine running", diag.DiagProcessStatus.Description);

            // A trigger named rcb is started and stopped before the format, which leaves UsedSize
            // at 0.
            Assert.Equal(0, lib.VRC_TriggerStart(100, 0, "rcb"));
            Assert.Equal(0, lib.VRC_TriggerStop("rcb"));
            Assert.Equal(0, lib.VRC_FormatRCB());
            lib.VRC_GetRcbInfo(out C_GetRcbInfo rcb);
            Assert.Equal(0, rcb.UsedSize);
            Assert.Equal(0, lib.VRC_CleanTransit());

            Assert.Equal(0, lib.VRC_ResetErrorCounter());
            lib.VRC_GetErrorCounter(out C_ErrorCounter errors);
            // The sum is 0 only if all three counters were reset.
            Assert.Equal(0, errors.GM_Alarm + errors.FTP_DB + errors.TCP_Message);

            Assert.Equal(0, lib.VRC_StartRtpStream());
            // RtpStreaming is read on the fixture's device object, not through the library.
            Assert.True(vrc.Device.RtpStreaming);
            Assert.Equal(0, lib.VRC_StopRtpStream());
            Assert.Equal(0, lib.VRC_Reboot());
        }

        [Fact]
        public void StatusReadsComeFromTheDevice()
        {
            Assert.Equal(0, lib.VRC_GetDeviceInfo(out C_GetDeviceInfo info));
            // One assertion over object arrays checks six fields, numbers and text together.
            Assert.Equal(new object[] { 2001, 310, 3, 261, "VRC 4.2.0", 2 }, new object[] { info.SerialNumber, info.BoardCode, info.BoardRevision, info.FPGAVersion, info.Description, info.NumHardwareChannel });
            Assert.Equal(0, lib.VRC_GetRcbInfo(out C_GetRcbInfo rcb));
            Assert.Equal(32000, rcb.TotalSize);
            Assert.Equal(0, lib.VRC_GetGpsStatus(out C_GpsStatus gps));
            Assert.True(gps.DataValid);
            Assert.Equal(45464211, gps.Latitude_udeg);
            Assert.Equal(9, gps.VisibleSats);
            Assert.Equal(0, lib.VRC_GetDiagnostic(out C_GetDiagnostic diag));
            Assert.Equal(statusDiagnosticEnum.DIAG_OK, diag.DiaGlobal);
            Assert.Equal("temperature 38 C", diag.DiagTemperature.Description);
            Assert.Equal("context camera connected", diag.DiagCameraCTX.Description);
        }

        [Fact]
        public void FilesAreWrittenReadAndDeleted()
        {
            // The string and byte overloads both round-trip; the bytes 0 and 255 must come back
            // unchanged.
            Assert.Equal(0, lib.VRC_WriteFile("a.txt", "text content"));
            Assert.Equal(0, lib.VRC_ReadFile("a.txt", out string text));
            Assert.Equal("text content", text);
            Assert.Equal(0, lib.VRC_WriteFile("b.bin", new byte[] { 0, 1, 2, 255 }));
            Assert.Equal(0, lib.VRC_ReadFile("b.bin", out byte[] bytes));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, bytes);
            Assert.Equal(0, lib.VRC_DeleteFile("a.txt"));
            // the device's own refusal code comes back as it is
            Assert.Equal(VrcDevice.Device.ERR_FILE_NOT_FOUND, lib.VRC_ReadFile("a.txt", out text));
            // Deleting a file that is already gone gives the same not-found code as reading it.
            Assert.Equal(VrcDevice.Device.ERR_FILE_NOT_FOUND, lib.VRC_DeleteFile("a.txt"));
        }

        [Fact]
        public void ConfigurationIsReadWithFilterAndMetadataAndWritten()
        {
            C_Configuration cfg = null;
            C_ConfigurationMetadata meta = null;
            // Both refs start null and are filled by the call.
            Assert.Equal(0, lib.VRC_ReadConf(ref cfg, ref meta));
            Assert.Contains("name=conf8", cfg.cfgEvtMatchA);
            Assert.Contains("name=conf9", cfg.cfgEvtMatchB);
            // The plain read leaves the metadata fields null; the call below with true fills them.
            Assert.Null(meta.metaDevice);

            // With the filter "conf1", cfgEvtAlarm named conf12 passes as well as cfgFramegrab
            // named conf1.
            Assert.Equal(0, lib.VRC_ReadConf(ref cfg, ref meta, true, "conf1"));
            Assert.Equal("name=conf1", cfg.cfgFramegrab);
            Assert.Equal("name=conf12", cfg.cfgEvtAlarm);
            // files the filter leaves empty don't come back
            Assert.Null(cfg.cfgDevice);
            Assert.Equal("name:string;enabled:bool (file 1)", meta.metaFramegrab);

            bool reboot;
            // One string per file, null for files left alone; only the fifth, the OCR file, is
            // written, and no reboot is asked for.
            Assert.Equal(0, lib.VRC_WriteConf(null, null, null, null, "[ocr]\nspeed=2", null, null, null, null, out reboot));
            Assert.False(reboot);
            // Writing the device file through the object overload asks for a reboot.
            Assert.Equal(0, lib.VRC_WriteConf(new C_Configuration { cfgDevice = "[device]\nname=changed" }, out reboot));
            Assert.True(reboot);
            string device = "", ocr = "", none = null;
            // Refs given as "" are filled, while the shared null ref stays null.
            Assert.Equal(0, lib.VRC_ReadConf(ref device, ref none, ref none, ref none, ref ocr, ref none, ref none, ref none, ref none));
            Assert.Equal("[device]\nname=changed", device);
            Assert.Equal("[ocr]\nspeed=2", ocr);
            Assert.Null(none);
        }

        [Fact]
        public void TriggersStartAndStop()
        {
            // Three forms of TriggerStart: with no extra arguments, with 20, and with 20 and 1;
            // they are stopped in a different order than started.
            Assert.Equal(0, lib.VRC_TriggerStart(500, 0, "t1"));
            Assert.Equal(0, lib.VRC_TriggerStart(500, 0, "t2", 20));
            Assert.Equal(0, lib.VRC_TriggerStart(500, 0, "t3", 20, 1));
            Assert.Equal(0, lib.VRC_TriggerStop("t2"));
            Assert.Equal(0, lib.VRC_TriggerStop("t1"));
            Assert.Equal(0, lib.VRC_TriggerStop("t3"));
            // t1 was already stopped, so the device answers ERR_UNKNOWN_TRIGGER.
            Assert.Equal(VrcDevice.Device.ERR_UNKNOWN_TRIGGER, lib.VRC_TriggerStop("t1"));
        }

        [Fact]
        public void ListsAreReloadedSwitchedAndRead()
        {
            // List A is written as a file with one entry per line and reloaded, giving a count of
            // 3.
            Assert.Equal(0, lib.VRC_WriteFile("listA.txt", "AA111AA\nBB222BB\nCC333CC"));
            Assert.Equal(0, lib.VRC_ReloadListA());
            Assert.Equal(0, lib.VRC_GetListA(out string list, out int count));
            Assert.Equal(3, count);
            Assert.StartsWith("AA111AA", list);
            // With status 0 list B reads back empty; status 1 and a reload give one entry, and
            // list A ends at status 1.
            Assert.Equal(0, lib.VRC_SetStatusListB(0));
            lib.VRC_GetListB(out list, out count);
            Assert.Equal(0, count);
            Assert.Equal(0, lib.VRC_SetStatusListB(1));
            Assert.Equal(0, lib.VRC_ReloadListB());
            lib.VRC_GetListB(out list, out count);
            Assert.Equal(1, count);
            Assert.Equal(0, lib.VRC_SetStatusListA(1));
        }

        [Fact]
        public void OutputsAreSetAndReadBack()
        {
            // Output 1 on, output 3 set with status 1 and timing 0 and 100, output 0 off: the
            // read-back shows outputs 1 and 3 on.
            Assert.Equal(0, lib.VRC_OutputOn(1));
            Assert.Equal(0, lib.VRC_OutputSet(3, 1, 0, 100));
            Assert.Equal(0, lib.VRC_OutputOff(0));
            Assert.Equal(0, lib.VRC_ReadIO(out C_IOStatus input, out C_IOStatus output));
            // The inputs come from the device as they are: 4 of them, 0 and 2 on.
            Assert.Equal(4, input.Number);
            Assert.Equal(new[] { true, false, true, false }, new[] { input.Status[0], input.Status[1], input.Status[2], input.Status[3] });
            Assert.Equal(new[] { false, true, false, true }, new[] { output.Status[0], output.Status[1], output.Status[2], output.Status[3] });
            // status 0 leaves the timing out and switches the output off
            Assert.Equal(0, lib.VRC_OutputSet(3, 0, 0, 0));
            lib.VRC_ReadIO(out input, out output);
            Assert.False(output.Status[3]);
            // Output 9 does not exist on this device, which answers with its own code.
            Assert.Equal(VrcDevice.Device.ERR_NO_SUCH_OUTPUT, lib.VRC_OutputOn(9));
        }

        [Fact]
        public void SnapshotsComeAsBitmapsOfTheAskedSize()
        {
            // Channel 1 at 320 by 240; the time stamp must be within 5 s of now.
            Assert.Equal(0, lib.VRC_GetImage(70, 1, 320, 240, out DateTime stamp, out Bitmap image));
            Assert.Equal(new Size(320, 240), image.Size);
            Assert.True(Math.Abs((DateTime.Now - stamp).TotalSeconds) < 5);
            // Width and height 0 give the 160 by 120 image.
            Assert.Equal(0, lib.VRC_GetImage(70, 0, 0, 0, out stamp, out image));
            Assert.Equal(new Size(160, 120), image.Size);
            // 322 by 240 comes back as the library's NET_ERROR_WRONG_PARAMETERS with no image,
            // while channel 5 is refused with the device's own code.
            Assert.Equal(Constants.NET_ERROR_WRONG_PARAMETERS, lib.VRC_GetImage(70, 0, 322, 240, out stamp, out image));
            Assert.Null(image);
            Assert.Equal(VrcDevice.Device.ERR_NO_SUCH_CHANNEL, lib.VRC_GetImage(70, 5, 0, 0, out stamp, out image));
        }

        [Fact]
        public void ClockSignatureStrobeAndTrafficLight()
        {
            var when = new DateTime(2030, 1, 2, 3, 4, 5);
            // A fixed date with zone 2 and daylight 1 is written and read back, allowing 5 s for
            // the clock to run between calls.
            Assert.Equal(0, lib.VRC_WriteDateTime(when, 2, 1));
            Assert.Equal(0, lib.VRC_ReadDateTime(out DateTime dt, out int zone, out int daylight));
            Assert.True(Math.Abs((dt - when).TotalSeconds) < 5);
            Assert.Equal(2, zone);
            Assert.Equal(1, daylight);
            // After the check the clock is set to now, zone 1, daylight 0.
            Assert.Equal(0, lib.VRC_WriteDateTime(DateTime.Now, 1, 0));

            Assert.Equal(0, lib.VRC_WriteSignature("signed by test"));
            Assert.Equal(0, lib.VRC_ReadSignature(out string signature));
            Assert.Equal("signed by test", signature);

            // Status 0 is sent and read back; status 1 is written again at the end.
            Assert.Equal(0, lib.VRC_SetStroboConfig(new C_StroboConfig { InternalStroboStatus = 0 }));
            lib.VRC_GetStroboConfig(out C_StroboConfig strobo);
            Assert.Equal(0, strobo.InternalStroboStatus);
            // a field left at "not used" is not sent, so the device keeps its value
            Assert.Equal(0, lib.VRC_SetStroboConfig(new C_StroboConfig()));
            lib.VRC_GetStroboConfig(out strobo);
            Assert.Equal(0, strobo.InternalStroboStatus);
            Assert.Equal(0, lib.VRC_SetStroboConfig(new C_StroboConfig { InternalStroboStatus = 1 }));

            // ForcedRed is checked on the fixture's device, then cleared.
            Assert.Equal(0, lib.VRC_TrafficLightForceAllwaysRed(true));
            Assert.True(vrc.Device.ForcedRed);
            Assert.Equal(0, lib.VRC_TrafficLightForceAllwaysRed(false));
        }

        [Fact]
        public void FirmwareUpdateProgressesToItsEnd()
        {
            // A 1000-byte firmware pack starts an update that is still in progress right after the
            // call and, 600 ms later, complete at 100.
            Assert.Equal(0, lib.VRC_UpdateInstallPack(new byte[1000], UpdateTypeEnum.UPDATE_FIRMWARE));
            Assert.Equal(0, lib.VRC_GetUpdateState(out UpdateStatusEnum status, out int progress));
            Assert.Equal(UpdateStatusEnum.UPDATE_IN_PROGRESS, status);
            Assert.InRange(progress, 0, 99);
            Thread.Sleep(600);
            lib.VRC_GetUpdateState(out status, out progress);
            Assert.Equal(UpdateStatusEnum.UPDATE_COMPLETE, status);
            Assert.Equal(100, progress);

            // An empty pack is accepted with 0, but the update state then shows an error.
            Assert.Equal(0, lib.VRC_UpdateInstallPack(new byte[0], UpdateTypeEnum.UPDATE_APPLICATION));
            lib.VRC_GetUpdateState(out status, out progress);
            Assert.Equal(UpdateStatusEnum.UPDATE_ERROR, status);
        }

        [Fact]
        public void BroadcastsFindRebootAndReconfigureByMac()
        {
            Assert.Equal(0, VRCLibraryNET.VRC_BCSearchAll(out C_SearchAllItem[] found, VrcFixture.BroadcastPort, "127.0.0.1", 300));
            var item = Assert.Single(found);
            Assert.Equal("00:50:C2:10:20:30", item.MacAddress);
            Assert.Equal(VrcFixture.Ip, item.IPAddress);
            Assert.Equal("255.0.0.0", item.NetMask);
            Assert.Equal("VRC-TEST", item.NetbiosName);
            Assert.Equal(2001, item.SerialNumber);
            Assert.Equal("VRC 4.2.0", item.SwDescription);

            Assert.Equal(0, VRCLibraryNET.VRC_BCReboot("00:50:C2:10:20:30", VrcFixture.BroadcastPort, "127.0.0.1", 300));
            // A well-formed MAC that no device has gives NET_ERROR_LIST_EMPTY, while a short one
            // fails the parameter check.
            Assert.Equal(Constants.NET_ERROR_LIST_EMPTY, VRCLibraryNET.VRC_BCReboot("00:50:C2:10:20:31", VrcFixture.BroadcastPort, "127.0.0.1", 300));
            Assert.Equal(Constants.NET_ERROR_WRONG_PARAMETERS, VRCLibraryNET.VRC_BCReboot("00:50:C2", VrcFixture.BroadcastPort, "127.0.0.1", 300));

            // Address, mask and gateway are set by MAC; a new search shows the new gateway and
            // mask.
            Assert.Equal(0, VRCLibraryNET.VRC_BCSetNetworkParameters("00:50:C2:10:20:30", VrcFixture.BroadcastPort, "127.0.0.1", 300, "127.0.0.10", "255.255.0.0", "127.0.0.2"));
            VRCLibraryNET.VRC_BCSearchAll(out found, VrcFixture.BroadcastPort, "127.0.0.1", 300);
            Assert.Equal("127.0.0.2", found[0].Gateway);
            Assert.Equal("255.255.0.0", found[0].NetMask);
            // The short address "10.1" gives NET_ERROR_WRONG_PARAMETERS.
            Assert.Equal(Constants.NET_ERROR_WRONG_PARAMETERS, VRCLibraryNET.VRC_BCSetNetworkParameters("00:50:C2:10:20:30", VrcFixture.BroadcastPort, "127.0.0.1", 300, "10.1", "255.255.0.0", "127.0.0.2"));
        }

        [Fact]
        public void AReplyWithoutAFieldLeavesItUnset()
        {
            byte[] records = null;
            int length = 0;
            // Builds a reply by hand: a string record and an int record are appended to records,
            // each under its own id, with length growing as they go.
            BufferInterface.Interpreter_SetString(ref records, ref length, "AB123CD", 14003, System.Text.Encoding.ASCII);
            BufferInterface.Interpreter_SetInt32(ref records, ref length, 3, 14063);
            // WithHeader wraps the records as a full reply, decoded with the STANDARD protocol in
            // ASCII.
            var decoded = new VRCReceiverNET.DecodedEventArgs(BufferInterface.WithHeader(records, length), VRCReceiverNET.ReceiverProtocol.STANDARD, System.Text.Encoding.ASCII).StandardResult;

            Assert.Equal("AB123CD", decoded.Plate);
            // Status fields with no record come back as -1 and the missing date as null, so an
            // absent field stays distinct from a zero.
            Assert.Equal(-1, decoded.ID0Status);
            Assert.Equal(3, decoded.ID1Status);
            Assert.Equal(-1, decoded.ID2Status);
            Assert.Null(decoded.Date);
        }
    }
}
