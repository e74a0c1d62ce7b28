using MassPlanner.DTO.Communication;
using MassPlanner.Domain;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;

namespace MassPlanner.Service
{
    /// <summary>
    /// Controls one external browser process for an account. It builds the process command line,
    /// including Windows-style argument escaping and optional HTTP or SOCKS proxy switches, and
    /// starts the process. Commands reach the process through an IMassPlannerCallback that is set
    /// after the process connects. All of them go through CallbackWrapper, which runs them one at a
    /// time and raises RequestResetBrowser if one fails. StartBrowserAndWaitToInitialize and
    /// RestartBrowser manage the lifecycle: an optional cookie-folder wipe, then start, then a
    /// polling wait on IsInitialized and IsCreated flags that are set elsewhere. Both kill methods
    /// reset all state flags.
    /// </summary>
    public class BrowserProxyEx
    { 
        #region Id

        /// <summary>
        /// Ids are taken from a shared static counter under syncSeed, so they are unique within the
        /// application. The first instance gets 10, the next 11, and so on. The Id is the first
        /// command-line argument of the browser process.
        /// </summary>
        private static int IdSeed = 10;

        public static object syncSeed = new object();

        public BrowserProxyEx()
        {
            lock (syncSeed)
            {
                this.Id = IdSeed++;
            }

            BrowserProcessFileName = "MassPlannerNew.Browser.ExternalEx.exe"; 
        }


        /// <summary>
        /// Lets only one start sequence run at a time for this browser.
        /// </summary>
        private readonly object startBrowserSync = new object();

        /// <summary>
        /// Serialises every call made through the callback channel.
        /// </summary>
        private readonly object sync = new object();


        public string ProxyPwd { get; set; }

        private string _proxyUsername;
        public string ProxyUsername
        {
            get
            {
                return _proxyUsername;
            }
            set
            {
                _proxyUsername = value;
            }
        }

        public string ProxyUrl { get; set; }


        private bool _isConnectedToExternalBrowser;

        public bool IsConnectedToExternalBrowser
        {
            get { return _isConnectedToExternalBrowser; }
            set { _isConnectedToExternalBrowser = value; }
        }

        public int Id { get; set; }

        public int ProcessId { get; set; }

        private IMassPlannerCallback Callback { get; set; }

        public int RestartBrowserCounter { get; set; }

        public string AccountName { get; set; }

        public string BrowserCookieFolderName { get; set; }

        public FacebookPlanner.Client.AccountType AccountType { get; set; }

        public bool IsVisible { get; set; }

        public bool IsInitialized { get; set; }

        public Action FinalizedCallback { get; set; }

        public bool DeleteCookies { get; set; }

        public bool IsCreated { get; set; }
         

    
        /// <summary>
        /// Adapts a void action to the Func overload, so it returns true when the call succeeds and
        /// false when the browser is not connected or the call throws.
        /// </summary>
        public bool CallbackWrapper(Action<IMassPlannerCallback> action)
        {
            return CallbackWrapper(x =>
                {
                    action(x);
                    return true;
                });
        }
        public event Action<BrowserProxyEx> RequestResetBrowser;
        
        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        public void OnRequestResetBrowser(BrowserProxyEx obj)
        {
            Action<BrowserProxyEx> handler = this.RequestResetBrowser;
            if (handler != null) handler(obj);
        }


        /// <summary>
        /// Returns false without calling anything while disconnected. On an exception it asks
        /// subscribers to reset this browser, logs the error and returns false, so callers never
        /// see the exception.
        /// </summary>
        public bool CallbackWrapper(Func<IMassPlannerCallback, bool> func)
        {
            try
            {
                if (!IsConnectedToExternalBrowser)
                    return false;
                lock (sync)
                {
                    return func(Callback);
                }
            }
            catch (Exception ex)
            {
                OnRequestResetBrowser(this);
                CampaignServices.LogException(ex, "CallbackWrapper");
                return false;
            }
        }
        /// <summary>
        /// Kills the process outright without trying a graceful quit first. The connecting flag is
        /// cleared even when there is no connection to kill.
        /// </summary>
        public void ForceKillExternalBrowser()
        {
            IsConnectingToExternalBrowser = false;
            if (!IsConnectedToExternalBrowser)
                return;
            try
            {
                // GetProcessById throws when the process is gone. The catch logs that case, and
                // the state flags are still reset afterwards.
                using (var process = Process.GetProcessById(ProcessId))
                {
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, string.Format("ForceKillExternalBrowser 1 - killing {0}     Own {1}", ProcessId, Process.GetCurrentProcess().Id));
            }
            IsConnectedToExternalBrowser = false;
             IsInitialized =false;
             IsCreated = false;
             IsVisible = false;
        }
        /// <summary>
        /// Asks the browser to quit through the callback first and falls back to killing the
        /// process by id only if that call throws. Quit is called directly rather than through
        /// CallbackWrapper, so a failure here does not raise RequestResetBrowser.
        /// </summary>
        public void KillExternalBrowser()
        {
            IsConnectingToExternalBrowser = false;
            if (!IsConnectedToExternalBrowser)
                return;
            try
            { 
                Callback.Quit();  
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, string.Format("KillExternalBrowser 1 - killing {0}     Own {1}", ProcessId, Process.GetCurrentProcess().Id));
              
                try
                {
                    using (var process = Process.GetProcessById(ProcessId))
                    {
                        if (process != null && !process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                }
                catch (Exception e)
                {
                  
                    CampaignServices.LogException(e, "KillExternalBrowser 2");   
                }
            } 
            IsConnectedToExternalBrowser = false; 
            IsInitialized = false;

            IsCreated = false;
            IsVisible = false; 
        }
        public void SetActiveCallback(IMassPlannerCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Kills any running browser, then records the cookie choice and the completion callback
        /// before starting again, because StartBrowserAndWaitToInitialize reads both.
        /// </summary>
        public void RestartBrowser(bool deleteCookies, Action finalizedCallback)
        {
            KillExternalBrowser();
            IsVisible = false;
            DeleteCookies = deleteCookies;
            FinalizedCallback = finalizedCallback;
            StartBrowserAndWaitToInitialize();
        }

        /// <summary>
        /// Two paths. With DeleteCookies set, the wait, the folder wipe and the start all run
        /// asynchronously and the method returns at once, without waiting for initialisation.
        /// Otherwise it returns early if already connected. If not, it starts the process, runs
        /// FinalizedCallback once and polls every 200 ms until both flags are set, giving up after
        /// 100 ticks (about 20 seconds) by killing the browser.
        /// </summary>
        public void StartBrowserAndWaitToInitialize()
        {
            lock (startBrowserSync)
            {
                bool sleepMore = false;
                try
                {

                    if (DeleteCookies)
                    {
                        if (IsConnectedToExternalBrowser)
                        {
                            ForceKillExternalBrowser();
                            sleepMore = true;
                        }

                        // The pause is 5 seconds after a forced kill and 1 second otherwise. The
                        // cookie folder is deleted recursively before the new process starts, and
                        // a deletion error is logged without stopping the start.
                        CampaignServices.ExecuteAsync(() =>
                        {
                            try
                            {
                                Thread.Sleep(sleepMore ? 5000 : 1000);
                                string cookiePath = CampaignServices.GetFullLocalPath("BrowserCookies/" + BrowserCookieFolderName);
                                var dirInfo = new DirectoryInfo(cookiePath);
                                if (dirInfo.Exists)
                                {
                                    dirInfo.Delete(true);
                                }
                            }
                            catch (Exception ex)
                            {
                                CampaignServices.LogException(ex, "RestartBrowser task");
                            }
                            StartBrowser();
                            DeleteCookies = false;
                            // This path invokes FinalizedCallback without a null check, so it
                            // expects a callback to have been set, as RestartBrowser does.
                            FinalizedCallback();
                            DeleteCookies = false;
                            FinalizedCallback = null;
                        });

                        return;
                    }
                }
                catch (Exception e)
                {
                    CampaignServices.LogException(e, "RestartBrowser");
                }
                if (IsConnectedToExternalBrowser)
                    return;  


                StartBrowser();

               

                    // The callback runs right after the process is launched and before the
                    // initialisation wait below.
                    if (FinalizedCallback != null)
                    {
                        FinalizedCallback();
                        FinalizedCallback =null;
                    }
               


                int tick = 0;  
                while (!IsInitialized || !IsCreated)
                {
                    Thread.Sleep(200);
                    tick++;
                    if (tick == 100)
                    {
                        CampaignServices.LogMessage("Killing browser"+IsInitialized+IsCreated+"###"+ProcessId+"###"+Id);
                        KillExternalBrowser();
                        return;
                    }
                }
            }
           
        }


        /// <summary>
        /// IsVisible is set even when the command fails, because CallbackWrapper's result is
        /// ignored.
        /// </summary>
        public void ShowBrowser()
        {

            if (!IsConnectedToExternalBrowser)
                return;  
            CallbackWrapper(x => x.ShowBrowserPage());
            IsVisible = true; 
       
        }


        #endregion


        private string _browserProcessFileName;

        public string BrowserProcessFileName
        {
            get
            {
                return _browserProcessFileName;
            }
            set
            {
                _browserProcessFileName = value;
            }
        }

        public bool UseSOCKSProxy { get; set; }

        /// <summary>
        /// Only launches the process. It sets the connecting flag but neither waits for a
        /// connection nor sets IsConnectedToExternalBrowser. Arguments are the Id, the account type
        /// as a quoted integer, the escaped IPC id if there is one, and, when a proxy URL is set,
        /// the proxy switches followed by the quoted username and password.
        /// </summary>
        public void StartBrowser()
        {
            IsConnectingToExternalBrowser = true;
            var p = new Process();
            p.StartInfo.FileName = BrowserProcessFileName;
            string arguments = Id.ToString();

            arguments += string.Format(" \"{0}\"", (int)AccountType);

            if (IpcUniqueId != null)
            {
                arguments += string.Format(" \"{0}\"", EscapeArgument(IpcUniqueId));
            }


            if (!string.IsNullOrWhiteSpace(ProxyUrl))
            {
                arguments += GetProxyUrlCommandArgs();
                // Null credentials become empty strings, so the username and password always
                // occupy their two argument positions.
                ProxyUsername = ProxyUsername ?? "";
                ProxyPwd = ProxyPwd ?? "";
                arguments += string.Format(" \"{0}\"", EscapeArgument(ProxyUsername));
                arguments += string.Format(" \"{0}\"", EscapeArgument(ProxyPwd));
            }
            p.StartInfo.Arguments = arguments; 
            p.Start();
            // Releases only the handle; the browser process goes on.
            p.Dispose();

        }

        /// <summary>
        /// Escapes a value for placement inside double quotes on a Windows command line.
        /// Backslashes are counted and written only once the next character is known. Before a
        /// quote they are doubled and one more is added to escape the quote: a\"b becomes a\\\"b.
        /// Elsewhere they are kept as they are. Trailing backslashes are doubled so they cannot
        /// escape the closing quote the caller adds: a\ becomes a\\. Null returns null.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null)
                return null;
            var sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        private string GetProxyUrlCommandArgs()
        {
            if (UseSOCKSProxy)
            {
                string cmd = string.Format(" \"--proxy-server=socks5://{0}\"", EscapeArgument(ProxyUrl));
                cmd += string.Format(" \"--host-resolver-rules=MAP * 0.0.0.0 , EXCLUDE {0}\"", EscapeArgument(ProxyUrl.Split(':')[0]));
                return cmd;
            }
            else
                return string.Format(" \"--proxy-server={0}\"", EscapeArgument(ProxyUrl));
        }

        public string IpcUniqueId { get; set; }

        public bool IsConnectingToExternalBrowser { get; set; }

        /// <summary>
        /// Like ShowConfirmButton below, this does nothing while disconnected, and any failure only
        /// triggers the reset event.
        /// </summary>
        public void NavigateTo(string link)
        { 
            CallbackWrapper(x => x.NavigateTo(link));
        }

        public void ShowConfirmButton()
        {

            CallbackWrapper(x => x.ShowConfirmButton());
        }
    }

}
