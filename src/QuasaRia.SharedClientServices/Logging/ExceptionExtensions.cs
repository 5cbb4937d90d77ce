using System;
using System.IO;
using System.Text;
using QuasaRia.Core.Logging;
using Serilog;

namespace QuasaRia.SharedClientServices.Logging
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Sends a startup failure to Serilog, trace output, the console and a file. Each is
        /// wrapped on its own, so one failing does not stop the rest.
        /// </summary>
        public static void WriteStartupExceptionOut(this Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            // Do not rethrow exceptions; since we are on startup and it is not critical... but
            // wrap the contents of each method in a try/catch as well for safety
            
            // try to do all
            try
            {
                // Serilog may not be configured yet this early, which is why the other outputs
                // follow.
                Log.Error(exception, "An error occurred during Startup.");
            }
            catch
            {
                // eat the exception
            }
            
            try
            {
                System.Diagnostics.Trace.TraceError("An error occurred during Startup.");
                System.Diagnostics.Trace.TraceError(exception.ToString());
            }
            catch
            {
                // eat the exception
            }

            try
            {
                Console.Error.WriteLine("An error occurred during Startup.");
                Console.Error.WriteLine(exception.ToString());
            }
            catch
            {
                // eat the exception
            }

            // write directly to file, going even around the log library
            try
            {
                // get the log folder
                var path = FolderHelper.GetDefaultLogFileFolderForApp();

                // See if the dir exists
                if (!Directory.Exists(path))
                {
                    // If not, try to create
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch
                    {
                        // fallback to root
                        path = ".";
                    }
                }

                // TickCount gives each file a different name within a session, though it can
                // repeat after a restart.
                string fileName = string.Format("StartupError_{0}.txt", Environment.TickCount);
                string fullPath = Path.Combine(path, fileName);

                // add some content
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Startup Exception written to log at: " + DateTime.Now.ToString("F"));
                // Passing null to TrimEnd trims trailing whitespace, including the final newline
                // of the stack trace.
                sb.AppendLine(exception.ToString().TrimEnd(null));

                // write it out
                File.WriteAllText(fullPath, sb.ToString());
            }
            catch
            {
                // eat the exception
            }
        }
    }
}
