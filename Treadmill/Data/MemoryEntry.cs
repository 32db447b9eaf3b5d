using System;

namespace Treadmill.Data
{
    /// <summary>
    /// The memory in use at one moment of a script run, in MB.
    /// </summary>
    public class MemoryEntry
    {
        public string TestSuite { get; set; }

        public string TestCase { get; set; }

        public DateTime Time { get; set; }

        public int Managed { get; set; }

        public int Unmanaged { get; set; }

        public override string ToString()
        {
            return $"{Time:HH:mm:ss}\t{TestSuite}\t{TestCase}\tmanaged {Managed} MB\tprivate {Unmanaged} MB";
        }
    }

    /// <summary>
    /// An entry of the property changes list of the script window.
    /// </summary>
    public class PropertyChangesEntry
    {
    }
}
