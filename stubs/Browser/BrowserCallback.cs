// Stand-in for the embedded-browser process: the commands the main program sends to it.
using System;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FacebookPlanner.Client;
using MassPlanner.DTO.Communication;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Services;

namespace MassPlanner.Browser
{
    /// <summary>
    /// Plain browser: it remembers the page it was sent to, is never busy, and answers every script
    /// call {Platform}_{Op}(code, ...) with a finalized status for that operation code. No social
    /// network stands behind it, so the page never loads and the answer is a failure with the
    /// (temporary) page-load error code.
    /// Everything it is asked is logged in its cookie folder, BrowserCookies/&lt;BrowserSubPath&gt;.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class BrowserCallback : IMassPlannerCallback
    {
        /// <summary>
        /// The call the main program builds from JsExecuteFormatCall: platform, operation and the
        /// operation code as first argument.
        /// </summary>
        private static readonly Regex ScriptCall = new Regex(@"\b([A-Za-z]+)_([A-Za-z]+)\(\s*(-?\d+)");

        private readonly int id;
        private readonly AccountType accountType;
        private readonly string proxy;
        private readonly Application app;
        private readonly object logSync = new object();
        private IMassPlannerService service;
        private BrowserWindow window;
        private string logFile;
        private string currentUrl;

        public BrowserCallback(int id, int accountType, string proxy, Application app)
        {
            this.id = id;
            this.accountType = (AccountType)accountType;
            this.proxy = proxy;
            this.app = app;
        }

        /// <summary>
        /// The start-up order the main program waits for: RegisterProcess makes it connected,
        /// GetAccountInfo gives the cookie folder and script, then BrowserCreated and
        /// BrowserInitialized end StartBrowserAndWaitToInitialize.
        /// </summary>
        public void Connect(IMassPlannerService channel)
        {
            service = channel;
            if (!service.RegisterProcess(id, System.Diagnostics.Process.GetCurrentProcess().Id))
                throw new InvalidOperationException("The main program knows no browser with id " + id);
            var info = service.GetAccountInfo(id);
            var cookieFolder = CampaignServices.GetFullLocalPath("BrowserCookies/" + info.BrowserSubPath);
            Directory.CreateDirectory(cookieFolder);
            logFile = Path.Combine(cookieFolder, "browser.log");
            Log("Started: id " + id + ", account " + info.AccountName + " (" + accountType + ")" +
                (proxy != null ? ", " + proxy : "") + ", script of " + (info.UniqueFile == null ? 0 : info.UniqueFile.Length) + " characters");
            window = new BrowserWindow(info.AccountName);
            window.ConfirmClicked += () => Send(() => service.ConfirmLoggedOnFacebook(id), "ConfirmLoggedOnFacebook");
            window.HiddenByUser += () => Send(() => service.WindowIsHidden(id), "WindowIsHidden");
            service.BrowserCreated(id);
            service.BrowserInitialized(id);
        }

        public void ResetExternalClick()
        {
            Log("ResetExternalClick");
        }

        public void SetImageUploadLocation(string path)
        {
            Log("SetImageUploadLocation " + path);
        }

        public void SetImagesUploadLocation(string[] paths)
        {
            Log("SetImagesUploadLocation " + (paths == null ? "" : string.Join(", ", paths)));
        }

        public void SetCurrentUrl(string url)
        {
            SetPage(url);
            Log("SetCurrentUrl " + url);
        }

        public void NavigateTo(string url)
        {
            SetPage(url);
            Log("NavigateTo " + url);
        }

        /// <summary>
        /// No page ever loads, so the browser is never busy.
        /// </summary>
        public bool IsWorking()
        {
            return false;
        }

        public void SetUniqueFile(string script)
        {
            Log("SetUniqueFile (" + (script == null ? 0 : script.Length) + " characters)");
        }

        /// <summary>
        /// A script call {Platform}_{Op}(code, ...) is answered with that code once this call has
        /// returned; other scripts (ResetResult(-1), ...) need no answer. The arguments after the
        /// code are not logged, since a login carries the password.
        /// </summary>
        public void ExecuteJavascript(string script)
        {
            var match = ScriptCall.Match(script ?? "");
            if (!match.Success)
            {
                Log("ExecuteJavascript " + script);
                return;
            }
            var platform = match.Groups[1].Value;
            var operation = match.Groups[2].Value;
            var code = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
            Log("ExecuteJavascript " + platform + "_" + operation + "(" + code + ", ...) on " + currentUrl);
            var status = new ProcessingItemStatus
            {
                OperationUniqueCode = code,
                IsFinalized = true,
                IsSuccessful = false,
                ErrorCode = ProcessingItem.PageLoadTimeoutErrorCode,
                Log = platform + " page not loaded: the browser stand-in reaches no social network (" + operation + ")"
            };
            Task.Run(() => Send(() => service.ProcessMessageFromEmbeddedBrowser(status, id), "Answer " + code));
        }

        /// <summary>
        /// Writes a blank page image to the given path; with no path, to errorImages/ as the main
        /// program's error screenshots.
        /// </summary>
        public void SaveCurrentBrowserImage(string path)
        {
            var file = path != null
                ? CampaignServices.GetFullLocalPath(path)
                : CampaignServices.GetFullLocalPath("errorImages/" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + "_" + id + ".png");
            Log("SaveCurrentBrowserImage " + file);
            app.Dispatcher.Invoke(() =>
            {
                const int width = 800, height = 600;
                var pixels = new byte[width * height * 4];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = 0xFF;
                var image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, pixels, width * 4);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                {
                    encoder.Save(stream);
                }
            });
        }

        public void ShowBrowserPage()
        {
            Log("ShowBrowserPage");
            app.Dispatcher.Invoke(() => window.ShowPage());
        }

        public void ShowConfirmButton()
        {
            Log("ShowConfirmButton");
            app.Dispatcher.Invoke(() => window.ShowConfirmButton());
        }

        /// <summary>
        /// Ends the process shortly after this call has returned its answer.
        /// </summary>
        public void Quit()
        {
            Log("Quit");
            Task.Delay(300).ContinueWith(t => app.Dispatcher.BeginInvoke(new Action(() => app.Shutdown())));
        }

        private void SetPage(string url)
        {
            currentUrl = url;
            app.Dispatcher.BeginInvoke(new Action(() => window?.SetPage(url)));
        }

        private void Send(Action call, string what)
        {
            try
            {
                call();
                Log(what);
            }
            catch (Exception ex)
            {
                Log(what + " failed: " + ex.Message);
            }
        }

        private void Log(string text)
        {
            if (logFile == null) return;
            lock (logSync)
            {
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine);
            }
        }
    }
}
