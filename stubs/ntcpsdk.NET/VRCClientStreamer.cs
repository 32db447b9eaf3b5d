// Stand-in for the VRC device SDK (ntcpsdk.NET / VRC): a stream from a VRC device on its own
// connection: a start request (refused: 250 with the device's code), frames asked one at a time
// (53 while there is none yet), and a stop.
using System.Net.Sockets;

namespace ntcpsdk.NET
{
    public class VRCClientStreamer
    {
        /// <summary>In a frame request: 1 for the newest frame, 0 for the next one in order.</summary>
        public const int CODE_LATEST = 1;

        readonly VRCClient client;
        readonly int startCommand, stopCommand, dataCommand, channel;
        readonly object sync = new object();
        TcpClient tcp;

        public VRCClientStreamer(VRCClient client, int startCommand, int stopCommand, int dataCommand, int channel)
        {
            this.client = client;
            this.startCommand = startCommand;
            this.stopCommand = stopCommand;
            this.dataCommand = dataCommand;
            this.channel = channel;
        }

        public VRCClientStreamer(VRCClient client, int startCommand, int stopCommand, int dataCommand)
            : this(client, startCommand, stopCommand, dataCommand, 0)
        {
        }

        public int Start(byte[] parameters, int length, int flags, out int deviceError)
        {
            deviceError = Constants.NET_SUCCESS;
            lock (sync)
            {
                if (client == null) return Constants.NET_ERROR;
                tcp?.Close();
                tcp = client.Connect();
                if (tcp == null) return Constants.NET_ERROR;
                int result = VRCClient.Exchange(tcp.GetStream(), startCommand, channel, parameters, length, out _, out int device);
                if (result == Constants.NET_SUCCESS && device == Constants.NET_SUCCESS) return result;
                tcp.Close();
                tcp = null;
                if (result != Constants.NET_SUCCESS) return result;
                deviceError = device;
                return Constants.NET_ERROR_DEVICE_REFUSED;
            }
        }

        public int Stop()
        {
            lock (sync)
            {
                if (tcp == null) return Constants.NET_ERROR;
                int result = VRCClient.Exchange(tcp.GetStream(), stopCommand, channel, null, 0, out _, out int device);
                tcp.Close();
                tcp = null;
                return result == Constants.NET_SUCCESS ? device : result;
            }
        }

        public int GetStream(out byte[] buffer, bool latest)
        {
            buffer = null;
            lock (sync)
            {
                if (tcp == null) return Constants.NET_ERROR;
                byte[] request = null;
                int length = 0;
                BufferInterface.Interpreter_SetInt32(ref request, ref length, latest ? 1 : 0, CODE_LATEST);
                int result = VRCClient.Exchange(tcp.GetStream(), dataCommand, channel, request, length, out byte[] reply, out int device);
                if (result != Constants.NET_SUCCESS) return result;
                if (device != Constants.NET_SUCCESS) return device;
                buffer = reply;
                return Constants.NET_SUCCESS;
            }
        }
    }
}
