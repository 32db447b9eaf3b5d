/*
 * Describes the property command, code 196608 + 10 = 196618, for getting, setting, adding,
 * deleting and listing named values. The request carries Name, Type, Value, Length and an optional
 * Array flag. The response can add a Timestamp, nested Fields for structured values, and a Names
 * list of Variables. As in the evaluate command, assigning Type resets Value to a zero of the
 * matching type when it holds something else. ToString renders either the name=value pair or each
 * field on its own line.
 */
using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class PropertyCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            GET = 0,
            SET = 1,
            ADD = 2,
            DEL = 3,
            LIST = 4,
        }

        /// <summary>
        /// Response-only description of one variable as returned in Names: a type, a name and an
        /// array length.
        /// </summary>
        public class Variables
        {
            [NtcpResponse((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpResponse((int)Parameters.TYPE)]
            public string Type { get; set; }

            [NtcpResponse((int)Parameters.LENGTH)]
            public int Length { get; set; }

            public override string ToString()
            {
                string list;

                // A positive Length renders as an array: Type "int", Length 4 and Name "count"
                // give "int[4] count", while zero or a negative Length gives "int count".
                if (Length > 0)
                    list = string.Format("{0}[{1}] {2}", Type, Length, Name);
                else
                    list = string.Format("{0} {1}", Type, Name);

                return list;
            }
        }

        public enum Parameters
        {
            OPERATION = 0x00010000,
            NAME = 0x00010001,
            VALUE = 0x00010002,
            TYPE = 0x00010003,
            DESCRIPTION = 0x00010004,
            STRUCT_NAME = 0x00010005,
            FIELD = 0x00010006,
            NAMES = 0x00010007,
            LENGTH = 0x00010008,
            TIMESTAMP = 0x00010009,
            ARRAY = 0x0001000A,
        }

        /// <summary>
        /// These fields back Type and Value; the Type setter writes Value before it stores _type.
        /// </summary>
        private string _type;
        private object _value;

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 10;
        }

        //Request
        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.NAME)]
        [NtcpResponse((int)Parameters.NAME)]
        public string Name { get; set; }

        [NtcpRequest((int)Parameters.TYPE)]
        [NtcpResponse((int)Parameters.TYPE)]
        public string Type
        {
            get
            {
                return _type;
            }
            // Unlike the evaluate command, only "string" maps to a string default, so a name such
            // as "TilImage" sets Value to null. The match uses the exact runtime type: a double
            // Value survives Type = "double" but becomes (float)0 after Type = "float".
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
                else if (value == "string")
                {
                    if (Value == null || Value.GetType() != typeof(string))
                        Value = "";
                }
                else
                    Value = null;

                _type = value;
            }
        }

        [NtcpRequest((int)Parameters.VALUE)]
        [NtcpResponse((int)Parameters.VALUE)]
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        [NtcpRequest((int)Parameters.LENGTH)]
        public int Length { get; set; }

        /// <summary>
        /// Each field is itself a PropertyCommand, so structured values can nest, and ToString
        /// recurses through them.
        /// </summary>
        [NtcpResponse((int)Parameters.FIELD)]
        public List<PropertyCommand> Fields { get; set; }

        [NtcpResponse((int)Parameters.NAMES)]
        public List<Variables> Names { get; set; }

        [NtcpResponse((int)Parameters.TIMESTAMP)]
        public UInt64 Timestamp { get; set; }

        /// <summary>
        /// Nullable, so the flag has a third, unset state besides true and false.
        /// </summary>
        [NtcpRequest((int)Parameters.ARRAY)]
        public bool? Array { get; set; }

        public override string ToString()
        {
            // With fields, each field's text is joined by a newline. Fields a=1 and b=2 give
            // "a=1", a newline, then "b=2", with nothing before the first field because prefix
            // starts empty. With no fields or an empty list, a null Value formats as nothing,
            // giving "speed=".
            if (Fields != null && Fields.Count > 0)
            {
                string list = string.Empty;
                string prefix = "";

                foreach (PropertyCommand element in Fields)
                {
                    list += string.Format("{0}{1}", prefix, element.ToString());
                    prefix = "\n";
                }

                return list;
            }
            else
                return string.Format("{0}={1}", Name, Value);
        }
    }
}
