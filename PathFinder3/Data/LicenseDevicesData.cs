namespace PathFinder3.Data
{
    using PathFinder3.Models;

    /// <summary>
    /// One row of the Nautilus tab's license grid.
    /// </summary>
    public class LicenseDevicesData : ModelBase
    {
        private bool selected;

        public bool Selected
        {
            get { return selected; }
            set { selected = value; NotifyPropertyChanged("Selected"); }
        }

        public bool Licensed { get; set; }

        public string MacAddress { get; set; }

        public string SerialNumber { get; set; }
    }
}
