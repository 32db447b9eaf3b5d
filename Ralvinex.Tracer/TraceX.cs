/*
 * Formats trace messages and sends each one to up to three outputs: a registered callback, UDP
 * datagrams and an appended log file. Every public helper calls Write, which holds one static lock
 * while it trims the text and builds a dollar-separated line from the caller's stack frame. Write
 * then passes that line to AddMessage, SendUdp and the file, in that order. The static fields
 * bWriteTraces, bUseUdp, sTraceFile, AddMessage and the remote address are process-wide settings
 * that every call reads. The ReturnFalse, ReturnMinus1 and ReturnNothing helpers let a caller log
 * and return a failure value in one statement.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;

namespace Ralvinex.Tracer
{
    public class TraceX
    {
        /// <summary>
        /// Receives the finished trace line; Write always passes 5 as the second argument.
        /// </summary>
        public delegate void OnAddMessage(string sMsg, int nBmp);

        public static OnAddMessage AddMessage;
        public const int FLAG_ERROR = (1 << 2);
        public const int FLAG_REMOTE = (1 << 3);
        public const int FLAG_WARNING = (1 << 1);
        public static bool bUseUdp = true;
        public static bool bWriteTraces = true;
        public static string sTraceFile = null;
        static object syncRoot = new object();
        /// <summary>
        /// One UDP socket is shared by all sends; Write's lock keeps sends from different threads
        /// from overlapping.
        /// </summary>
        private static Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private static IPAddress ipRemoteLogger = IPAddress.Loopback;
        public static int FLAG_INFO = 1;

        /// <summary>
        /// Write-only; a value that cannot be parsed turns remote copies off instead of throwing.
        /// </summary>
        public static string DestinationIP
        {
            set
            {
                try
                {
                    ipRemoteLogger = System.Net.IPAddress.Parse(value);
                }
                catch (Exception)
                {
                    ipRemoteLogger = IPAddress.None;
                }
            }
        }
        public static string TraceFile
        {
            get
            {
                return sTraceFile;
            }
            set
            {
                // Because of this lock, a change waits until any Write in progress has finished
                // its file append.
                lock (syncRoot)
                {
                    sTraceFile = value;
                }
            }
        }

        /// <summary>
        /// Uses local time; day and month are not padded, the rest use two digits, so 3 February
        /// 09:05:07 gives "3/2 09:05:07".
        /// </summary>
        private static string GetTime()
        {
            DateTime time = DateTime.Now;
            return string.Format("{0}/{1} {2}:{3}:{4}", time.Day, time.Month, time.Hour.ToString("d2"),
                time.Minute.ToString("d2"), time.Second.ToString("d2"));
        }

        /// <summary>
        /// Field order is time, file;line (empty when no file name is available), method, text,
        /// thread name, severity flags, then one extra separator. For example, an unnamed thread
        /// gives "$3/2 09:05:07$Main.cs;42$Run$started$$1$$". A null text yields an empty string,
        /// which Write still sends to every output.
        /// </summary>
        private static string GetTraceString(string sTrace, StackFrame callStack, int nSeverity)
        {
            if (sTrace == null)
            {
                return "";
            }
            string name = callStack.GetMethod().Name;
            string fileName = callStack.GetFileName();
            if (fileName != null)
            {
                int fileLineNumber = callStack.GetFileLineNumber();
                fileName = fileName + ";" + fileLineNumber;
            }
            string time = GetTime();
            var sSep = "$";
            string s = sSep + time + sSep;
            s = s + fileName + sSep;
            s = s + name + sSep;
            s = s + sTrace + sSep;
            s = s + System.Threading.Thread.CurrentThread.Name + sSep;
            s = s + nSeverity + sSep;
            s = s + sSep;
            return s;
        }

        private static bool SendUdp(string sTrace, bool bRemote)
        {
            // The local copy always goes to loopback port 33333, whatever DestinationIP holds;
            // ASCII encoding turns non-ASCII characters into '?'.
            var iep = new IPEndPoint(IPAddress.Loopback, 33333);
            var data = Encoding.ASCII.GetBytes(sTrace);
            soc.SendTo(data, iep);
            // When DestinationIP failed to parse, ipRemoteLogger is IPAddress.None, and no remote
            // copy is sent.
            if (bRemote && !IPAddress.None.Equals(ipRemoteLogger))
            {
                soc.SendTo(data, new IPEndPoint(ipRemoteLogger, 33333));
            }
            return true;
        }

        /// <summary>
        /// Moves the current file but leaves sTraceFile unchanged, so the next Write starts a new
        /// file at the old path. Any exception, including one from a null path, returns false.
        /// </summary>
        public static bool RenameTraceFile(string sFilename)
        {
            lock (syncRoot)
            {
                try
                {
                    File.Move(sTraceFile, sFilename);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }

        public static bool ReturnFalse(string sTrace, int nFlags)
        {
            // A negative flag value skips the trace but still returns false.
            if (nFlags < 0)
            {
                return false;
            }
            Write(sTrace, nFlags, 0);
            return false;
        }

        public static bool ReturnFalse(string sTrace)
        {
            Write(sTrace, FLAG_ERROR, 0);
            return false;
        }

        public static bool ReturnFalseW(string sTrace)
        {
            Write(sTrace, FLAG_WARNING, 0);
            return false;
        }

        public static int ReturnMinus1(string sTrace)
        {
            Write(sTrace, FLAG_ERROR, 0);
            return -1;
        }

        public static object ReturnNothing(string sTrace, int nFlags)
        {
            if (nFlags < 0)
            {
                return null;
            }
            Write(sTrace, nFlags, 0);
            return null;
        }

        public static object ReturnNothing(string sTrace)
        {
            Write(sTrace, FLAG_ERROR, 0);
            return null;
        }

        public static object ReturnNothingW(string sTrace)
        {
            Write(sTrace, FLAG_WARNING, 0);
            return null;
        }

        public static void TraceDb(string sTrace)
        {
            Write(sTrace, 32, 0);
        }

        public static void TraceExtra(string sTrace)
        {
            Write(sTrace, FLAG_ERROR, 0);
        }

        public static void TraceError(string sTrace)
        {
            Write(sTrace, FLAG_ERROR, 0);
        }

        public static void TraceError(string sTrace, int nStack)
        {
            Write(sTrace, FLAG_ERROR, nStack);
        }

        public static void TraceIn(string sTrace)
        {
            Write(sTrace, 8, 0);
        }

        public static void TraceInfo(string sTrace)
        {
            Write(sTrace, 1, 0);
        }

        public static void TraceInfo(string sTrace, int nStack)
        {
            Write(sTrace, 1, nStack);
        }

        /// <summary>
        /// The only helper that sets bRemote, so it alone can send a copy to DestinationIP.
        /// </summary>
        public static void TraceInfoRemote(string sTrace)
        {
            Write(sTrace, FLAG_INFO, 0, true);
        }

        public static void TraceOut(string sTrace)
        {
            Write(sTrace, 16, 0);
        }

        public static void TraceResources(string sTrace)
        {
            Write(sTrace, 32, 0);
        }

        public static void TraceWarning(string sTrace)
        {
            Write(sTrace, FLAG_WARNING, 0);
        }

        public static void TraceWarning(string sTrace, int nStack)
        {
            Write(sTrace, FLAG_WARNING, nStack);
        }

        public static void Write(string sTrace, int nFlags, int nStack, bool bRemote = false)
        {
            lock (syncRoot)
            {
                // Trimming runs before the bWriteTraces check and limits only the message text,
                // not the added time, location and thread fields.
                if (sTrace != null && sTrace.Length > 255)
                    sTrace = sTrace.Substring(0, 255);

                if (!bWriteTraces)
                {
                    return;
                }
                // Skipping two frames passes over Write and the helper that called it, so from
                // TraceError(msg) the frame is TraceError's caller; nStack moves further up the
                // stack. If the sum overflows, it throws instead of wrapping.
                var callStack = new StackFrame(checked(nStack + 2), true);
                var sTr = GetTraceString(sTrace, callStack, nFlags);
                if (AddMessage != null)
                    AddMessage(sTr, 5);
                // Exceptions from SendUdp are not caught here, so a socket failure leaves Write
                // and skips the file write.
                if (bUseUdp)
                    SendUdp(sTr, bRemote);
                if (sTraceFile != null)
                {
                    try
                    {
                        // The file is opened and closed for each message, also when writing fails;
                        // any failure drops only the file output, after the callback and UDP have
                        // already run.
                        using (var sw = File.AppendText(sTraceFile))
                        {
                            sw.WriteLine(sTr);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }
    }

}
