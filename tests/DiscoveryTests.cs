using System;
using System.Linq;
using System.Net;
using System.Threading;
using NautilusDiscovery;
using Xunit;

namespace Vision.Tests
{
    /// <summary>
    /// Joining the "Devices" collection gives this class the same DeviceFixture instance as
    /// NtcpTests, and xUnit runs the classes of one collection one after another rather than in
    /// parallel.
    /// </summary>
    [Collection("Devices")]
    public class DiscoveryTests
    {
        readonly DeviceFixture devices;

        public DiscoveryTests(DeviceFixture devices)
        {
            this.devices = devices;
        }

        /// <summary>
        /// Single throws unless exactly one discovered device has the given address, so a test
        /// using this helper fails at once if a device is missing or answers twice.
        /// </summary>
        static RalvinexDevice Find(string ip) => new DiscoveryHelper().Discovery(IPAddress.Loopback, 1000, 10).Single(d => d.IPAddress == ip);

        [Fact]
        public void DiscoveryKeepsCoreDevicesAndFixesBadMacs()
        {
            // a size under 10 and a timeout under 1000 ms are raised to those
            var found = new DiscoveryHelper().Discovery(IPAddress.Loopback, 0, 1);

            // Other and Nobody must not be in the result. Sorting the addresses makes the check
            // independent of the order the answers arrived in.
            Assert.Equal(new[] { DeviceFixture.Core, DeviceFixture.CoreNoDemo, DeviceFixture.NoColonMac }, found.Select(d => d.IPAddress).OrderBy(ip => ip));
            var core = found.Single(d => d.IPAddress == DeviceFixture.Core);
            Assert.Equal("00:50:C2:00:00:02", core.MACAddress);
            Assert.Equal("NAUTILUS-02", core.NetBiosName);
            Assert.Equal(1002, core.SerialNumber);
            Assert.Equal("127.0.0.1", core.IpNetInterface);
            Assert.Equal("NautilusCore", core.ApplicationName[0].ApplicationName);
            Assert.Equal(Wrapper_MidedorClient_struct.AppStatus_E.APP_STATUS_RUN, core.ApplicationName[0].AppStatus);
            // The NoColonMac device is still listed, but its MAC is expected to come back as all
            // zeros.
            Assert.Equal("00:00:00:00:00:00", found.Single(d => d.IPAddress == DeviceFixture.NoColonMac).MACAddress);
        }

        [Fact]
        public void DeviceInfoListsInterfacesWithAMac()
        {
            string error;
            var info = new DiscoveryHelper().GetDeviceInfo(Find(DeviceFixture.NoColonMac), 0, out error);

            // On success, error is expected to be the empty string, not null.
            Assert.Equal("", error);
            Assert.Equal("2.1.0", info.ImageVersione);
            Assert.Equal(513, info.FpgaVersion);
            // The count and the list are checked separately: two interfaces are counted, but only
            // eth0 is expected in Interfaces.
            Assert.Equal(2, info.Interfaces_count);
            var eth0 = Assert.Single(info.Interfaces);
            Assert.Equal("eth0", eth0.Name);
            Assert.Equal(DeviceFixture.NoColonMac, eth0.IpAddress);
        }

        [Fact]
        public void SetInterfaceIsShownByTheNextInfo()
        {
            var helper = new DiscoveryHelper();
            var device = Find(DeviceFixture.CoreNoDemo);
            string error;
            var eth0 = helper.GetDeviceInfo(device, 1000, out error).Interfaces[0];
            // This changes the shared CoreNoDemo device, so the new gateway and DHCP flag stay on
            // it for later tests.
            eth0.Gateway = "127.0.0.100";
            eth0.Is_Dhcp = true;

            Assert.True(helper.SetInterface(eth0, device, 1000, out error));
            var after = helper.GetDeviceInfo(device, 1000, out error).Interfaces[0];
            Assert.Equal("127.0.0.100", after.Gateway);
            Assert.True(after.Is_Dhcp);

            // A name and MAC that match no interface of the device make SetInterface return false,
            // with error set to the CameraError value's name as text.
            eth0.Name = "none";
            eth0.MacAddress = "00:00:00:00:00:01";
            Assert.False(helper.SetInterface(eth0, device, 1000, out error));
            Assert.Equal(CameraError.ML_ERR_WRONG_PARAMETER.ToString(), error);
        }

        [Fact]
        public void RebootRestartsTheDeviceAndAnAbsentDeviceFails()
        {
            var helper = new DiscoveryHelper();
            var before = devices.Device(DeviceFixture.Core).StartTime;
            // The pause makes a restart time taken by the reboot measurably later than before,
            // even with a coarse clock.
            Thread.Sleep(20);
            string error;

            Assert.True(helper.RebootDevice(Find(DeviceFixture.Core), 1000, out error));
            Assert.True(devices.Device(DeviceFixture.Core).StartTime > before);

            // An absent device is built by hand because discovery cannot return one. No device
            // listens at Nobody, so the TCP connection fails.
            var absent = new RalvinexDevice { IPAddress = DeviceFixture.Nobody, IpNetInterface = "127.0.0.1" };
            Assert.False(helper.RebootDevice(absent, 1000, out error));
            // The error text is compared character for character.
            Assert.Equal("Unable to enstabilish TPC connecion with Device", error);
            // When the connection fails, GetDeviceInfo returns null instead of throwing and sets
            // the same error text.
            Assert.Null(helper.GetDeviceInfo(absent, 1000, out error));
            Assert.Equal("Unable to enstabilish TPC connecion with Device", error);
        }
    }
}
