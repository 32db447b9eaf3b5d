/*
 * Runs a background poll of a diagnostic stream on the client's connection and turns each received
 * buffer into a decoded diagnostic record, delivered through an event. The constructor attaches
 * the handlers and builds the streamer. Start packs the timeout into a request and launches the
 * receiver thread only when the streamer accepts it; Stop asks the streamer to end. Handlers run
 * on the receiver thread, and the stopped event fires once after its polling loop exits.
 */
using System;
using System.Threading;

using ntcpsdk.NET;

namespace VRCLibrary.NET.Streamer
{
	public class VRCDiagnosticLive
	{
		private VRCLibraryNET _vrc_client;
		private VRCClientStreamer _vrc_streamer;
		private Thread _receiver_thread;

		public delegate void DiagnosticEventHandler(object sender, DiagnosticEventArgs e);
		public delegate void DiagnosticStoppedEventHandler(object sender, EventArgs e);

		public class DiagnosticEventArgs : EventArgs
		{
			VRC.C_GetDiagnostic _diagnosticInfo;
			
			public VRC.C_GetDiagnostic DiagnosticInfo
			{
				get { return _diagnosticInfo; }
			}

			/// <summary>
			/// Reads the global status and then each sub-diagnostic in a fixed order, returning at
			/// the first read that fails. Every later field keeps whatever a fresh C_GetDiagnostic
			/// holds: for example, a failure on the humidity field leaves humidity and every field
			/// after it unread, while global and temperature are already set.
			/// </summary>
			public DiagnosticEventArgs(byte[] streamBuffer)
			{
				int result = 0;
				int diagGlobal = 0;

				_diagnosticInfo = new VRC.C_GetDiagnostic();

				//global diagnostic
				result = BufferInterface.Interpreter_GetInt32(out diagGlobal, 15300, streamBuffer);
				if (result != 0)
				{
					return;
				}
				_diagnosticInfo.DiaGlobal = (VRC.statusDiagnosticEnum)diagGlobal;


				//temperature diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagTemperature, streamBuffer, 15301);
				if (result != 0)
				{
					return;
				}

				//humidity diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagHumidity, streamBuffer, 15302);
				if (result != 0)
				{
					return;
				}

				//SD diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagSecureDigital, streamBuffer, 15303);
				if (result != 0)
				{
					return;
				}

				//CurrMAmp diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagCurrMamp, streamBuffer, 15304);
				if (result != 0)
				{
					return;
				}
	
				//Inclinometer diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagInclinometer, streamBuffer, 15305);
				if (result != 0)
				{
					return;
				}

				//memory status diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagMemoryStatus, streamBuffer, 15306);
				if (result != 0)
				{
					return;
				}

				//process status diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagProcessStatus, streamBuffer, 15307);
				if (result != 0)
				{
					return;
				}

				//time syncro diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagTimeSyncro, streamBuffer, 15308);
				if (result != 0)
				{
					return;
				}

				//camera OCR diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagCameraOCR, streamBuffer, 15309);
				if (result != 0)
				{
					return;
				}

				//camera CTX diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagCameraCTX, streamBuffer, 15311);
				if (result != 0)
				{
					return;
				}

				//plate read diagnostic
				result = Internal.diagSubBuffer(ref _diagnosticInfo.DiagPlateRead, streamBuffer, 15312);
				if (result != 0)
				{
					return;
				}
			}
		}

		/// <summary>
		/// These events are private, so handlers can only be attached through the constructor; the
		/// null checks below skip raising an event when no handler was given.
		/// </summary>
		private event DiagnosticEventHandler DiagnosticEvent;
		private event DiagnosticStoppedEventHandler DiagnosticStopped;

		protected virtual void OnDiagnosticEvent(DiagnosticEventArgs e)
		{
			if (DiagnosticEvent != null)
				DiagnosticEvent(this, e);
		}
		protected virtual void OnDiagnosticStopped(EventArgs e)
		{
			if (DiagnosticStopped != null)
				DiagnosticStopped(this, e);
		}

		//InitDiagnosticLive
		public VRCDiagnosticLive(VRCLibraryNET vrc_client, DiagnosticEventHandler DiagnosticEvent, DiagnosticStoppedEventHandler DiagnosticStopped)
		{
			_vrc_client = vrc_client;

			this.DiagnosticEvent += DiagnosticEvent;
			this.DiagnosticStopped += DiagnosticStopped;

			// The streamer is created here but nothing is sent until Start is called.
			_vrc_streamer = new VRCClientStreamer(_vrc_client.ConnectionHandle, 25228, 25229, 25230, 0);
		}

		//StartDiagnosticLive with timeout
		public int Start(Int32 TimeoutMs)
		{
			int result = 0;
			int debugResult = 0;
			int buffer_length = 0;
			byte[] buffer = null;


			// A negative timeout is rejected with code 5 before anything is sent; zero and
			// positive values are packed into the request buffer.
			if (TimeoutMs < 0)
			{
				return 5;
			}
			result = BufferInterface.Interpreter_SetInt32(ref buffer, ref buffer_length, TimeoutMs, 13245);
			if (result != 0)
			{
				return result;
			}

			//Start of streaming
			result = _vrc_streamer.Start(buffer, buffer_length, 0, out debugResult);
			// For code 250, Start returns the streamer's secondary result instead, so the caller
			// never sees 250 itself.
			if (result == 250)
			{
				return debugResult;
			}
			// The receiver thread is created only after a successful start; any other code is
			// returned with no thread running.
			if (result == 0)
			{
				//starting receiver thread
				_receiver_thread = new Thread(this.StreamerThread);
				_receiver_thread.Start(_vrc_streamer);
			}
			return result;
		}

		//Stop diagnostic event
		public int Stop()
		{
			return _vrc_streamer.Stop();
		}

		//Streaming thread
		private void StreamerThread(object state)
		{
			VRCClientStreamer vrc_streamer = (VRCClientStreamer)state;
			int result = 0;
			Byte[] streamBuffer = null;
			Console.WriteLine("StreamerThread Diagnostic STARTED");
			// Polling continues while GetStream returns 0 or 0x35, with a 50 ms sleep before each
			// call; any other code ends the loop. Only 0 produces a decoded event.
			while ((result == (0x35)) || (result == 0))
			{
				Thread.Sleep(50);
				
				result = vrc_streamer.GetStream(out streamBuffer,true);

				if (result == 0)
				{
					OnDiagnosticEvent(new DiagnosticEventArgs(streamBuffer));
				}
			}
			// Raised once, when GetStream first returns a code other than 0 or 0x35.
			OnDiagnosticStopped(new EventArgs());
		}
	}
}
