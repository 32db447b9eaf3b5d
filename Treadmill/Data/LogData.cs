/*
 * Represents one log entry with severity, action, timestamp, details and script context. The
 * detail constructors stamp the current local time and measure Elapsed from
 * ScriptsModel.Inst.ScriptStartTime, so Elapsed is relative to whatever start time that model
 * holds when the entry is created. The parameterless constructor leaves every field at its
 * default, which makes Action Set and Severity Info.
 */
using System;
using Treadmill.Models;

namespace Treadmill.Data
{
  //
  //
  //
  public class LogData
  {

    public enum Severities
    {
      Info,
      Warning,
      Error,
      Success
    }

    public enum Actions
    {
      Set,
      Get,
      Invoke
    }



    public Actions Action { get; set; }
    public Severities Severity { get; set; }
    public DateTime Time { get; set; }
    public string Details { get; set; }
    public int TotalErrors { get; set; }
    public string LastError { get; set; }
    public TimeSpan Elapsed { get; set; }
    public string Script { get; set; }
    public string TestCase { get; set; }
    //
    //
    public LogData()
    {
    }
    //
    //
    //
    public LogData(Severities severity, string details)
    {
      Severity = severity;
      Time = DateTime.Now;
      Details = details;
      Elapsed = Time.Subtract(ScriptsModel.Inst.ScriptStartTime);
    }
    //
    //
    //
    public LogData(string details)
    {
      Severity = Severities.Info;
      Time = DateTime.Now;
      Details = details;
      Elapsed = Time.Subtract(ScriptsModel.Inst.ScriptStartTime);
    }
  }
}
