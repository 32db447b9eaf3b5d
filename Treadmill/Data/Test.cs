/*
 * Holds test results as a tree: a suite lists its test cases, and each case lists its failures,
 * traces and comments. Cases record failures through AddFailure, which takes the file and line
 * from ScriptsModel.Inst at the moment of the call. Suites derive their elapsed time and failure
 * total from this data, and the report writer reads all of it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ralvinex.Tracer;
using Treadmill.Models;
using Treadmill.Utilities;

namespace Treadmill.Data
{
  public class TestSuiteData
  {
    public List<TestCaseData> TestCases { get; set; }
    public string Name { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int TotalErrorCount { get; set; }

    /// <summary>
    /// Formatted with two decimals and at least two integer digits using the invariant culture, so
    /// a 3.456 s span gives "03.46".
    /// </summary>
    public string ElapsedSeconds => EndTime.Subtract(StartTime).TotalSeconds.ToString("00.00", CultureInfo.InvariantCulture);

    public int Tests => TestCases.Count;
	public TestSuiteData()
    {
      TestCases = new List<TestCaseData>();
    }
    /// <summary>
    /// Sums failure entries over all cases; a null case or failure list throws, which is traced and
    /// reported as 0.
    /// </summary>
    public int GetFailures()
    {
      try
      {
        int total = 0;
        foreach (var testCase in TestCases)
        {
          total += testCase.Failures.Count;
        }
        return total;
      }
      catch (Exception ex)
      {
        TraceX.TraceError("failed to get failures: " + ex.Message);
        return 0;
      }
    }
  }

  public class TestCaseData
  {
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string ScriptFile { get; set; }
    public string Name { get; set; }
    public int TotalErrorCount { get; set; }
    public List<string> Traces { get; set; }  // On error , the last trace
    public List<string> Comments { get; set; }
    public int TracedExecutionLine { get; set; }

    /// <summary>
    /// Truncated to int, so fractions of a millisecond are dropped; SecondsText then shows 1234 ms
    /// as "01.234".
    /// </summary>
    public int Milliseconds => (int)EndTime.Subtract(StartTime).TotalMilliseconds;


    public string SecondsText => (Milliseconds / 1000.0).ToString("00.000", CultureInfo.InvariantCulture);


    public string Status { get; set; }
    //--
    public List<FailureData> Failures { get; set; }

    //--
    public TestCaseData()
    {
      Failures = new List<FailureData>();
      Traces = new List<string>();
      Comments = new List<string>();
    }
    //
    //=========================================================
    //
    //
    public bool AddFailure(string failureText)
    {
      try
      {
        Exceptions.ThrowOnNull(Failures, "no failures array");
        Failures.Add(new FailureData(failureText,
          ScriptsModel.Inst.ExecutingScriptFile, ScriptsModel.Inst.ExecutionLine));
        return true;
      }
      catch (Exception ex)
      {
        return TraceX.ReturnFalse("Failed to AddFailure: " + ex.Message);
      }
    }
  }
  public class FailureData
  {
    public string Description { get; set; }
    public string ScriptFile { get; set; }  // Script containing that assert
    public int LineNumber { get; set; }
    //--
    public FailureData(string description, string scriptFile, int lineNumber)
    {
      Description = description;
      ScriptFile = scriptFile;
      LineNumber = lineNumber;
    }
  }


}
