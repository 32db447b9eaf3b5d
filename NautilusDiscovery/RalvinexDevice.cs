using System;
using System.Net;
using System.Net.NetworkInformation;

namespace NautilusDiscovery
{
    /// <summary>
    /// Classe rappresentante il device dei Nautilus-IX-Plus, è un Parser dell'oggetto DiscoveryDev_T 
    /// </summary>
    public class RalvinexDevice
    {
        #region Properties

        /// <summary>
        /// Ip Interface a cui è riferito il device trovato
        /// </summary> 
        public string IpNetInterface { get; set; }
        
        /// <summary>
        /// Numero di serie
        /// </summary>
        public Int32 SerialNumber { get; set; }

        /// <summary>
        /// Mac Address del device
        /// </summary>
        public string MACAddress { get; set; }

        /// <summary>
        /// IP Address del device
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Codice del device
        /// </summary>
        public string DeviceCode { get; set; }

        /// <summary>
        /// NetBios del device in configurazione
        /// </summary>
        public string NetBiosName { get; set; }

        /// <summary>
        /// Machine code del device in configurazione
        /// </summary>
        public Int32 MachineCode { get; set; }

        /// <summary>
        /// Applicazioni di default sul device
        /// </summary>
        public Wrapper_MidedorClient_struct.AppDesc_T[] ApplicationName { get; set; }

        /// <summary>
        /// Numero di applicazioni presenti sul device
        /// </summary>
        public Int32 ApplicationCount { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Strings start empty instead of null so callers can compare and concatenate without null
        /// checks.
        /// </summary>
        public RalvinexDevice()
        {
            IPAddress = String.Empty;
            MACAddress = String.Empty;
            NetBiosName = String.Empty;
            // Fixed at 10 slots; ParseDiscoveryDevices indexes into it up to ApplicationCount.
            ApplicationName = new Wrapper_MidedorClient_struct.AppDesc_T[Wrapper_MidedorClient_struct.MAX_APP_PER_DEVICE];
            MachineCode = 0;
            DeviceCode = String.Empty;
            SerialNumber = 0;
            IpNetInterface = String.Empty;
        }
        #endregion
    }
}
