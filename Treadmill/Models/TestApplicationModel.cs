/*
 * Exposes one shared instance through Inst; the class holds no state.
 */
namespace Treadmill.Models
{
  class TestApplicationModel
  {
    public static TestApplicationModel Inst = new TestApplicationModel();
    //
    //
    //
    public TestApplicationModel()
    {
    }
  }
}
