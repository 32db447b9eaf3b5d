// Stand-in for the VRC device SDK (ntcpsdk.NET / VRC): the field buffer. A buffer is an optional
// 8-byte header (int32 total length, int32 payload length) and then records (int32 code, int32
// size, data padded to 4 bytes), little-endian. The setters append records to a buffer that grows
// from null; the getters take a buffer with or without the header and read the first record with
// the code. Strings are their bytes in the given encoding, dates the DateTime ticks (int64), images
// an int32 width, an int32 height and the encoded picture.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ntcpsdk.NET
{
    public static class BufferInterface
    {
        public const int HEADER_SIZE = 8;

        /// <summary>The offset of the first record: past the header when the buffer has one.</summary>
        static int Start(byte[] buffer)
        {
            if (buffer.Length >= HEADER_SIZE && BitConverter.ToInt32(buffer, 0) == buffer.Length
                && BitConverter.ToInt32(buffer, 4) == buffer.Length - HEADER_SIZE)
                return HEADER_SIZE;
            return 0;
        }

        /// <summary>Finds the first record with this code; false when there is none.</summary>
        public static bool Find(byte[] buffer, int code, out int offset, out int size)
        {
            offset = size = 0;
            if (buffer == null) return false;
            for (int pos = Start(buffer); pos + 8 <= buffer.Length;)
            {
                int c = BitConverter.ToInt32(buffer, pos), s = BitConverter.ToInt32(buffer, pos + 4);
                if (s < 0 || pos + 8 + s > buffer.Length) return false;
                if (c == code)
                {
                    offset = pos + 8;
                    size = s;
                    return true;
                }
                pos += 8 + ((s + 3) & ~3);
            }
            return false;
        }

        /// <summary>Puts the 8-byte header in front of records.</summary>
        public static byte[] WithHeader(byte[] records, int length)
        {
            var framed = new byte[HEADER_SIZE + length];
            BitConverter.GetBytes(framed.Length).CopyTo(framed, 0);
            BitConverter.GetBytes(length).CopyTo(framed, 4);
            if (length > 0) Array.Copy(records, 0, framed, HEADER_SIZE, length);
            return framed;
        }

        static int Set(ref byte[] buffer, ref int count, int code, byte[] data)
        {
            if (data == null || count < 0) return Constants.NET_ERROR_WRONG_PARAMETERS;
            int padded = (data.Length + 3) & ~3;
            int needed = count + 8 + padded;
            if (buffer == null || buffer.Length < needed)
            {
                var grown = new byte[Math.Max(needed, buffer == null ? 0 : buffer.Length * 2)];
                if (buffer != null) Array.Copy(buffer, grown, Math.Min(count, buffer.Length));
                buffer = grown;
            }
            BitConverter.GetBytes(code).CopyTo(buffer, count);
            BitConverter.GetBytes(data.Length).CopyTo(buffer, count + 4);
            Array.Copy(data, 0, buffer, count + 8, data.Length);
            Array.Clear(buffer, count + 8 + data.Length, padded - data.Length);
            count = needed;
            return Constants.NET_SUCCESS;
        }

        public static int Interpreter_SetInt32(ref byte[] buffer, ref int count, int value, int code)
            => Set(ref buffer, ref count, code, BitConverter.GetBytes(value));

        public static int Interpreter_SetString(ref byte[] buffer, ref int count, string value, int code, Encoding encoding)
            => Set(ref buffer, ref count, code, value == null ? null : encoding.GetBytes(value));

        public static int Interpreter_SetBuffer(ref byte[] buffer, ref int count, byte[] value, int code)
            => Set(ref buffer, ref count, code, value);

        public static int Interpreter_SetDateTime(ref byte[] buffer, ref int count, DateTime value, int code)
            => Set(ref buffer, ref count, code, BitConverter.GetBytes(value.Ticks));

        public static int Interpreter_GetInt32(out int value, int code, byte[] buffer)
        {
            value = 0;
            if (!Find(buffer, code, out int offset, out int size)) return Constants.NET_ERROR_MALFORMED_MSG;
            if (size != 4) return Constants.NET_ERROR_INVALID_DATA;
            value = BitConverter.ToInt32(buffer, offset);
            return Constants.NET_SUCCESS;
        }

        public static int Interpreter_GetString(out string value, int code, byte[] buffer, Encoding encoding)
        {
            value = null;
            if (!Find(buffer, code, out int offset, out int size)) return Constants.NET_ERROR_MALFORMED_MSG;
            value = encoding.GetString(buffer, offset, size);
            return Constants.NET_SUCCESS;
        }

        public static int Interpreter_GetBuffer(out byte[] value, int code, byte[] buffer)
        {
            value = null;
            if (!Find(buffer, code, out int offset, out int size)) return Constants.NET_ERROR_MALFORMED_MSG;
            value = new byte[size];
            Array.Copy(buffer, offset, value, 0, size);
            return Constants.NET_SUCCESS;
        }

        public static int Interpreter_GetDateTime(out DateTime value, int code, byte[] buffer)
        {
            value = new DateTime();
            if (!Find(buffer, code, out int offset, out int size)) return Constants.NET_ERROR_MALFORMED_MSG;
            if (size != 8) return Constants.NET_ERROR_INVALID_DATA;
            long ticks = BitConverter.ToInt64(buffer, offset);
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks) return Constants.NET_ERROR_INVALID_DATA;
            value = new DateTime(ticks);
            return Constants.NET_SUCCESS;
        }

        /// <summary>The encoded picture of an image record, with the width and height before it.</summary>
        public static int Interpreter_GetImageBuffer(out byte[] data, out int width, out int height, int code, byte[] buffer)
        {
            data = null;
            width = height = 0;
            if (!Find(buffer, code, out int offset, out int size)) return Constants.NET_ERROR_MALFORMED_MSG;
            if (size < 8) return Constants.NET_ERROR_INVALID_DATA;
            width = BitConverter.ToInt32(buffer, offset);
            height = BitConverter.ToInt32(buffer, offset + 4);
            data = new byte[size - 8];
            Array.Copy(buffer, offset + 8, data, 0, data.Length);
            return Constants.NET_SUCCESS;
        }

        public static int Interpreter_GetImage(out Bitmap image, int code, byte[] buffer)
        {
            image = null;
            int result = Interpreter_GetImageBuffer(out byte[] data, out int width, out int height, code, buffer);
            if (result != Constants.NET_SUCCESS) return result;
            try
            {
                image = new Bitmap(new MemoryStream(data));
                return Constants.NET_SUCCESS;
            }
            catch (ArgumentException)
            {
                return Constants.NET_ERROR_INVALID_DATA;
            }
        }
    }
}

namespace ntcpsdk.NET.Utils
{
    public static class StructParser
    {
        /// <summary>The bytes of a plain structure, as it is laid out in memory.</summary>
        public static bool GetBytesFromStruct<T>(out byte[] bytes, T value) where T : struct
        {
            bytes = null;
            try
            {
                bytes = new byte[Marshal.SizeOf(typeof(T))];
                var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try { Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false); }
                finally { handle.Free(); }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
