using System;
using System.IO;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Appends timestamped entries to one file per day, Logs/&lt;name&gt;_yyyy-MM-dd.log under the
    /// application folder. The name is shared by the whole process, so CampaignServices.LogMessage
    /// and LogException write to the same file as this service.
    /// </summary>
    public class LogService : ILogService
    {
        private static readonly object sync = new object();
        private static string logName = "MassPlanner";

        public void Configure(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                logName = name;
            }
        }

        public void LogException(Exception exception, string message = "")
        {
            Write("ERROR", message, exception);
        }

        public void LogJavascriptError(string text)
        {
            Write("JS", text, null);
        }

        /// <summary>
        /// Full path of today's log file.
        /// </summary>
        public static string CurrentLogFile
        {
            get
            {
                return CampaignServices.GetFullLocalPath(Path.Combine("Logs",
                    logName + "_" + CampaignServices.LocalDateTime.ToString("yyyy-MM-dd") + ".log"));
            }
        }

        /// <summary>
        /// A log that cannot be written is dropped, so logging never breaks the caller.
        /// </summary>
        internal static void Write(string level, string message, Exception exception)
        {
            try
            {
                var text = CampaignServices.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message;
                if (exception != null)
                {
                    text += Environment.NewLine + exception;
                }
                lock (sync)
                {
                    var file = CurrentLogFile;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
