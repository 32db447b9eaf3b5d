using System;
using System.IO;
using Xunit;

namespace Vision.Tests
{
    /// <summary>Starts the Nautilus device stand-in on loopback for the tests, and stops it.</summary>
    public class DeviceFixture : IDisposable
    {
        public const string Core = "127.0.0.2", CoreNoDemo = "127.0.0.3", Other = "127.0.0.4", NoColonMac = "127.0.0.5", Nobody = "127.0.0.99";

        public readonly string DataRoot = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));
        public readonly NautilusDevice.Server Server;

        public DeviceFixture()
        {
            // discovery goes to the stand-in on loopback, not to the broadcast address
            Environment.SetEnvironmentVariable("MIDEDOR_DISCOVERY_ADDRESS", "127.0.0.1");
            Server = new NautilusDevice.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.ini"), DataRoot);
        }

        public NautilusDevice.Device Device(string ip) => Server.Devices.Find(d => d.Ip == ip);

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(DataRoot, true);
        }
    }

    [CollectionDefinition("Devices")]
    public class DevicesCollection : ICollectionFixture<DeviceFixture> { }
}
