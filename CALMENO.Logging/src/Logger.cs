using System;
using System.IO;
using System.Text;

namespace CALMENO.Logging
{
    /// <summary>
    /// Writes the app's log lines to one file in the folder given to the constructor. The app
    /// logs from many thread-pool threads at once, so every write takes the same lock, and the
    /// file is opened for appending with shared access so that several processes can use one
    /// folder.
    /// </summary>
    public class Logger
    {
        const string LogFileName = "calmeno.log";

        static readonly object _writeLock = new object();

        string LogFile { get; set; }

        public Logger(string logDirectory)
        {
            LogFile = Path.Combine(logDirectory, LogFileName);
        }

        /// <summary>
        /// Creates the log folder when it does not exist yet.
        /// </summary>
        public void InitLogging()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            }
            catch (Exception)
            {
            }
        }

        public void LogInfo(string message = null, string detail = null)
        {
            Write("INFO", message, detail);
        }

        public void LogError(string message, string detail = null)
        {
            Write("ERROR", message, detail);
        }

        public void LogWarning(string message)
        {
            Write("WARNING", message, null);
        }

        void Write(string level, string message, string detail)
        {
            var line = new StringBuilder(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ').Append(level).Append(' ').Append(message);
            if (!string.IsNullOrEmpty(detail))
                line.Append(" | ").Append(detail);
            line.AppendLine();
            var bytes = Encoding.UTF8.GetBytes(line.ToString());
            lock (_writeLock)
            {
                try
                {
                    using (var stream = new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception)
                {
                    // A log line that cannot be written is dropped; logging never breaks a caller.
                }
            }
        }
    }

    /// <summary>
    /// Named by <c>using static CALMENO.Logging.Log</c>; it has no members.
    /// </summary>
    public static class Log
    {
    }
}
