/*
 * Appends time-stamped lines to one log file per day in a Log folder beside the application,
 * serializing writers with a lock and never throwing to the caller.
 */
using System;
using System.IO;

namespace PRIRONOR.Framework.LogManager
{
    /// <summary>
    /// 日志，每天一个文件，写在 ApplicationBase/Log 下
    /// </summary>
    public static class MTLogger
    {
        private static readonly Object _lock = new Object();

        public static void WriteLog(String message, LogLevel level)
        {
            Write(message, level);
        }

        public static void WriteLog(String message, Exception ex, LogLevel level)
        {
            // Appends the exception's ToString, which includes its type, message and stack trace.
            Write(message + " " + ex, level);
        }

        public static void WriteLog(String message, String detail, LogLevel level)
        {
            // Joins message and detail with no separator between them.
            Write(message + detail, level);
        }

        private static void Write(String text, LogLevel level)
        {
            try
            {
                // The lock serializes writers only inside this process.
                lock (_lock)
                {
                    // Read once, so the file name and line stamp agree even for a write made at
                    // midnight.
                    DateTime now = DateTime.Now;
                    String logDir = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Log");
                    // CreateDirectory does nothing if the folder already exists, so calling it on
                    // each write is harmless.
                    Directory.CreateDirectory(logDir);
                    File.AppendAllText(Path.Combine(logDir, now.ToString("yyyyMMdd") + ".log"),
                        now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
