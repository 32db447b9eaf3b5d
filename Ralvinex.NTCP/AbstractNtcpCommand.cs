/*
 * Maps command objects to and from NTCP messages by reflection over properties marked with request
 * and response attributes. SendMessageEx takes a socket from the host and builds a request, first
 * from the variable-field properties and then from the request-marked ones. It sends the request,
 * receives a reply and releases the socket with a flag saying whether a reply arrived. Send then
 * creates a fresh instance of the concrete command and fills its response-marked properties from
 * the reply. An NtcpException becomes a synthetic reply that carries its code and text, while null
 * means no socket or no reply, which the extension methods report as a timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Ralvinex.NTCP
{
    /// <summary>
    /// Exception that carries a numeric code; Send, SendMessage and Recv catch it and write Code
    /// and Message into the result and extended-text attributes of a synthetic reply, so the code
    /// becomes the Result that callers see.
    /// </summary>
    public class NtcpException : Exception
    {
        public int Code { get; private set; }

        public NtcpException(int code, String msg) : base(msg)
        {
            this.Code = code;
        }

        public NtcpException(int code, String msg, Exception e) : base(msg, e)
        {
            this.Code = code;
        }
    }

    /// <summary>
    /// Error checks that accept null and treat a missing command or message as a timeout, which
    /// matches the null that Send and SendMessage return when there is no socket or no reply.
    /// </summary>
    public static class NtcpCommandExtension
    {
        /// <summary>
        /// A command is an error unless its Result was filled and equals zero; a reply without the
        /// result attribute leaves Result null, so it also counts as an error. Example: Result 0
        /// gives false, while Result 5 or null gives true.
        /// </summary>
        public static bool IsError(this INtcpCommand cmd)
        {
            if (cmd == null) return true;
            if (cmd.Result == null || cmd.Result != 0) return true;
            return false;
        }

        public static string ErrorMessage(this INtcpCommand cmd)
        {
            if (cmd == null) return "timeout";
            return cmd.ErrorMessage;
        }

        /// <summary>
        /// Reads the result attribute directly from the message; a missing attribute counts as an
        /// error, just like any value other than NTCP_SUCCESS.
        /// </summary>
        public static bool IsError(this NtcpMessage cmd)
        {
            if (cmd == null) return true;
            int result;
            if (!cmd.getCode( (int)NtcpCodes.NTCP_ATTR_RESULT, out result )) return true;
            if (result != (int)NtcpResults.NTCP_SUCCESS) return true;
            return false;
        }

        /// <summary>
        /// The extended text wins whenever it is present, even on a successful message; without it,
        /// a successful message yields an empty string and a failed one yields "no message".
        /// </summary>
        public static string ErrorMessage(this NtcpMessage cmd)
        {
            string result = string.Empty;
            if (cmd == null) return "timeout";
            if (cmd.getCode((int)NtcpCodes.NTCP_ATTR_EXTENDED_RESULT_TEXT, out result )) return result;
            if (!cmd.IsError()) return string.Empty;
            return "no message";
        }
    }

    /// <summary>
    /// Base for commands: derived classes supply the command code and mark properties with request
    /// and response attributes. The methods here reflect on the runtime type, so they pick up
    /// properties declared in subclasses.
    /// </summary>
    public abstract class AbstractNtcpCommand : INtcpCommand
    {
        public abstract int GetCommandCode();

        /// <summary>
        /// Null until a reply fills it; IsError treats null as a failure.
        /// </summary>
        [NtcpResponse( (int)NtcpCodes.NTCP_ATTR_RESULT )]
        public int? Result { get; internal set; }

        [NtcpResponse( (int)NtcpCodes.NTCP_ATTR_EXTENDED_RESULT_TEXT )]
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// Size argument for the reply messages that SendMessageEx and Recv create themselves;
        /// synthetic error replies use a fixed 1024 instead.
        /// </summary>
        public int BufferSize { get; set; }

        public AbstractNtcpCommand()
        {
            this.BufferSize = 10 * 1024;
        }

        /// <summary>
        /// Copies reply attributes into this instance's response-marked properties; Send calls it
        /// on a fresh instance, not on the command that was sent.
        /// </summary>
        public void Fill( NtcpMessage message )
        {
            Fill( message, this );
        }

        /// <summary>
        /// Reads a raw block for the attribute's subcode and splits it into elements of T's
        /// marshalled size, returning null when the subcode is absent. The element count is size /
        /// tSize, so with tSize 4 a 10-byte block gives 2 elements and the last 2 bytes are not
        /// read.
        /// </summary>
        public unsafe T[] FillBuffer<T>(ref NtcpMessage message, ref object o, ref NtcpResponseAttribute attr)
        {
            IntPtr ptr;
            int size = 0;
            int tSize = Marshal.SizeOf(typeof(T));
            if( message.getCode( attr.SubCode, out ptr, out size ) )
            {
                T[] values = new T[size / tSize];

                byte* p = (byte*)(void*)ptr;
                
                for( int i = 0; i < size / tSize; ++i )
                {
                    // Element i starts at byte offset i * tSize; for example, i = 3 with 4-byte
                    // elements starts at offset 12.
                    IntPtr intPtr = new IntPtr(p + i * tSize);
                    values[i] = (T)Marshal.PtrToStructure(intPtr, typeof(T));
                }
                return values;
            }
            return null;
        }

        /// <summary>
        /// Visits every public property of the object's runtime type; the overload below skips
        /// properties without a response attribute, so their values stay as they were.
        /// </summary>
        protected void Fill( NtcpMessage message, object o )
        {
            foreach( var pi in o.GetType().GetProperties() )
            {
                Fill( ref message, o, pi, pi.PropertyType );
            }
        }

        /// <summary>
        /// Matches the property type against the supported scalar, nullable, string, enum, stream,
        /// array and list types, then sets the property from the attribute with the same subcode.
        /// Returns true when a value was set; scalar branches leave the property untouched when the
        /// subcode is missing, while array branches store null in that case.
        /// </summary>
        private bool Fill(ref NtcpMessage message, object o, System.Reflection.PropertyInfo pi, Type type)
        {
            // Only the first response attribute found is used.
            var attrs = pi.GetCustomAttributes( typeof( NtcpResponseAttribute ), true );
            if( attrs == null || attrs.Length == 0 ) return false;
            {
                NtcpResponseAttribute attr = attrs[0] as NtcpResponseAttribute;
                if( attr == null ) return false;
                // The plain and nullable forms share one branch, because the boxed int can be
                // stored into either kind of property.
                if( type == typeof( int ) || type == typeof( int? ) )
                {
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value, null );
                        return true;
                    }
                }
                else if( type == typeof( byte ) || type == typeof( byte? ) )
                {
                    // Narrower integer types are read as int and cast to the property's type
                    // before SetValue, which needs the boxed value to match that type.
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, (byte)value, null );
                        return true;
                    }
                }
                else if( type == typeof( ushort ) || type == typeof( ushort? ) )
                {
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, (ushort)value, null );
                        return true;
                    }
                }
                else if( type == typeof( short ) || type == typeof( short? ) )
                {
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, (short)value, null );
                        return true;
                    }
                }
                else if( type == typeof( uint ) || type == typeof( uint? ) )
                {
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, (uint)value, null );
                        return true;
                    }
                }
                else if( type == typeof( long ) || type == typeof( long? ) )
                {
                    // 64-bit properties are read through the long overload; ulong properties get a
                    // cast of that long.
                    long value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value, null );
                        return true;
                    }
                }
                else if( type == typeof( ulong ) || type == typeof( ulong? ) )
                {
                    long value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, (ulong)value, null );
                        return true;
                    }
                }
                else if( type == typeof( float ) || type == typeof( float? ) )
                {
                    float value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value, null );
                        return true;
                    }
                }
                else if( type == typeof( double ) || type == typeof( double? ) )
                {
                    double value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value, null );
                        return true;
                    }
                }
                else if( type == typeof( bool ) || type == typeof( bool? ) )
                {
                    // Any nonzero value reads as true: 0 gives false, and 1 or 2 give true.
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value == 0 ? false : true, null );
                        return true;
                    }
                }
                else if( type == typeof( string ) )
                {
                    String value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value, null );
                        return true;
                    }
                }
                else if( type.IsEnum )
                {
                    int value;
                    if( message.getCode( attr.SubCode, out value ) )
                    {
                        pi.SetValue( o, value, null );
                        return true;
                    }
                }
                else if (type == typeof(Stream) || type.BaseType == typeof(Stream))
                {
                    IntPtr src;
                    int size;
                    if( message.getCode( attr.SubCode, out src, out size ) )
                    {
                        byte[] buffer = new byte[size];
                        // The bytes are copied into a managed array, so the stream does not refer
                        // to the message's memory, which Send disposes after filling.
                        Marshal.Copy( src, buffer, 0, buffer.Length );

                        MemoryStream ms = new MemoryStream();
                        ms.Write( buffer, 0, buffer.Length );
                        ms.Position = 0;
                        
                        pi.SetValue( o, ms, null );
                        return true;
                    }
                }
                else if( type == typeof( int[] ) )
                {
                    // FillBuffer returns null when the subcode is absent, and that null is still
                    // stored in the property.
                    var value = FillBuffer<int>( ref message, ref o, ref attr );
                    pi.SetValue( o, value, null );
                    return true;
                }
                else if( type == typeof( byte[] ) )
                {
                    var value = FillBuffer<byte>( ref message, ref o, ref attr );
                    pi.SetValue( o, value, null );
                    return true;
                }
                else if (type == typeof(UInt16[]))
                {
                    UInt16[] value = FillBuffer<UInt16>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(Int16[]))
                {
                    Int16[] value = FillBuffer<Int16>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(UInt32[]))
                {
                    UInt32[] value = FillBuffer<UInt32>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(Int64[]))
                {
                    Int64[] value = FillBuffer<Int64>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(UInt64[]))
                {
                    UInt64[] value = FillBuffer<UInt64>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(float[]))
                {
                    float[] value = FillBuffer<float>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(double[]))
                {
                    double[] value = FillBuffer<double>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(bool[]))
                {
                    bool[] value = FillBuffer<bool>(ref message, ref o, ref attr);
                    pi.SetValue(o, value, null);
                    return true;
                }
                else if (type == typeof(String[]))
                {
                    // Strings have no fixed size: each one is its own occurrence of the field.
                    List<String> value = new List<String>();
                    String s;
                    while (message.getCode(attr.SubCode, out s, value.Count)) value.Add(s);
                    pi.SetValue(o, value.Count > 0 ? value.ToArray() : null, null);
                    return true;
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    FillList( message, o, pi, attr );
                    return true;
                }
                else
                {
                    // The declared type matched nothing above, for example a property declared as
                    // object, so the current value's runtime type is tried instead. A null value
                    // is never tried, and the type comparison stops the recursion once the runtime
                    // type equals the declared type. Example: an object property that holds a
                    // boxed int is refilled through the int branch.
                    object o2 = pi.GetValue( o, null );
                    if( o2 != null && o2.GetType() != type && Fill( ref message, o, pi, o2.GetType() ) )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the property with a new List of the element type, then appends one element per
        /// occurrence of the subcode, reading occurrences 0, 1, 2 and so on until getCode fails.
        /// </summary>
        private void FillList(NtcpMessage message, object o, System.Reflection.PropertyInfo pi, NtcpResponseAttribute attr)
        {
            Type type = pi.PropertyType.GetGenericArguments()[0];

            System.Reflection.ConstructorInfo cinfo = null;
            if( type != typeof( string ) )
            {
                // Non-string elements need a public parameterless constructor; without one, the
                // method returns before it touches the property.
                cinfo = type.GetConstructor( new Type[] { } );
                if( cinfo == null ) return;
            }

            object list = Activator.CreateInstance( typeof( List<> ).MakeGenericType( new Type[] { type } ) );
            // The new list is stored before any reading, so an earlier list value is replaced even
            // when no occurrence is found.
            pi.SetValue( o, list, null );
            int index = 0;

            if( type == typeof( string ) )
            {
                string val;
                while( message.getCode( attr.SubCode, out val, index++ ) )
                {
                    // A null string is skipped, but the index has already moved on, so later
                    // occurrences are still read.
                    if( list != null && val != null )
                    {
                        list.GetType().GetMethod( "Add" ).Invoke( list, new object[] { val } );
                    }
                }
            }
            else
            {
                NtcpMessage m;
                while( message.getCode( attr.SubCode, out m, index++ ) )
                {
                    try
                    {
                        // Each nested message becomes a new element, which is added to the list
                        // first and then filled from that message's own attributes through the
                        // reflective Fill.
                        object o2 = cinfo.Invoke( new object[] { } );
                        if( list != null && o2 != null )
                        {
                            list.GetType().GetMethod( "Add" ).Invoke( list, new object[] { o2 } );
                            Fill( m, o2 );
                        }
                    }
                    finally
                    {
                        // Each nested message is disposed once its element is done, also when
                        // construction or filling throws.
                        if( m != null ) m.Dispose( );
                        m = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sends this command, then builds a new instance of the same concrete type and fills it
        /// from the reply. Returns null when there is no socket or no reply; protocol errors come
        /// back as a filled command whose Result is the exception code.
        /// </summary>
        public INtcpCommand Send( NtcpHost host, int timeout_ms, NtcpMessage response = null )
        {
            // A reply buffer supplied by the caller is only filled here, never disposed.
            bool dispose_response = false;
            if( response == null )
                dispose_response = true;

            try
            {
                try
                {
                    response = SendMessageEx( host, timeout_ms, response );
                    if( response == null ) return null;
                    // A reply to a different command is treated as a protocol error with code 1.
                    if( response.CommandCode != GetCommandCode() )
                        throw new NtcpException( 1, string.Format( "The message received has invalid code, expected={0}, actual={1}", GetCommandCode(), response.CommandCode ) );
                }
                catch( NtcpException ex )
                {
                    // Protocol errors are turned into a synthetic reply carrying the error code
                    // and text, so the caller still gets a filled command whose Result and
                    // ErrorMessage describe the failure. A reply received here is dropped, and the
                    // synthetic one is always ours to dispose.
                    if( dispose_response && response != null ) response.Dispose( );
                    dispose_response = true;
                    response = new NtcpMessage( 1024 );
                    response.CommandCode = GetCommandCode( );
                    response.addCode( (int)NtcpCodes.NTCP_ATTR_RESULT, ex.Code );
                    response.addCode( (int)NtcpCodes.NTCP_ATTR_EXTENDED_RESULT_TEXT, ex.Message );
                }

                // Without a public parameterless constructor the reply is discarded and null is
                // returned, which the extension methods report as a timeout.
                System.Reflection.ConstructorInfo cinfo = GetType().GetConstructor( new Type[] { } );
                if( cinfo == null ) return null;
                INtcpCommand cmd = cinfo.Invoke( new object[] { } ) as INtcpCommand;
                if( cmd != null )
                    cmd.Fill( response );
                return cmd;
            }
            finally
            {
                // The reply is disposed here when this method owns it: one created for a caller
                // that supplied no buffer, or a synthetic error reply.
                if( dispose_response && response != null )
                    response.Dispose( );
            }
        }

        /// <summary>
        /// Follows the same send path as Send but returns the raw reply message. Errors become a
        /// new synthetic message with result and text, which the caller must dispose, so a
        /// caller-supplied buffer is then not the object returned. Null still means no socket or no
        /// reply.
        /// </summary>
        public NtcpMessage SendMessage(NtcpHost host, int timeout_ms, NtcpMessage response = null)
        {
            try
            {
                return SendMessageEx(host, timeout_ms, response);
            }
            catch(NtcpException ex)
            {
                response = new NtcpMessage(1024);
                response.CommandCode = GetCommandCode();
                response.addCode((int)NtcpCodes.NTCP_ATTR_RESULT, ex.Code);
                response.addCode((int)NtcpCodes.NTCP_ATTR_EXTENDED_RESULT_TEXT, ex.Message);
                return response;
            }
        }

        private NtcpMessage SendMessageEx( NtcpHost host, int timeout_ms, NtcpMessage response = null )
        {
            NtcpSocket sock = host.GetSocket( );
            // Stays true unless a reply is received, and is passed to ReleaseSocket so the host
            // learns whether the exchange failed.
            bool release_error = true;
            if( sock == null ) return null;

            try
            {
                // The request is disposed when the using block ends, after both sending and
                // receiving.
                using( NtcpMessage request = new NtcpMessage( 1024 ) )
                {
                    request.CommandCode = GetCommandCode( );

                    // insert var fields
                    foreach( var prop in GetType( ).GetProperties( ) )
                    {
                        // Variable-field ids go into the request before the ordinary attributes.
                        // Only int and uint properties are written, as unsigned ids, and other
                        // property types that carry this attribute are skipped. Example: an int
                        // property holding 7 adds field id 7u.
                        var attrs = prop.GetCustomAttributes( typeof( NtcpRequestVarFieldAttribute ), true );
                        if( attrs == null || attrs.Length == 0 ) continue;
                        NtcpRequestVarFieldAttribute attr = attrs[0] as NtcpRequestVarFieldAttribute;
                        if( attr == null ) continue;

                        object o = prop.GetValue( this, null );
                        if( prop.PropertyType == typeof( int ) )
                            request.addFieldID( attr.SubCode, (uint)((int)o) );
                        else if( prop.PropertyType == typeof( uint ) )
                            request.addFieldID( attr.SubCode, (uint)o );
                    }

                    // Next, every request-marked property is appended in the order reflection
                    // returns the properties.
                    foreach( var prop in GetType( ).GetProperties( ) )
                    {
                        AddToRequest( request, this, prop );
                    }

                    if( request.Send( sock ) )
                    {
                        bool dispose = false;
                        if( response == null )
                        {
                            // Without a caller buffer, the reply is created with BufferSize as its
                            // size argument, and this method disposes it on failure.
                            response = new NtcpMessage( this.BufferSize );
                            dispose = true;
                        }

                        try
                        {
                            // A timeout of 0 is replaced by 100 milliseconds.
                            if( response.Recv( sock, timeout_ms == 0 ? 100 : timeout_ms ) )
                            {
                                // On success the socket is released without the error flag and the
                                // reply goes back; when the reply was created here, the caller now
                                // owns it.
                                release_error = false;
                                return response;
                            }
                        }
                        catch( NtcpException )
                        {
                            // A response buffer created here is disposed on failure, but a
                            // caller-supplied buffer is left for the caller to dispose. The
                            // exception goes on to Send or SendMessage, which report its code.
                            if( dispose ) response.Dispose( );
                            throw;
                        }
                        // Recv returned false without throwing, so a buffer created here is
                        // dropped and the method returns null.
                        if( dispose ) response.Dispose( );
                    }
                    return null;
                }
            }
            catch( Exception ex )
            {
                // Any other exception is reported like a protocol error, with its text, instead of
                // as a null result that callers take for a timeout.
                if( ex is NtcpException ) throw;
                // Wraps the exception with code NOT_EXPECTED_ERROR and keeps the original as the
                // inner exception.
                throw new NtcpException( NtcpExceptionCode.NOT_EXPECTED_ERROR, ex.Message, ex );
            }
            finally
            {
                // Runs on every path, including the early return of a received reply and every
                // exception.
                host.ReleaseSocket( sock, release_error );
            }
        }

        /// <summary>
        /// Appends one property to the request under its request attribute's subcode and recurses
        /// into lists; a property without the attribute adds nothing.
        /// </summary>
        private void AddToRequest(NtcpMessage request, object obj, System.Reflection.PropertyInfo pi)
        {
            var attrs = pi.GetCustomAttributes( typeof( NtcpRequestAttribute ), true );
            if( attrs == null || attrs.Length == 0 ) return;
            NtcpRequestAttribute attr = attrs[0] as NtcpRequestAttribute;
            if( attr == null ) return;

            Type type;
            // The branch follows the runtime type of the value. A nullable that has a value boxes
            // as its underlying type, so a non-null int? takes the int branch. The nullable
            // branches are reached only for null, where HasValue is false and nothing is added, so
            // a null nullable property leaves the field out.
            object value = pi.GetValue( obj, null );
            if( value == null )
                type = pi.PropertyType;
            else type = value.GetType( );

            if( type == typeof( byte ) )
            {
                // byte, short and ushort values are widened to int before they are added.
                request.addCode( attr.SubCode, (int)((byte)value) );
            }
            else if( type == typeof( bool ) )
            {
                // true is sent as 1 and false as 0.
                request.addCode( attr.SubCode, (bool)value == true ? 1 : 0 );
            }
            else if( type == typeof( bool? ) )
            {
                bool? v = (bool?)value;
                if( v.HasValue )
                    request.addCode( attr.SubCode, v.Value == true ? 1 : 0 );
            }
            else if( type == typeof( short ) )
            {
                request.addCode( attr.SubCode, (int)((short)value) );
            }
            else if( type == typeof( short? ) )
            {
                short? v = (short?)value;
                if( v.HasValue )
                    request.addCode( attr.SubCode, (int)(v.Value) );
            }
            else if( type == typeof( ushort ) )
            {
                request.addCode( attr.SubCode, (int)((ushort)value) );
            }
            else if( type == typeof( ushort? ) )
            {
                ushort? v = (ushort?)value;
                if( v.HasValue )
                    request.addCode( attr.SubCode, (uint)(v.Value) );
            }
            else if( type == typeof( int ) )
            {
                request.addCode( attr.SubCode, (int)value );
            }
            else if( type == typeof( int? ) )
            {
                int? v = (int?)value;
                if( v.HasValue )
                    request.addCode( attr.SubCode, v.Value );
            }
            else if( type == typeof( uint ) )
            {
                request.addCode( attr.SubCode, (uint)value );
            }
            else if( type == typeof( uint? ) )
            {
                uint? v = (uint?)value;
                if( v.HasValue ) request.addCode( attr.SubCode, v.Value );
            }
            else if( type == typeof( int[  ] ) )
            {
                // Each element of an int array is added as its own occurrence of the subcode, in
                // array order.
                int[] v = (int[])value;
                if( v != null )
                {
                    foreach( int vv in v )
                        request.addCode( attr.SubCode, vv );
                }
            }
            else if( type == typeof( long ) )
            {
                request.addCode( attr.SubCode, (long)value );
            }
            else if( type == typeof( long? ) )
            {
                long? v = (long?)value;
                if( v.HasValue ) request.addCode( attr.SubCode, v.Value );
            }
            else if( type == typeof( ulong ) )
            {
                request.addCode( attr.SubCode, (ulong)value );
            }
            else if( type == typeof( ulong? ) )
            {
                ulong? v = (ulong?)value;
                if( v.HasValue ) request.addCode( attr.SubCode, v.Value );
            }
            else if( type == typeof( float ) )
            {
                request.addCode( attr.SubCode, (float)value );
            }
            else if( type == typeof( float? ) )
            {
                float? v = (float?)value;
                if( v.HasValue ) request.addCode( attr.SubCode, v.Value );
            }
            else if( type == typeof( double ) )
            {
                request.addCode( attr.SubCode, (double)value );
            }
            else if( type == typeof( double? ) )
            {
                double? v = (double?)value;
                if( v.HasValue ) request.addCode( attr.SubCode, v.Value );
            }
            else if( type == typeof( string ) )
            {
                // A null string is sent as an empty string, so this field is present even when the
                // property is null.
                if( value == null )
                    request.addCode( attr.SubCode, string.Empty );
                else request.addCode( attr.SubCode, (string)value );
            }
            else if( type == typeof( string[] ) )
            {
                // A null array is sent as a single empty string; otherwise each element becomes a
                // separate occurrence of the subcode.
                if (value == null)
                    request.addCode(attr.SubCode, string.Empty);
                else
                {
                    foreach (string s in value as string[])
                    {
                        request.addCode(attr.SubCode, s);
                    }
                }
            }
            else if( type == typeof( byte[] ) )
            {
                request.addCode( attr.SubCode, (byte[])value );
            }
            else if (type == typeof(Stream) || type.BaseType == typeof(Stream))
            {
                // The whole stream is read, from the start when it can seek; the bytes are added
                // only if one Read returns the full length, otherwise the field is left out.
                Stream stream = value as Stream;
                if (stream != null)
                {
                    byte[] buf = new byte[stream.Length];
                    if (stream.CanSeek) stream.Position = 0;
                    if (stream.Read(buf, 0, buf.Length) == stream.Length)
                        request.addCode(attr.SubCode, buf);
                }
            }
            else if( type.IsEnum )
                request.addCode( attr.SubCode, (int)value );
            else if( type == typeof( ImageInfo ) )
            {
                // ImageInfo values go through their own addCode overload.
                request.addCode( attr.SubCode, (ImageInfo)value );
            }
            else if( type.IsGenericType && type.GetGenericTypeDefinition( ) == typeof( List<> ) )
            {
                // Each non-null element becomes a submessage built from the element's own
                // request-marked properties by these same rules, and is added as one occurrence of
                // the subcode; null elements are skipped.
                System.Collections.IList list = value as System.Collections.IList;
                if( list != null )
                {
                    foreach( object o in list )
                    {
                        if( o != null )
                        {
                            // The submessage is created from the request and is disposed right
                            // after it has been added.
                            using( NtcpMessage submessage = new NtcpMessage( request, 1024 ) )
                            {
                                foreach( var pi2 in o.GetType( ).GetProperties( ) )
                                {
                                    AddToRequest( submessage, o, pi2 );
                                }
                                request.addCode( attr.SubCode, submessage );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits for a reply on a socket the caller already holds, without sending a request or
        /// releasing the socket. Returns the reply when its command code matches, an error reply
        /// when the code differs or receiving throws, and null when nothing arrives.
        /// </summary>
        public NtcpMessage Recv(NtcpSocket sock, int timeout_ms, NtcpMessage response = null)
        {
            if (sock == null) return null;
            bool dispose = false;
            if (response == null)
            {
                response = new NtcpMessage( this.BufferSize );
                dispose = true;
            }

            try
            {
                if (response.Recv(sock, timeout_ms))
                {
                    int received = response.CommandCode;
                    if (received == GetCommandCode()) return response;
                    if( dispose ) response.Dispose( );
                    // The catch below turns a code mismatch into an error reply with code 1000009;
                    // a buffer created here was disposed just before the throw, while a caller's
                    // buffer is left to the caller.
                    throw new NtcpException( 1000009, string.Format( "Received a command with code {0}, expected {1}", received, this.GetCommandCode() ) );
                }
                if( dispose ) response.Dispose( );
            }
            catch (NtcpException ex)
            {
                // The synthetic reply is a new object, so the caller owns it in addition to any
                // buffer it supplied.
                response = new NtcpMessage(1024);
                response.CommandCode = GetCommandCode();
                response.addCode( (int)NtcpCodes.NTCP_ATTR_RESULT, ex.Code );
                response.addCode( (int)NtcpCodes.NTCP_ATTR_EXTENDED_RESULT_TEXT, ex.Message );
                return response;
            }
            // A false return from Recv with no exception, such as a timeout, yields null rather
            // than an error reply; a buffer created here is disposed first.
            return null;
        }
    }

    /// <summary>
    /// Marks a property that is filled from the reply attribute with this subcode; Convert.ToInt32
    /// lets the argument be an int or an enum member such as an NtcpCodes value.
    /// </summary>
    public class NtcpResponseAttribute : System.Attribute
    {
        internal int SubCode { get; set; }
        public NtcpResponseAttribute(object subcode)
        {
            SubCode = Convert.ToInt32(subcode);
        }
    }

    /// <summary>
    /// Marks a property that AddToRequest writes into the request under this subcode, converted to
    /// int in the same way.
    /// </summary>
    public class NtcpRequestAttribute : System.Attribute
    {
        internal int SubCode { get; set; }
        public NtcpRequestAttribute(object subcode)
        {
            SubCode = Convert.ToInt32(subcode);
        }
    }

    /// <summary>
    /// Marks an int or uint property whose value SendMessageEx adds as a variable field id under
    /// this NtcpVarFieldID.
    /// </summary>
    public class NtcpRequestVarFieldAttribute : System.Attribute
    {
        internal NtcpVarFieldID SubCode { get; set; }
        public NtcpRequestVarFieldAttribute( NtcpVarFieldID subcode )
        {
            SubCode = subcode;
        }
    }

    /// <summary>
    /// Holds an NtcpVarFieldID for a variable field on the reply side.
    /// </summary>
    public class NtcpResponseVarFieldAttribute : System.Attribute
    {
        internal NtcpVarFieldID SubCode { get; set; }
        public NtcpResponseVarFieldAttribute( NtcpVarFieldID subcode )
        {
            SubCode = subcode;
        }
    }
}
