/*
 * Requests recorded video between two times over the client connection and delivers each received
 * frame to a handler supplied by the caller. The constructor registers the frame and stop handlers
 * and builds a streamer from the three recording commands. Start sends a request buffer holding
 * the request type and the time range and, on success, starts a background thread. That thread
 * polls the streamer, wraps each frame in VideoArchiveFrameEventArgs, which pulls the encoded
 * frame data, its size, timestamp and frame type from tagged items, and raises the stop handler
 * when polling ends.
 */
using System;
using System.Threading;
using ntcpsdk.NET;

namespace VRCLibrary.NET.Streamer
{
    public class VRCVideoArchive
    {
        private VRCLibraryNET _vrc_client;
        private VRCClientStreamer _vrc_streamer;

        private Thread _receiver_thread;

        #region VRCVideoArchive Delegates
        public delegate void VideoArchiveEventHandler(Object sender, VideoArchiveFrameEventArgs e);

        public delegate void VideoArchiveStoppedEventHandler(Object sender, EventArgs e);
        #endregion
        #region VRCVideoArchive Events
        /// <summary>
        /// Private, so handlers are attached only through the constructor; both events are raised
        /// from the receiver thread.
        /// </summary>
        private event VideoArchiveEventHandler ArchiveEvent;

        private event VideoArchiveStoppedEventHandler ArchiveStopped;
        #endregion
        #region VRCVideoArchive Methods
        protected virtual void OnArchiveEvent(VideoArchiveFrameEventArgs e)
        {
            if (ArchiveEvent != null)
                ArchiveEvent(this, e);
        }

        protected virtual void OnArchiveStopped(EventArgs e)
        {
            if (ArchiveStopped != null)
                ArchiveStopped(this, e);
        }
        #endregion

        public VRCVideoArchive(VRCLibraryNET vrc_client, VideoArchiveEventHandler ArchiveEvent, VideoArchiveStoppedEventHandler ArchiveStopped)
        {
            _vrc_client = vrc_client;

            this.ArchiveEvent += ArchiveEvent;
            this.ArchiveStopped += ArchiveStopped;

            _vrc_streamer = new VRCClientStreamer(_vrc_client.ConnectionHandle, // Connection handle from VRCLibraryNET
                                                     (int)ArchiveCommand.SC_CMD_RECORDING_REQUEST, // Command on the streaming channel to request/START the incoming stream
                                                     (int)ArchiveCommand.SC_CMD_RECORDING_STOP, // Command on the streaming channel to STOP the incoming stream
                                                     (int)ArchiveCommand.SC_CMD_RECORDING_DATA); // Command on the streaming channel to RECEIVE an incoming frame
        }

        #region VRCVideoArchive Structures
        /// <summary>
        /// Each item is kept only when its read returns VRC_OK; otherwise Timestamp stays at the
        /// creation time, FrameStream stays null and FrameType stays 0. Width and Height are
        /// written directly by the image read, whatever its result.
        /// </summary>
        public class VideoArchiveFrameEventArgs : EventArgs
        {
            /// <summary>
            /// The value read from item 2003 is cast without a check, so a value other than 10 or
            /// 11 gives a FrameType with no name.
            /// </summary>
            public enum VideoFrameType
            {
                SC_REC_CODE_VIDEO_H264_I = 10,
                SC_REC_CODE_VIDEO_H264_P = 11
            }

            private byte[] _frame;
            private VideoFrameType _frametype;
            private int _width;
            private int _height;
            private DateTime _timestamp = System.DateTime.Now;

            public DateTime Timestamp { get { return _timestamp; } }
            public byte[] FrameStream { get { return _frame; } }
            public VideoFrameType FrameType { get { return _frametype; } }
            public int Width { get { return _width; } }
            public int Height { get { return _height; } }

            public VideoArchiveFrameEventArgs(byte[] streamBuffer)
            {
                int ec = ErrorCodes.VRC_OK;

                int int_frametype = 0;
                byte[] data_buffer = null;
                DateTime timestamp = System.DateTime.Now;

                ec = BufferInterface.Interpreter_GetImageBuffer(out data_buffer, out _width, out _height, 2000, streamBuffer);
                if (ec == ErrorCodes.VRC_OK)_frame = data_buffer;

                ec = BufferInterface.Interpreter_GetDateTime(out timestamp, 2001, streamBuffer);
                if (ec == ErrorCodes.VRC_OK) _timestamp = timestamp;

                ec = BufferInterface.Interpreter_GetInt32(out int_frametype, 2003, streamBuffer);
                if (ec == ErrorCodes.VRC_OK)
                    _frametype = (VideoFrameType)int_frametype;
            }
        }
        #endregion
        #region VRCVideoArchive Enumerations
        /// <summary>
        /// Command numbers given to the streamer for starting, stopping and fetching recording
        /// data.
        /// </summary>
        private enum ArchiveCommand
        {
            SC_CMD_RECORDING_REQUEST = 25135,
            SC_CMD_RECORDING_STOP = 25136,
            SC_CMD_RECORDING_DATA = 25137
        }
        /// <summary>
        /// Item codes used in the request buffer that Start builds.
        /// </summary>
        private enum ArchiveDataCode
        {
            SC_DATA_CODE_TIME_FROM = 10023,
            SC_DATA_CODE_TIME_TO = 10024,
            SC_DATA_CODE_REQUEST_TYPE = 10025
        }
        #endregion
        #region VRCVideoArchive Methods
        public int Start(DateTime from, DateTime to)
        {
            int ec = ErrorCodes.VRC_OK;
            int live_service_error = 0;
            int request_buffer_length = 0;
            byte[] request_buffer = null;

            // The request type is fixed at 11 and is followed by the from and to times; the first
            // write that fails returns its error, and nothing is sent.
            ec = BufferInterface.Interpreter_SetInt32(ref request_buffer,
                                                      ref request_buffer_length,
                                                      11,
                                                      (int)ArchiveDataCode.SC_DATA_CODE_REQUEST_TYPE);
            if (ec != ErrorCodes.VRC_OK)
                return ec;

            ec = BufferInterface.Interpreter_SetDateTime(ref request_buffer, ref request_buffer_length, from,
                                                             (int)ArchiveDataCode.SC_DATA_CODE_TIME_FROM);
            if (ec != ErrorCodes.VRC_OK)
                return ec;

            ec = BufferInterface.Interpreter_SetDateTime(ref request_buffer, ref request_buffer_length, to,
                                                             (int)ArchiveDataCode.SC_DATA_CODE_TIME_TO);
            if (ec != ErrorCodes.VRC_OK)
                return ec;

            // As in the live stream, a result of 250 returns the service's own error instead.
            ec = _vrc_streamer.Start(request_buffer, request_buffer_length, 0, out live_service_error);
            if (ec == 250)
                return live_service_error;
            if (ec == ErrorCodes.VRC_OK)
            {
                _receiver_thread = new Thread(StreamerThread);
                _receiver_thread.Start(_vrc_streamer);
            }

            return ec;
        }

        public int Stop()
        {
            return _vrc_streamer.Stop();
        }

        /// <summary>
        /// Polls every 10 ms with false as the second argument to GetStream, where the live stream
        /// uses 50 ms and true; code 53 keeps the loop going without raising an event.
        /// </summary>
        private void StreamerThread(object state)
        {
            VRCClientStreamer vrcs = (VRCClientStreamer)state;
            int ec = ErrorCodes.VRC_OK;
            byte[] stream_buffer = null;

            System.Console.WriteLine("StreamerThread Archive STARTED");

            while (ec == ErrorCodes.VRC_OK || ec == 53)
            {
                Thread.Sleep(10);
                ec = vrcs.GetStream(out stream_buffer, false);
                if (ec == ErrorCodes.VRC_OK)
                {
                    // Call Callback-Function on client/caller side
                    OnArchiveEvent(new VideoArchiveFrameEventArgs(stream_buffer));
                }
            }

            // Raised once, on the receiver thread, whatever code ended the loop.
            OnArchiveStopped(new EventArgs());
        }
        #endregion
    }
}
