/*
 * Receives byte payloads over the network and hands each one, decoded, to the callback given at
 * construction. In STANDARD mode the work goes to a VRCReceiver from ntcpsdk.NET, which calls back
 * into ReceivedEvent and ServerStopped. In STRING mode the class runs its own TCP listener: Start
 * binds and arms an asynchronous accept, OnConnectRequest starts one background thread per
 * accepted client, and NewConnection passes each chunk it reads to the same ReceivedEvent.
 * ReceivedEvent wraps the bytes in DecodedEventArgs, which turns them into a string or into a
 * DecodedResults whose fields are filled by looking up numbered tags in the buffer. The listener
 * field is the shared state between Start, Stop and the accept callback, and Stop closing it is
 * what ends the accept loop.
 */
using System;
using System.Text;
using System.Threading;
using System.Drawing;

using System.Net.Sockets;
using System.Net;

using ntcpsdk.NET;

namespace VRCLibrary.NET
{
    /// <summary>
    /// Chooses its transport once, from the protocol given to the constructor, and routes both
    /// transports into the one decoding path in ReceivedEvent.
    /// </summary>
    public class VRCReceiverNET
    {
        #region [ENUM]

        public enum ReceiverProtocol
        {
            STANDARD,
            STRING
        }

        #endregion

        #region [DATA]

        /// <summary>
        /// The ASCII default is replaced by whatever the constructor receives, so it only matters
        /// until the constructor body runs.
        /// </summary>
        Encoding _encoding = Encoding.ASCII;
        
        #endregion

        #region Event

        /// <summary>
        /// These events are private, so the only handlers they ever hold are the two delegates
        /// passed to the constructor.
        /// </summary>
        private event DecodedEventHandler DecodedEvent;
        private event VRCReceiverStoppedEventHandler VRCReceiverStopped;

        /// <summary>
        /// Runs on whichever thread delivered the data: a VRCReceiver callback thread in STANDARD
        /// mode, or a per-connection thread in STRING mode. With several clients connected,
        /// handlers can therefore run at the same time.
        /// </summary>
        protected virtual void OnDecodedEvent(DecodedEventArgs e)
        {
            if (DecodedEvent != null)
            {
                DecodedEvent(this, e);
            }
        }

        /// <summary>
        /// Raised both when VRCReceiver reports a stop and when the STRING accept loop ends after
        /// the listener is closed.
        /// </summary>
        protected virtual void OnServerStopped(EventArgs e)
        {
            if (VRCReceiverStopped != null)
            {
                VRCReceiverStopped(this, e);
            }
        }

        #endregion

        #region CLASS DATA
        /// <summary>
        /// Used only by the STRING listener; in STANDARD mode the value is handed to VRCReceiver
        /// instead.
        /// </summary>
        private String localIP;
        private ushort localPort;
        /// <summary>
        /// Applied as the receive timeout of every accepted STRING connection.
        /// </summary>
        private int timeoutMs;

        /// <summary>
        /// Set once in the constructor and never changed, so Start and Stop always take the same
        /// branch for a given instance.
        /// </summary>
        private ReceiverProtocol _protocol;

        /// <summary>
        /// Created only for STANDARD; in STRING mode it stays null, and Start and Stop only touch
        /// it on the STANDARD branch.
        /// </summary>
        private VRCReceiver receiver;
        /// <summary>
        /// Null means the STRING listener is not running. Start sets it, Stop clears it, and the
        /// accept callback reads it to tell a stop from a one-off accept failure.
        /// </summary>
        private Socket listener = null;

        /// <summary>
        /// Kept in fields, so the delegate instances handed to VRCReceiver stay referenced by this
        /// object for its whole life.
        /// </summary>
        private VRCReceiver.ReceivedEventHandler _receivedEvent;
        private VRCReceiver.ServerStoppedEventHandler _serverStopped;

        #endregion

        #region [CONSTRUCTOR]

        /// <summary>
        /// Stores the settings, attaches the two callbacks and, for STANDARD only, builds the
        /// VRCReceiver. Nothing listens until Start is called.
        /// </summary>
        public VRCReceiverNET(String localIP, ushort localPort, int timeoutMs,
            ReceiverProtocol protocol, Encoding encoding, DecodedEventHandler decodedEvent, VRCReceiverStoppedEventHandler receiverStopped)
        {
            this.localIP = localIP;
            this.localPort = localPort;
            // Both receivers get the int value unchanged.
            this.timeoutMs = timeoutMs;

            this._protocol = protocol;
            this._encoding = encoding;

            // set the delegates
            DecodedEvent += decodedEvent;
            // Adding a null delegate leaves the event empty, which the null checks in
            // OnDecodedEvent and OnServerStopped tolerate.
            VRCReceiverStopped += receiverStopped;

            // Wraps the private handlers in the delegate types that VRCReceiver expects, so its
            // notifications land in the same methods the TCP path uses.
            _receivedEvent = new VRCReceiver.ReceivedEventHandler(ReceivedEvent);
            _serverStopped = new VRCReceiver.ServerStoppedEventHandler(ServerStopped);


            // STRING builds no receiver here; its socket is created later, in Start.
            if (protocol == ReceiverProtocol.STANDARD)
            {
                this.receiver = new VRCReceiver(localIP, localPort, timeoutMs,
                    _receivedEvent, _serverStopped);
            }
        }

        #endregion

        #region ENCODING

        /// <summary>
        /// ReceivedEvent reads this on every payload, so setting it affects only payloads decoded
        /// after the change.
        /// </summary>
        public Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }

        #endregion

        #region [PUBLIC METHODS]

        #region PROTOCOL

        /// <summary>
        /// Read-only; it mirrors the constructor argument.
        /// </summary>
        public ReceiverProtocol Protocol
        {
            get { return _protocol; }
        }

        #endregion

        #region START

        /// <summary>
        /// In STANDARD mode it returns whatever VRCReceiver.Start returns. In STRING mode it
        /// returns 0 when listening or already listening, and -1 when setting up the socket threw.
        /// </summary>
        public int Start()
        {

            if (this.Protocol == ReceiverProtocol.STANDARD)
            {
                return receiver.Start();
            }
            
            //TCP/IP
            else
            {
                //already started
                if (listener != null)
                {
                    return 0;
                }

                // Any failure from socket creation to the first BeginAccept is caught as a whole,
                // so the caller only ever sees -1 and not an exception.
                try
                {
                    listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // A localIP text that IPAddress.Parse rejects, or a port already bound by
                    // another socket, throws here and ends in the catch below. The ushort port
                    // always fits the int the endpoint needs.
                    listener.Bind(new IPEndPoint(IPAddress.Parse(this.localIP), (int)localPort));
                    // Allows up to 10 pending connections to queue while the accept callback is
                    // busy.
                    listener.Listen(10);
                    
                    // Arms the first accept; later accepts are re-armed from inside
                    // OnConnectRequest, which keeps the loop going.
                    listener.BeginAccept(new AsyncCallback(OnConnectRequest), listener);
                    
                    return 0;
                }
                catch
                {
                    // Closing and clearing the half-built socket matters: a non-null listener
                    // would make the next Start return 0 at once without ever listening.
                    if (listener != null)
                    {
                        listener.Close();
                    }
                    listener = null;
                    return -1;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each time an accept completes or is aborted by Stop. After
        /// Stop closes the socket, EndAccept throws, the field is null, and the catch raises the
        /// stopped event once.
        /// </summary>
        protected void OnConnectRequest(IAsyncResult ar)
        {
            try
            {
                // This local shadows the field; it is the socket the accept was started on, while
                // the re-arm below uses the field.
                Socket listener = (Socket)ar.AsyncState;
                // Each client gets a dedicated thread, so a slow or idle client does not block the
                // others or the accept loop.
                Thread clientThread = new Thread(NewConnection);
                // Background threads do not keep the process alive after the foreground threads
                // exit.
                clientThread.IsBackground = true;
                // EndAccept is evaluated before Start, so if it throws, no thread is created and
                // control goes straight to the catch.
                clientThread.Start(listener.EndAccept(ar));
                // Re-arming on the field rather than the local means that if Stop has already
                // cleared it, this throws. The catch then finds no open listener and reports the
                // stop.
                this.listener.BeginAccept(new AsyncCallback(OnConnectRequest), this.listener);

            }
            catch
            {
                // A failed accept on a listener still open is skipped and accept re-armed;
                // otherwise the listener was stopped.
                Socket open = this.listener;
                if (open != null)
                {
                    try { open.BeginAccept(new AsyncCallback(OnConnectRequest), open); return; }
                    catch { }
                }
                //is stopped?
                OnServerStopped(new EventArgs());
            }
        }

        /// <summary>
        /// Reads one client until it closes, times out or fails, and raises one decoded event per
        /// successful Receive. No framing is applied: a message split across reads becomes several
        /// events, and two messages read together become one.
        /// </summary>
        protected void NewConnection(Object sockClientObj)
        {
            Socket sockClient = (Socket)sockClientObj;
            // Each connection allocates its own 5 * 1024 * 1024 = 5,242,880 byte buffer, which
            // caps how much a single Receive can return.
            byte[] bytesReceived = new byte[5 * 1024 * 1024];
            int receivedLen = 0;

            try
            {
                // The timeout is used here in milliseconds, and a value of 0 means Receive never
                // times out.
                sockClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)timeoutMs);

                while (true)
                {
                    // Blocks until data arrives, the peer closes, or the receive timeout passes. A
                    // timeout throws SocketException, which ends the connection through the catch.
                    receivedLen = sockClient.Receive(bytesReceived, 0, bytesReceived.Length, SocketFlags.None);
                    // Receive never returns a negative count, so the two branches cover every
                    // return value.
                    if (receivedLen > 0)
                    {  
                        // Copies exactly the bytes read, so the event sees an array of receivedLen
                        // length. For example, a 300-byte read yields a 300-byte array, not the 5
                        // MB buffer.
                        byte[] received = new byte[receivedLen];
                        Array.Copy(bytesReceived, 0, received, 0, receivedLen);
                        // Calls the shared handler directly, with this object as sender. An
                        // exception from the user's DecodedEvent handler propagates up to the
                        // catch below and closes this connection.
                        ReceivedEvent(this, new VRCReceiver.ReceivedEventArgs(received, receivedLen));
                    }
                    else if (receivedLen == 0)
                    {
                        // A zero count means the peer shut down its side in order, so the loop
                        // ends normally.
                        break;
                    }
                }
                sockClient.Close();
            }
            catch
            {
                // Shutdown can itself throw on a socket that is already reset; Close still runs
                // and nothing escapes this thread.
                try { sockClient.Shutdown(SocketShutdown.Both); }
                catch { }
                sockClient.Close();
            }
        }
        #endregion

        #region STOP

        /// <summary>
        /// STANDARD returns VRCReceiver.Stop's result. STRING always returns 0, whether or not a
        /// listener was running, so calling Stop twice is harmless.
        /// </summary>
        public int Stop()
        {
            if (this.Protocol == ReceiverProtocol.STANDARD)
            {
                return receiver.Stop();
            }
            //TCP/IP
            else
            {
                // Connections already accepted are not tracked here. Their threads keep reading
                // until the peer closes or a Receive fails.
                if (listener != null)
                {
                    // Closing aborts the pending BeginAccept, whose callback then fires and raises
                    // the stopped event; Stop itself does not raise it.
                    listener.Close();
                }
                    
                // If the accept callback runs before this assignment, it still sees the old
                // socket. BeginAccept on the closed socket then throws inside the inner catch, and
                // the stopped event is raised anyway.
                listener = null;

                return 0;
            }
        }
        
        #endregion

        /// <summary>
        /// Forwards VRCReceiver's stop notification to the user's handler, with this object as
        /// sender instead of the receiver.
        /// </summary>
        void ServerStopped(object sender, EventArgs e)
        {
            this.OnServerStopped(e);
        }

        /// <summary>
        /// Both transports end here. Since the TCP path runs only in STRING mode, chunks read by
        /// NewConnection are always decoded as text, while VRCReceiver payloads are decoded by tag.
        /// </summary>
        void ReceivedEvent(object sender, VRCReceiver.ReceivedEventArgs e)
        {
            this.OnDecodedEvent(new DecodedEventArgs(e.ReceivedRuffer, this.Protocol, this.Encoding));
        }

        #endregion

        #region Events handler

        /// <summary>
        /// Signature of the callback that receives each decoded payload.
        /// </summary>
        public delegate void DecodedEventHandler(object sender, DecodedEventArgs e);

        /// <summary>
        /// Signature of the callback raised when receiving stops.
        /// </summary>
        public delegate void VRCReceiverStoppedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Decodes the payload eagerly in its constructor, so handlers only read finished results.
        /// Exactly one of StringResult and StandardResult carries data, chosen by the protocol.
        /// </summary>
        public class DecodedEventArgs : EventArgs
        {
            private Encoding _encoding = Encoding.ASCII;

            /// <summary>
            /// Remains the empty string in STANDARD mode, so handlers must check Protocol to know
            /// which result to use.
            /// </summary>
            private String _stringResult = "";
            
            //standard
            private ReceiverProtocol _protocol;
            /// <summary>
            /// Remains null in STRING mode.
            /// </summary>
            private DecodedResults _standardResult;
            
            /// <summary>
            /// Decoding runs on the receiving thread before the event fires. An exception thrown
            /// while decoding stops the event for that payload.
            /// </summary>
            public DecodedEventArgs(byte[] ReceivedRuffer, ReceiverProtocol protocol, Encoding encoding)
            {
                _protocol = protocol;
                _encoding = encoding;

                _stringResult = "";
                _standardResult = null;

                if (_protocol == ReceiverProtocol.STRING)
                {
                    // The whole payload is decoded as one string with the chosen encoding. Bytes
                    // the encoding cannot map become whatever that Encoding substitutes.
                    _stringResult = _encoding.GetString(ReceivedRuffer);
                }
                else
                {
                    // Builds the tag-based result, which pulls images, strings and integers out of
                    // the same buffer.
                    _standardResult = new DecodedResults(ReceivedRuffer, _encoding);
                }
            }

            public ReceiverProtocol Protocol
            {
                get { return _protocol; }
            }

            public Encoding Encoding
            {
                get { return _encoding; }
            }

            public String StringResult
            {
                get { return _stringResult; }
            }

            /// <summary>
            /// Null when the protocol is STRING.
            /// </summary>
            public DecodedResults StandardResult
            {
                get { return _standardResult; }
            }
            
            /// <summary>
            /// Holds the values found in one tagged buffer. Each field keeps its default unless the
            /// ntcpsdk.NET interpreter returns 0 for its tag, so absent tags simply leave the field
            /// unset.
            /// </summary>
            public class DecodedResults
            {
                #region "Images"
                
                /// <summary>
                /// Null unless the corresponding tag was found and the bytes loaded as an image.
                /// </summary>
                private Bitmap _ImageBW;
                private Bitmap _ImageCOL;

                public Bitmap ImageBW
                {
                    get { return _ImageBW; }
                }

                public Bitmap ImageCOL
                {
                    get { return _ImageCOL; }
                }
                #endregion

                #region "fields"
                //strings
                public String Date;
                public String Time;
                public String NetBiosName;
                public String Plate;
                public String PlateString;
                public String PlateCountry;
                public String PlateSTD;
                public String PlateTRL;
                public String PlateADR;
                public String ImageName;
                public String ImagePath;
                public String ClassString;
                public String Direction;
                public String NetTriggerID;
                public String PlateDescA;
                public String PlateDescB;
                public String AcquisitionMode;
                public String CameraSignature;
                public String VehicleType;
                public String DiagnosticDate;
                public String DiagnosticTime;
                public String DiagnosticStatus;
                public String DiagnosticString;
                public String PlateHash;
                public String IDEvent;
                public String SiteAddress;
                public String OcrScoreChar;
                public String Pos;

                /// <summary>
                /// Every integer field starts at -1, which GetTextResult treats as not present. A
                /// real value of -1 in the buffer therefore reads the same as a missing tag.
                /// </summary>
                public int laneId = -1;
                public int NRead = -1;
                public int OCRScore = -1;
                public int TransitID = -1;
                public int PlateMinX = -1;
                public int PlateMinY = -1;
                public int PlateMaxX = -1;
                public int PlateMaxY = -1;
                public int Speed = -1;
                public int Class = -1;
                public int SerialNumber = -1;
                public int ShutterMs = -1;
                public int Gain = -1;
                public int StroboMs = -1;
                public int TiltAngle = -1;
                public int RollAngle = -1;
                public int IDChanged = -1;
                public int IDDelayLastChangeMs = -1;
                public int ID0Status = -1;
                public int ID1Status = -1;
                public int ID2Status = -1;
                public int ID3Status = -1;
                public int ID0LogicDeltaMs = -1;
                public int ID1LogicDeltaMs = -1;
                public int ID2LogicDeltaMs = -1;
                public int ID3LogicDeltaMs = -1;
                public int Day = -1;
                public int Month = -1;
                public int Year = -1;
                public int Hours = -1;
                public int Minutes = -1;
                public int Seconds = -1;
                public int MilliSeconds = -1;
                public int CharHeight = -1;
                public int CharWidth = -1;
                public int OrigPlateMinX = -1;
                public int OrigPlateMinY = -1;
                public int OrigPlateMaxX = -1;
                public int OrigPlateMaxY = -1;
                
                #endregion

                /// <summary>
                /// Makes one lookup per field, each independent of the others, so the order of the
                /// reads does not change the result. Only a status of 0 causes an assignment.
                /// </summary>
                public DecodedResults(byte[] ReceivedRuffer, Encoding encoding)
                {
                    // Reused for every lookup; it only gates the assignment right after each call.
                    int res = 0;

                    #region "Images"
                    // Shared by both image reads; each call overwrites it through the out
                    // parameter.
                    byte[] buff = null;

                    // Tag 14020 is the one read for ImageBW.
                    res = BufferInterface.Interpreter_GetBuffer(out buff, 14020, ReceivedRuffer);

                    if (res == 0)
                    {
                        // The MemoryStream is not disposed here. A Bitmap created from a stream
                        // needs that stream for its whole life, so disposing it would break later
                        // use of the image. Bytes that are not a valid image make FromStream throw
                        // out of this constructor.
                        _ImageBW = (Bitmap)Bitmap.FromStream(new System.IO.MemoryStream(buff)); 
                    }

                    // Tag 14021 is read for ImageCOL in the same way, into the reused buffer.
                    res = BufferInterface.Interpreter_GetBuffer(out buff, 14021, ReceivedRuffer);

                    if (res == 0)
                    {
                        _ImageCOL = (Bitmap)Bitmap.FromStream(new System.IO.MemoryStream(buff));
                    }
                    #endregion

                    #region "strings"
                    // Shared by every string read that follows; each field gets the value only
                    // when its own call returns 0.
                    String str = "";

                    // The encoding passed down from the receiver is used to turn the tagged bytes
                    // into text.
                    res = BufferInterface.Interpreter_GetString(out str, 14000, ReceivedRuffer, encoding);

                    // On a non-zero result Date keeps its null default, even if str was changed by
                    // the call.
                    if (res == 0)
                    {
                        Date = str;
                    }


                    res = BufferInterface.Interpreter_GetString(out str, 14001, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        Time = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14002, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        NetBiosName = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14003, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        Plate = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14004, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateString = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14005, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateCountry = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14026, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateSTD = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14027, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateTRL = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14028, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateADR = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14007, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        ImageName = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14008, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        ImagePath = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14016, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        ClassString = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14018, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        Direction = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14019, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        NetTriggerID = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14023, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateDescA = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14024, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateDescB = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14025, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        AcquisitionMode = str;
                    }

                    // CameraSignature is read from tag 12518, outside the 14000-range used by the
                    // other string fields.
                    res = BufferInterface.Interpreter_GetString(out str, 12518, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        CameraSignature = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14032, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        VehicleType = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14035, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        DiagnosticDate = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14036, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        DiagnosticTime = str;
                    }
                    
                    res = BufferInterface.Interpreter_GetString(out str, 14037, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        DiagnosticStatus = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14038, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        DiagnosticString = str;
                    }
                    
                    res = BufferInterface.Interpreter_GetString(out str, 14073, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        PlateHash = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14061, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        IDEvent = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14039, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        SiteAddress = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14097, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        OcrScoreChar = str;
                    }

                    res = BufferInterface.Interpreter_GetString(out str, 14098, ReceivedRuffer, encoding);

                    if (res == 0)
                    {
                        Pos = str;
                    }

                    #endregion

                    #region "ints"
                    
                    // Shared by every integer read; a field changes only when its own call returns
                    // 0 and otherwise stays -1.
                    int intVal = 0;

                    // The integer reads take no encoding, unlike the string reads above.
                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14006, ReceivedRuffer);

                    if (res == 0)
                    {
                        NRead = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14022, ReceivedRuffer);

                    if (res == 0)
                    {
                        OCRScore = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14113, ReceivedRuffer);

                    if (res == 0)
                    {
                        CharHeight = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14114, ReceivedRuffer);

                    if (res == 0)
                    {
                        CharWidth = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14009, ReceivedRuffer);

                    if (res == 0)
                    {
                        TransitID = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14010, ReceivedRuffer);

                    if (res == 0)
                    {
                        PlateMinX = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14011, ReceivedRuffer);

                    if (res == 0)
                    {
                        PlateMinY = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14012, ReceivedRuffer);

                    if (res == 0)
                    {
                        PlateMaxX = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14013, ReceivedRuffer);

                    if (res == 0)
                    {
                        PlateMaxY = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14115, ReceivedRuffer);

                    if (res == 0)
                    {
                        OrigPlateMinX = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14116, ReceivedRuffer);

                    if (res == 0)
                    {
                        OrigPlateMinY = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14117, ReceivedRuffer);

                    if (res == 0)
                    {
                        OrigPlateMaxX = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14118, ReceivedRuffer);

                    if (res == 0)
                    {
                        OrigPlateMaxY = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14014, ReceivedRuffer);

                    if (res == 0)
                    {
                        Speed = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14015, ReceivedRuffer);

                    if (res == 0)
                    {
                        Class = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14017, ReceivedRuffer);

                    if (res == 0)
                    {
                        SerialNumber = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14029, ReceivedRuffer);

                    if (res == 0)
                    {
                        ShutterMs = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14030, ReceivedRuffer);

                    if (res == 0)
                    {
                        Gain = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14031, ReceivedRuffer);

                    if (res == 0)
                    {
                        StroboMs = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14057, ReceivedRuffer);

                    if (res == 0)
                    {
                        TiltAngle = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14058, ReceivedRuffer);

                    if (res == 0)
                    {
                        RollAngle = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14059, ReceivedRuffer);

                    if (res == 0)
                    {
                        IDChanged = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14060, ReceivedRuffer);

                    if (res == 0)
                    {
                        IDDelayLastChangeMs = intVal;
                    }

                    // The four ID status fields read the tags 14062 to 14065, one each.
                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14062, ReceivedRuffer);

                    if (res == 0)
                    {

                        ID0Status = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14063, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID1Status = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14064, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID2Status = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14065, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID3Status = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14074, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID0LogicDeltaMs = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14075, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID1LogicDeltaMs = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14076, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID2LogicDeltaMs = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14077, ReceivedRuffer);

                    if (res == 0)
                    {
                        ID3LogicDeltaMs = intVal;
                    }

                    // Year, Month and Day are read from tags 14068, 14067 and 14066, in that
                    // order. Since the reads are independent, reordering them changes nothing.
                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14068, ReceivedRuffer);

                    if (res == 0)
                    {
                        Year = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14067, ReceivedRuffer);

                    if (res == 0)
                    {
                        Month = intVal;
                    }
                    
                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14066, ReceivedRuffer);

                    if (res == 0)
                    {
                        Day = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14069, ReceivedRuffer);

                    if (res == 0)
                    {
                        Hours = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14070, ReceivedRuffer);

                    if (res == 0)
                    {
                        Minutes = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14071, ReceivedRuffer);

                    if (res == 0)
                    {
                        Seconds = intVal;
                    }

                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14072, ReceivedRuffer);

                    if (res == 0)
                    {
                        MilliSeconds = intVal;
                    }

                    // The last read; laneId keeps -1 if tag 14086 is absent.
                    res = BufferInterface.Interpreter_GetInt32(out intVal, 14086, ReceivedRuffer);

                    if (res == 0)
                    {
                        laneId = intVal;
                    }

                    #endregion
                }

                /// <summary>
                /// Builds one "LABEL : value" line per field that is set, each ending in CRLF, and
                /// skips the rest. With nothing set, it returns the empty string.
                /// </summary>
                public String GetTextResult()
                {
                    String toRet = "";
                    
                    // String fields are tested with IsNullOrEmpty, so a tag that held an empty
                    // string is left out just like a missing one.
                    if (!String.IsNullOrEmpty(Date))
                    {
                        //14000
                        toRet += "DATE : " + Date + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(Time))
                    {
                        //14001
                        toRet += "TIME : " + Time + "\r\n";

                    }

                    if (!String.IsNullOrEmpty(NetBiosName))
                    {
                        //14002
                        toRet += "NETBIOSNAME : " + NetBiosName + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(Plate))
                    {
                        //14003
                        toRet += "PLATE : " + Plate + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateString))
                    {
                        //14004
                        toRet += "PLATE STRING : " + PlateString + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateCountry))
                    {
                        //14005
                        toRet += "PLATE COUNTRY : " + PlateCountry + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateSTD))
                    {
                        //14026
                        toRet += "PLATE STD : " + PlateSTD + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateTRL))
                    {
                        //14027
                        toRet += "PLATE TRL : " + PlateTRL + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateADR))
                    {
                        //14028
                        toRet += "PLATE ADR : " + PlateADR + "\r\n";
                    }

                    // Integer fields are tested against the -1 default. For example, NRead = 2
                    // adds "NREAD : 2" followed by CRLF, while a missing tag adds nothing.
                    if (NRead != -1)
                    {
                        //14006
                        toRet += "NREAD : " + NRead + "\r\n";
                    }

                    if (OCRScore != -1)
                    {
                        //14022
                        toRet += "OCR SCORE : " + OCRScore + "\r\n";
                    }

                    if (CharHeight != -1)
                    {
                        //14113
                        toRet += "Char Height : " + CharHeight + "\r\n";
                    }

                    if (CharWidth != -1)
                    {
                        //14114
                        toRet += "Char Width : " + CharWidth + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(ImagePath))
                    {
                        //14008
                        toRet += "IMAGEPATH : " + ImagePath + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(ImageName))
                    {
                        //14007
                        toRet += "IMAGENAME : " + ImageName + "\r\n";
                    }

                    // The integer is appended through string concatenation, which formats it with
                    // the current culture's default int formatting.
                    if (TransitID != -1)
                    {
                        //14009
                        toRet += "TRANSIT ID : " + TransitID + "\r\n";
                    }

                    if (PlateMinX != -1)
                    {
                        //14010
                        toRet += "PLATE MIN X : " + PlateMinX + "\r\n";
                    }

                    if (PlateMinY != -1)
                    {
                        //14011
                        toRet += "PLATE MIN Y : " + PlateMinY + "\r\n";
                    }

                    if (PlateMaxX != -1)
                    {
                        //14012
                        toRet += "PLATE MAX X : " + PlateMaxX + "\r\n";
                    }

                    if (PlateMaxY != -1)
                    {
                        //14013
                        toRet += "PLATE MAX Y : " + PlateMaxY + "\r\n";
                    }

                    if (OrigPlateMinX != -1)
                    {
                        //14115
                        toRet += "ORIG PLATE MIN X : " + OrigPlateMinX + "\r\n";
                    }

                    if (OrigPlateMinY != -1)
                    {
                        //14116
                        toRet += "ORIG PLATE MIN Y : " + OrigPlateMinY + "\r\n";
                    }

                    if (OrigPlateMaxX != -1)
                    {
                        //14117
                        toRet += "ORIG PLATE MAX X : " + OrigPlateMaxX + "\r\n";
                    }

                    if (OrigPlateMaxY != -1)
                    {
                        //14118
                        toRet += "ORIG PLATE MAX Y : " + OrigPlateMaxY + "\r\n";
                    }

                    // For example, Speed = 87 gives the line "SPEED : 87" followed by CRLF.
                    if (Speed != -1)
                    {
                        //14014
                        toRet += "SPEED : " + Speed + "\r\n";
                    }

                    if (Class != -1)
                    {
                        //14015
                        toRet += "CLASS : " + Class + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(ClassString))
                    {
                        //14016
                        toRet += "CLASS STRING : " + ClassString + "\r\n";
                    }

                    if (SerialNumber != -1)
                    {
                        //14017
                        toRet += "SERIAL NUMBER : " + SerialNumber + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(Direction))
                    {
                        //14018
                        toRet += "DIRECTION : " + Direction + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(NetTriggerID))
                    {
                        //14019
                        toRet += "NET TRIGGER ID : " + NetTriggerID + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateDescA))
                    {
                        //14023
                        toRet += "PLATE DESC A : " + PlateDescA + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateDescB))
                    {
                        //14024
                        toRet += "PLATE DESC B : " + PlateDescB + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(AcquisitionMode))
                    {
                        //14025
                        toRet += "ACQUISITION MODE : " + AcquisitionMode + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(CameraSignature))
                    {
                        //12518
                        toRet += "CAMERA SIGNATURE : " + CameraSignature + "\r\n";
                    }

                    if (ShutterMs != -1)
                    {
                        //14029
                        toRet += "SHUTTER MS : " + ShutterMs + "\r\n";
                    }

                    if (Gain != -1)
                    {
                        //14030
                        toRet += "GAIN : " + Gain + "\r\n";
                    }

                    if (StroboMs != -1)
                    {
                        //14031
                        toRet += "STROBO MS : " + StroboMs + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(VehicleType))
                    {
                        //14032
                        toRet += "VEHICLE TYPE : " + VehicleType + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(DiagnosticDate))
                    {
                        //14035
                        toRet += "DIAGNOSTIC DATE : " + DiagnosticDate + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(DiagnosticTime))
                    {
                        //14036
                        toRet += "DIAGNOSTIC TIME : " + DiagnosticTime + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(DiagnosticStatus))
                    {
                        //14037
                        toRet += "DIAGNOSTIC STATUS : " + DiagnosticStatus + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(DiagnosticString))
                    {
                        //14038
                        toRet += "DIAGNOSTIC STRING : " + DiagnosticString + "\r\n";
                    }

                    if (TiltAngle != -1)
                    {
                        //14057
                        toRet += "TILT : " + TiltAngle + "\r\n";
                    }

                    if (RollAngle != -1)
                    {
                        //14058
                        toRet += "ROLL : " + RollAngle + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(PlateHash))
                    {
                        //14073
                        toRet += "PLATE HASH : " + PlateHash + "\r\n";
                    }

                    if (IDChanged != -1)
                    {
                        //14059
                        toRet += "ID CHANNEL : " + IDChanged + "\r\n";
                    }

                    if (IDDelayLastChangeMs != -1)
                    {
                        //14060
                        toRet += "ID DELAY LAST CHANGE MS : " + IDDelayLastChangeMs + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(IDEvent))
                    {
                        //14061
                        toRet += "ID EVENT : " + IDEvent + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(SiteAddress))
                    {
                        //14039
                        toRet += "SITE_ADDRESS : " + SiteAddress + "\r\n";
                    }

                    if (!String.IsNullOrEmpty(OcrScoreChar))
                    {
                        //14097
                        toRet += "OCRSCORE_CHAR : " + OcrScoreChar + "\r\n";
                    }
                    
                    if (!String.IsNullOrEmpty(Pos))
                    {
                        //14098
                        toRet += "POS : " + Pos + "\r\n";
                    }

                    // The four ID status lines come after the string fields here, although they
                    // were parsed among the integers; output order is set only by the order of
                    // these blocks.
                    if (ID0Status != -1)
                    {
                        //14062
                        toRet += "ID 0 STATUS : " + ID0Status + "\r\n";
                    }

                    if (ID1Status != -1)
                    {
                        //14063
                        toRet += "ID 1 STATUS : " + ID1Status + "\r\n";
                    }

                    if (ID2Status != -1)
                    {
                        //14064
                        toRet += "ID 2 STATUS : " + ID2Status + "\r\n";
                    }

                    if (ID3Status != -1)
                    {
                        //14065
                        toRet += "ID 3 STATUS : " + ID3Status + "\r\n";
                    }

                    if (ID0LogicDeltaMs != -1)
                    {
                        //14074
                        toRet += "ID 0 LOGIC DELTA MS : " + ID0LogicDeltaMs + "\r\n";
                    }

                    if (ID1LogicDeltaMs != -1)
                    {
                        //14075
                        toRet += "ID 1 LOGIC DELTA MS : " + ID1LogicDeltaMs + "\r\n";
                    }

                    if (ID2LogicDeltaMs != -1)
                    {
                        //14076
                        toRet += "ID 2 LOGIC DELTA MS : " + ID2LogicDeltaMs + "\r\n";
                    }

                    if (ID3LogicDeltaMs != -1)
                    {
                        //14077
                        toRet += "ID 3 LOGIC DELTA MS : " + ID3LogicDeltaMs + "\r\n";
                    }

                    // Date parts print in the order Day, Month, Year, the reverse of the order the
                    // constructor reads them.
                    if (Day != -1)
                    {
                        //14066
                        toRet += "Day : " + Day + "\r\n";
                    }

                    if (Month != -1)
                    {
                        //14067
                        toRet += "Month: " + Month + "\r\n";
                    }

                    if (Year != -1)
                    {
                        //14068
                        toRet += "Year : " + Year + "\r\n";
                    }

                    if (Hours != -1)
                    {
                        //14069
                        toRet += "Hours : " + Hours + "\r\n";
                    }

                    if (Minutes != -1)
                    {
                        //14070
                        toRet += "Minutes : " + Minutes + "\r\n";
                    }

                    if (Seconds != -1)
                    {
                        //14071
                        toRet += "Seconds : " + Seconds + "\r\n";
                    }

                    if (MilliSeconds != -1)
                    {
                        //14072
                        toRet += "MilliSeconds : " + MilliSeconds + "\r\n";
                    }

                    // Last line of the report; like the other integer fields it is left out when
                    // the value is -1.
                    if (laneId != -1)
                    {
                        //14086
                        toRet += "LANE_ID : " + laneId + "\r\n";
                    }

                    // The text ends with a CRLF whenever at least one field was set, so joined
                    // results need no extra separator.
                    return toRet;
                }
            }
        }

        #endregion
    }
}
