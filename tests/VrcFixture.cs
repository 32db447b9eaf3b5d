using System;
using Xunit;

namespace Vision.Tests
{
    /// <summary>Starts the VRC device stand-in on loopback for the tests, and stops it.</summary>
    public class VrcFixture : IDisposable
    {
        public const string Ip = "127.0.0.10";
        public const ushort Port = 3334;
        public const int BroadcastPort = 3335;

        public readonly VrcDevice.Device Device = new VrcDevice.Device();
        readonly VrcDevice.Server server;

        public VrcFixture()
        {
            // broadcasts go to the stand-in on loopback
            Environment.SetEnvironmentVariable("VRC_BROADCAST_ADDRESS", "127.0.0.1");
            server = new VrcDevice.Server(Device, Ip, Port, BroadcastPort);
        }

        public void Dispose() => server.Dispose();
    }

    [CollectionDefinition("Vrc")]
    public class VrcCollection : ICollectionFixture<VrcFixture> { }
}
