using System;
using Common.DTO;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// The maker's update server: the latest program version and the browser script file.
    /// </summary>
    public interface IUpdaterService
    {
        /// <summary>
        /// Set by the main program at start-up, so update requests are made for this program.
        /// </summary>
        bool IsNewMassPlanner { get; set; }

        /// <summary>
        /// The latest published program version as text (e.g. "2.3.1.0"), or null when there is
        /// none.
        /// </summary>
        string GetLatestVersion();

        /// <summary>
        /// Downloads and starts the installer of the latest version; the caller quits afterwards.
        /// </summary>
        void UpdateToLatestVersion();

        /// <summary>
        /// The version of the latest browser script file, as text.
        /// </summary>
        ServerCallResult<string> GetLatestJavascriptVersion(Guid sessionId);

        /// <summary>
        /// The content of the latest browser script file.
        /// </summary>
        ServerCallResult<string> GetLatestFacebookPlannerJavascriptFile();
    }
}
