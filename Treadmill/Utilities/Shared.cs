// The base classes shared with PathFinderSDK and PathFinder3, under the names Treadmill's files use.
namespace Treadmill.Models
{
    public class ModelBase : PathFinderSDK.Models.ModelBase { }
}

namespace Treadmill.ViewModels
{
    using System;

    public class ViewModelBase : PathFinderSDK.Models.ViewModelBase { }

    public class DelegateCommand : PathFinderSDK.Utils.DelegateCommand
    {
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute) { }
    }
}

namespace Treadmill.Utilities
{
    public class Exceptions : PathFinderSDK.Utils.Exceptions { }
}
