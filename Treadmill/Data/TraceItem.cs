/*
 * Splits one tracer record on '$' into time, method, text and severity, using empty text or 0 for
 * fields the record lacks.
 */
using System;

namespace Treadmill.Data
{
    /// <summary>
    /// One tracer record ($time$file;line$method$text$thread$severity$$).
    /// </summary>
    public class TraceItem
    {
        public TraceItem(string record)
        {
            // The leading '$' leaves fields[0] empty: "$12:00$a.cs;5$Run$hi$7$2$$" gives Time
            // 12:00, Method Run, Text hi and Severity 2.
            string[] fields = (record ?? string.Empty).Split('$');
            Time = fields.Length > 1 ? fields[1] : string.Empty;
            Method = fields.Length > 3 ? fields[3] : string.Empty;
            // With fewer than five fields, Text is the record as given.
            Text = fields.Length > 4 ? fields[4] : record;
            int severity;
            Severity = fields.Length > 6 && int.TryParse(fields[6], out severity) ? severity : 0;
        }

        public string Time { get; private set; }

        public string Method { get; private set; }

        public string Text { get; private set; }

        public int Severity { get; private set; }

        public override string ToString()
        {
            return $"{Time} {Method}: {Text}";
        }
    }
}
