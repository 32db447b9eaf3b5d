using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;


namespace NautilusDiscovery
{
    /// <summary>
    /// Classe rappresentante parser dell'oggetto di  DeviceInfo_T
    /// </summary>
    public class RalvinexDeviceInfo
    {
        /// <summary>
        /// Filled by ConvertInterface and can be null if that conversion failed.
        /// </summary>
        public List<RalvinexDeviceInterface> Interfaces;

        /// <summary>
        /// Versione dell'immagine porta
        /// </summary>
        public String ImageVersione { get; set; }

        /// <summary>
        /// Versione del FPGA
        /// </summary>
        public Int32 FpgaVersion { get; set; }

        /// <summary>
        /// COunt dell'array 
        /// </summary>
        public Int32 Interfaces_count { get; set; }

        /// <summary>
        /// Fields keep their defaults, so Interfaces and ImageVersione start null.
        /// </summary>
        public RalvinexDeviceInfo()
        {
        }
    }
}
