/*
 * Wraps a native message buffer from CommunicationMaster.dll. Constructors allocate a buffer or
 * adopt an existing handle, addCode and getCode write and read typed fields identified by integer
 * codes and an index, and Send and Recv move the buffer over an NtcpSocket. Dispose frees the
 * handle once and zeroes it, after which IsDisposed is true. Send and Recv lock the socket first
 * and then the message, releasing them in reverse order, so one exchange at a time uses a given
 * pair. Fill and GetImageInfo read image payloads that start with a four-int header. The static
 * constructor sets PATH the same way NtcpHost does.
 */
using System;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;

namespace Ralvinex.NTCP
{
    public class NtcpMessage : IDisposable
    {

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr NTCP_allocBuffer(int size);
        /// <summary>
        /// Two managed methods share the name NTCP_allocSubBuffer and are told apart by their
        /// parameters. Through EntryPoint, the three-argument one binds to native
        /// NTCP_createSubBuffer and the one-argument one to native NTCP_allocSubBuffer.
        /// </summary>
        [DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_createSubBuffer", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr NTCP_allocSubBuffer(IntPtr buffer, IntPtr data, int size);
        [DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_allocSubBuffer", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr NTCP_allocSubBuffer(int size);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_freeBuffer(IntPtr buffer);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setLong(IntPtr buffer, int code, int value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setLong64(IntPtr buffer, int code, Int64 value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setFloat(IntPtr buffer, int code, float value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setDouble(IntPtr buffer, int code, double value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setString(IntPtr buffer, int code, string value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setImage(IntPtr buffer, int code, int width, int height, int bpp, IntPtr data);
        /// <summary>
        /// The two NTCP_setBuffer overloads bind to different exports: this one takes a raw pointer
        /// and byte count, and the next takes a sub buffer handle.
        /// </summary>
        [DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_setBuffer", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setBuffer(IntPtr buffer, int code, IntPtr value, int size);
        [DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_setSubBuffer", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setBuffer(IntPtr buffer, int code, IntPtr sub_buffer);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setError(IntPtr buffer, int error);

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_searchCode(IntPtr buffer, int code, int value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getLong(IntPtr buffer, int code, int index, ref int value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getLong64(IntPtr buffer, int code, int index, ref Int64 value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getFloat(IntPtr buffer, int code, int index, ref float value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getDouble(IntPtr buffer, int code, int index, ref double value);
        /// <summary>
        /// The return value is read by getCode(string) as zero for success, or as a negative count
        /// when the byte array was too small.
        /// </summary>
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getString(IntPtr buffer, int code, int index, byte[] value, int size);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getBuffer(IntPtr buffer, int code, int index, byte[] data, int size, out int written);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getBufferPtr(IntPtr buffer, int code, int index, out IntPtr data, out int written);


        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setRecvBuffr(IntPtr buffer, int size);

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern NtcpError NTCP_send(IntPtr sock, IntPtr buffer);

        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern NtcpError NTCP_recv(IntPtr sock, IntPtr buffer, int timeout_ms);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getApplicationCode(IntPtr sock, ref int command);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getCommandCode(IntPtr sock, ref int command);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setCommandCode(IntPtr sock, int command);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_getFieldID(IntPtr sock, int fieldID, ref uint value);
        [DllImport("CommunicationMaster.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int NTCP_setFieldID(IntPtr sock, int fieldID, uint value);

        [DllImport("CommunicationMaster.dll", EntryPoint = "NTCP_logMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LogMessage(string message);

        /// <summary>
        /// Same PATH setup as NtcpHost's static constructor. Whichever class is touched first adds
        /// the folder, and the IndexOf check keeps the other from adding it again.
        /// </summary>
        static NtcpMessage()
        {
            string path =System.Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            string pathProcess_x86 = string.Empty;
            if (IntPtr.Size == 4) //this process is 32 bits
            {
                pathProcess_x86 = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86");
            }
            else if (IntPtr.Size == 8) //this process is 64 bits
            {
                pathProcess_x86 = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64"); ;
            }


            if (!string.IsNullOrEmpty(pathProcess_x86) && path.IndexOf(pathProcess_x86) < 0)
            {
                System.Environment.SetEnvironmentVariable("PATH", path+";" + pathProcess_x86);
            }
        }
        

        private IntPtr buffer;
        private object _lock = new object();

        public static long alloc;
        public static long free;
        public string debugInfo;

        /// <summary>
        /// Allocates a new native buffer of the given size, 1024 by default. This message owns the
        /// buffer and frees it in Dispose.
        /// </summary>
        public NtcpMessage(int size = 1024)
        {
            buffer = NTCP_allocBuffer(size);
        }

        /// <summary>
        /// Creates a sub buffer of the parent.
        /// It isn't a complete dependency. The parent could be disposed before the child
        /// so be carefull when using it.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="size"></param>
        public NtcpMessage(NtcpMessage parent, int size = 1024)
        {
            buffer = NTCP_allocSubBuffer(size);
        }

        /// <summary>
        /// Adopts an existing handle as is. Dispose frees it through NTCP_freeBuffer like any
        /// other; getCode(out NtcpMessage) uses this constructor for sub buffers.
        /// </summary>
        public NtcpMessage(IntPtr buffer)
        {
            this.buffer = buffer;
        }

        /// <summary>
        /// Dispose does not suppress finalization, so this also runs after an explicit Dispose; the
        /// zero check turns that second call into a no-op.
        /// </summary>
        ~NtcpMessage()
        {
            Dispose();
        }

        /// <summary>
        /// Acquire and Release use the same monitor as Dispose, so the buffer cannot be freed while
        /// Send or Recv holds it. Monitor requires both calls to come from the same thread.
        /// </summary>
        internal void Acquire()
        {
            Monitor.Enter(_lock);
        }

        internal void Release()
        {
            Monitor.Exit(_lock);
        }


        /// <summary>
        /// The double check under the lock makes sure NTCP_freeBuffer runs once even if Dispose and
        /// the finalizer, or two threads, overlap.
        /// </summary>
        public void Dispose()
        {
            if (buffer != IntPtr.Zero)
            {
                lock (_lock)
                {
                    if (buffer != IntPtr.Zero)
                    {
                        NTCP_freeBuffer(buffer);
                        buffer = IntPtr.Zero;
                    }
                }
            }
        }

        public bool IsDisposed
        {
            get
            {
                return buffer == IntPtr.Zero;
            }
        }


        /// <summary>
        /// Returns 0 when the native read fails, so a failure cannot be told apart from a real code
        /// of 0.
        /// </summary>
        public int ApplicationCode
        {
            get
            {
                int code = 0;
                if (NTCP_getApplicationCode(buffer, ref code) == 0)
                    return code;
                return 0;
            }
        }

        /// <summary>
        /// Getter returns 0 on failure, like ApplicationCode; the setter discards the native
        /// status.
        /// </summary>
        public int CommandCode
        {
            get
            {
                int applicationCode = 0;
                if (NTCP_getCommandCode(buffer, ref applicationCode) == 0)
                    return applicationCode;
                return 0;
            }
            set
            {
                NTCP_setCommandCode(buffer, value);
            }
        }


        public int addFieldID(NtcpVarFieldID code, uint value)
        {
            return NTCP_setFieldID(buffer, (int)code, value);
        }

        /// <summary>
        /// Returns true only when the native status is 0. The out value is whatever the native call
        /// left in a variable that starts at 0.
        /// </summary>
        public bool getFieldID(int code, out uint value)
        {
            uint valueAux = 0;
            var result = NTCP_getFieldID(buffer, (int)code, ref valueAux);
            value = valueAux;
            return result == 0;
        }

        public int addCode(int code, int value)
        {
            return NTCP_setLong(buffer, code, value);
        }

        /// <summary>
        /// The cast keeps the bit pattern, so in the default unchecked context 4294967295 is stored
        /// as -1.
        /// </summary>
        public int addCode(int code, uint value)
        {
            return NTCP_setLong(buffer, code, (int)value);
        }

        public int addCode(int code, Int64 value)
        {
            return NTCP_setLong64(buffer, code, value);
        }


        /// <summary>
        /// The explicit unchecked block keeps the bits, so UInt64.MaxValue is stored as -1.
        /// </summary>
        public int addCode(int code, UInt64 value)
        {
            unchecked
            {
                return NTCP_setLong64(buffer, code, (Int64)value); 
            }
        }


        public int addCode(int code, float value)
        {
            return NTCP_setFloat(buffer, code, value);
        }

        public int addCode(int code, double value)
        {
            return NTCP_setDouble(buffer, code, value);
        }

        public int addCode(int code, string value)
        {
            return NTCP_setString(buffer, code, value);
        }

        /// <summary>
        /// The array is pinned only for the duration of the native call. An empty array passes a
        /// null pointer with length 0, and a null array ends in a NullReferenceException from
        /// value.Length.
        /// </summary>
        public int addCode(int code, byte[] value)
        {
            unsafe
            {
                fixed (byte* val = value)
                {
                    return NTCP_setBuffer(buffer, code, new IntPtr(val), value.Length);
                }
            }
        }

        /// <summary>
        /// A null message returns -1 without a native call. Otherwise the child's handle is passed
        /// as it stands, with no copy made here.
        /// </summary>
        public int addCode(int code, NtcpMessage value)
        {
            if (value==null)
                return -1;

            return NTCP_setBuffer(buffer, code, value.buffer);
        }

        /// <summary>
        /// A null image returns -1. Otherwise the ImageInfo's width, height, bpp and dataToSend
        /// pointer are passed to the native call.
        /// </summary>
        public int addCode(int code, ImageInfo value)
        {
            if (value==null)
                return -1;

            return NTCP_setImage(buffer, code, value.width, value.height, value.bpp, value.dataToSend);
        }

        /// <summary>
        /// Each typed getCode reads the index-th value stored under code and returns true only when
        /// the native status is 0. The out value starts at 0 before the call.
        /// </summary>
        public bool getCode(int code, out int value, int index = 0)
        {
            int tempValue = 0;
            bool result = NTCP_getLong(buffer, code, index, ref tempValue) == 0;
            value = tempValue;
            return result;
        }

        public bool getCode(int code, out Int64 value, int index = 0)
        {
            Int64 tempValue = 0;
            bool result = NTCP_getLong64(buffer, code, index, ref tempValue) == 0;
            value = tempValue;
            return result;
        }

        public bool getCode(int code, out float value, int index = 0)
        {
            float tempValue = 0;
            bool result = NTCP_getFloat(buffer, code, index, ref tempValue) == 0;
            value = tempValue;
            return result;
        }

        public bool getCode(int code, out double value, int index = 0)
        {
            double tempValue = 0;
            bool result = NTCP_getDouble(buffer, code, index, ref tempValue) == 0;
            value = tempValue;
            return result;
        }

        /// <summary>
        /// The first read uses 256 bytes. A negative return is taken as the needed size, so -300
        /// leads to a 301-byte array and a second read. i counts the leading bytes that match the
        /// UTF-8 preamble, so it reaches 3 for a full byte order mark and stays 0 for text not
        /// starting with it. Decoding stops at the first zero byte: "abc\0…" gives i = 0, length =
        /// 3 and the value "abc". The method returns true only when the last read returned 0.
        /// </summary>
        public bool getCode(int code, out string value, int index = 0)
        {
            byte[] preamble = System.Text.Encoding.UTF8.GetPreamble();
            byte[] valueBytes = new byte[256];
            
            int ret = NTCP_getString(buffer, code, index, valueBytes, valueBytes.Length);
            if (ret < 0)
            {
                valueBytes = new byte[-ret + 1];
                ret = NTCP_getString(buffer, code, index, valueBytes, valueBytes.Length);
            }

            int i=0;
            for(i= 0; i< preamble.Length && i < valueBytes.Length; i++)
            {
                if (preamble[i] != valueBytes[i])
                {
                    break;
                }
            }

            // Without a zero byte the whole array is decoded, and Trim then removes any NULs left
            // at either end.
            int length = valueBytes.Length;
            for (int x = 0; x < valueBytes.Length; x++)
            {
                if (valueBytes[x] == 0)
                {
                    length = x;
                    break;
                }
            }


            // Decoded as UTF-8, the encoding whose preamble is skipped above.
            value = System.Text.Encoding.UTF8.GetString(valueBytes, i, length-i);

            if (value != null)
            {
                value = value.Trim('\0');
            }

            return ret == 0;
        }

        /// <summary>
        /// The caller supplies the array and its size. It is never resized, and the native count of
        /// bytes written is discarded.
        /// </summary>
        public bool getCode(int code, ref byte[] value, int index = 0)
        { 
            int written;
            return NTCP_getBuffer(buffer, code, index, value, value.Length, out written) == 0;
        }

        /// <summary>
        /// Returns the native pointer and byte count for the field; no bytes are copied here.
        /// </summary>
        public bool getCode(int code, out IntPtr value, out int dataSize, int index = 0)
        {
            int tempValue = 0;
            IntPtr tempPtr = IntPtr.Zero;

            int ret = NTCP_getBufferPtr(buffer, code, index, out tempPtr, out tempValue);

            dataSize = tempValue;
            value = tempPtr;

            return ret == 0;
        }

        /// <summary>
        /// On success the field is wrapped as a sub buffer in a new NtcpMessage, which frees it
        /// when disposed; on failure the value is null.
        /// </summary>
        public bool getCode(int code, out NtcpMessage value, int index = 0)
        {
            int written;
            IntPtr tempPtr;

            int ret = NTCP_getBufferPtr(buffer, code, index, out tempPtr, out written);

            value = ret == 0 ? new NtcpMessage(NTCP_allocSubBuffer(buffer, tempPtr, written)) : null;
            
            return ret == 0;
        }

        /// <summary>
        /// Checks that the socket may be used on this thread and is connected, throwing otherwise.
        /// Only OK returns true and ERR_SOCKET_CLOSED throws; any other status falls through to
        /// return false. The finally block releases both locks even when an exception is thrown.
        /// </summary>
        public bool Send(NtcpSocket sock)
        {
            if (sock == null)
                return false;

            try
            {
                sock.Acquire();
                this.Acquire();


                if (!sock.Valid)
                {
                    throw new NtcpException(NtcpExceptionCode.SOCKET_INVALID_THREAD, "Socket used in an invalid thread");
                }

                if (!sock.Connected)
                {
                    throw new NtcpException(NtcpExceptionCode.SOCKET_CLOSED, "Socket closed");
                }

                NtcpError ret = NTCP_send(sock.Sock, buffer);
                switch (ret)
                {
                    case NtcpError.OK:
                        return true;

                    case NtcpError.ERR_SOCKET_CLOSED:
                        throw new NtcpException(NtcpExceptionCode.SOCKET_CONTEXT_CLOSED, "Context of communication closed");

                }
            }
            finally
            {
                this.Release();

                sock.Release();
            }

            return false;
        }

        /// <summary>
        /// Only OK returns true. A timeout returns false while the socket is still connected, but
        /// throws HOST_CONNECTION_CLOSED once it is not. Every other status throws, with unknown
        /// values reported through the default branch.
        /// </summary>
        public bool Recv(NtcpSocket sock, int timeout_ms)
        {
            if (sock == null)
                return false;

            try
            {
                sock.Acquire();
                this.Acquire();


                if (!sock.Valid)
                {
                    throw new NtcpException(NtcpExceptionCode.RECV_SOCKET_INVALID_THREAD, "Socket used in an invalid thread");
                }

                if (!sock.Connected)
                {
                    throw new NtcpException(NtcpExceptionCode.RECV_SOCKET_CLOSED, "Socket closed");
                }
                
                NtcpError ret = NTCP_recv(sock.Sock, buffer, timeout_ms);
                switch (ret)
                {
                    case NtcpError.OK:
                        return true;
                    case NtcpError.ERR_SOCKET_TIMEOUT:
                        if (!sock.Connected)
                        {
                            throw new NtcpException(NtcpExceptionCode.HOST_CONNECTION_CLOSED, "Connection to host closed");
                        }
                        return false;

                    case NtcpError.ERR_SOCKET_CLOSED:
                        throw new NtcpException(NtcpExceptionCode.RECV_SOCKET_CONTEXT_CLOSED, "Context of communication closed");
                    case NtcpError.ERR_BUFFER_TOO_SMALL:
                        throw new NtcpException(NtcpExceptionCode.BUFFER_TOO_SMALL, "Buffer too small");

                    default:
                        throw new NtcpException(NtcpExceptionCode.NOT_EXPECTED_ERROR, string.Format("Unknown error {0}", ret));
                }
            }
            finally
            {
                this.Release();

                sock.Release();
            }
        }

        /// <summary>
        /// The field starts with four ints: width, height, bytes per pixel and source row step;
        /// pixel data begins 16 bytes in. The bitmap is locked write-only over its whole area, and
        /// rows are copied only when width and height match and pixel size × 8 equals the bitmap's
        /// bits per pixel. For example, a 24 bpp bitmap needs a pixel size of 3. The method returns
        /// true on a match even if the payload was short, and false otherwise.
        /// </summary>
        public unsafe bool Fill(System.Drawing.Bitmap image, int code)
        {
            IntPtr data;
            int dataSize;
            if (getCode(code, out data, out dataSize) && data != IntPtr.Zero && dataSize >= 4 * sizeof(int))
            {
                int width = ((int*)data.ToPointer())[0];
                int height = ((int*)data.ToPointer())[1];
                int pixelSize = ((int*)data.ToPointer())[2];
                int step = ((int*)data.ToPointer())[3];
                IntPtr dataPtr = (IntPtr)((int*)data.ToPointer() + 4);

                System.Drawing.Imaging.BitmapData imageData = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, image.PixelFormat);

                try
                {
                    // Width, height and pixel size must match the bitmap. Each row is copied on its
                    // own, from the payload's step to the bitmap's stride.
                    if (image.Width == width && image.Height == height && pixelSize * 8 == System.Drawing.Image.GetPixelFormatSize(image.PixelFormat))
                    {
                        // The copy is bounded by the payload: rows it does not hold stay as they are.
                        long payloadSize = (long)dataSize - 4 * sizeof(int);
                        // Example: width 100, pixel size 3 and stride 300 give rowSize 300. With
                        // step 300 and a 29,900-byte payload, rows 0 to 98 are copied, because row
                        // 99 would need 99 × 300 + 300 = 30,000 bytes.
                        int rowSize = Math.Min(width * pixelSize, Math.Abs(imageData.Stride));
                        for (int y = 0; y < height && (long)y * step + rowSize <= payloadSize; y++)
                            SystemTools.CopyUnmanagedMemory(imageData.Scan0 + y * imageData.Stride, dataPtr + y * step, rowSize);
                        return true;
                    }
                }
                finally
                {
                    image.UnlockBits(imageData);
                }
            }
            return false;
        }

        /// <summary>
        /// imageInfo is created and bound to this message even when the method returns false. size
        /// is the whole field including the 16-byte header, while Data points just past that header
        /// into native memory, so nothing is copied. The fourth header int, the row step, is not
        /// stored.
        /// </summary>
        public bool GetImageInfo(int code, out ImageInfo imageInfo)
        {
            imageInfo = new ImageInfo(this);
            unsafe
            {
                IntPtr data;
                int dataSize;

                if (this.getCode(code, out data, out dataSize) && data != IntPtr.Zero && dataSize >= 4 * sizeof(int))
                {
                    imageInfo.size = dataSize;

                    imageInfo.width = ((int*)data.ToPointer())[0];
                    imageInfo.height = ((int*)data.ToPointer())[1];
                    imageInfo.bpp = ((int*)data.ToPointer())[2];

                    imageInfo.Data = (IntPtr)((int*)data.ToPointer() + 4);

                    return true;
                }
            }
            return false;
        }
    }
}
