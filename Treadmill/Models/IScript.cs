/*
 * Contract for a runnable script that reports success and carries an object Argument.
 */
using Treadmill.Data;

namespace Treadmill.Models
{
  public interface IScript
  {
    bool RunScript();
    object Argument { set; get; }
  }
}
