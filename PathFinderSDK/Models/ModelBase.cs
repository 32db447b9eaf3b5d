namespace PathFinderSDK.Models
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the data and model classes: raises PropertyChanged for the name it is given.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
