namespace PathFinder3.Data
{
    /// <summary>
    /// One line of the device info list, shown and copied as "name: value".
    /// </summary>
    public class NameValueData
    {
        public NameValueData(string name, object value)
        {
            Name = name;
            Value = value == null ? string.Empty : value.ToString();
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }
}
