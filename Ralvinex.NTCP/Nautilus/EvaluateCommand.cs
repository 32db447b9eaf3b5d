/*
 * Describes the expression evaluation command, code 196608 + 2 = 196610. The request carries an
 * Expression, the Operation, the declared Type and a list of named, typed Contexts. The response
 * returns Value, Type and the Assignable flag. Setting Type keeps Value consistent with it: if
 * Value is null or of another type, it is replaced with a zero of the matching .NET type, so Value
 * can be read as that type right after Type is assigned.
 */
using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class EvaluateCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            EVALUATE = 0
        }

        public enum Parameters
        {
            OPERATION = 0x00010000,
            EXPRESSION = 0x00010001,
            TYPE = 0x00010002,
            VALUE = 0x00010003,
            ASSIGNABLE = 0x00010004,
            CONTEXT = 0x00010005,
            NAME = 0x00010006,
        }

        /// <summary>
        /// Backing store for Type, written only after the setter has adjusted Value.
        /// </summary>
        private string _type;

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 2;
        }

        //Request
        [NtcpRequest((int)Parameters.EXPRESSION)]
        public string Expression { get; set; }

        [NtcpRequest((int)Parameters.TYPE)]
        [NtcpResponse((int)Parameters.TYPE)]
        public string Type
        {
            get
            {
                return _type;
            }
            // The setter compares the exact runtime type, so a boxed Int64 in Value is replaced
            // when Type is "int". For example, Value = 5 (an int) followed by Type = "int32" keeps
            // 5, but Type = "double" turns it into 0.0. "long" and "ulong" map to the 32-bit int
            // and uint; only "int64" and "uint64" give 64-bit values.
            set
            {
                if (value == "bool")
                {
                    if (Value == null || Value.GetType() != typeof(bool))
                        Value = false;
                }
                else if (value == "char" || value == "byte")
                {
                    if (Value == null || Value.GetType() != typeof(byte))
                        Value = (byte)0;
                }
                else if (value == "int16" || value == "short")
                {
                    if (Value == null || Value.GetType() != typeof(short))
                        Value = (short)0;
                }
                else if (value == "uint16" || value == "ushort")
                {
                    if (Value == null || Value.GetType() != typeof(ushort))
                        Value = (ushort)0;
                }
                else if (value == "int" || value == "long" || value == "int32")
                {
                    if (Value == null || Value.GetType() != typeof(int))
                        Value = 0;
                }
                else if (value == "uint" || value == "ulong" || value == "uint32")
                {
                    if (Value == null || Value.GetType() != typeof(uint))
                        Value = (uint)0;
                }
                else if (value == "int64")
                {
                    if (Value == null || Value.GetType() != typeof(Int64))
                        Value = (Int64)0;
                }
                else if (value == "uint64")
                {
                    if (Value == null || Value.GetType() != typeof(UInt64))
                        Value = (UInt64)0;
                }
                else if (value == "float")
                {
                    if (Value == null || Value.GetType() != typeof(float))
                        Value = (float)0;
                }
                else if (value == "double")
                {
                    if (Value == null || Value.GetType() != typeof(double))
                        Value = (double)0;
                }
                else if (value == "string" || value == "TilImage" || value == "TilRoi" || value == "TilRoiPar")
                {
                    // TilImage, TilRoi and TilRoiPar share the string case, so their default Value
                    // is the empty string.
                    if (Value == null || Value.GetType() != typeof(string))
                        Value = "";
                }
                else
                    Value = null;

                // Any other name, including null, clears Value, but the name is still stored here.
                _type = value;
            }
        }

        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }
        
        //Response
        [NtcpResponse((int)Parameters.VALUE)]
        public object Value { get; set; }

        [NtcpResponse((int)Parameters.ASSIGNABLE)]
        public bool Assignable { get; set; }

        [NtcpRequest((int)Parameters.CONTEXT)]
        public IList<Context> Contexts{ get; set; }

        /// <summary>
        /// One named, typed entry sent with the request under the CONTEXT code. Its NAME and TYPE
        /// codes reuse the outer enum, and unlike the outer Type, its Type has no coupling to a
        /// Value.
        /// </summary>
        public class Context
        {
            [NtcpRequest((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpRequest((int)Parameters.TYPE)]
            public string Type { get; set; }

            public Context()
            {
            }

            public Context(string name, string type)
            {
                Name = name;
                Type = type;
            }
        }
    }
}
