/*
 * Receives a live image stream over one channel of an existing client connection and hands each
 * frame to a handler supplied by the caller. The constructor registers the frame and stop handlers
 * and builds a streamer bound to the connection handle and channel. Start packs an optional JPEG
 * quality and image size into a tagged request buffer, starts the stream and, on success, launches
 * a background thread. That thread polls for frames, wraps each one in TransitEventArgs, which
 * parses the length-prefixed frame into fields, and raises the stop handler once polling ends;
 * both handlers therefore run on that thread.
 */
using System;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;

using ntcpsdk.NET;
using ntcpsdk.NET.Utils;

namespace VRCLibrary.NET.Streamer
{
    public class VRCLiveTransit
    {
        private VRCLibraryNET _vrc_client;
        private VRCClientStreamer _vrc_streamer;

        /// <summary>
        /// Assigned on each successful Start; the thread ends on its own once GetStream returns a
        /// code other than VRC_OK or 53.
        /// </summary>
        private Thread _receiver_thread;

        #region VRCLiveTransit Delegates
        public delegate void TransitEventHandler(Object sender, TransitEventArgs e);

        public delegate void LiveStoppedEventHandler(Object sender, EventArgs e);
        #endregion
        #region VRCLiveTransit Events
        /// <summary>
        /// Private, so handlers can only be attached through the constructor.
        /// </summary>
        private event TransitEventHandler LiveEvent;

        private event LiveStoppedEventHandler LiveStopped;
        #endregion
        #region VRCLiveTransit Methods
        /// <summary>
        /// Called from the receiver thread, so handlers run there rather than on the thread that
        /// called Start.
        /// </summary>
        protected virtual void OnLiveEvent(TransitEventArgs e)
        {
            if (LiveEvent != null)
                LiveEvent(this, e);
        }

        protected virtual void OnLiveStopped(EventArgs e)
        {
            if (LiveStopped != null)
                LiveStopped(this, e);
        }
        #endregion

        /// <summary>
        /// A null handler may be passed, since the On methods skip raising when nothing is
        /// attached. The streamer is created here, but nothing is requested until Start.
        /// </summary>
        public VRCLiveTransit(VRCLibraryNET vrc_client, int channel, TransitEventHandler LiveEvent, LiveStoppedEventHandler LiveStopped)
        {
            _vrc_client = vrc_client;

            this.LiveEvent += LiveEvent;
            this.LiveStopped += LiveStopped;

            _vrc_streamer = new VRCClientStreamer(_vrc_client.ConnectionHandle, // Connection handle from VRCLibraryNET
                                                     25219, // Command on the streaming channel to request/START the incoming stream
                                                     25220, // Command on the streaming channel to STOP the incoming stream
                                                     25221, // Command on the streaming channel to RECEIVE an incoming frame
                                                     channel);
        }

        #region VRCLiveTransit Structures
        /// <summary>
        /// Parses one received frame: a header of two Int32 values read with BitConverter, the
        /// second giving the payload length, followed by a payload of tagged items.
        /// </summary>
        public class TransitEventArgs : EventArgs
        {
            /// <summary>
            /// Reads the timestamp (code 2001) and image (code 2000) directly from the whole
            /// buffer, with no header skipped; an item that cannot be read leaves the creation time
            /// or a null image.
            /// </summary>
            public class LiveEventArgs : EventArgs
            {
                private DateTime _timestamp = System.DateTime.Now;
                private Bitmap _image;

                public DateTime Timestamp { get { return _timestamp; } }  
                public Bitmap Image { get { return _image; } }

                public LiveEventArgs(byte[] streamBuffer)
                {
                    int ec = ErrorCodes.VRC_OK;
                    DateTime timestamp = System.DateTime.Now;
                    Bitmap image = null;

                    ec = BufferInterface.Interpreter_GetDateTime(out timestamp, 2001, streamBuffer);
                    if (ec == ErrorCodes.VRC_OK) _timestamp = timestamp;

                     ec = BufferInterface.Interpreter_GetImage(out image, 2000, streamBuffer);
                    if (ec == ErrorCodes.VRC_OK)_image = image;
                }
            }

            private Bitmap _image;
            private DateTime _timestamp = DateTime.Now;
      
            
            /// <summary>
            /// Filled from items 12000 and 12008 of the payload; the error codes of these two reads
            /// are discarded.
            /// </summary>
            public int SerialNumber;
            public string NetbiosName;
            public int Temperature;

            /// <summary>
            /// Raw bytes of the last item with code 2000, sized to its padded length; stays null
            /// when the payload has no such item.
            /// </summary>
            public byte[] ImageBytes;

            public DateTime Timestamp { get { return _timestamp; } }
            public Bitmap Image { get { return _image; } }

            public TransitEventArgs(byte[] streamBuffer)
            {
                int ec = ErrorCodes.VRC_OK;
                Encoding enc_utf8 = Encoding.UTF8;
                DateTime timestamp = DateTime.Now;

                List<int> frame_datacodes = new List<int>();
                int res_int = 0;
                int frame_buffer_pos = 0;
                int res_buffer_size = 0;

                int frame_length = 0;
                int frame_payload_length = 0;
                // Only a buffer of at least 8 bytes is read. The declared payload length is
                // clamped to the range 0 to Length-8, so a 100-byte buffer claiming 500 yields 92.
                if (streamBuffer != null && streamBuffer.Length >= 8)
                {
                    frame_length = BitConverter.ToInt32(streamBuffer, 0);
                    frame_payload_length = BitConverter.ToInt32(streamBuffer, 4);
                    if (frame_payload_length < 0)
                        frame_payload_length = 0;
                    else if (frame_payload_length > streamBuffer.Length - 8)
                        frame_payload_length = streamBuffer.Length - 8;
                }
                // Copies the payload past the 8-byte header, so item offsets below start at 0.
                byte[] frame_buffer = new byte[frame_payload_length];
                Array.Copy(streamBuffer, 8, frame_buffer, 0, frame_payload_length);


                // Each item is a 4-byte code, a 4-byte size and data padded to a multiple of 4;
                // the loop stops when fewer than 8 bytes remain or a size runs past the end.
                while (frame_buffer_pos <= frame_buffer.Length - 8) // - 8 because of minimum values for datacode + datasize
                {
                    int datacode = BitConverter.ToInt32(frame_buffer, frame_buffer_pos);
                    frame_buffer_pos += 4;
                    int datasize = BitConverter.ToInt32(frame_buffer, frame_buffer_pos);
                    // Counts the bytes after the size field; for example, a size of 6 with 10
                    // bytes available passes and is then padded to 8.
                    int available = frame_buffer.Length - frame_buffer_pos - 4;
                    if (datasize < 0 || datasize > available)
                        break;
                    // Rounds the size up to the next multiple of 4: 5 becomes 8, and 8 stays 8.
                    if (datasize % 4 != 0)
                        datasize += (4 - (datasize % 4));

                    if (datacode == 2000)
                    {
                        // The array takes the padded size, but the copy is capped at available, so
                        // padding that runs past the end is left as zeros.
                        this.ImageBytes = new byte[datasize];
                        Array.Copy(frame_buffer, frame_buffer_pos + 4, ImageBytes, 0, Math.Min(datasize, available));
                    }

                    // Steps past the size field and the padded data to the next item's code.
                    frame_buffer_pos += (4 + datasize);
                    res_buffer_size += (8 + datasize);
                    frame_datacodes.Add(datacode);

                }
                // These lookups go through BufferInterface on the payload, apart from the loop
                // above; the timestamp and image are stored only when their read returns VRC_OK,
                // otherwise they keep the creation time and null.
                ec = BufferInterface.Interpreter_GetInt32(out this.SerialNumber, 12000, frame_buffer);
                ec = BufferInterface.Interpreter_GetString(out this.NetbiosName, 12008, frame_buffer, enc_utf8);
                ec = BufferInterface.Interpreter_GetDateTime(out timestamp, 2001, frame_buffer);
                if (ec == ErrorCodes.VRC_OK) _timestamp = timestamp;
                Bitmap image;
                ec = BufferInterface.Interpreter_GetImage(out image, 2000, frame_buffer);
                if (ec == ErrorCodes.VRC_OK) _image = image;
            }
        }
        #endregion
        #region VRCLiveTransit Methods
        /// <summary>
        /// A quality of 0 and a size of 0 by 0 fall outside the ranges accepted below, so these
        /// overloads add no quality or size item.
        /// </summary>
        public int Start()
        {
            return Start(0);
        }
        public int Start(int JpegQuality)
        {
            return Start(JpegQuality, 0, 0);
        }
        public int Start(int JpegQuality, int LiveWidth, int LiveHeight)
        {
            int ec = ErrorCodes.VRC_OK;
            int request_buffer_length = 0;
            byte[] request_buffer = null;
            int live_service_error = 0;

            // Quality is sent only when it lies in 5..100; other values are left out rather than
            // rejected, so 3 sends nothing.
            if ((JpegQuality >= 5) && (JpegQuality <= 100))
            {
                ec = BufferInterface.Interpreter_SetInt32(ref request_buffer,
                                                          ref request_buffer_length,
                                                          JpegQuality,
                                                          10015);
                if (ec != ErrorCodes.VRC_OK)
                    return ec;
            }

            // The size item is added only when both dimensions are positive; each must then be a
            // multiple of 4, so 640x480 passes and 642x480 returns 5.
            if ((LiveWidth > 0) && (LiveHeight > 0))
            {
                byte[] tmp_bufimgsize = null;

                if ((LiveWidth % 4 != 0) || (LiveHeight % 4 != 0))
                    return 5;

                // Returns 4 when the width and height struct cannot be turned into bytes.
                if (!StructParser.GetBytesFromStruct<Internal.Type_Image_Size>(out tmp_bufimgsize, new Internal.Type_Image_Size { 
                                                                                                    width = LiveWidth, 
                                                                                                    height = LiveHeight } ))
                    return 4;

                ec = BufferInterface.Interpreter_SetBuffer(ref request_buffer,
                                                          ref request_buffer_length,
                                                          tmp_bufimgsize,
                                                          10069);
                if (ec != ErrorCodes.VRC_OK)
                    return ec;
            }

            // A result of 250 is replaced by the error reported through live_service_error.
            ec = _vrc_streamer.Start(request_buffer, request_buffer_length, 0, out live_service_error);
            if (ec == 250)
                return live_service_error;
            // The receiver thread starts only after a successful start, and it gets the streamer
            // as its state.
            if (ec == ErrorCodes.VRC_OK)
            {
                _receiver_thread = new Thread(StreamerThread);
                _receiver_thread.Start(_vrc_streamer);
            }

            return ec;
        }

        /// <summary>
        /// Only the streamer is told to stop; the receiver thread keeps polling until GetStream
        /// returns a code other than VRC_OK or 53, and LiveStopped is raised after that.
        /// </summary>
        public int Stop()
        {
            return _vrc_streamer.Stop();
        }

        private void StreamerThread(object state)
        {
            VRCClientStreamer vrct = (VRCClientStreamer)state;
            int ec = ErrorCodes.VRC_OK;
            byte[] stream_buffer = null;

            System.Console.WriteLine("StreamerThread Live STARTED");

            // Code 53 keeps the loop running without raising an event, and any other failure ends
            // it. Each pass first sleeps 50 ms, which allows at most about 20 polls per second.
            while (ec == ErrorCodes.VRC_OK || ec == 53)
            {
                Thread.Sleep(50);
                ec = vrct.GetStream(out stream_buffer, true);
                if (ec == ErrorCodes.VRC_OK)
                {
                    // Call Callback-Function on client/caller side
                    OnLiveEvent(new TransitEventArgs(stream_buffer));
                }
            }

            // Raised once, on the receiver thread, whatever code ended the loop.
            OnLiveStopped(new EventArgs());
        }
        #endregion
    }
}
