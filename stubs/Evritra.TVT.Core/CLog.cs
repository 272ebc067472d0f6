// Stand-in for the maker's core library (Evritra.TVT.Core), which cannot be had.
// CLog appends one line per call (time, level, category, message, exception) to the log file
// %LOCALAPPDATA%\Evritra\Logs\MessageCenterPlus.log (~/.local/share/Evritra/Logs here).
using System;
using System.Diagnostics;
using System.IO;

namespace Evritra.TVT.Core.Logging
{
    /// <summary>
    /// Severity of a log line; the numbers are those a TOC's Log Level attribute carries.
    /// </summary>
    public enum LogLevel
    {
        Critical = 1,
        Error = 2,
        Warning = 4,
        Information = 8
    }

    public static class CLog
    {
        private static readonly object m_lock = new object();

        private static string LogFilePath
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra"),
                                    Path.Combine("Logs", "MessageCenterPlus.log"));
            }
        }

        public static void writeException(string message, string category, Exception e, long id = 0, object data = null, StackTrace stackTrace = null)
        {
            write(LogLevel.Error, message, category, id, e, stackTrace);
        }

        public static void writeError(string message, string category = null, long id = 0, object data = null, StackTrace stackTrace = null)
        {
            write(LogLevel.Error, message, category, id, null, stackTrace);
        }

        public static void writeWarning(string message, string category)
        {
            write(LogLevel.Warning, message, category, 0, null, null);
        }

        public static void writeInformation(string message, string category)
        {
            write(LogLevel.Information, message, category, 0, null, null);
        }

        public static void writeCritical(string message, string category)
        {
            write(LogLevel.Critical, message, category, 0, null, null);
        }

        private static void write(LogLevel level, string message, string category, long id, Exception e, StackTrace stackTrace)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + level + "\t" + id + "\t" +
                              category + "\t" + message;
                if (e != null)
                {
                    line += "\t" + e.GetType().FullName + ": " + e.Message;
                }
                if (stackTrace != null)
                {
                    line += "\t" + stackTrace.ToString().Replace(Environment.NewLine, " | ");
                }

                lock (m_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    System.IO.File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Logging must never break the caller.
            }
        }
    }
}
