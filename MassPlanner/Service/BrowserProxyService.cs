/*
 * Keeps one BrowserProxyEx per account and exposes a WCF service on a local named pipe through
 * which external browser processes report back. RegisterBrowser adds a proxy keyed by the
 * account's UniqueName, stored as BrowserCookieFolderName. A browser process later calls
 * RegisterProcess with an integer id, which attaches its duplex callback channel and marks the
 * proxy connected. Later calls from the browser are routed by that id to the proxy and either
 * update its flags or become SpecialMessage, MessageFromEmbeddedBrowser or ConfirmLoggedInBrowser
 * events keyed by account name. BrowserProxyList is changed only under its own lock, and lookups
 * scan a snapshot taken under that lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using MassPlanner.DTO.Communication;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using MassPlanner.Domain;

namespace MassPlanner.Service
{
    /// <summary>
    /// Single instance mode makes one object serve every pipe client, and ServiceHost needs it
    /// because RegisterIPCService passes this instance in; concurrent calls therefore share
    /// BrowserProxyList, which is why it is locked.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class BrowserProxyService : IMassPlannerService
    {
        #region Events

        /// <summary>
        /// Raised through OnSpecialMessage with the text given to it.
        /// </summary>
        public event Action<string> SpecialMessage;
        /// <summary>
        /// Raised with the account's folder name and the status a browser reported for that
        /// account.
        /// </summary>
        public event Action<string, ProcessingItemStatus> MessageFromEmbeddedBrowser;
        /// <summary>
        /// Raised with the account's folder name once its browser confirms being logged in.
        /// </summary>
        public event Action<string> ConfirmLoggedInBrowser;
        private void ProcessSpecialMessage(string text)
        {
        }

        public void OnSpecialMessage(string obj)
        {
            // Copying the delegate first means a subscriber removing itself on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            Action<string> handler = SpecialMessage;
            if (handler != null) handler.Invoke(obj);
        }

        #endregion

        #region Properties

        public ModelStorageService ModelStorageService { get; set; }
        public List<BrowserProxyEx> BrowserProxyList { get; set; }
        /// <summary>
        /// Returns a new list copied under the lock, so callers can enumerate it while other
        /// threads add or remove proxies; the list holds the same proxy references.
        /// </summary>
        public List<BrowserProxyEx> BrowserProxyListCopy
        {
            get
            {
                lock (BrowserProxyList)
                {
                    return new List<BrowserProxyEx>(BrowserProxyList);
                }
            }
        }

        #endregion

        #region Constructors

        public BrowserProxyService(ModelStorageService modelStorageService)
        {
            ModelStorageService = modelStorageService;
            BrowserProxyList = new List<BrowserProxyEx>();
        }

        #endregion

        #region IMassPlannerService Members

        public bool RegisterProcess(int id, int processId)
        {
            try
            {
                CampaignServices.LogMessage("RegisterProcess 1 id:" + id);
                // The callback channel belongs to the client making this call, so it has to be
                // read inside the operation; it is how the app later calls back into that browser
                // process.
                var callback = OperationContext.Current.GetCallbackChannel<IMassPlannerCallback>();

                var proxy = GetProxy(id);

                CampaignServices.LogMessage("RegisterProcess 2  id:" + id);

                // An unknown id, or any exception while attaching, makes the method return false.
                if (proxy != null)
                {
                    CampaignServices.LogMessage("RegisterProcess 3 " + proxy.BrowserCookieFolderName + "  id:" + id);
                    proxy.SetActiveCallback(callback);
                    proxy.ProcessId = processId;
                    proxy.IsConnectedToExternalBrowser = true;
                    // Connecting is cleared as connected is set; AllowNewBrowser counts a proxy in
                    // either state.
                    proxy.IsConnectingToExternalBrowser = false;
                    CampaignServices.LogMessage("RegisterProcess 4 " + proxy.BrowserCookieFolderName + "  id:" + id);

                    return true;
                }
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "RegisterProcess");
            }
            return false;
        }

        private BrowserProxyEx GetProxy(int id)
        {
            // Scans a snapshot instead of holding the lock; if several proxies share an id the
            // first one added wins, and null comes back when none match.
            return BrowserProxyListCopy.FirstOrDefault(x => x.Id == id);
        }

        private BrowserProxyEx GetProxy(string uniqueAccountName)
        {
            return BrowserProxyListCopy.FirstOrDefault(x => x.BrowserCookieFolderName == uniqueAccountName);
        }

        public void JsAlert(string uniqueAccount, string text)
        {
            var logService = IOCProvider.Instance.Get<ILogService>();
            if (logService != null)
            {
                // The account name and the text are joined with no separator.
                logService.LogJavascriptError("Javascript browser alert: " + uniqueAccount + text);
            }
            ProcessSpecialMessage(text);
        }

        public void JsError(string text)
        {
            CampaignServices.LogMessage("Javascript browser error: " + text);
        }

        public void ProcessMessageFromEmbeddedBrowser(ProcessingItemStatus result, int id)
        {
            var proxy = GetProxy(id);
            // A browser whose account was removed has no proxy left to report for.
            if (proxy == null) return;

            OnMessageFromEmbeddedBrowser(proxy.BrowserCookieFolderName, result);
        }

        protected virtual void OnConfirmLoggedInBrowser(string obj)
        {
            Action<string> handler = ConfirmLoggedInBrowser;
            if (handler != null) handler(obj);
        }

        public void OnMessageFromEmbeddedBrowser(string accountName, ProcessingItemStatus status)
        {
            Action<string, ProcessingItemStatus> handler = MessageFromEmbeddedBrowser;
            if (handler != null) handler(accountName, status);
        }

        public void ConfirmLoggedOnFacebook(int id)
        {
            var proxy = GetProxy(id);
            if (proxy == null) return;

            OnConfirmLoggedInBrowser(proxy.BrowserCookieFolderName);
        }

        public BrowserAccountInfo GetAccountInfo(int uniqueId)
        {
            var proxy = GetProxy(uniqueId);
            if (proxy != null)
            {
                // Hands the browser its account name, its cookie subfolder and the current script
                // held in the runtime model.
                return new BrowserAccountInfo
                    {
                        AccountName = proxy.AccountName, 
                        BrowserSubPath = proxy.BrowserCookieFolderName,
                        UniqueFile = ModelStorageService.Runtime.UniqueFile
                    };
            }

            // An unknown id yields an empty BrowserAccountInfo rather than null.
            return new BrowserAccountInfo();
        }

        public void WindowIsHidden(int id)
        {
            var proxy = GetProxy(id);
            if (proxy == null) return;
            // Clearing IsVisible makes this proxy count toward the limit in AllowNewBrowser while
            // it is connected or connecting.
            proxy.IsVisible = false;
        }

        public void Captcha(int uniqueId, string messageText, string fileName)
        {
            var proxy = GetProxy(uniqueId);
        }

        public void BrowserInitialized(int uniqueId)
        {
            var proxy = GetProxy(uniqueId);
            if (proxy == null) return;
            proxy.IsInitialized = true;
        }

        public void BrowserCreated(int uniqueId)
        {
            var proxy = GetProxy(uniqueId);
            if (proxy == null) return;
            proxy.IsCreated = true;
        }

        #endregion

        #region Logic

        public void RegisterBrowsers(IEnumerable<Account> accountList)
        {
            foreach (var account in accountList)
            {
                RegisterBrowser(account);
            }
        }

        public void RemoveBrowser(Account account)
        {
            // Looks up by UniqueName, the value RegisterBrowser stored as BrowserCookieFolderName;
            // an account that was never registered is ignored.
            var proxy = GetProxy(account.UniqueName);
            if (proxy == null) return;
            lock (BrowserProxyList)
            {
                // Killing and removing under one lock keeps other threads from taking a snapshot
                // that still holds the proxy after its browser is killed.
                proxy.KillExternalBrowser();
                BrowserProxyList.Remove(proxy);
            }
        }

        /// <summary>
        /// Calling this twice for one account adds two proxies; lookups by name then return the
        /// first.
        /// </summary>
        public BrowserProxyEx RegisterBrowser(Account userAccount)
        {
            // The platform value is cast straight across, so the two enums must keep matching
            // numeric values.
            var proxyObj = new BrowserProxyEx
                {
                    ProxyPwd = userAccount.ProxyPwd,
                    ProxyUrl = userAccount.ProxyUrl,
                    UseSOCKSProxy = userAccount.UseSOCKSProxy,
                    ProxyUsername = userAccount.ProxyUsername,
                    AccountType = (FacebookPlanner.Client.AccountType)userAccount.Platform,
                    AccountName = userAccount.Name,
                    BrowserCookieFolderName = userAccount.UniqueName
                };

            // Lets the proxy ask for a reset, which RequestResetBrowser handles.
            proxyObj.RequestResetBrowser += RequestResetBrowser;
            // Gives the proxy this process's id, the same value that ends the pipe address in
            // RegisterIPCService.
            proxyObj.IpcUniqueId = UniqueId;
            lock (BrowserProxyList)
            {
                BrowserProxyList.Add(proxyObj);
            }

            return proxyObj;
        }

        private void RequestResetBrowser(BrowserProxyEx proxy)
        {
            // The account's runtime is flagged with an error before its browser is killed.
            ForceErrorOnRuntime(proxy);
            proxy.KillExternalBrowser();
        }

        private void ForceErrorOnRuntime(BrowserProxyEx proxy)
        {
            string accountName = proxy.BrowserCookieFolderName;
            var runtimes = IOCProvider.Instance.Get<AppRuntimePoolService>().AppRuntimeList;
            lock (runtimes)
            {
                // Only the first runtime whose UniqueAccountName matches is flagged; if none
                // matches, the null-conditional call does nothing.
                runtimes.FirstOrDefault(x => x.UniqueAccountName == accountName)?.EmbeddedBrowserResetError();
            }
        }

        public BrowserProxyEx GetActiveBrowser(string uniqueAccountName)
        {
            // Unlike GetProxy this uses First, so an unknown name throws InvalidOperationException
            // instead of returning null.
            return BrowserProxyListCopy.First(x => x.BrowserCookieFolderName == uniqueAccountName);
        }

        public int MaxSimultaneousBrowsers
        {
            get
            {
                // Read from the profile on every call, so a changed setting applies to the next
                // AllowNewBrowser check.
                return IOCProvider.Instance.Get<ModelStorageService>().Profile.MaxSimultaneousBrowsers;
            }
        }

        public bool AllowNewBrowser()
        {
            lock (BrowserProxyList)
            {
                // Counts proxies that are connected or connecting and not visible: with a limit of
                // 3, two such proxies give 2 < 3 and a new browser is allowed, while a third makes
                // it false. The snapshot getter takes the same lock again, which a monitor allows
                // on the same thread.
                return BrowserProxyListCopy.Count(x => (x.IsConnectedToExternalBrowser || x.IsConnectingToExternalBrowser) && x.IsVisible == false) < MaxSimultaneousBrowsers;
            }
        }

        public string UniqueId
        {
            // Invariant culture keeps the number free of locale formatting, since the text becomes
            // part of the pipe address.
            get { return Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture); }
        }

        public void RegisterIPCService()
        {
            // The host opens on a background task, so this returns before it is listening and any
            // failure is only logged.
            CampaignServices.ExecuteAsync(() => 
                {
                    try
                    {
                        var host = new ServiceHost(this, new Uri("net.pipe://127.0.0.1/MassPlanner" + UniqueId));
                        host.Closed += host_Closed;
                        host.Faulted += host_Faulted;
                        // Security is off on the pipe; ten-minute open and close timeouts and
                        // unlimited send and receive timeouts keep long-lived browser sessions
                        // from being dropped while idle, and 10485760 bytes (10 MiB) caps each
                        // message and its strings.
                        var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                            {
                                OpenTimeout = new TimeSpan(0, 10, 0),
                                CloseTimeout = new TimeSpan(0, 10, 0),
                                SendTimeout = TimeSpan.MaxValue,
                                ReceiveTimeout = TimeSpan.MaxValue,
                                MaxConnections = 10000,
                                MaxReceivedMessageSize = 10485760,
                                ReaderQuotas = { MaxStringContentLength = 10485760, MaxBytesPerRead = 10485760 }
                            };
                        var endpoint = host.AddServiceEndpoint(typeof(IMassPlannerService), binding, "MassPlannerService");
                        CampaignServices.LogMessage("Before Open");
                        // Sessions are required because the contract uses a callback channel, and
                        // the change has to come before Open, since the host builds its channels
                        // from the description when it opens.
                        endpoint.Contract.SessionMode = SessionMode.Required;
                        host.Open();
                        CampaignServices.LogMessage("After Open");
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "RegisterIPCService");
                    }
                });
        }

        void host_Faulted(object sender, EventArgs e)
        {
            CampaignServices.LogMessage("Host faulted");
        }

        void host_Closed(object sender, EventArgs e)
        {
            CampaignServices.LogMessage("Host closed");
        }

        internal void KillAll()
        {
            // StopPinging is raised before any browser is killed.
            StopPinging = true;
            // Iterates a snapshot and removes nothing, so the proxies stay in the list after their
            // browsers are killed.
            foreach (var proxy in BrowserProxyListCopy)
            {
                proxy.KillExternalBrowser();
            }
        }

        public bool StopPinging { get; set; }

        #endregion
    }
}
