/*
 * Polls a semaphore stream on the client's connection in a background thread and raises an event
 * for each received buffer, decoded into right and left semaphore records. The event arguments
 * first pull two nested buffers out of the stream buffer, then read the same field ids from each,
 * so both sides share one layout. Start sends no parameters. As in the sibling streamers, the
 * thread starts only on a successful start, stops polling on an error code and then raises the
 * stopped event once.
 */
using System;
using System.Text;
using System.Threading;

using ntcpsdk.NET;

namespace VRCLibrary.NET.Streamer
{
	public class VRCLiveSemaphore
	{
		private VRCLibraryNET _vrc_client;
		private VRCClientStreamer _vrc_streamer;
		private Thread _receiver_thread;

		public delegate void LiveSemaphoreEventHandler(object sender, LiveSemaphoreEventArgs e);
		public delegate void LiveSemaphoreStoppedEventHandler(object sender, EventArgs e);

		public class LiveSemaphoreEventArgs : EventArgs
		{
			// Semaforo DX
			private byte[] _rightSemBuffer;
			// Semaforo SX
			private byte[] _leftSemBuffer;
			
			// Campi Semaforo SX
			private string _semaphoreAnalysis2;
			/// <summary>
			/// Status values are read as 32-bit integers and widened to long when stored; any value
			/// that is not read stays 0.
			/// </summary>
			private long _semaphoreGreenStatus2;
			private long _semaphoreYellowStatus2;
			private long _semaphoreRedStatus2;
			/// <summary>
			/// Stays DateTime.MinValue when the timestamp is not read, for instance when the
			/// analysis string is NODATA.
			/// </summary>
			private DateTime _semaphoreTimestamp2;
			private string _semaphoreIndex2;
			
			// Campi Semaforo DX
			private string _semaphoreAnalysis;
			private long _semaphoreGreenStatus;
			private long _semaphoreYellowStatus;
			private long _semaphoreRedStatus;
			private DateTime _semaphoreTimestamp;
			private string _semaphoreIndex;
			
			public byte[] RightSemBuffer
			{
				get { return _rightSemBuffer; }
			}
			public byte[] LeftSemBuffer
			{
				get { return _leftSemBuffer; }
			}

#region Semaforo Dx
            public string SemaphoreAnalysis
            {
            	get { return _semaphoreAnalysis; }
            }
            public string SemaphoreIndex
            {
            	get { return _semaphoreIndex; }
            }
			public long SemaphoreGreenStatus
			{
				get { return _semaphoreGreenStatus; }
			}
			public long SemaphoreYellowStatus
			{
				get { return _semaphoreYellowStatus; }
			}
			public long SemaphoreRedStatus
			{
				get { return _semaphoreRedStatus; }
			}
			public DateTime SemaphoreTimestamp
			{
				get { return _semaphoreTimestamp; }
			}

#endregion

#region Semaforo SX
            public string SemaphoreAnalysis2
            {
            	get { return _semaphoreAnalysis2; }
            }
            public string SemaphoreIndex2
            {
            	get { return _semaphoreIndex2; }
            }
			public long SemaphoreGreenStatus2
			{
				get { return _semaphoreGreenStatus2; }
			}
			public long SemaphoreYellowStatus2
			{
				get { return _semaphoreYellowStatus2; }
			}
			public long SemaphoreRedStatus2
			{
				get { return _semaphoreRedStatus2; }
			}
			public DateTime SemaphoreTimestamp2
			{
				get { return _semaphoreTimestamp2; }
			}

#endregion


			/// <summary>
			/// Each field is assigned only when its read returns 0, so a failed read leaves the
			/// property at its default (null, 0 or DateTime.MinValue) rather than at the local
			/// variable's starting value.
			/// </summary>
			public LiveSemaphoreEventArgs(byte[] streamBuffer)
			{
				int result = 0;
				
				byte[] rightSemBuffer = null;
				byte[] leftSemBuffer = null;

				String analysis = "";
				String index = "";
				int greenStatus = 0;
				int yellowStatus = 0;
				int redStatus = 0;
				DateTime timeStamp = DateTime.Now;				
								
				// Semaforo DX Buffer
				result = BufferInterface.Interpreter_GetBuffer(out rightSemBuffer, 12530, streamBuffer);
				if (result == 0)
				{
					_rightSemBuffer = rightSemBuffer;
				}

				// Semaforo SX Buffer
				result = BufferInterface.Interpreter_GetBuffer(out leftSemBuffer, 12531, streamBuffer);
				if (result == 0)
				{
					_leftSemBuffer = leftSemBuffer;
				}
				
				//Semaforo Dx
				analysis = null;
				result = BufferInterface.Interpreter_GetString(out analysis, 12526, rightSemBuffer, System.Text.Encoding.ASCII);
				if (result == 0)
				{
					_semaphoreAnalysis = analysis;
				}
				
				// The index string is read whatever the analysis string turned out to be.
				result = BufferInterface.Interpreter_GetString(out index, 12532, rightSemBuffer, System.Text.Encoding.ASCII);
				if (result == 0)
				{
					_semaphoreIndex = index;
				}

				// Status and timestamp are read only when the analysis string is present and not
				// NODATA; otherwise those properties keep their defaults, while analysis and index
				// are still exposed.
				if ((analysis != null) && !analysis.Equals("NODATA"))
				{
					result = BufferInterface.Interpreter_GetInt32(out greenStatus, 12527, rightSemBuffer);
					if (result == 0)
					{
						_semaphoreGreenStatus = greenStatus;
					}
					result = BufferInterface.Interpreter_GetInt32(out yellowStatus, 12528, rightSemBuffer);
					if (result == 0)
					{
						_semaphoreYellowStatus = yellowStatus;
					}
					result = BufferInterface.Interpreter_GetInt32(out redStatus, 12529, rightSemBuffer);
					if (result == 0)
					{
						_semaphoreRedStatus = redStatus;
					}
					result = BufferInterface.Interpreter_GetDateTime(out timeStamp, 12026, rightSemBuffer);
					if (result == 0)
					{
						_semaphoreTimestamp = timeStamp;
					}
				}
				
				// The left buffer is decoded with the same field ids as the right one, filling the
				// properties whose names end in 2.
				analysis = null;
				result = BufferInterface.Interpreter_GetString(out analysis, 12526, leftSemBuffer, System.Text.Encoding.ASCII);
				if (result == 0)
				{
					_semaphoreAnalysis2 = analysis;
				}
				
				result = BufferInterface.Interpreter_GetString(out index, 12532, leftSemBuffer, System.Text.Encoding.ASCII);
				if (result == 0)
				{
					_semaphoreIndex2 = index;
				}

				// This uses the same test as the right side: a missing analysis string or NODATA
				// leaves the left status and timestamp at their defaults.
				if ((analysis != null) && !analysis.Equals("NODATA"))
				{
					result = BufferInterface.Interpreter_GetInt32(out greenStatus, 12527, leftSemBuffer);
					if (result == 0)
					{
						_semaphoreGreenStatus2 = greenStatus;
					}
					result = BufferInterface.Interpreter_GetInt32(out yellowStatus, 12528, leftSemBuffer);
					if (result == 0)
					{
						_semaphoreYellowStatus2 = yellowStatus;
					}
					result = BufferInterface.Interpreter_GetInt32(out redStatus, 12529, leftSemBuffer);
					if (result == 0)
					{
						_semaphoreRedStatus2 = redStatus;
					}
					result = BufferInterface.Interpreter_GetDateTime(out timeStamp, 12026, leftSemBuffer);
					if (result == 0)
					{
						_semaphoreTimestamp2 = timeStamp;
					}
				}
			}
		}

		/// <summary>
		/// These events are private, so handlers can only be attached through the constructor.
		/// </summary>
		private event LiveSemaphoreEventHandler LiveSemaphoreEvent;
		private event LiveSemaphoreStoppedEventHandler LiveSemaphoreStopped;

		protected virtual void OnLiveSemaphoreEvent(LiveSemaphoreEventArgs e)
		{
			if (LiveSemaphoreEvent != null)
				LiveSemaphoreEvent(this, e);
		}
		protected virtual void OnLiveSemaphoreStopped(EventArgs e)
		{
			if (LiveSemaphoreStopped != null)
				LiveSemaphoreStopped(this, e);
		}

		//InitLiveSemaphoreEvent
		public VRCLiveSemaphore(VRCLibraryNET vrc_client,LiveSemaphoreEventHandler LiveSemaphoreEvent, LiveSemaphoreStoppedEventHandler LiveSemaphoreStopped)
		{
			_vrc_client = vrc_client;

			this.LiveSemaphoreEvent += LiveSemaphoreEvent;
			this.LiveSemaphoreStopped += LiveSemaphoreStopped;

			// Channel 0 is fixed here, whereas VRCLive takes the channel from its caller.
			_vrc_streamer = new VRCClientStreamer(_vrc_client.ConnectionHandle, 40001, 40002, 40003, 0);
		}

		//StartLive 
		public int Start()
		{
			int result = 0;
			int debugResult = 0;
			int buffer_length = 0;
			byte[] buffer = null;
			
			//Start of streaming
			result = _vrc_streamer.Start(buffer, buffer_length, 0, out debugResult);
			// Code 250 is replaced by the streamer's secondary result.
			if (result == 250)
			{
				return debugResult;
			}
			if (result == 0)
			{
				//starting receiver thread
				_receiver_thread = new Thread(this.StreamerThread);
				_receiver_thread.Start(_vrc_streamer);
			}
			return result;
		}
		//Stop live semaphore event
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
			Console.WriteLine("StreamerThread Live Semaphore STARTED");
			// Codes 0 and 0x35 keep polling, with a 50 ms pause before each call; only 0 builds
			// event arguments, and the handlers run on this thread before the next poll.
			while ((result == (0x35)) || (result == 0))
			{
				Thread.Sleep(50);
				
				result = vrc_streamer.GetStream(out streamBuffer,true);

				if (result == 0)
				{

					LiveSemaphoreEventArgs lsea = new LiveSemaphoreEventArgs(streamBuffer);
					
					OnLiveSemaphoreEvent(lsea);
				}
			}
			// Raised once, when GetStream first returns a code other than 0 or 0x35.
			OnLiveSemaphoreStopped(new EventArgs());
		}
	}

}
