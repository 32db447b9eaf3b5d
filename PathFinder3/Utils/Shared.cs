// The base classes shared with PathFinderSDK and Treadmill, under the names this program's files use.
namespace PathFinder3.Models
{
    public class ModelBase : PathFinderSDK.Models.ModelBase { }
}

namespace PathFinder3.Views
{
    public class ViewModelBase : PathFinderSDK.Models.ViewModelBase { }
}

namespace PathFinder3.Utils
{
    using System;

    public class Exceptions : PathFinderSDK.Utils.Exceptions { }

    public class DelegateCommand : PathFinderSDK.Utils.DelegateCommand
    {
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute) : base(execute, x => canExecute(x)) { }
    }
}
