/*
 * Newtonsoft.Json trace writer that appends every trace message to a file. The message goes first,
 * then the exception text when one is given. LevelFilter is Verbose, so Json.NET passes messages
 * of every level.
 */
using System;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json.Serialization;
using File = System.IO.File;

namespace QuasaRia.Core.Serialization
{
    public class LogTraceWriter : ITraceWriter
    {
        private readonly string logFilePath;
        private readonly TraceLevel currentLevel;

        public TraceLevel LevelFilter => currentLevel;

        public LogTraceWriter(string logFilePath)
        {
            this.logFilePath = logFilePath;
            this.currentLevel = TraceLevel.Verbose;
        }

        public void Trace(TraceLevel level, string message, Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(message);
            if (ex != null)
            {
                builder.AppendLine(ex.ToString());
            }
            // Opens, appends to and closes the file on each call; the level argument is not
            // written.
            File.AppendAllText(this.logFilePath, builder.ToString());
        }
    }
}
