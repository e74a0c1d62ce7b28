/*
 * Keeps the app's session with the remote user service alive and pulls updates from it.
 * InitServerCommunication runs once and starts four endless background loops: the script file
 * every hour, user modules every 28 minutes, an app version check every 90 minutes, and session
 * renewal every 30 minutes after a five-minute initial wait. Login and the renewal loop hold sync
 * while calling the server and replacing CurrentSessionId, so later calls carry the newest
 * session. Every loop feeds a shared consecutive-error counter that marks the app disconnected at
 * five errors, any success resets it, and an unauthenticated result forces logoff.
 */
using System;
using System.Linq;
using Common.DTO;
using GalaSoft.MvvmLight.Messaging;
using MassPlanner.DTO;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using System.Windows;
using MassPlanner.DTO.Communication;
using System.Threading;
using Clipboard = System.Windows.Clipboard;
using MassPlanner.Properties;
using System.IO;
using MassPlanner.Service;

namespace MassPlanner.Service
{
    public class ClientServerService
    {
        /// <summary>
        /// Count of consecutive failures, across all loops, at which the runtime is marked
        /// disconnected.
        /// </summary>
        const int MaxNumberErrors = 5;
        /// <summary>
        /// Serialises the server calls that read or replace CurrentSessionId: login, module fetch,
        /// session renewal and the periodic script download.
        /// </summary>
        object sync = new object();

        private readonly IUpdaterService updaterService;
        private bool initialised;
        public IUserService ServerService { get; set; }

        public ModelStorageService Storage { get; set; }

        public ILogService LogService { get; set; }

        public Guid CurrentSessionId { get; set; }

        public void SendStatistics(ClientStatistics globalStatistics)
        {
            // Sends with the current session id under no lock and with no error handling, so
            // exceptions reach the caller.
            ServerService.UploadClientAnonymousStatistics(CurrentSessionId, globalStatistics);
        }
        /// <summary>
        /// Shared by all background loops; any successful pass resets it to zero.
        /// </summary>
        int NumberOfConsecutiveServerErrors = 0;

        public ClientServerService(IUserService serverService, ModelStorageService storage, IUpdaterService updaterService, ILogService logService)
        {
            this.updaterService = updaterService;
            ServerService = serverService;
            Storage = storage;
            LogService = logService;
        }

        public void InitServerCommunication()
        {
            // Later calls return here, so the loops are started only once.
            if (initialised) return;
            initialised = true;

            // This fresh id is used until Login or the renewal loop replaces it with one returned
            // by the server.
            CurrentSessionId = Guid.NewGuid();
            InitUniqueFileDownload();
            InitUpdateModules();
            InitUpdateApp();
            InitAssureSessionId();
        }

        /// <summary>
        /// Returns 1 on success, -1 when the server rejects the credentials, and 0 when any
        /// exception occurs.
        /// </summary>
        public int Login(string email, string password)
        {
            try
            {
                ServerCallResult<UserDTO> result = null;
                lock (sync)
                {
                    // Login and the session update happen under one lock, so the renewal loop
                    // cannot replace the id between them.
                    result = ServerService.LoginUser(email, password, AssemblyExtensions.GetEntryAssemblyVersion().ToString());
                    if (result.IsAuthenticated)
                    {
                        UpdateSessionId(result.RequestedValue.SessionId);
                    }
                }
                if (!result.IsAuthenticated)
                {
                    return -1;
                }
                // These run outside the lock and use the session id just stored.
                DownloadUniqueFile();
                UpdateModules();
                UpdateUserProfile(result.RequestedValue);

                return 1;
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "Login");
                return 0;
            }
        }

        private void UpdateUserProfile(UserDTO userDto)
        {
            try
            {
                // The profile is updated through the UI thread, and a failure while scheduling it
                // is logged rather than failing the login.
                CampaignServices.CheckBeginInvokeOnUI(() => Storage.UpdateUserProfile(userDto));
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "UpdateUserProfile");
            }
        }

        private void UpdateModules()
        {
            ServerCallResult<System.Collections.Generic.IEnumerable<Common.DTO.Module>> result = null;
            lock (sync)
            {
                result = ServerService.GetUserModules(CurrentSessionId);
            }
            // An unauthenticated result forces logoff and leaves the modules unchanged.
            if (ProcessServerCommunicationResult(result))
            {
                var modules = result.RequestedValue;
                CampaignServices.CheckBeginInvokeOnUI(() => Storage.Profile.RuntimeStatus.UpdateModules(modules));
            }
        }

        private void InitAssureSessionId()
        {
            CampaignServices.ExecuteAsync(() =>
            {
                // The first renewal waits five minutes (300000 ms).
                Thread.Sleep(300000);
                while (true)
                {
                    try
                    {
                        // Renewal only runs while logged in, but the wait below applies either
                        // way.
                        if (Storage.Runtime.IsLoggedIn)
                        {
                            ServerCallResult<Guid> result = null;
                            lock (sync)
                            {
                                result = ServerService.AssureSessionId(CurrentSessionId);
                                if (ProcessServerCommunicationResult(result))
                                {
                                    UpdateSessionId(result.RequestedValue);
                                    ResetErrorCounter();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessServerCommunicationError(ex);
                    }
                    // After any failure the next attempt comes in 4 minutes instead of 30, i.e. 4
                    // * 1000 * 60 = 240000 ms.
                    var sleepMinutes = 30;
                    if (NumberOfConsecutiveServerErrors > 0)
                    {
                        sleepMinutes = 4;
                    }
                    Thread.Sleep(sleepMinutes * 1000 * 60);
                }
            });
        }

        private void UpdateSessionId(Guid sessionId)
        {
            CurrentSessionId = sessionId;
        }

        private void InitUpdateModules()
        {
            CampaignServices.ExecuteAsyncLong(() =>
                {
                    while (true)
                    {
                        try
                        {
                            // A skipped pass leaves the error counter untouched.
                            if (Storage.Runtime.ShouldCommunicateWithTheServer())
                            {
                                UpdateModules();
                                ResetErrorCounter();
                            }
                        }
                        catch (Exception ex)
                        {
                            ProcessServerCommunicationError(ex);
                        }
                        // Waits 28 minutes between passes.
                        Thread.Sleep(28 * 1000 * 60);
                    }
                });
        }

        private void InitUpdateApp()
        {
            CampaignServices.ExecuteAsyncLong(() =>
            {
                while (true)
                {
                    try
                    {
                        if (Storage.Runtime.ShouldCommunicateWithTheServer())
                        {
                            UpdateApp();
                            ResetErrorCounter();
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessServerCommunicationError(ex);
                    }
                    // Waits 90 minutes between version checks.
                    Thread.Sleep(90 * 1000 * 60);
                }
            });
        }

        private void UpdateApp()
        {
            string latestAppVersion = updaterService.GetLatestVersion();
            // An empty version string gives null, and a Version is never less than null, so no
            // update happens; a malformed string throws and is counted by the loop's error
            // handler.
            Version latestVersion = String.IsNullOrEmpty(latestAppVersion) ? null : new Version(latestAppVersion);
            Version currentVersion = AssemblyExtensions.GetEntryAssemblyVersion();
            var needsUpdate = currentVersion < latestVersion;
            if (needsUpdate)
            {
                // Counts down from 5 to 1, posting a status line each minute, so the restart comes
                // about five minutes after the check.
                for (int i = 5; i > 0; i--)
                {
                    Storage.Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_UpdateRestart, i), true, null, false);
                    Thread.Sleep(1000 * 60);
                }
                // Autologin is set so the restarted app signs in again on its own.
                Storage.Profile.Autologin = true;
                LocalServices.RestartApp();
            }
        }

        /// <summary>
        /// Marks the runtime connected through the UI thread, then zeroes the counter; the counter
        /// is cleared even if marking fails.
        /// </summary>
        private void ResetErrorCounter()
        {
            try
            {
                CampaignServices.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        Storage.Runtime.SetIsConnectedToServer();
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "ResetErrorCounter 2");
                    }
                });
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "ResetErrorCounter");
            }

            NumberOfConsecutiveServerErrors = 0;
        }

        private void InitUniqueFileDownload()
        {
            CampaignServices.ExecuteAsyncLong(() =>
            {
                while (true)
                {
                    try
                    {
                        if (Storage.Runtime.ShouldCommunicateWithTheServer())
                        {
                            lock (sync)
                            {
                                // The periodic download holds the lock here, while Login calls the
                                // same method without it.
                                DownloadUniqueFile();
                            }
                            ResetErrorCounter();
                        }
                    }
                    catch (Exception ex)
                    {
                        ProcessServerCommunicationError(ex);
                    }
                    // Waits one hour between passes.
                    Thread.Sleep(1000 * 60 * 60);
                }
            });
        }

        internal void DownloadUniqueFile()
        {
            // Asks for the latest script version with the current session; a rejected session
            // forces logoff and ends the method.
            var result = updaterService.GetLatestJavascriptVersion(CurrentSessionId);
            if (ProcessServerCommunicationResult(result))
            {
                var javascriptFileVersion = new Version(result.RequestedValue);
                // The script itself is fetched only when the runtime reports its stored version as
                // out of date.
                if (Storage.Runtime.UniqueFileNeedsUpdate(javascriptFileVersion))
                {
                    var fileResponse = updaterService.GetLatestFacebookPlannerJavascriptFile();
                    UpdateUniqueFile(fileResponse.RequestedValue, javascriptFileVersion);
                }
            }
        }

        private void UpdateUniqueFile(string script, Version javascriptFileVersion)
        {
            Storage.Runtime.UniqueFile = script;
            // In dev mode the downloaded script is replaced by the local Resources/full.js.
            if (Program.IsDevModeActive)
            {
                Storage.Runtime.UniqueFile = File.ReadAllText(CampaignServices.GetFullLocalPath("Resources/full.js"));
            }
            var browserProxyService = IOCProvider.Instance.Get<BrowserProxyService>();
            if (Storage.Runtime.UniqueFile != null)
            {
                // Only proxies already connected get the new script pushed through their callback;
                // other browsers can read it through GetAccountInfo.
                foreach (var proxy in browserProxyService.BrowserProxyListCopy.Where(x => x.IsConnectedToExternalBrowser))
                {
                    proxy.CallbackWrapper(x => x.SetUniqueFile(Storage.Runtime.UniqueFile));
                }
            }
            // The version is recorded only after the script has been stored and pushed.
            Storage.Runtime.UniqueFileVersion = javascriptFileVersion;
        }

        private bool ProcessServerCommunicationResult<T>(ServerCallResult<T> result)
        {
            // A rejected session logs off through the UI thread, and false tells callers not to
            // use RequestedValue.
            if (result.IsAuthenticated == false)
            {
                CampaignServices.CheckBeginInvokeOnUI(() => Storage.Runtime.ForceLogOff());
                return false;
            }
            return true;
        }

        private void ProcessServerCommunicationError(Exception exception)
        {
            LogService.LogException(exception, "");
            // Interlocked, since several background loops report errors at once.
            if (Interlocked.Increment(ref NumberOfConsecutiveServerErrors) == MaxNumberErrors)
            {
                CampaignServices.CheckBeginInvokeOnUI(() => Storage.Runtime.SetIsNotConnectedToServer());
            }
        }
    }
}
