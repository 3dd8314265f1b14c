/*
 * Writes each log entry's message to the console, without its severity.
 */
namespace DHI.Discharge.Engine
{
    using System;

    public class LogToConsole : ILog
    {
        public void Log(object sender, LogEventArgs e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
