/*
 * Streams live images from one channel of the client's connection, polling in a background thread
 * and raising an event with each decoded frame and its timestamp. The Start overloads all end in
 * the three-argument form, which packs the optional quality and size settings, starts the streamer
 * and launches the thread only on success. After GetStream returns an error code, the thread
 * leaves its loop and raises the stopped event once.
 */
using System;
using System.Drawing;
using System.Threading;

using ntcpsdk.NET;
using ntcpsdk.NET.Utils;
using VRCLibrary.NET.Streamer;

namespace VRCLibrary.NET.Streamer
{
	public class VRCLive
	{
		private VRCLibraryNET _vrc_client;
		private VRCClientStreamer _vrc_streamer;
		private System.Threading.Thread _receiver_thread;

		public delegate void LiveEventHandler(object sender, LiveEventArgs e);
		public delegate void LiveStoppedEventHandler(object sender, EventArgs e);
		public class LiveEventArgs : EventArgs
		{
			/// <summary>
			/// Set at construction, so a buffer without a readable timestamp field yields the time
			/// these event arguments were built.
			/// </summary>
			private DateTime _timestamp = DateTime.Now;
			private System.Drawing.Bitmap _image;

			public DateTime Timestamp
			{
				get { return _timestamp; }
			}
			public Bitmap Image
			{
				get { return _image; }
			}

			public LiveEventArgs(byte[] streamBuffer)
			{
				int result = 0;
				DateTime tstamp = DateTime.Now;
				System.Drawing.Bitmap image = null;

				try
				{
					result = BufferInterface.Interpreter_GetDateTime(out tstamp, 2001, streamBuffer);
					if (result == 0)
					{
						_timestamp = tstamp;
					}

					result = BufferInterface.Interpreter_GetImage(out image, 2000, streamBuffer);
					if (result == 0)
					{
						_image = image;
					}
				}
				catch (Exception)
				{
					// Any exception while decoding leaves the event with no image, but a timestamp
					// that was already read is kept.
					_image = null;
				}
			}
		}

		private event LiveEventHandler LiveEvent;
		private event LiveStoppedEventHandler LiveStopped;

		protected virtual void OnLiveEvent(LiveEventArgs e)
		{
			if (LiveEvent != null)
				LiveEvent(this, e);
		}
		protected virtual void OnLiveStopped(EventArgs e)
		{
			if (LiveStopped != null)
				LiveStopped(this, e);
		}

		//InitLiveEvent
		public VRCLive(VRCLibraryNET vrc_client, int channel, LiveEventHandler LiveEvent, LiveStoppedEventHandler LiveStopped)
		{
			_vrc_client = vrc_client;

			this.LiveEvent += LiveEvent;
			this.LiveStopped += LiveStopped;
	
			_vrc_streamer = new VRCClientStreamer(_vrc_client.ConnectionHandle, 25120, 25131, 25145, channel);
		}

		//StartLive with default values
		public int Start()
		{
			// Quality 0 is outside the accepted range, and a width and height of 0 skip the size
			// field, so this sends an empty request.
			return Start(0);
		}
		//StartLive with jpeg quality value
		public int Start(Int32 JpegQuality)
		{
			return Start(JpegQuality, 0, 0);
		}

		//StartLive with jpeg quality and image size
		public int Start(Int32 JpegQuality, Int32 LiveWidth, Int32 LiveHeight)
		{
			int result = 0;
			int debugResult = 0;
			int buffer_length = 0;
			byte[] buffer = null;


			// Quality outside 5 to 100, such as the default 0, is left out of the request rather
			// than rejected.
			if (JpegQuality >= 5 && JpegQuality <= 100)
			{
				result = BufferInterface.Interpreter_SetInt32(ref buffer, ref buffer_length, JpegQuality, 10015);
				if (result != 0)
				{
					return result;
				}
			}

			//Check size of the image
			if ((LiveWidth > 0) && (LiveHeight > 0))
			{
				byte[] image_size_buffer=null;

				//width and height should be multiples of 4 
				if (((LiveWidth%4)!=0) || ((LiveHeight%4)!=0))
				{
					// The size is sent only when both dimensions are positive, and then both must
					// be multiples of 4: 640 by 480 passes, while 642 by 480 returns code 5 here.
					return 5;
				}

				Internal.Type_Image_Size image_size;

				image_size.width = LiveWidth;
				image_size.height = LiveHeight;
				
				if (!StructParser.GetBytesFromStruct(out image_size_buffer, image_size))
				{
					// Code 4 reports that the width and height could not be converted to bytes.
					return 4;
				}			
				
				result = BufferInterface.Interpreter_SetBuffer(ref buffer, ref buffer_length, image_size_buffer, 10069);
				if (result != 0)
				{
					return result;
				}
			}

			//Start of streaming
			result = _vrc_streamer.Start(buffer, buffer_length, 0, out debugResult);
			// As in the other streamers, code 250 is replaced by the streamer's secondary result.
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

		//Stop live event
		public int Stop()
		{
			return _vrc_streamer.Stop();
		}

		//Streaming thread
		private void StreamerThread(object state)
		{
			VRCClientStreamer vrc_streamer = (VRCClientStreamer)state;
			int result = 0;
			Byte[] streamBuffer=null;
			Console.WriteLine("StreamerThread Live STARTED");
			// The polling rule matches the other streamers: codes 0 and 0x35 keep the loop alive,
			// only 0 raises a frame event, and handlers run on this thread.
			while ((result == (0x35)) || (result == 0))
			{
				Thread.Sleep(50);
				
				result = vrc_streamer.GetStream(out streamBuffer,true);

				if (result == 0)
				{
					OnLiveEvent(new LiveEventArgs(streamBuffer));
				}
			}
			OnLiveStopped(new EventArgs());
		}
	}
}
