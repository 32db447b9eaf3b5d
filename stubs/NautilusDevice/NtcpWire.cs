// Part of the Nautilus device stand-in: the NTCP message in the wire form of
// stubs/CommunicationMaster (header: size, command, var mask, 6 var fields; then fields: code,
// type, size, data padded to 4 bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NautilusDevice
{
    public class NtcpField
    {
        public const int LONG = 1, LONG64 = 2, FLOAT = 3, DOUBLE = 4, STRING = 5, BUFFER = 6, IMAGE = 7, SUBBUFFER = 8;
        public int Code, Type;
        public byte[] Data;

        public int Int => Type == LONG64 ? (int)BitConverter.ToInt64(Data, 0) : BitConverter.ToInt32(Data, 0);
        public string Text => Encoding.UTF8.GetString(Data);
    }

    public class NtcpWireMessage
    {
        const int HeaderSize = 36;
        public int Command;
        public int VarMask;
        public int[] Vars = new int[6];
        public List<NtcpField> Fields = new List<NtcpField>();

        public NtcpField Find(int code, int index = 0) => Fields.Where(f => f.Code == code).Skip(index).FirstOrDefault();

        public NtcpWireMessage Add(int code, int type, byte[] data)
        {
            Fields.Add(new NtcpField { Code = code, Type = type, Data = data });
            return this;
        }

        public NtcpWireMessage Add(int code, int value) => Add(code, NtcpField.LONG, BitConverter.GetBytes(value));
        public NtcpWireMessage Add(int code, long value) => Add(code, NtcpField.LONG64, BitConverter.GetBytes(value));
        public NtcpWireMessage Add(int code, float value) => Add(code, NtcpField.FLOAT, BitConverter.GetBytes(value));
        public NtcpWireMessage Add(int code, string value) => Add(code, NtcpField.STRING, Encoding.UTF8.GetBytes(value ?? ""));
        public NtcpWireMessage Add(int code, NtcpWireMessage sub) => Add(code, NtcpField.SUBBUFFER, sub.ToBytes());

        public byte[] ToBytes()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0);
            w.Write(Command);
            w.Write(VarMask);
            foreach (int v in Vars) w.Write(v);
            foreach (var f in Fields)
            {
                w.Write(f.Code);
                w.Write(f.Type);
                w.Write(f.Data.Length);
                w.Write(f.Data);
                w.Write(new byte[(4 - f.Data.Length % 4) % 4]);
            }
            byte[] bytes = ms.ToArray();
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 0);
            return bytes;
        }

        public static NtcpWireMessage Parse(byte[] b)
        {
            var m = new NtcpWireMessage { Command = BitConverter.ToInt32(b, 4), VarMask = BitConverter.ToInt32(b, 8) };
            for (int i = 0; i < 6; i++) m.Vars[i] = BitConverter.ToInt32(b, 12 + 4 * i);
            int pos = HeaderSize;
            while (pos + 12 <= b.Length)
            {
                int size = BitConverter.ToInt32(b, pos + 8);
                if (size < 0 || pos + 12 + size > b.Length) break;
                var data = new byte[size];
                Array.Copy(b, pos + 12, data, 0, size);
                m.Add(BitConverter.ToInt32(b, pos), BitConverter.ToInt32(b, pos + 4), data);
                pos += 12 + ((size + 3) & ~3);
            }
            return m;
        }

        /// <summary>Reads one message from the stream; null when the peer closed it.</summary>
        public static NtcpWireMessage Read(Stream s)
        {
            byte[] head = ReadExactly(s, 4);
            if (head == null) return null;
            int total = BitConverter.ToInt32(head, 0);
            if (total < HeaderSize) return null;
            byte[] rest = ReadExactly(s, total - 4);
            if (rest == null) return null;
            byte[] all = new byte[total];
            head.CopyTo(all, 0);
            rest.CopyTo(all, 4);
            return Parse(all);
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }
    }
}
