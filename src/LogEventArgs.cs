/*
 * Carries the severity and message of one log entry to the log handlers, and SeverityString turns
 * the severity into its enum member name.
 */
namespace DHI.Discharge.Engine
{
    using System;
    
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(LogSevertiy severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        public LogSevertiy Severity { get; private set; }
        public string Message { get; private set; }

        public string SeverityString
        {
            get { return Severity.ToString("G"); }
        }
    }
}
