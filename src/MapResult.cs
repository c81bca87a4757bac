/*
 * Carries a numeric code, a severity and a message as the outcome of an operation. Results of
 * successive steps can be added together, so one failure anywhere keeps the sum failed.
 */
using System;

namespace Welririx.GIS
{
    public class MapResult
    {
        public int Code { get; set; }
        public MapResultSeverity Severity { get; set; }
        public String Message { get; set; }

        public bool IsSuccess
        {
            // Only Fail counts as failure.
            get { return this.Severity != MapResultSeverity.Fail; }
        }

        public MapResult() : this(0, MapResultSeverity.Success, "")
        {
        }

        public MapResult(int code, MapResultSeverity severity, string message)
        {
            this.Code = code;
            this.Severity = severity;
            this.Message = message;
        }

        // The worse severity wins, a non-zero code on the right is kept and the messages are joined.
        public static MapResult operator +(MapResult p_oLeft, MapResult p_oRight)
        {
            // Trim drops the leading newline when the left message is empty, so an empty success
            // plus an error gives just the error text.
            return new MapResult((p_oRight.Code != 0) ? p_oRight.Code : p_oLeft.Code,
                (p_oRight.Severity > p_oLeft.Severity) ? p_oRight.Severity : p_oLeft.Severity,
                String.Join(Environment.NewLine, p_oLeft.Message, p_oRight.Message).Trim());
        }
    }
}
