using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MassPlanner.Domain;
using MassPlanner.DTO.Communication;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Facebook.Interfaces;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using MassPlanner.ViewModel;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// An account's publisher queue: items run through the runtime pool and the browser one at a time, in order.
    /// </summary>
    public class PublisherTests
    {
        [Fact]
        public void QueuedItems_RunOneAtATimeInOrder_AndLeaveTheQueue()
        {
            using (var bench = new PublisherBench())
            {
                bench.Publisher.Schedule(bench.Item("A"));
                bench.Publisher.Schedule(bench.Item("B"));

                bench.RunUntil(4);

                Assert.Equal(new[] { "start A", "done A", "start B", "done B" }, bench.Log);
                Assert.Empty(bench.Publisher.GetQueueCopy());
            }
        }

        [Fact]
        public void ConnectedItem_IsQueuedRightAfterTheCurrentItem()
        {
            var publisher = new Publisher("account", null);
            var current = new PublisherItem("account", null, null, null);
            var next = new PublisherItem("account", null, null, null);
            var connected = new PublisherItem("account", null, null, null);
            publisher.Schedule(current);
            publisher.Schedule(next);

            publisher.ScheduleConnectedItem(connected);

            Assert.Equal(new[] { current, connected, next }, publisher.GetQueueCopy());
        }

        [Theory]
        [InlineData(false, true)] // the answer to the page reset call (code -1)
        [InlineData(true, false)] // a failure with error code 0 carries no result
        public void BrowserMessageWithoutResult_LeavesTheItemRunning(bool forThisItem, bool successful)
        {
            IOCProvider.Instance.Register(x => x.ForSingletonOf<ILogService>().Use<LogService>());
            var runtime = new AppRuntime(null, IOCProvider.Instance.Get<ILogService>());
            var pi = new ProcessingItem();
            runtime.SetProcessingItem(pi);

            runtime.ProcessMessageFromEmbeddedBrowser(new ProcessingItemStatus
            {
                OperationUniqueCode = forThisItem ? pi.OperationUniqueCode : -1,
                IsFinalized = true,
                IsSuccessful = successful
            });

            Assert.False(pi.IsFinalized);
        }
    }

    /// <summary>
    /// One account's publisher joined as the program joins it (container singletons, runtime pool, browser proxy
    /// service), with a FakeBrowser connected in place of the browser process, which Mono cannot reach (no duplex
    /// named-pipe client).
    /// </summary>
    internal sealed class PublisherBench : IDisposable
    {
        readonly List<string> log = new List<string>();

        public PublisherBench()
        {
            IOCProvider.Instance.Register(x =>
            {
                x.ForSingletonOf<ILogService>().Use<LogService>();
                x.ForSingletonOf<ModelStorageService>().Use<ModelStorageService>();
                x.ForSingletonOf<BrowserProxyService>().Use<BrowserProxyService>();
                x.ForSingletonOf<AppRuntimePoolService>().Use<AppRuntimePoolService>();
            });
            Browsers = IOCProvider.Instance.Get<BrowserProxyService>();
            Pool = IOCProvider.Instance.Get<AppRuntimePoolService>();
            Account = Account.NewAccount("Test account", Platform.Facebook);
            Publisher = new Publisher(Account.UniqueName, Pool);

            // As TopViewModel: the account gets a browser, and its browser's messages go to its publisher.
            var proxy = Browsers.RegisterBrowser(Account);
            Browsers.MessageFromEmbeddedBrowser += (name, status) => Publisher.ProcessMessageFromEmbeddedBrowser(status);

            // What a connecting browser process brings about (RegisterProcess itself needs a WCF session).
            Browser = new FakeBrowser(Browsers, proxy.Id);
            proxy.SetActiveCallback(Browser);
            proxy.IsConnectedToExternalBrowser = true;
            Browsers.BrowserCreated(proxy.Id);
            Browsers.BrowserInitialized(proxy.Id);
        }

        public BrowserProxyService Browsers { get; }
        public AppRuntimePoolService Pool { get; }
        public Account Account { get; }
        public Publisher Publisher { get; }
        public FakeBrowser Browser { get; }

        /// <summary>
        /// What the items reported, in order: "start X", "done X", "failed X code".
        /// </summary>
        public List<string> Log
        {
            get { lock (log) return log.ToList(); }
        }

        public ScriptItem Item(string name)
        {
            return new ScriptItem(Account.UniqueName, name, entry => { lock (log) log.Add(entry); });
        }

        /// <summary>
        /// Runs sender steps as the account loop does, until the log has that many entries or 20 s have passed.
        /// </summary>
        public void RunUntil(int entries)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (Log.Count < entries && DateTime.Now < end)
            {
                Publisher.ExecuteSenderStep();
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            foreach (var runtime in Pool.AppRuntimeList)
            {
                runtime.Kill();
            }
        }
    }

    /// <summary>
    /// A publisher item that calls Facebook_Test(code) on the current page with no minimum wait, so it runs in about
    /// a second, and reports its callbacks to a log. It stays on a connected browser after success, as chained items do.
    /// </summary>
    internal sealed class ScriptItem : PublisherItem
    {
        public ScriptItem(string uniqueAccountName, string name, Action<string> report)
            : base(uniqueAccountName,
                (pi, item) => report("start " + name),
                (pi, item) => report("done " + name),
                (pi, item) => report("failed " + name + " " + pi.ErrorCode))
        {
            AllowConnectedItemInCaseOfSuccess = true;
        }

        public override void AsyncExecute(IAppRuntime runtime)
        {
            var pi = new ProcessingItem { OperationData = new FbOperationData { JsExecuteFormatCall = "Facebook_Test({0})", WaitingTimeTotal = 5 } };
            pi.ExecuteParameters = new[] { pi.OperationUniqueCode.ToString(CultureInfo.InvariantCulture) };
            StartExecution(runtime, pi);
        }
    }

    /// <summary>
    /// Plays the account's browser process: a page is never busy, and each script call Platform_Op(code) is answered
    /// through BrowserProxyService as done. With Fail set every call throws, as calls to a dead process do; Quit
    /// still answers, so KillExternalBrowser never falls back to killing a process by id.
    /// </summary>
    internal sealed class FakeBrowser : IMassPlannerCallback
    {
        readonly BrowserProxyService service;
        readonly int id;

        public FakeBrowser(BrowserProxyService service, int id)
        {
            this.service = service;
            this.id = id;
        }

        public bool Fail { get; set; }
        public bool QuitCalled { get; private set; }

        public void ExecuteJavascript(string script)
        {
            Answer();
            var call = Regex.Match(script, @"_\w+\((\d+)\)");
            if (call.Success)
            {
                var status = new ProcessingItemStatus { OperationUniqueCode = int.Parse(call.Groups[1].Value), IsFinalized = true, IsSuccessful = true };
                service.ProcessMessageFromEmbeddedBrowser(status, id);
            }
        }

        public bool IsWorking() { Answer(); return false; }
        public void NavigateTo(string url) { Answer(); }
        public void SetCurrentUrl(string url) { Answer(); }
        public void ResetExternalClick() { Answer(); }
        public void SetImageUploadLocation(string path) { Answer(); }
        public void SetImagesUploadLocation(string[] paths) { Answer(); }
        public void SaveCurrentBrowserImage(string path) { Answer(); }
        public void SetUniqueFile(string uniqueFile) { Answer(); }
        public void ShowBrowserPage() { Answer(); }
        public void ShowConfirmButton() { Answer(); }
        public void Quit() { QuitCalled = true; }

        void Answer()
        {
            if (Fail) throw new TimeoutException("The browser process does not answer.");
        }
    }
}
