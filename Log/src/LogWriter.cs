/*
 * Writes each log message, prefixed with the current local time, to a per-day file and/or the
 * console, as chosen by two flags passed to the constructor. The log directory defaults to the
 * application's base directory plus its relative search path; setfileLocation replaces it for
 * later writes.
 */
using System;
using System.IO;

namespace Log
{
    public class LogWriter
    {
        private String fileLocation;
        private Boolean logToConsole = true;
        private Boolean writeToLogfile = true;

        public LogWriter(Boolean logToConsole, Boolean writeToLogfile)
        {
            this.writeToLogfile = writeToLogfile;
            this.logToConsole = logToConsole;
            // When RelativeSearchPath is null, string concatenation treats it as empty, leaving
            // just the base directory.
            fileLocation = AppDomain.CurrentDomain.BaseDirectory
                + AppDomain.CurrentDomain.RelativeSearchPath;
        }

        public void setfileLocation(String file)
        {
            this.fileLocation = file;
        }

        public async void WriteLine(String log)
        {
            //replace '/' in date string with '-' to make valid file names
            String file = "logfile." + DateTime.Now.ToShortDateString().Replace("/", "-") + ".log";
            // The file name changes with the date, so entries split into one file per day.
            String path = System.IO.Path.Combine(fileLocation, file);

            try
            {
                if (writeToLogfile)
                {
                    // Append mode creates the file if it is absent and otherwise adds to its end.
                    StreamWriter sw = new StreamWriter(path, true);
                    sw.WriteLine(DateTime.Now.ToString() + " - " + log);
                    sw.Close();
                }
                if (logToConsole)
                {
                    Console.WriteLine(DateTime.Now.ToString() + " - " + log);
                }
            }
            catch (Exception e)
            {
                // Errors are only reported to the console and never reach the caller; a file error
                // also skips that message's console line.
                Console.WriteLine("LogWriter Failed! - " + e.Message);
            }
        }
    }
}
