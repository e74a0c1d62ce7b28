// Stand-in for the maker's update server: no version is published, and script version and script
// file are refused (not authenticated).
using Common.DTO;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Update calls. GetLatestVersion answers null (nothing published), so start-up goes on and
    /// there is never anything to install.
    /// </summary>
    public class UpdaterService : IUpdaterService
    {
        public bool IsNewMassPlanner { get; set; }

        public string GetLatestVersion()
        {
            return null;
        }

        /// <summary>
        /// No version is published, so there is nothing to download or install.
        /// </summary>
        public void UpdateToLatestVersion()
        {
            CampaignServices.LogMessage("UpdateToLatestVersion: no published version to install");
        }

        public ServerCallResult<string> GetLatestJavascriptVersion(System.Guid sessionId)
        {
            return new ServerCallResult<string> { IsAuthenticated = false };
        }

        public ServerCallResult<string> GetLatestFacebookPlannerJavascriptFile()
        {
            return new ServerCallResult<string> { IsAuthenticated = false };
        }
    }
}
