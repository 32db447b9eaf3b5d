using Treadmill.Models;

namespace Treadmill.Controller
{
    /// <summary>
    /// A controller: the script operations offered as commands.
    /// </summary>
    public interface IController
    {
    }

    internal abstract class ControllerBase : ModelBase
    {
    }
}
