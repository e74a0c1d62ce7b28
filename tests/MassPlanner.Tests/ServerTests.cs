using System;
using System.Collections.Generic;
using Common.DTO;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Log-in against the maker's server (licence): a refused or unreachable server leaves the program logged out.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void Login_LicenceServerRefuses_InvalidAccountAndNoProcessing()
        {
            var client = Resolve<UserService>();
            var storage = IOCProvider.Instance.Get<ModelStorageService>();

            var result = client.Login("user@example.com", "secret");

            Assert.Equal(-1, result);
            Assert.False(storage.Runtime.IsLoggedIn);
            Assert.False(storage.Runtime.CanDoProcessing);
        }

        [Fact]
        public void Login_ServerUnreachable_AnswersCannotContactWithoutThrowing()
        {
            var client = Resolve<UnreachableServer>();

            var result = client.Login("user@example.com", "secret");

            Assert.Equal(0, result);
        }

        /// <summary>
        /// The services ClientServerService is built from, registered as Program.ConfigDI does, with TServer as IUserService.
        /// </summary>
        static ClientServerService Resolve<TServer>() where TServer : IUserService
        {
            IOCProvider.Instance.Register(x =>
            {
                x.ForSingletonOf<ILogService>().Use<LogService>();
                x.ForSingletonOf<ModelStorageService>().Use<ModelStorageService>();
                x.ForSingletonOf<IUserService>().Use<TServer>();
                x.ForSingletonOf<IUpdaterService>().Use<UpdaterService>();
                x.ForSingletonOf<ClientServerService>().Use<ClientServerService>();
            });
            return IOCProvider.Instance.Get<ClientServerService>();
        }

        /// <summary>
        /// A server that cannot be reached: every call fails as a lost connection does.
        /// </summary>
        class UnreachableServer : IUserService
        {
            public ServerCallResult<UserDTO> LoginUser(string email, string password, string clientVersion) { throw new TimeoutException(); }
            public ServerCallResult<IEnumerable<Module>> GetUserModules(Guid sessionId) { throw new TimeoutException(); }
            public ServerCallResult<Guid> AssureSessionId(Guid sessionId) { throw new TimeoutException(); }
            public void UploadClientAnonymousStatistics(Guid sessionId, ClientStatistics statistics) { throw new TimeoutException(); }
            public string SendSupportMessage(SupportMessageDTO message) { throw new TimeoutException(); }
        }
    }
}
