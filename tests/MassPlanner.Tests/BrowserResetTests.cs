/*
 * Runs the publisher through a test bench with a failing fake browser. It then drives AppRuntime
 * directly to check that a browser-reset error, once set on the running ProcessingItem, stays its
 * final result.
 */
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// A browser that fails a call is reset, and the account's running item ends with the browser-reset error.
    /// </summary>
    public class BrowserResetTests
    {
        [Fact]
        public void BrowserCallFails_ItemEndsWithResetError_LeavesQueue_AndBrowserQuits()
        {
            using (var bench = new PublisherBench())
            {
                // Makes the fake browser fail its calls.
                bench.Browser.Fail = true;
                bench.Publisher.Schedule(bench.Item("A"));

                bench.RunUntil(2);

                // The failure entry carries BrowserResetErrorCode, and the empty queue shows the
                // failed item was not kept for another run.
                Assert.Equal(new[] { "start A", "failed A " + ProcessingItem.BrowserResetErrorCode }, bench.Log);
                Assert.Empty(bench.Publisher.GetQueueCopy());
                Assert.True(bench.Browser.QuitCalled);
            }
        }

        [Fact]
        public void LateSuccessMessage_DoesNotOverwriteResetError()
        {
            IOCProvider.Instance.Register(x => x.ForSingletonOf<ILogService>().Use<LogService>());
            var runtime = new AppRuntime(null, IOCProvider.Instance.Get<ILogService>());
            var pi = new ProcessingItem();
            runtime.SetProcessingItem(pi);
            // The reset error is set first, so the finalized success message that follows, with
            // the item's own operation code, must not turn the item successful.
            runtime.EmbeddedBrowserResetError();

            runtime.ProcessMessageFromEmbeddedBrowser(new ProcessingItemStatus { OperationUniqueCode = pi.OperationUniqueCode, IsFinalized = true, IsSuccessful = true });

            Assert.False(pi.IsSuccesfull);
            Assert.Equal(ProcessingItem.BrowserResetErrorCode, pi.ErrorCode);
        }
    }
}
