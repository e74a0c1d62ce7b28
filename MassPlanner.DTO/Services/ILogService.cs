using System;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Writes the program's log files (Logs/ under the application folder).
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Sets the name the log files start with, e.g. "ControlCenter".
        /// </summary>
        void Configure(string name);

        void LogException(Exception exception, string message = "");

        /// <summary>
        /// Records a message or error reported by the script running in a browser process.
        /// </summary>
        void LogJavascriptError(string text);
    }
}
