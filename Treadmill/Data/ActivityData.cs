/*
 * Holds one activity's identity, description, timing and outcome, with a duration derived from its
 * start and end times.
 */
using System;
using Treadmill.ViewModels;

namespace Treadmill.Data
{
  class ActivityData : ViewModelBase
  {

    public Guid ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string Results { get; set; }
    public bool OK { get; set; }
    public object Tag { get; set; }

    public double ElapsedSeconds
    {
      get
      {
        // An unset DateTime has zero ticks, so until both times are assigned the duration reads 0
        // rather than a meaningless span.
        if (StartTime.Ticks == 0 || EndTime.Ticks == 0)
        {
          return 0;
        }
        return EndTime.Subtract(StartTime).TotalSeconds;
      }
    }

    //
    //
    //
    public ActivityData()
    {
    }

  }
}
