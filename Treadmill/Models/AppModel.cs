using System.Reflection;

namespace Treadmill.Models
{
    /// <summary>
    /// The host program's side: Client is the host's object whose ICommand properties become the
    /// script commands and whose other properties the scripts set and get.
    /// </summary>
    public class AppModel : ModelBase
    {
        public static AppModel Inst = new AppModel();

        private object client;

        public object Client
        {
            get { return client; }
            set { client = value; NotifyPropertyChanged("Client"); }
        }

        /// <summary>
        /// The public properties of the client; none while no client is set.
        /// </summary>
        public PropertyInfo[] ClientProps
        {
            get { return client == null ? new PropertyInfo[0] : client.GetType().GetProperties(); }
        }

        /// <summary>
        /// True while a script runs: the host should not stop it with message boxes.
        /// </summary>
        public bool SuppressMessages { get; set; }
    }
}
