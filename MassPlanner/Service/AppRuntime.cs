/*
 * Runs one processing item at a time in an embedded browser for one account, on a single
 * long-running background loop. A caller reserves the runtime and sets the item and its success
 * and error callbacks. The loop polls every 300 ms and picks the item up only while the runtime is
 * reserved and the item is not finalized. It starts the browser, passes upload paths, navigates
 * and runs the item's script. It then waits until a message from the browser, fed in through
 * ProcessMessageFromEmbeddedBrowser, finalizes the item, or a timeout does, and finally pads to
 * the minimum wait and hands the result to a callback on another thread, which frees the runtime.
 */
using System;
using System.Linq;
using System.Threading;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using MassPlanner.DTO.Communication;
using FacebookPlanner.Client;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO;
using MassPlanner.DTO.Facebook.Interfaces;
using MassPlanner.DTO.Utils.DesignByContract;



namespace MassPlanner.Service
{
    public class AppRuntime : IAppRuntime, ICallbackProvider
    {
        /// <summary>
        /// Shared by all instances, so each use locks it; it is used only to add 0 to 9 whole extra
        /// seconds to the minimum wait.
        /// </summary>
        private static Random rnd = new Random();

        #region Fields
        private BrowserProxyEx browserProxy;
        private BrowserProxyService manager;
        /// <summary>
        /// Set by Kill; the loop checks it at the start of each pass and leaves its thread when it
        /// is true.
        /// </summary>
        private bool isKilled;
        #endregion

        #region Properties
        /// <summary>
        /// Sync access to CurrentItem
        /// </summary>
        private Object syncCurrentItem = new object();

        /// <summary>
        /// True means the runtime is free. It starts false and StartProcessingThread sets it true,
        /// so ReserveRuntime fails until the loop is started; ReserveRuntime sets it false and
        /// ReleaseRuntime sets it back.
        /// </summary>
        private bool isFree = false;

        /// <summary>
        /// Service to log cefSharp events
        /// </summary>
        public ILogService LogService { get; set; }
        /// <summary>
        /// A Unique key that identifies the account owner.
        /// </summary>
        public string UniqueAccountName { get; set; }
        
        /// <summary>
        /// Guards StartProcessingThread against a second call, which would start a second loop over
        /// the same state.
        /// </summary>
        private bool isStarted = false;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the AppRuntime.
        /// </summary>
        /// <param name="manager">Browser manager used to create new browsers.</param>
        /// <param name="logService">Log manager for debug description.</param>
        public AppRuntime(BrowserProxyService manager, ILogService logService)
        {
            LogService = logService;
            this.manager = manager;
        }
        /// <summary>
        /// Represents the current processing item.
        /// </summary>
        public ProcessingItem CurrentItem { get; set; }
        /// <summary>
        /// Represents the current success callback. Runs on thread pool thread.
        /// </summary>
        private Action CurrentSuccessCallback { get; set; }

        /// <summary>
        /// Represents the current error callback. Runs on thread pool thread.
        /// </summary>
        private Action<int,string> CurrentErrorCallback { get; set; }

        public void EmbeddedBrowserResetError()
        {           
            if (CurrentItem != null )
            {
                CurrentItem.SetBrowserResetError();
            }
        }
        
        #endregion
        #region PublicMethods
        public void StartProcessingThread()
        {
            Check.Require(!isStarted, "StartProcessingThread must be called only once");

            CampaignServices.LogMessage("StartProcessingThread");
            isStarted = true;
            // Marks the runtime free, so ReserveRuntime can succeed once the loop is running.
            isFree = true;
            CampaignServices.ExecuteAsyncLong(() =>
            {
                while (true)
                {
                    bool callbackQueued = false;
                    try
                    {
                        Thread.Sleep(300);
                        if (isKilled)
                            return;

                        // Work begins only when a non-finalized item is set and the runtime is
                        // reserved, meaning isFree is false; otherwise the loop idles.
                        if (CurrentItem == null || CurrentItem.IsFinalized)
                            continue;
                        else if (this.isFree)
                            continue;

                        //run the thread after this , the outside method can be blocked if browser is loading

                        browserProxy = manager.GetActiveBrowser(UniqueAccountName);
                        browserProxy.StartBrowserAndWaitToInitialize();

                        // When the browser fails to connect, the item ends with a page-load
                        // timeout error and its callback runs without navigating.
                        if (!browserProxy.IsConnectedToExternalBrowser)
                        {
                            CurrentItem.SetPageLoadTimeoutError();
                            ExecuteCallback();
                            continue;
                        }

                        browserProxy.CallbackWrapper(x => x.ResetExternalClick());                       
      
                        if (CurrentItem.OperationData.ImagePath != null)
                        {
                            browserProxy.CallbackWrapper(x => x.SetImageUploadLocation(CurrentItem.OperationData.ImagePath));
                        }

                        if (CurrentItem.OperationData.ImagesPaths != null)
                        {
                            browserProxy.CallbackWrapper(x => x.SetImagesUploadLocation(CurrentItem.OperationData.ImagesPaths));
                        }

                        // Taken before navigation, so page-load time counts toward the minimum
                        // wait checked later.
                        DateTime operationStartTime = DateTime.Now;

                        if (CurrentItem.OperationData.NavigateURL != null)
                        {                           
                            browserProxy.CallbackWrapper(x => x.SetCurrentUrl(null));
                            browserProxy.CallbackWrapper(x => x.SetCurrentUrl(CurrentItem.OperationData.NavigateURL));
                            browserProxy.CallbackWrapper(x => x.NavigateTo(CurrentItem.OperationData.NavigateURL));
                            // A fixed 2 s pause comes before polling whether the browser is still
                            // working.
                            Thread.Sleep(2000);

                            DateTime startTimeOut = DateTime.Now;
                            while (true)
                            {
                                Thread.Sleep(500);
                                bool working = browserProxy.CallbackWrapper(x => x.IsWorking());
                                if (working == false)
                                {
                                    break;
                                }

                                if (CurrentItem.IsFinalized)
                                    break;
                                // The page-load limit is WaitingTimeBeforeFirstCheck plus 20%,
                                // truncated to whole seconds: 10 gives 12 s, counted from
                                // startTimeOut, which is after the 2 s pause.
                                if (HasTimedOut(startTimeOut, (int)(CurrentItem.OperationData.WaitingTimeBeforeFirstCheck * 1.2)))
                                {
                                    CurrentItem.SetPageLoadTimeoutError();                                    
                                    break;
                                }
                            }

                            Thread.Sleep(100); // give more cpu to the main thread
                        }

                        //check if the operation succeeded
                        // display the result
                        if (!CurrentItem.IsFinalized)
                        {
                            // The script runs only if neither a browser message nor a timeout has
                            // already finalized the item.
                            ExecuteJS();

                        }

                        DateTime jsOperationStartTime = DateTime.Now;

                        // Waits for the result that ProcessMessageFromEmbeddedBrowser writes into
                        // CurrentItem from another thread.
                        while (true)
                        {
                            Thread.Sleep(500);

                            if (CurrentItem.IsFinalized)
                                break;
                            // The script limit is WaitingTimeTotal plus 10%, truncated: 60 gives
                            // 66 s, counted from the moment the script was sent.
                            if (HasTimedOut(jsOperationStartTime, (int)(CurrentItem.OperationData.WaitingTimeTotal * 1.1)))
                            {
                                CurrentItem.SetTimeoutError();
                                break;
                            }
                        }

                        Thread.Sleep(200);

                        if (!ClientConstants.IsDevMode)
                        {
                            // Whole seconds since operationStartTime, truncated. Example: with a
                            // minimum of 20 s and 12.7 s elapsed this gives 12, so the thread
                            // sleeps 8000 ms, plus 0 to 9000 ms in whole seconds when random
                            // padding is allowed.
                            int actualWaitTimeSeconds = (int)(DateTime.Now - operationStartTime).TotalSeconds;
                            if (actualWaitTimeSeconds < CurrentItem.OperationData.MinimumWaitTimeSeconds)
                            {
                                int diff = (CurrentItem.OperationData.MinimumWaitTimeSeconds - actualWaitTimeSeconds) * 1000;
                                if (CurrentItem.OperationData.AllowRandomInMinimumWaitTime)
                                {
                                    lock (rnd)
                                    {
                                        diff = diff + rnd.Next(10) * 1000;
                                    }
                                }
                                Thread.Sleep(diff);
                            }

                        }

                        // A successful item saves a screenshot only when a save location is given.
                        if (CurrentItem.IsSuccesfull && CurrentItem.OperationData.ImageSaveLocation != null)
                        {
                            browserProxy.CallbackWrapper(x => x.SaveCurrentBrowserImage(CurrentItem.OperationData.ImageSaveLocation));
                        }

                        // A failed item with a non-temporary error code saves a screenshot with a
                        // null location; the active browser is looked up again for this.
                        if(!CurrentItem.IsSuccesfull )
                        {
                            var browser = manager.GetActiveBrowser(UniqueAccountName);
                            if(browser != null && !CampaignServices.IsTemporaryErrorCode(CurrentItem.ErrorCode) )
                                browser.CallbackWrapper(x => x.SaveCurrentBrowserImage(null));                          

                        }


                        // Set unconditionally, so later browser messages are ignored by
                        // ProcessMessageFromEmbeddedBrowser; the page result is then reset before
                        // the callback.
                        CurrentItem.IsFinalized = true;
                        ExecuteFinalizeJS(); // reset current action result

                        // The loop does not wait for the callback; the runtime stays reserved
                        // until the callback's thread releases it.
                        ExecuteCallback();
                        callbackQueued = true;


                        // A hidden browser is kept only when connected items are allowed and this
                        // item succeeded; a visible browser is never killed here.
                        if (!browserProxy.IsVisible && (!AllowConnectedItemInCaseOfSuccess || !CurrentItem.IsSuccesfull)   )
                        {
                            // Kill browser if not visible
                            browserProxy.KillExternalBrowser();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure finalizes the item and reports it through the callback with
                        // whatever success state the item holds, so the runtime is still released;
                        // a callback already queued is not queued again.
                        LogService.LogException(ex);
                        if (callbackQueued) continue;
                        // Finish the processing item in case of error. 
                        CurrentItem.IsFinalized = true;
                        ExecuteCallback();
                    }
                }
            });


        }

        public bool AllowConnectedItemInCaseOfSuccess { get; set; }

        private void ExecuteStatusJS()
        {
            var callFormat = "$jq(document).ready(function() { {0};   } );";
            string methodCall = String.Format(CurrentItem.OperationData.JsCheckStatusFormatCall, CurrentItem.CheckStatusParameters);
            browserProxy.CallbackWrapper(x => x.ExecuteJavascript(callFormat.Replace("{0}", methodCall)));

        }
        private void ExecuteFinalizeJS()
        {
            // Calls the page's ResetResult with -1; browser messages that carry code -1 are only
            // logged by ProcessMessageFromEmbeddedBrowser.
            browserProxy.CallbackWrapper(x => x.ExecuteJavascript("ResetResult(-1)"));
        }
        private void ExecuteJS()
        {
            // The call is inserted with Replace rather than String.Format, because the wrapper's
            // own braces would make Format throw. Google accounts use $ instead of $jq.
            var callFormat = "$jq(document).ready(function() { {0};   } );";
            if (browserProxy.AccountType == AccountType.Google)
                callFormat = "$(document).ready(function() { {0};   } );";
            // JsExecuteFormatCall is a format string filled with the item's ExecuteParameters.
            string methodCall = String.Format(CurrentItem.OperationData.JsExecuteFormatCall, CurrentItem.ExecuteParameters);
            browserProxy.CallbackWrapper(x => x.ExecuteJavascript(callFormat.Replace("{0}", methodCall)));
        }

        /// <summary>
        /// Asynchronously executes the currently set callback.
        /// </summary>
        private void ExecuteCallback()
        {
            // Chooses the callback by IsSuccesfull. Both paths run through
            // CampaignServices.ExecuteAsync and release the runtime in finally, so it is freed
            // even when the callback is null or throws.
            if (CurrentItem.IsSuccesfull)
            {
                CampaignServices.ExecuteAsync(() =>
                {
                    try
                    {
                        if (CurrentSuccessCallback != null)
                        {
                            CurrentSuccessCallback();
                        }
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "AppRuntime - CurrentSuccessCallback");
                    }
                    finally
                    {
                        //Free the runtime
                        ReleaseRuntime();
                    }
                });
            }
            else
            {
                CampaignServices.ExecuteAsync(() =>
                {
                    try
                    {
                        if (CurrentErrorCallback != null)
                        {
                            // CurrentItem is read when the callback runs, not when it was queued.
                            CurrentErrorCallback(CurrentItem.ErrorCode, CurrentItem.LogData);
                        }
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "AppRuntime - CurrentErrorCallback");
                    }
                    finally
                    {
                        //Free the runtime
                        ReleaseRuntime();
                    }
                });
            }
        }

        /// <summary>
        /// Check time progress.
        /// </summary>
        /// <param name="startTime">Starting Time</param>
        /// <param name="timeout">Time in Seconds</param>
        public static bool HasTimedOut(DateTime startTime, int timeout)
        {
            // Strictly greater: with a timeout of 12, the check turns true only after more than 12
            // s.
            return (DateTime.Now - startTime).TotalSeconds > timeout;
        }

        /// <summary>
        /// Processes the message from the embedded browser.
        /// </summary>
        /// <param name="status">Represents the processed item status.</param>
        public void ProcessMessageFromEmbeddedBrowser(ProcessingItemStatus status)
        {
            ILogService ls = IOCProvider.Instance.Get<ILogService>();
            // Messages with code -1 are only logged and never change the current item.
            if (status.OperationUniqueCode == -1)
            {
                ls.LogJavascriptError("ProcessMessageFromEmbeddedBrowser " + status.IsFinalized + " " + status.IsSuccessful + " " + status.OperationUniqueCode);
            }
            else
            {
                // A failed status with error code 0 is dropped, so it neither finalizes nor fails
                // the item.
                if (status.IsSuccessful == false && status.ErrorCode == 0)
                    return;

                // Messages are ignored when no item is set or the item is already finalized, so
                // nothing changes a result once it is final.
                if (CurrentItem == null || CurrentItem.IsFinalized)
                    return;

                // IsFinalized comes from the status, so a non-final message updates the result but
                // leaves the loop waiting. It is set last, so the loop never reads a final item
                // before its result.
                CurrentItem.IsSuccesfull = status.IsSuccessful;
                CurrentItem.ErrorCode = status.ErrorCode;
                CurrentItem.LogData = status.Log;
                CurrentItem.JsonResult = status.JsonResult;
                CurrentItem.IsFinalized = status.IsFinalized;
            }
        }
        /// <summary>
        /// Reserves thread and internal browser for processing. Only one can be reserved at a time.
        /// </summary>
        /// <returns>True if was successfully reserved.</returns>
        public bool ReserveRuntime()
        {
            // The lock makes the free check and the claim one step for concurrent callers.
            lock (syncCurrentItem)
            {
                if (!isFree)
                    return false; //internal logic error, runtime must be free.


                var browser = manager.GetActiveBrowser(UniqueAccountName);


                // With no connected browser a new one is needed: AllowNewBrowser decides whether
                // another may be created, and IsConnectingToExternalBrowser marks the slot as
                // taken before the loop starts the browser.
                if (!browser.IsConnectedToExternalBrowser) //check if a browser can be created 
                {
                    if (!manager.AllowNewBrowser())
                    {

                        return false;
                    }

                    //consider slot ocupated
                    browser.IsConnectingToExternalBrowser = true;
                }


                //set thead not free
                isFree = false;
                return true;
            }
        }

        public void ReleaseRuntime()
        {
            // Called from the callback's finally block; neither the item nor the callbacks are
            // cleared here.
            isFree = true;
        }


        public bool IsFree()
        {
            return isFree;
        }


        public ICallbackProvider SetProcessingItem(ProcessingItem pi)
        {
            lock (syncCurrentItem)
            {
                CurrentItem = pi;
            }
            return this;
        }
        /// <summary>
        /// Each setter returns this, so calls can be chained, as in
        /// SetProcessingItem(pi).SetSuccess(a).SetError(b).
        /// </summary>
        public ICallbackProvider SetSuccess(Action successCallback)
        {
            CurrentSuccessCallback = successCallback;
            return this;
        }

        public ICallbackProvider SetError(Action<int,string> errorCallback)
        {
            CurrentErrorCallback = errorCallback;
            return this;
        }
        #endregion
        #region Internal methods

        /// <summary>
        /// The loop stops within about 300 ms; an item already in progress finishes its pass first.
        /// </summary>
        public void Kill()
        {
            isKilled = true;
        }
        #endregion
    }
}
