namespace PathFinder3.Data
{
    using PathFinder3.Models;

    /// <summary>
    /// One configuration file of the INI tab: its name and text, whether the search found the text
    /// in it and whether it was edited since it was loaded or saved.
    /// </summary>
    public class FileEntry : ModelBase
    {
        private string content = string.Empty;
        private bool found;
        private bool modified;

        public string Name { get; set; }

        public string Content
        {
            get { return content; }
            set { content = value ?? string.Empty; NotifyPropertyChanged("Content"); }
        }

        public bool Found
        {
            get { return found; }
            set { found = value; NotifyPropertyChanged("Found"); }
        }

        public bool Modified
        {
            get { return modified; }
            set { modified = value; NotifyPropertyChanged("Modified"); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
