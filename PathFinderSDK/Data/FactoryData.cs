/*
 * Maps the native device factory parameter structure to a bindable object and back. The struct
 * constructor copies the board and device fields and converts every HeadInfo element into a
 * FactoryHead. GetFactoryParams rebuilds the struct, and Clone chains the two steps to produce an
 * independent copy. Each step catches and prints its own failures, so callers get partly filled
 * objects, null or a default struct rather than exceptions. BoolField is a small notifying wrapper
 * around one bool.
 */
namespace PathFinderSDK.Data
{
    using System;
    using System.Collections.Generic;

    using NautilusDiscovery;

    using PathFinderSDK.Models;
    using PathFinderSDK.Utils;

    public class FactoryData : ModelBase
    {
        #region Constructors and Destructors

        public FactoryData()
        {
            this.Heads = new List<FactoryHead>();
        }

        /// <summary>
        /// Heads is assigned only after the loop finishes, so an exception at any point leaves
        /// Heads null. The parameterless constructor instead leaves it as an empty list.
        /// </summary>
        public FactoryData(Wrapper_MidedorClient_struct.DeviceFactoryParam_T p)
        {
            try
            {
                this.DeviceCode = p.DeviceCode;
                this.DeviceSerial = (uint)p.DeviceSerial;
                this.BoardCode = p.BoardCode;
                this.BoardRevision = p.BoardRevision;
                this.BoardSerial = (uint)p.BoardSerial;
                this.HeadNumber = p.HeadNumber;
                this.SubBoardCode = p.SubBoardCode;
                this.SubBoardRevision = p.SubBoardRevision;
                this.SubBoardSerial = (UInt32)p.SubBoardSerial;

                List<FactoryHead> heads = new List<FactoryHead>();
                // Iterates the whole HeadInfo array, not just HeadNumber entries, so Heads can
                // hold more items than HeadNumber. GetFactoryParams later writes back only the
                // first HeadNumber of them.
                for (int a = 0; a < p.HeadInfo.Length; a++)
                {
                    // A head that fails to convert is added as null.
                    heads.Add(GetHead(p.HeadInfo[a]));
                }
                this.Heads = heads;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to initialize factory data: " + e.Message);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Copies by round-tripping through the native struct, so the clone shares no objects with
        /// this instance. Heads beyond HeadNumber are not carried over. The clone's Heads gets one
        /// entry per HeadInfo slot, eight when GetFactoryParams succeeds; when it fails, the
        /// default struct leaves the clone's Heads null.
        /// </summary>
        public FactoryData Clone()
        {
            try
            {
                return new FactoryData(this.GetFactoryParams());
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to clone factory data: " + e.Message);
                return null;
            }
        }

        #endregion

        #region Methods

        public Wrapper_MidedorClient_struct.DeviceFactoryParam_T GetFactoryParams()
        {
            try
            {
                Wrapper_MidedorClient_struct.DeviceFactoryParam_T p = new Wrapper_MidedorClient_struct.DeviceFactoryParam_T();
                // Always allocates eight head slots, the same as MAX_HEADS. Slots at or above
                // HeadNumber stay default.
                p.HeadInfo = new Wrapper_MidedorClient_struct.DeviceFactoryHeadParm_T[8];
                p.DeviceCode = this.DeviceCode;
                // Serials are cast back to Int32, the reverse of the uint casts in the struct
                // constructor.
                p.DeviceSerial = (Int32) this.DeviceSerial;
                p.BoardCode = this.BoardCode;
                p.BoardRevision = this.BoardRevision;
                p.BoardSerial = (Int32) this.BoardSerial;
                p.HeadNumber = this.HeadNumber;
                p.SubBoardCode = this.SubBoardCode;
                p.SubBoardRevision = this.SubBoardRevision;
                p.SubBoardSerial = (Int32) this.SubBoardSerial;

                // Needs HeadNumber to be at most 8 and at most Heads.Count; otherwise indexing
                // throws and the catch returns a default struct. A null entry in Heads throws the
                // same way.
                for (int a = 0; a < this.HeadNumber; a++)
                {
                    p.HeadInfo[a] = Heads[a].GetHeadParams();
                }
                return p;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to get factory params: " + e.Message);
                // The default struct has a null HeadInfo, so passing it back to the struct
                // constructor leaves Heads null.
                return new Wrapper_MidedorClient_struct.DeviceFactoryParam_T();
            }
        }

        /// <summary>
        /// Copies the nine head fields into a new FactoryHead. On an exception it returns null,
        /// which the caller adds to Heads as it is.
        /// </summary>
        private FactoryHead GetHead(Wrapper_MidedorClient_struct.DeviceFactoryHeadParm_T h)
        {
            try
            {
                FactoryHead fact = new FactoryHead
                    {
                        HeadType = h.HeadType,
                        BestFocus_mm = h.BestFocus_mm,
                        FNumber_dec = h.FNumber_dec,
                        FocalLenght_decmm = h.FocalLenght_decmm,
                        Height = h.Height,
                        NativePixelFormat = h.NativePixelFormat,
                        PixelFormat = h.PixelFormat,
                        Width = h.Width,
                        SensorCode = h.SensorCode
                    };
                return fact;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to get heads: " + e.Message);
                return null;
            }
        }

        #endregion

        private string deviceCode;
        public string DeviceCode
        {
            get
            { return this.deviceCode; }
            set
            { this.deviceCode = value;
                this.NotifyPropertyChanged("DeviceCode"); }
        }

        public int BoardRevision { get; set; }

        public int BoardCode { get; set; }

        public UInt32 BoardSerial { get; set; }

        public UInt32 DeviceSerial { get; set; }

        public int SubBoardCode { get; set; }

        public int SubBoardRevision { get; set; }

        public UInt32 SubBoardSerial { get; set; }

        public int HeadNumber { get; set; }

        public List<FactoryHead> Heads { get; set; }

        public const int MAX_HEADS = 8;
    }

    /// <summary>
    /// Wraps one bool so it can be bound and notified. The three-argument SetFactoryParams overload
    /// in Client takes a dictionary of these.
    /// </summary>
    public class BoolField : ModelBase
    {
        private bool boolValue;
        public bool Value
        {
            get { return boolValue; }
            set { boolValue = value;
                NotifyPropertyChanged("Value"); }
        }

        public BoolField()
        {
        }
        public BoolField(bool value)
        {
            this.Value = value;
        }
    }
} 
