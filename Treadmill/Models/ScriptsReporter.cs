/*
 * Writes test results as an XML report shaped like JUnit output: a testsuites root, one testsuite
 * per suite and one testcase per case, each holding Comment and failure elements. A case's
 * collected traces become one extra failure element. The document is saved to temp.log in the
 * working directory and then to a report directory taken from settings, under a name built from
 * the current time and the total failure count. Any exception makes the method return false.
 */
using Treadmill.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Ralvinex;
using Treadmill.Data;
using Ralvinex.Tracer;

namespace Treadmill.Models
{
  class ScriptsReporter
  {
    private const string REPORT_DIRECTORY = @"C:\Ralvinex\Opossum\Treadmill\Reports";
    /// <summary>
    /// Round-trip style timestamp with the UTC offset, such as a "+02:00" suffix.
    /// </summary>
    private static string ISO_FORMAT_WITH_TZ = "yyyy-MM-dd'T'HH:mm:sszzz";
    //
    //=========================================================
    //
    //
    public ScriptsReporter()
    {
    }
    //
    //=========================================================
    //
    //
    public bool WriteReport(List<TestSuiteData> testSuites)
    {
      try
      {
        // A null list throws here and, like any other error in the method, is traced and turned
        // into a false result.
        Exceptions.ThrowOnNull(testSuites, "no testsuites");
        XDocument doc = new XDocument();
        XElement root = new XElement("testsuites");
        doc.Add(root);
        int totalErrors = 0;
        //
        //
        foreach (var testSuite in testSuites)
        {
          XElement suiteElt = new XElement("testsuite");
          root.Add(suiteElt);
          suiteElt.SetAttribute("name", testSuite.Name);
          suiteElt.SetAttributeInt("failures", testSuite.GetFailures());
          suiteElt.SetAttribute("time", testSuite.ElapsedSeconds);
          suiteElt.SetAttributeInt("accumulatedErrors", testSuite.TotalErrorCount);
          suiteElt.SetAttributeInt("tests", testSuite.TestCases.Count);
          suiteElt.SetAttribute("timestamp", testSuite.StartTime.ToString(ISO_FORMAT_WITH_TZ));

          // Counts the failure elements written for this suite; it replaces the "failures"
          // attribute once all cases are done.
          int caserrorCount = 0;
          //
          foreach (var testCase in testSuite.TestCases)
          {
            XElement testCaseElt = new XElement("testcase");
            testCaseElt.SetAttribute("name", testCase.Name);
            testCaseElt.SetAttribute("type", "untyped");
            testCaseElt.SetAttributeInt("failures", testCase.Failures.Count);
            testCaseElt.SetAttribute("time", testCase.SecondsText);
            testCaseElt.SetAttributeInt("accumulatedErrors", testCase.TotalErrorCount);
            suiteElt.Add(testCaseElt);

            // Comment elements go first so they sit ahead of the failure elements inside
            // each testcase.
            foreach (var comment in testCase.Comments)
            {
              var commentElt = new XElement("Comment");
              commentElt.SetAttribute("Comment", comment);
              testCaseElt.Add(commentElt);
            }

            foreach (var failure in testCase.Failures)
            {
              XElement failureElt = new XElement("failure");
              failureElt.SetAttribute("message", failure.Description);
              failureElt.SetAttribute("type", "untyped");
              failureElt.SetAttribute("classname", "unclassified");
              failureElt.SetAttribute("scriptFile", failure.ScriptFile);
              failureElt.SetAttribute("lineNumber", failure.LineNumber.ToString());
              testCaseElt.Add(failureElt);

              totalErrors++;
              caserrorCount++;
            }

            // When traces exist, all their lines go into one failure element's text, led by an
            // empty line; it counts as one failure in both totals, however many lines there are.
            if (testCase.Traces.Count > 0)
            {
              XElement failureElt = new XElement("failure");
              failureElt.SetAttribute("message", "TestCase error traces");
              failureElt.SetAttribute("scriptFile", testCase.ScriptFile);
              failureElt.SetAttribute("lineNumber", testCase.TracedExecutionLine.ToString());
              testCaseElt.Add(failureElt);

              //
              //  Record all line of trace into a single failure message
              //
              System.Text.StringBuilder sb = new System.Text.StringBuilder();
              sb.AppendLine();
              foreach (var trace in testCase.Traces) sb.AppendLine(trace);                
              failureElt.Value = sb.ToString();
              totalErrors++;
              caserrorCount++;
            }
          }

          // This count includes trace failures, so a suite with 2 recorded failures and one case
          // with traces reports 3, while each testcase attribute counts recorded failures only.
          suiteElt.SetAttributeInt("failures", caserrorCount);
          // totalErrors is declared before the suite loop, so this value is the running count over
          // this suite and all earlier ones, replacing the TotalErrorCount written above.
          suiteElt.SetAttributeInt("accumulatedErrors", totalErrors);
        }


        //
        //  Write output
        //
        string fileName = "temp.log";
        // temp.log is a relative path, so this copy lands in the process's current directory and
        // is overwritten on each report.
        doc.Save(fileName);
        //
        //  Ensure path
        //
        string directoryName = SettingsModel.Inst.GetString("ScriptLogsDirectory", REPORT_DIRECTORY);
        // The directory comes from the ScriptLogsDirectory setting, falling back to
        // REPORT_DIRECTORY, and EnsurePath is called on it before the save.
        Utilities.Utils.EnsurePath(directoryName);
        //
        //  Construct filename based on errorcount
        //
        DateTime now = DateTime.Now;
        // Parts are not zero-padded, so 9:05 gives ..._9_5_<errors>.xml; two reports in the same
        // minute with the same error total get the same name, and the later save replaces the
        // earlier one.
        fileName = string.Format("Log_{0}_{1}_{2}_{3}_{4}_{5}.xml",
          now.Year,
          now.Month,
          now.Day,
          now.Hour,
          now.Minute,
          totalErrors
          );
        fileName = Path.Combine(directoryName, fileName);

        //
        //  write
        //
        doc.Save(fileName);
        //
        //
        return true;

      }
      catch (Exception ex)
      {
        return TraceX.ReturnFalse("Failed to WriteReport: " + ex.Message);
      }
    }
  }
}
