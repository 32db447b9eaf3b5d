/*
 * Describes a program send/compile exchange: the request carries Operation, Filename and Target,
 * and the response returns Target plus the Errors and Warnings lists. Both lists hold Error
 * entries whose Macro, Step, Variable and Message fields are read from the MACRO_NAME, STEP_NAME,
 * VARIABLE and MESSAGE ids, so one element type serves both kinds of diagnostic.
 */
using System.Collections.Generic;


namespace Ralvinex.NTCP.Nautilus
{
    public class CompileCommand : AbstractNtcpCommand
    {
        public override int GetCommandCode()
        {
            return (int)NautilusCommands.SEND_PROGRAM;
        }


        [NtcpRequest(Parameters.OPERATION)]
        public Operations Operation { get; set; }
        
        public enum Parameters
        {
            OPERATION = 0x00010000,
            FILENAME = 0x00010001,
            ERRORS = 0x00010002,
            STEP_NAME = 0x00010003,
            VARIABLE = 0x00010004,
            MESSAGE = 0x00010005,
            MACRO_NAME = 0x00010006,
            WARNINGS = 0x00010007,
            TARGET = 0x00010008
        }
        
        /// <summary>
        /// Members take the implicit values 0 to 3 in declared order, matching the hex in their
        /// comments, so inserting a member ahead of MACRO would shift the values sent.
        /// </summary>
        public enum Operations
          {

              /// <summary>
              /// 0x0000 Compile, load and execute istructions
              /// </summary>
              PROGRAM,
              ///<summary>0x0001 Compile istructions</summary>
              COMPILE,
              ///<summary>0x0002 Load istructions</summary>
              LOAD,
              ///<summary>0x0003 Compile Macro Block</summary>
              MACRO
          }

        [NtcpRequest(Parameters.FILENAME)]        
        public string Filename { get; set; }           

        /// <summary>
        /// Target is tagged in both directions, so it is sent in the request and can be read back
        /// from the response.
        /// </summary>
        [NtcpRequest(Parameters.TARGET)]
        [NtcpResponse(Parameters.TARGET)] 
        public string Target { get; set; }     

        [NtcpResponse(Parameters.ERRORS)]        
        public List<Error>  Errors { get; set; }
        
        [NtcpResponse(Parameters.WARNINGS)]
        public List<Error> Warnings { get; set; }
        
        public class Error
        {
            [NtcpResponse(Parameters.MACRO_NAME)]
            public string Macro { get; set; }
            [NtcpResponse(Parameters.STEP_NAME)]
            public string Step  { get; set; }
            [NtcpResponse(Parameters.VARIABLE)]
            public string Variable { get; set; }
            [NtcpResponse(Parameters.MESSAGE)]
            public string Message { get; set; }
        }
    }
}
