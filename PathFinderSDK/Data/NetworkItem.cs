/*
 * Holds one network interface's settings and converts them to and from the Interfaces_T structure:
 * the constructor fills properties from a structure, GetStructure builds one back, and Clone
 * chains the two, so a copy keeps only what the structure carries. Integer flags in the structure
 * map to booleans here, with 1 meaning true.
 */
using System;
using PathFinderSDK.Models;
using static NautilusDiscovery.Wrapper_MidedorClient_struct;

namespace PathFinderSDK.Data
{
    public class NetworkItem : ModelBase
    {
        private string ip;
        private bool dhcp;
        private int wifiMode;
        /// <summary>
        /// Ip, Dhcp and WifiMode are the only properties whose setters call NotifyPropertyChanged,
        /// so changes to the auto-properties send no notification.
        /// </summary>
        public string Ip
        {
            get => ip;
            set
            {
                ip = value;
                NotifyPropertyChanged(nameof(NetworkItem.Ip));
            }
        }
        public string NetMask { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public bool Dhcp
        {
            get => dhcp;
            set
            {
                dhcp = value;
                NotifyPropertyChanged(nameof(NetworkItem.Dhcp));
            }
        }
        public string MacAddress { get; set; }
        public string Gateway { get; set; }
        public bool WifiSet { get; set; }
        public string WifiPassword { get; set; }
        public int WifiMode
        {
            get => wifiMode;
            set
            {
                wifiMode = value;
                NotifyPropertyChanged(nameof(WifiMode));
            }
        }
        public bool ConfigWifi { get; set; }
        public int WifiChannel { get; set; }
        public string SSID { get; set; }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return this.Ip;
            }
            else
            {
                return this.Name;
            }
        }

        public NetworkItem() { }

        /// <summary>
        /// Any value other than 1 in is_dhcp or is_wifi_config_set reads as false. If an assignment
        /// throws, the message is logged and the remaining fields keep their defaults, so the
        /// object may be only partly filled.
        /// </summary>
        public NetworkItem(Interfaces_T net)
        {
            try
            {
                this.Dhcp = net.is_dhcp == 1;
                this.Ip = net.ip_addr;
                this.ConfigWifi = net.is_wifi_config_set == 1;
                this.MacAddress = net.mac_addr;
                this.NetMask = net.netmask;
                this.Name = net.name;
                this.Gateway = string.IsNullOrEmpty(net.gateway) ? "0.0.0.0" : net.gateway;
                this.SSID = net.wifi_ssid;
                this.WifiChannel = net.wifi_channel;
                this.WifiMode = net.wifi_mode;
                this.WifiPassword = net.wifi_passphrase;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to init network item: " + e.Message);
            }
        }

        public Interfaces_T GetStructure()
        {
            Interfaces_T @interface = new Interfaces_T();

            try
            {
                @interface.is_dhcp = this.Dhcp ? 1 : 0;
                @interface.ip_addr = this.Ip;
                @interface.is_wifi_config_set = this.ConfigWifi ? 1 : 0;
                @interface.mac_addr = this.MacAddress;
                @interface.name = this.Name;
                @interface.netmask = this.NetMask;
                @interface.wifi_channel = this.WifiChannel;
                // Reads the backing field, which holds the same value as WifiMode.
                @interface.wifi_mode = this.wifiMode;
                @interface.wifi_passphrase = this.WifiPassword;
                @interface.wifi_ssid = this.SSID;
                @interface.gateway = string.IsNullOrEmpty(this.Gateway) ? "0.0.0.0" : this.Gateway;

                return @interface;
            }
            catch (Exception)
            {
                Console.WriteLine("failed to get structure");
                throw;
            }
        }

        /// <summary>
        /// Type and WifiSet have no field in the structure, so the copy leaves them at their
        /// defaults. A failure in GetStructure gives null here instead of an exception.
        /// </summary>
        public NetworkItem Clone()
        {
            try
            {
                return new NetworkItem(this.GetStructure());
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to clone network item: " + e.Message);
                return null;
            }
        }
    }
}
