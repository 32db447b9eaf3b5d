/*
 * Describes the type command, code 196608 + 16 = 196624, which sets or clears the type given by
 * Name. The request lists its Fields, each with a name, a type string and three dimensions sent as
 * SIZE0, SIZE1 and SIZE2.
 */
using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class TypeCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            SET = 0,
            CLEAR = 1
        }

        public enum Parameters
        {
            OPERATION   = 0x00010000,
            NAME        = 0x00010001,
            TYPE        = 0x00010002,
            FIELD       = 0x00010003,
            SIZE0       = 0x00010004,
            SIZE1       = 0x00010005,
            SIZE2       = 0x00010006,
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 16;
        }

        //Request
        [NtcpRequest((int)Parameters.NAME)]
        public string Name { get; set; }

        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.FIELD)]
        public IList<Field> Fields { get; set; }

        public class Field
        {
            [NtcpRequest((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpRequest((int)Parameters.TYPE)]
            public string Type { get; set; }

            [NtcpRequest((int)Parameters.SIZE0)]
            public int Dim0 { get; set; }

            [NtcpRequest((int)Parameters.SIZE1)]
            public int Dim1 { get; set; }

            [NtcpRequest((int)Parameters.SIZE2)]
            public int Dim2 { get; set; }

            public Field()
            {
            }

            /// <summary>
            /// The dimensions default to 0, so new Field("buf", "int", 10) gives Dim0 10, Dim1 0
            /// and Dim2 0. The parameterless constructor leaves all three at 0 and both strings
            /// null.
            /// </summary>
            public Field(string name, string type, int dim0=0, int dim1=0, int dim2=0)
            {
                Name = name;
                Type = type;
                Dim0 = dim0;
                Dim1 = dim1;
                Dim2 = dim2;
            }
        }
    }
}
