/*
 * Drives the SDK Client directly against the fixture's devices: each test discovers the devices,
 * picks one by address, reads its configuration and then reboots it or writes network, factory or
 * firmware data. Each result is checked by reading back through the client or the fixture.
 * Failures are checked too, through the boolean results and the text left in LastError or the
 * progress properties. The "Devices" collection keeps these tests and the model tests from using
 * the fixture's devices at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PathFinderSDK.Data;
using PathFinderSDK.Model;
using Xunit;

namespace Vision.Tests
{
    [Collection("Devices")]
    public class PathFinderSdkTests
    {
        readonly DeviceFixture devices;

        public PathFinderSdkTests(DeviceFixture devices)
        {
            this.devices = devices;
        }

        /// <summary>
        /// Discovers again on every call; Single throws unless exactly one device has the address.
        /// </summary>
        static DeviceEntry Entry(Client client, string ip) => client.Discover().Single(d => d.Ip == ip);

        [Fact]
        public void DiscoverListsEveryDeviceWithItsApplication()
        {
            var found = new Client().Discover();

            Assert.Equal(4, found.Count);
            var reader = found.Single(d => d.Ip == DeviceFixture.Other);
            Assert.Equal("ReaderApp [RUN]", reader.Application);
            Assert.Equal("READER-04", reader.NetBiosName);
            Assert.Equal(1004u, reader.SerialNumber);
        }

        [Fact]
        public void ConfigDataHoldsDeviceNetworksAndTwoFactoryCopies()
        {
            var client = new Client();
            var config = client.GetConfigData(Entry(client, DeviceFixture.NoColonMac));

            Assert.Equal("2.1.0", config.Device.ImageVersion);
            Assert.Equal("UTC", config.Device.TimeZone);
            Assert.Equal(new[] { "eth0", "wlan0" }, config.Networks.Select(n => n.Name));
            Assert.Equal(120, config.Factory.BoardCode);
            Assert.Equal("CMOS", config.Factory.Heads[0].HeadType);
            // GetConfigData returns two separate factory objects, so setting Factory.BoardCode to
            // 1 leaves OriginalFactory at the 120 that was read.
            Assert.NotSame(config.Factory, config.OriginalFactory);
            config.Factory.BoardCode = 1;
            Assert.Equal(120, config.OriginalFactory.BoardCode);

            // an entry nobody answers for
            Assert.Null(client.GetConfigData(new DeviceEntry { Ip = DeviceFixture.Nobody, Tcp = true }));
            // A failed read returns null and leaves its reason in LastError.
            Assert.Equal("Connection failed!", client.LastError);
        }

        [Fact]
        public void RebootPassesTheBootFlags()
        {
            var client = new Client { SafeBoot = 1, CommitBoot = 1 };
            var before = devices.Device(DeviceFixture.Core).StartTime;
            // The 20 ms pause keeps a quick reboot from stamping the same StartTime as before,
            // which would fail the strict comparison.
            Thread.Sleep(20);

            Assert.True(client.Reboot(Entry(client, DeviceFixture.Core)));
            Assert.True(devices.Device(DeviceFixture.Core).StartTime > before);
            Assert.False(client.Reboot(new DeviceEntry { Ip = DeviceFixture.Nobody, Tcp = true }));
            Assert.Equal("failed to reboot: failed to connect", client.LastError);
        }

        [Fact]
        public void NetworkInterfaceIsSetThroughTheMacAddress()
        {
            var client = new Client();
            var entry = Entry(client, DeviceFixture.CoreNoDemo);
            // Clone keeps the edits off the configuration just read until SetNetworkInterface
            // sends them.
            var network = client.GetConfigData(entry).Networks[0].Clone();
            network.Gateway = "127.0.0.77";
            network.NetMask = "255.255.0.0";

            Assert.True(client.SetNetworkInterface(entry, network));
            var after = client.GetConfigData(entry).Networks[0];
            Assert.Equal("127.0.0.77", after.Gateway);
            Assert.Equal("255.255.0.0", after.NetMask);

            // an unknown MAC opens nothing
            entry.MacAddress = "00:00:00:00:00:99";
            // The network values are the ones that just worked; only the MAC differs, so false
            // comes from the lookup by MAC.
            Assert.False(client.SetNetworkInterface(entry, network));
        }

        [Fact]
        public void FactoryParametersAreWrittenByBothOverloads()
        {
            var client = new Client();
            var entry = Entry(client, DeviceFixture.NoColonMac);
            entry.Tcp = true;
            var factory = client.GetConfigData(entry).Factory.Clone();
            factory.BoardSerial = 4242;
            factory.Heads[0].Width = 1280;

            Assert.True(client.SetFactoryParams(entry, factory));
            var read = client.GetConfigData(entry).Factory;
            Assert.Equal(4242u, read.BoardSerial);
            Assert.Equal(1280, read.Heads[0].Width);

            factory.DeviceCode = "NTL-200";
            // The second overload takes a field map; an empty map still writes the DeviceCode
            // change.
            Assert.True(client.SetFactoryParams(entry, factory, new Dictionary<string, BoolField>()));
            Assert.Equal("NTL-200", client.GetConfigData(entry).Factory.DeviceCode);
        }

        [Fact]
        public void FirmwareUpdateReportsRisingProgressUntilItEnds()
        {
            var client = new Client();
            var entry = Entry(client, DeviceFixture.CoreNoDemo);
            var percentages = new List<int>();
            // Collects each progress value as it is raised, so the test can check the sequence as
            // a whole.
            client.PropertyChanged += (s, e) => { if (e.PropertyName == "GpgProgressPercentage") percentages.Add(client.GpgProgressPercentage); };

            Assert.True(client.UpdateGpg(entry, new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(100, percentages.Last());
            // Comparing with a sorted copy checks the values never drop; repeated equal values
            // still pass.
            Assert.Equal(percentages.OrderBy(p => p), percentages);
            Assert.Contains("update done (4 bytes)", client.GpgProgressText);
            Assert.False(client.UpdatingGpg);

            // an empty file fails on the device, and the update ends as failed
            Assert.False(client.UpdateGpg(entry, new byte[0]));
            Assert.Contains("update failed", client.GpgProgressText);
            // A failed update leaves the percentage at 0.
            Assert.Equal(0, client.GpgProgressPercentage);
        }
    }
}
