/*
 * Keeps every logged message in memory, each after the local time it was logged, and rewrites the
 * whole file with all of them on each call.
 */
namespace DHI.Discharge.Engine
{
    using System;
    using System.IO;
    using System.Text;

    public class LogToFile : ILog
    {
        public LogToFile(string fileName)
        {
            FileName = fileName;
            builder = new StringBuilder();            
        }

        public string FileName { get; private set; }
        public StringBuilder builder { get; private set; }

        #region ILog Members

        public void Log(object sender, LogEventArgs e)
        {
            builder.AppendLine(DateTime.Now.ToString());
            builder.AppendLine(e.Message);
            // StreamWriter with a path overwrites the file, so the file always holds the full
            // history kept in builder.
            using (StreamWriter writer = new StreamWriter(FileName))
            {
                writer.Write(builder.ToString());
            }
        }

        #endregion
    }
}
