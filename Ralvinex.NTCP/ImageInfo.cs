using System;
using System.Net.Sockets;

namespace Ralvinex.NTCP {
	/// <summary>
	/// Image info class
	/// </summary>
	public class ImageInfo {
        /// <summary>
        /// Image info size field
        /// </summary>
        public int size;
        /// <summary>
        /// Image info width field
        /// </summary>
        public int width;
        /// <summary>
        /// Image info height field
        /// </summary>
        public int height;
        /// <summary>
        /// Image info bpp field
        /// </summary>
        public int bpp;
        /// <summary>
        /// Image info name field
        /// </summary>
        public string name;
        /// <summary>
        /// Image info data field
        /// </summary>
        private IntPtr _data;
        /// <summary>
        /// Image info data to send field
        /// </summary>
        public IntPtr dataToSend;
        /// <summary>
        /// Owning message whose lifetime gates access to the image buffer; stays null when built
        /// through the public constructor.
        /// </summary>
        private NtcpMessage message;

        /// <summary>
        /// Image info data property
        /// </summary>
        public IntPtr Data {
            // Returns the pointer only while the owning message exists and is not disposed, so
            // callers never get a buffer that has been released.
            get {
                if (message != null && !message.IsDisposed)
                    return _data;
                // With no message, as after the public constructor, this is always zero even once
                // a value was set.
                return IntPtr.Zero;
            }
            set {
                this._data = value;
            }
        }
        /// <summary>
        /// init image info
        /// </summary>
        /// <param name="message"></param>
        internal ImageInfo(NtcpMessage message) {
            this.message = message;
        }

		/// <summary>
		/// standard constructor
		/// </summary>
		public ImageInfo() {
		}
    }
}
