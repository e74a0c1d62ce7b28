using System;
using System.Collections.Generic;
using Common.DTO;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// The maker's server: sign-in, licence modules, session upkeep, statistics and the support
    /// desk.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Signs the user in; on success RequestedValue holds the user with a fresh SessionId.
        /// </summary>
        ServerCallResult<UserDTO> LoginUser(string email, string password, string clientVersion);

        /// <summary>
        /// The modules the licence of the session's user enables.
        /// </summary>
        ServerCallResult<IEnumerable<Module>> GetUserModules(Guid sessionId);

        /// <summary>
        /// Keeps the session alive; RequestedValue is the session id to use from now on.
        /// </summary>
        ServerCallResult<Guid> AssureSessionId(Guid sessionId);

        void UploadClientAnonymousStatistics(Guid sessionId, ClientStatistics statistics);

        /// <summary>
        /// Returns null or empty when the message was sent, otherwise the reason it failed.
        /// </summary>
        string SendSupportMessage(SupportMessageDTO message);
    }
}
