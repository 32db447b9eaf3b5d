using System;
using System.Net.NetworkInformation;

namespace NautilusDiscovery
{
    /// <summary>
    ///  Classe rappresentante l'interfaccia di un device, è un Parser  dell'oggetto Interfaces_T  
    /// </summary>
    public class RalvinexDeviceInterface
    {
        #region Constructor
        /// <summary>
        /// All strings start empty so an unfilled interface never holds null values.
        /// </summary>
        public RalvinexDeviceInterface()
        { 
            Name = String.Empty;
            MacAddress = String.Empty;
            IpAddress = String.Empty;
            Netmask = String.Empty;
            Gateway = String.Empty;
            Is_Dhcp = false;
        }
        #endregion

        #region Properties

        /// <summary>
        ///  Nome dell'interfaccia
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Flag per abilitazione del DHCP sulla nic
        /// </summary>
        public Boolean Is_Dhcp { get; set; }

        /// <summary>
        /// Mac Address dell'interfaccia del device
        /// </summary>
        public String MacAddress { get; set; }

        /// <summary>
        /// IP Address della nic dell'interfaccia del device
        /// </summary>
        public String IpAddress { get; set; }

        /// <summary>
        /// Maschera di sottorete dell'interfaccia del device
        /// </summary>
        public String Netmask { get; set; }

        /// <summary>
        /// Gatweay di default  dell'interfaccia del device
        /// </summary>  
        public String Gateway { get; set; }
        #endregion
    }
}
