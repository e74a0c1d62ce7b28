// Stand-in for the embedded-browser process MassPlannerNew.Browser.ExternalEx.exe (an embedded
// Chromium and the social networks behind it). It connects back to the main program over the
// named pipe, takes the commands of IMassPlannerCallback and answers each script call; it shows
// no web pages and reaches no social network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using MassPlanner.DTO.Communication;
using MassPlanner.DTO.Services;

namespace MassPlanner.Browser
{
    public static class Program
    {
        /// <summary>
        /// Arguments as BrowserProxyEx.StartBrowser writes them: Id "(int)AccountType" "pid"
        /// [proxy switches starting with --] ["user" "pwd" when a proxy is set].
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var positional = args.Where(x => !x.StartsWith("--")).ToList();
            var switches = args.Where(x => x.StartsWith("--")).ToList();
            if (positional.Count < 2) return 1;
            var id = int.Parse(positional[0]);
            var accountType = int.Parse(positional[1]);
            // With a proxy the last two positional arguments are its credentials.
            var ipcCount = positional.Count - 2 - (switches.Count > 0 ? 2 : 0);
            var ipcId = ipcCount > 0 ? positional[2] : null;
            if (ipcId == null) return 1;
            var proxy = switches.FirstOrDefault(x => x.StartsWith("--proxy-server="));

            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var browser = new BrowserCallback(id, accountType, proxy, app);
            var factory = new DuplexChannelFactory<IMassPlannerService>(new InstanceContext(browser), CreateBinding(),
                new EndpointAddress("net.pipe://127.0.0.1/MassPlanner" + ipcId + "/MassPlannerService"));
            IMassPlannerService service;
            try
            {
                service = factory.CreateChannel();
                ((ICommunicationObject)service).Open();
                browser.Connect(service);
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "Browser " + id + " could not connect");
                factory.Abort();
                return 1;
            }
            // The browser does not outlive its connection to the main program.
            ((ICommunicationObject)service).Faulted += (s, e) => browser.Quit();
            ((ICommunicationObject)service).Closed += (s, e) => browser.Quit();

            app.Run();
            factory.Abort();
            return 0;
        }

        /// <summary>
        /// The binding settings of the host in BrowserProxyService.RegisterIPCService.
        /// </summary>
        private static NetNamedPipeBinding CreateBinding()
        {
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                OpenTimeout = new TimeSpan(0, 10, 0),
                CloseTimeout = new TimeSpan(0, 10, 0),
                SendTimeout = TimeSpan.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                MaxReceivedMessageSize = 10485760,
                ReaderQuotas = { MaxStringContentLength = 10485760, MaxBytesPerRead = 10485760 }
            };
        }
    }
}
