// Stand-in for the maker's server (sign-in, licence, modules, session, support desk, statistics).
// As a licence server stand-in it always refuses: nothing it answers unlocks anything.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Common.DTO;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Sign-in and account calls. Login, modules and session are answered not authenticated; a
    /// support message is kept in the local SupportMessages folder; statistics are dropped.
    /// </summary>
    public class UserService : IUserService
    {
        public ServerCallResult<UserDTO> LoginUser(string email, string password, string version)
        {
            return new ServerCallResult<UserDTO> { IsAuthenticated = false };
        }

        public ServerCallResult<IEnumerable<Module>> GetUserModules(Guid sessionId)
        {
            return new ServerCallResult<IEnumerable<Module>> { IsAuthenticated = false };
        }

        public ServerCallResult<Guid> AssureSessionId(Guid sessionId)
        {
            return new ServerCallResult<Guid> { IsAuthenticated = false };
        }

        public void UploadClientAnonymousStatistics(Guid sessionId, ClientStatistics statistics)
        {
        }

        /// <summary>
        /// Writes the message to SupportMessages/&lt;time&gt;/ under the application folder:
        /// message.txt and the attached log archives. Answers null when written, else the reason.
        /// </summary>
        public string SendSupportMessage(SupportMessageDTO message)
        {
            try
            {
                var folder = CampaignServices.GetFullLocalPath("SupportMessages/" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture));
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "message.txt"), "Email: " + message.Email + Environment.NewLine + Environment.NewLine + message.Message, Encoding.UTF8);
                if (message.Logs != null)
                    File.WriteAllBytes(Path.Combine(folder, "logs.zip"), Convert.FromBase64String(message.Logs));
                if (message.ErrorImageLogs != null)
                    File.WriteAllBytes(Path.Combine(folder, "errorImages.zip"), Convert.FromBase64String(message.ErrorImageLogs));
                return null;
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "SendSupportMessage");
                return ex.Message;
            }
        }
    }
}
