/*
 * Holds one head entry of the factory parameters and copies it back into the native head
 * structure. FactoryData.GetHead fills these from the struct. FactoryData.GetFactoryParams calls
 * GetHeadParams for the first HeadNumber heads.
 */
namespace PathFinderSDK.Data
{
    using System;
    using System.Dynamic;

    using NautilusDiscovery;

    using PathFinderSDK.Models;

    public class FactoryHead: ModelBase
    {
        private string headType;
        private int focalLenght_decmm;
        private int bestFocus_mm;
        private int fNumber_dec;

        public string HeadType
        {
            get { return this.headType; }
            set { this.headType = value;
                this.NotifyPropertyChanged("HeadType"); }
        }
        /// <summary>
        /// Width, Height, both pixel formats and SensorCode are plain auto-properties and raise no
        /// change notification. Only the four properties with backing fields notify.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public int NativePixelFormat { get; set; }
        public int PixelFormat { get; set; }
        public int FocalLenght_decmm
        {
            get { return this.focalLenght_decmm; }
            set { this.focalLenght_decmm = value;
                this.NotifyPropertyChanged("FocalLenght_decmm"); }
        }
        public int BestFocus_mm
        {
            get { return this.bestFocus_mm; }
            set { this.bestFocus_mm = value;
                this.NotifyPropertyChanged("BestFocus_mm"); }
        }
        public int FNumber_dec
        {
            get { return this.fNumber_dec; }
            set { this.fNumber_dec = value;
                this.NotifyPropertyChanged("FNumber_dec"); }
        }
        public int SensorCode { get; set; }

        #region Methods

        /// <summary>
        /// Starts from a default struct so that, if an assignment throws, the catch can still
        /// return it with whatever fields were set before the failure.
        /// </summary>
        public Wrapper_MidedorClient_struct.DeviceFactoryHeadParm_T GetHeadParams()
        {
            Wrapper_MidedorClient_struct.DeviceFactoryHeadParm_T head = new Wrapper_MidedorClient_struct.DeviceFactoryHeadParm_T();
            try
            {
                // Reads the backing fields directly; they hold the same values the matching
                // properties return.
                head.BestFocus_mm = this.bestFocus_mm;
                head.FNumber_dec = this.fNumber_dec;
                head.FocalLenght_decmm = this.focalLenght_decmm;
                head.HeadType = this.HeadType;
                head.Height = this.Height;
                head.NativePixelFormat = this.NativePixelFormat;
                head.PixelFormat = this.PixelFormat;
                head.SensorCode = this.SensorCode;
                head.Width = this.Width;
                return head;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to get head params: " + e.Message);
                return head;
            }
        }

        #endregion
    }
}
