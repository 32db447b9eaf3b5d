/*
 * Holds the result of one configuration read for a device: its entry, its network interfaces and
 * two factory data objects. Networks starts as an empty list.
 */
namespace PathFinderSDK.Data
{
    using System.Collections.Generic;

    public class ConfigData
    {
        #region Constructors and Destructors

        public ConfigData()
        {
            this.Networks = new List<NetworkItem>();
        }

        #endregion

        #region Properties

        public DeviceEntry Device { get; set; }
        public List<NetworkItem> Networks { get; set; }
        public FactoryData Factory { get; set; }
        public FactoryData OriginalFactory { get; set; }

        #endregion
    }
}
