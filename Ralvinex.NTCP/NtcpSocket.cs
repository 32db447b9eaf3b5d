/*
 * Wraps a native socket handle from CommunicationMaster.dll, opened either as an async socket or
 * as a listener with a queue size and filter. Each instance subscribes to its host's OnDisconnect
 * event and disposes itself when the host disconnects. Dispose, Acquire and Release all share one
 * lock, so internal callers holding the lock keep Dispose from closing the handle mid-call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ralvinex.NTCP
{
	public class NtcpSocket : IDisposable
	{
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_getSocket", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NTCP_getSocket(IntPtr host, bool async);
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_getListener", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NTCP_getListener(IntPtr host, int queueSize, string filter);
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_closeSocket", CallingConvention = CallingConvention.Cdecl)]
		static extern void NTCP_closeSocket(IntPtr sock);
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_addFilter", CallingConvention = CallingConvention.Cdecl)]
		static extern int NTCP_addFilter(IntPtr sock, string filter);
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_removeFilter", CallingConvention = CallingConvention.Cdecl)]
		static extern int NTCP_removeFilter(IntPtr sock, string filter);
		enum NtcpSocketOption {
			RCV_QUEUE = 1,
			SND_QUEUE = 2,
			RCV_SIZE = 3,
			SND_SIZE = 4
		};
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_setSocketOption", CallingConvention = CallingConvention.Cdecl)]
		static extern int NTCP_setSocketOption(IntPtr sock, NtcpSocketOption optname, int optval);
		[DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_flush", CallingConvention = CallingConvention.Cdecl)]
		static extern NtcpError NTCP_flush(IntPtr sock);

		NtcpHost host;
		internal IntPtr _sock;
		internal IntPtr Sock {
			get {
				return _sock;
			}
		}

		public NtcpSocket(NtcpHost host, IntPtr handleHost) {
			_sock = NTCP_getSocket(handleHost, true);
			creationThread = Thread.CurrentThread;
			host.OnDisconnect += HostDisconnected;
			this.host = host;
		}

		public NtcpSocket(NtcpHost host, IntPtr handleHost, int queueSize, string filter) {
			_sock = NTCP_getListener(handleHost, queueSize, filter);
			creationThread = Thread.CurrentThread;
			host.OnDisconnect += HostDisconnected;
			this.host = host;
		}

		object _lock = new object();

		/// <summary>
		/// Dispose removes this handler, so after the first disconnect the socket no longer listens
		/// to the host.
		/// </summary>
		void HostDisconnected(object sender, EventArgs e) {
			Dispose();
		}

		~NtcpSocket() {
			Dispose();
		}

		/// <summary>
		/// Clears host and _sock inside the lock, so a later call from the event, the finalizer or
		/// user code skips closing the handle a second time.
		/// </summary>
		public void Dispose() {
			lock (_lock) {
				if (host != null) {
					host.OnDisconnect -= HostDisconnected;
				}
				host = null;
				if (_sock != IntPtr.Zero) {
					NTCP_closeSocket(_sock);
				}
				_sock = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		public int AddFilter(string filter) {
			return NTCP_addFilter(_sock, filter);
		}

		public int RemoveFilter(string filter) {
			return NTCP_removeFilter(_sock, filter);
		}

		/// <summary>
		/// Becomes false once Dispose has run, because Dispose clears both fields.
		/// </summary>
		public bool Connected { 
			get {
				return host != null && _sock != IntPtr.Zero;
			}
		}

		public bool Valid {
			get {
				// True only on the thread that ran the constructor.
				return creationThread == Thread.CurrentThread;
			}
		}

		public int MaxMessageQueue {
			set { NTCP_setSocketOption(_sock, NtcpSocketOption.RCV_QUEUE, value); }
		}

		public int MaxBufferSize {
			set { NTCP_setSocketOption(_sock, NtcpSocketOption.RCV_SIZE, value); }
		}

		/// <summary>
		/// After Dispose the handle is zero, so the native flush is skipped.
		/// </summary>
		internal void Flush() {
			if (Connected) {
				NTCP_flush(_sock);
			}
		}

		/// <summary>
		/// Pair each call with Release on the same thread, because Monitor.Exit needs the thread
		/// that owns the lock.
		/// </summary>
		internal void Acquire() {
			Monitor.Enter(_lock);
		}

		internal void Release() {
			Monitor.Exit(_lock);
		}
		internal Thread creationThread;
	}
}
