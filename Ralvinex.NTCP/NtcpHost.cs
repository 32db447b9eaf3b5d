/*
 * Wraps a native host handle from CommunicationMaster.dll. Connect opens either a client or an
 * events connection to an address and port, and Disconnect closes it and empties the socket pool.
 * On a client host, GetSocket() hands out NtcpSocket objects pooled per thread, and ReleaseSocket
 * returns them to the pool of the thread that created them. An events host instead builds a new
 * filtered socket on each GetSocket(filter, queueSize) call. The handle and the pool are guarded
 * by separate locks, and a static constructor puts the native library folder on PATH before the
 * first native call.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Ralvinex.NTCP
{
    public class NtcpHost : IDisposable
    {
        public const UInt16 PORT = 32589;
        public const UInt16 PORT_EVENTS = 32590;

        /// <summary>
        /// Native connection handle. IntPtr.Zero means not connected, which is what Connected
        /// reports and what every socket getter checks.
        /// </summary>
        private IntPtr host;
        /// <summary>
        /// When set, Dispose calls NTCP_serverStop after disconnecting and then clears the flag.
        /// </summary>
        private bool server;
        private string address;
        private int port;
        /// <summary>
        /// Chooses which native connect call Connect makes, and which GetSocket overload may be
        /// used: the parameterless one throws when this is true, and the filtered one throws when
        /// it is false.
        /// </summary>
        private bool events;
        /// <summary>
        /// _lock_host keeps the handle from being zeroed between a check and a socket being built
        /// on it; _lock_connection_pool guards the sockets dictionary.
        /// </summary>
        private object _lock_host = new object();
        private object _lock_connection_pool = new object();

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr NTCP_clientConnect(string address, UInt16 port);

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_disconnect(IntPtr host);

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void NTCP_serverStop();

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr NTCP_eventsConnect(string address, UInt16 port);

        /// <summary>
        /// Appends the x86 or x64 folder under the application base directory to PATH, picked by
        /// pointer size, so the native DLL can be found. For example, a 64-bit process in C:\app\
        /// appends ";C:\app\x64". The IndexOf check stops a second append when NtcpMessage does the
        /// same, and an unexpected pointer size leaves PATH unchanged.
        /// </summary>
        static NtcpHost()
        {
            string path = System.Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            string pathProcessFolder = string.Empty;
            if (IntPtr.Size == 4) //this process is 32 bits
            {
                pathProcessFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86");
            }
            else if (IntPtr.Size == 8) //this process is 64 bits
            {
                pathProcessFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64");
            }


            if (!string.IsNullOrEmpty(pathProcessFolder) && path.IndexOf(pathProcessFolder) < 0)
            {
                System.Environment.SetEnvironmentVariable("PATH", path + ";" + pathProcessFolder);
            }
        }

        /// <summary>
        /// Raised at the start of Disconnect, before the handle is closed, so handlers run while
        /// Connected is still true.
        /// </summary>
        internal event EventHandler OnDisconnect;

        public void Disconnect()
        {
            if (OnDisconnect != null)
            {
                OnDisconnect(this, EventArgs.Empty);
            }

            // The outer check skips the lock when already disconnected. The inner check under the
            // lock makes sure only one of two racing callers reaches NTCP_disconnect.
            if (host != IntPtr.Zero) //sono connesso?????
            {
                lock (_lock_host)
                {
                    if (host != IntPtr.Zero) //sono connesso?????
                    {
                        NTCP_disconnect(host);
                        host = IntPtr.Zero;
                    }
                }
            }

            // The pooled sockets were closed with the handle: none is handed out again.
            lock (_lock_connection_pool)
            {
                if (sockets != null) sockets.Clear();
            }

            // Clearing the target means the next Connect always sees a change, so it calls
            // Disconnect again and raises OnDisconnect before reconnecting.
            port = 0;
            address = string.Empty;
        }

        /// <summary>
        /// A call with the same address, port and mode while still connected does nothing.
        /// Exceptions, such as a failure to load the DLL, are only printed, so a failed connect
        /// shows up as Connected staying false. In the default unchecked context the port is
        /// truncated to 16 bits, so 65616 becomes 80.
        /// </summary>
        public void Connect(string address, int port, bool events = false)
        {
            try
            {
                if (this.address != address || this.port != port || this.events != events) //disconnetto??
                {
                    Disconnect();
                }

                this.address = address;
                this.port = port;
                this.events = events;

                if (this.host == IntPtr.Zero) //non sono connesso
                {
                    if (events)
                    {
                        host = NTCP_eventsConnect(address, (UInt16)port);
                    }
                    else
                    {
                        host = NTCP_clientConnect(address, (UInt16)port);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("err: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs Dispose, and so Disconnect and OnDisconnect, on the finalizer thread.
        /// </summary>
        ~NtcpHost()
        {
            Dispose();
        }

        public bool Connected
        {
            get
            {
                return host != IntPtr.Zero;
            }
        }

        public string Address
        {
            get { return address; }
        }

        /// <summary>
        /// Pool of released client sockets keyed by creating thread, created lazily by GetSocket.
        /// Sockets are taken from the front and added at the back, so the oldest released socket is
        /// reused first.
        /// </summary>
        IDictionary<Thread, IList<NtcpSocket>> sockets;

        /// <summary>
        /// Under the pool lock it rechecks the handle, purges sockets left by dead threads and
        /// reuses this thread's oldest pooled socket. When none is pooled it builds a new socket
        /// under the host lock, and that socket joins the pool only through ReleaseSocket.
        /// </summary>
        internal NtcpSocket GetSocket()
        {
            if (events)
            {
                throw new NtcpException(NtcpExceptionCode.WRONG_HOST_TYPE, "wrong type of host");
            }

            if (host == IntPtr.Zero)
            {
                throw new NtcpException(NtcpExceptionCode.NOT_CONNECTED_FOR_SOCKET, "Unable to get the socket to a not connected host");
            }

            lock (_lock_connection_pool)
            {
                if (host == IntPtr.Zero)
                {
                    throw new NtcpException(NtcpExceptionCode.HOST_NOT_CONNECTED, "Unable to get the socket to a not connected host");
                }

                if (sockets == null)
                {
                    sockets = new Dictionary<Thread, IList<NtcpSocket>>();
                }

                // Sockets pooled by threads that have ended are closed and dropped.
                foreach (Thread dead in new List<Thread>(sockets.Keys))
                {
                    if (dead.IsAlive) continue;
                    foreach (NtcpSocket s in sockets[dead]) s.Dispose();
                    sockets.Remove(dead);
                }

                if (!sockets.ContainsKey(Thread.CurrentThread))
                {
                    sockets[Thread.CurrentThread] = new List<NtcpSocket>();
                }

                if (sockets[Thread.CurrentThread].Count > 0)
                {
                    NtcpSocket sock = sockets[Thread.CurrentThread][0];
                    sockets[Thread.CurrentThread].RemoveAt(0);

                    sock.Flush();

                    return sock;
                }

            }

            // Built under the host lock so a concurrent Disconnect cannot zero the handle between
            // the check and construction.
            lock (_lock_host)
            {
                if (host == IntPtr.Zero)
                {
                    throw new NtcpException(NtcpExceptionCode.HOST_NOT_CONNECTED, "Unable to get the socket to a not connected host");
                }
                return new NtcpSocket(this, host);
            }
        }

        /// <summary>
        /// A null or already closed socket is dropped without Dispose. A healthy socket goes back
        /// to its creating thread's list, or is disposed when that thread has no entry, for example
        /// after Disconnect cleared the pool or the dead-thread purge removed it.
        /// </summary>
        internal void ReleaseSocket(NtcpSocket s, bool error)
        {
            if (events)
            {
                throw new NtcpException(NtcpExceptionCode.WRONG_HOST_TYPE, "wrong type of host");
            }

            if (s == null || !s.Connected)
            {
                return;
            }

            // A socket that failed an exchange is closed, not pooled.
            if (error)
            {
                s.Dispose();
                return;
            }

            lock (_lock_connection_pool)
            {
                if (sockets.ContainsKey(s.creationThread))
                {
                    sockets[s.creationThread].Add(s);
                }
                else
                {
                    s.Dispose();
                }
            }
        }

        /// <summary>
        /// Events sockets are never pooled: each call builds a new socket carrying the given filter
        /// and queue size.
        /// </summary>
        public NtcpSocket GetSocket(string filter, int queueSize)
        {
            NtcpSocket sock;
            if (events)
            {
                if (host == IntPtr.Zero)
                {
                    throw new NtcpException(NtcpExceptionCode.NOT_CONNECTED_FOR_EVENTS_SOCKET, "Unable to get the socket to a not connected host");
                }

                lock (_lock_host)
                {
                    if (host == IntPtr.Zero)
                    {
                        throw new NtcpException(NtcpExceptionCode.HOST_NOT_CONNECTED, "Unable to get the socket to a not connected host");
                    }

                    sock = new NtcpSocket(this, host, queueSize, filter);
                }
            }
            else
            {
                throw new NtcpException(NtcpExceptionCode.WRONG_SOCKET_TYPE, "Must be a events socket");
            }

            return sock;
        }

        /// <summary>
        /// Disconnects first, then stops the server if one was flagged. SuppressFinalize stops the
        /// finalizer from running this again.
        /// </summary>
        public void Dispose()
        {
            Disconnect();

            if (server)
            {
                NTCP_serverStop();
                server = false;
            }
            GC.SuppressFinalize(this);
        }
    }
}
