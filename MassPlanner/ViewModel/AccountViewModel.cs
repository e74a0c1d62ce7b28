/*
 * Drives one account through its login and sync cycle and hands its posting work to a Publisher
 * queue. Each call of ExecuteAccountManagerStep reads the Account's status and stored time stamps
 * and schedules a login, a login check or a group sync item. The callbacks of those items update
 * the same status and time stamps, which steer the next step. Group sync chains into pages sync,
 * and a successful login chains into a login check; a successful check sets the account valid, and
 * ScheduleCampaign requires that before it queues any post. Post callbacks record results on the
 * history item, the campaign and the profile statistics, while the browser helpers open or reset
 * the account's embedded browser inside actions passed to CampaignServices.ExecuteAsync.
 */
#region using
#endregion

using System;
using System.Linq;
using System.Threading;
using System.ServiceModel;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using ServiceStack;
using ServiceStack.Text;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Ioc;

using MassPlanner.DTO.Facebook;
using MassPlanner.Domain;
using MassPlanner.DTO.Services;
using MassPlanner.Service.Publisher;
using MassPlanner.Service;
using MassPlanner.Properties;

namespace MassPlanner.ViewModel
{
    /// <summary>
    /// Every status message goes through Runtime to Profile.RuntimeStatus, so Profile must be set
    /// before any scheduled item reports back.
    /// </summary>
    public class AccountViewModel : BaseViewModel
    {
        #region Public members

        public Account Account { get; set; }
        
        public Publisher Publisher { get; set; }

        public BrowserProxyService BrowserProxyService { get; set; }

        /// <summary>
        /// Called with this view model's Account after groups or pages have been replaced by a
        /// successful sync.
        /// </summary>
        public IAccountSyncOptions AccountSyncNotifications { get; set; }

        public Profile Profile { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the dependencies as given, with no null checks; Publisher, BrowserProxyService
        /// and Profile are dereferenced later by scheduling code and callbacks.
        /// </summary>
        public AccountViewModel(Account account, Publisher publisher,
            BrowserProxyService browserProxyService, IAccountSyncOptions accountSyncNotifications, Profile profile)
        {
            //You have to set this for this constructor if you want the AccountManager to be able to run
            this.Account = account;
            this.Publisher = publisher;
            this.BrowserProxyService = browserProxyService;
            this.AccountSyncNotifications = accountSyncNotifications;
            this.Profile = profile;
        } 
        
        #endregion
                
        #region Operations
        /// <summary>
        /// Returns the account to waiting for initialization, so the next ExecuteAccountManagerStep
        /// schedules a login, or a login check for manual-login accounts, once LoginNextRetryTime
        /// has passed.
        /// </summary>
        public void ConfirmLoggedInBrowser()
        {
            Account.SetWaitForInitStatus();
        }
        
        /// <summary>
        /// One pass of the account state machine: it may restore a status, block the account, clamp
        /// the retry time, and queue at most a login or check item plus a group sync item.
        /// </summary>
        public void ExecuteAccountManagerStep()
        {
            #region Account Status Managment
            // Example: if the temporary-internet stamp is 10:00:00, a step at 10:00:29 changes
            // nothing and a step at 10:00:30 restores the earlier status.
            if (Account.AccountStatus == AccountStatus.NoInternetConnection)
            {
                //Check if you have waited enough to retry
                if ((CampaignServices.LocalDateTime - Account.GetTimeStorage(Account.TimeStorageConstantTempInternet)).TotalSeconds >= 30)
                {
                    Account.RestoreStatus();
                }
            }

            // A blocked account gets no login, check or sync scheduled in this pass.
            if (!Account.CanLogin())
            {
                Account.SetCannotLoginStatus();

                return;                
            }
            
            // Example: a retry time 10 minutes ahead is pulled back to now plus 1 minute; the 1.1
            // margin leaves untouched the now-plus-1-minute values set by the login methods.
            if (Account.AccountStatus == AccountStatus.WaitingForInitialization &&
                (Account.LoginNextRetryTime - CampaignServices.LocalDateTime).TotalMinutes > 1.1)
            {
                //Never retry again more than allowed
                Account.LoginNextRetryTime = CampaignServices.LocalDateTime.AddMinutes(1);
            }
            
            //Check if standard login is required and if it's already time to perform it
            if (Account.AccountStatus == AccountStatus.WaitingForInitialization &&
                CampaignServices.LocalDateTime >= Account.LoginNextRetryTime)
            {
                // Manual-login accounts are never logged in automatically; only a check of the
                // existing browser session is queued, and OpenEmbeddedBrowser shows a confirm
                // button for them.
                if (Account.UseManualLogin)
                {
                    ScheduleCheckLoginOperation();
                }
                else
                {
                    ScheduleLoginOperation();
                }
            }
                        
                
            // ScheduleGroupSyncOperation moves this stamp forward before it queues anything, so
            // the steps that follow do not queue duplicate syncs.
            if (Account.ValidAccount() && CampaignServices.LocalDateTime >=
                Account.GetTimeStorage(Account.TimeStorageConstantGroupSync))
            {
                //Schedule list of groups and pages syncing
                ScheduleGroupSyncOperation();
            }
            #endregion

        }

        /// <summary>
        /// Setting the due time to now makes the next step start a group and page sync, provided
        /// the account passes ValidAccount.
        /// </summary>
        public void ForceSyncAccount()
        {
            Account.SetTimeStorage(Account.TimeStorageConstantGroupSync, CampaignServices.LocalDateTime);
        }
                
        /// <summary>
        /// Queues a group sync whose finished callback chains into the pages sync; accounts without
        /// groups go straight to pages.
        /// </summary>
        private void ScheduleGroupSyncOperation()
        {
            //Make sure it doesn't execute again for atleast an hour
            Account.SetTimeStorage(Account.TimeStorageConstantGroupSync, CampaignServices.LocalDateTime.AddMinutes(rnd.Next(180, 240)));

            if (!Account.HasGroups)
            {
                SchedulePagesSyncOperation();

                return;
            }

            // Runs when the publisher starts the item; it only posts a status line.
            Action<ProcessingItem, PublisherItem> started = (ProcessingItem pi, PublisherItem item) =>
            {

                var syncItem = item as SyncGroupsPublisherItem;
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_SyncGroupsOperation, syncItem.Account.Name), accountItem: syncItem.Account);
            };

            // The same handler serves success and error, branching on pi.IsSuccesfull after
            // account-level error codes have been applied.
            Action<ProcessingItem, PublisherItem> finished = (ProcessingItem pi, PublisherItem item) =>
            {
                StandardErrorProcessing(pi);

                var syncItem = item as SyncGroupsPublisherItem;

                // The due time was already pushed ahead, so a failed sync is retried only when
                // that time arrives again.
                if (!pi.IsSuccesfull)
                {
                    //Don't schedule new task, will take next time
                    Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ErrorSyncGroupsOperation, syncItem.Account.Name, 
                        pi.ErrorCode, pi.StrippedLogData), accountItem: syncItem.Account, isError: true);

                    return;
                }

                // An empty result leaves the stored groups unchanged, but the notification and the
                // pages sync below still run.
                if (!String.IsNullOrWhiteSpace(pi.JsonResult))
                {
                    var syncDto = CampaignServices.DeserializeJson<GroupSyncDTO[]>(pi.JsonResult);
                    // The member count is parsed from MembersText by AccountEp; unlike pages,
                    // entries are neither filtered for nulls nor trimmed.
                    Account.UpdateGroups(syncDto.Select(x => new Group(x.Name, x.Link, Account.AccountEp.GetGroupMemberFromText(x.MembersText))).ToList());
                    Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_FinalizedSyncGroupsOperation, syncItem.Account.Name), accountItem: syncItem.Account);
                }

                
                //Make sure the groups list is updated in the campaigns - hack for now
                AccountSyncNotifications.UpdatedGroups(Account);

                //Launch another one for the pages, these are 2 separate operations
                SchedulePagesSyncOperation();
            };

            // finished fills both of the last two callback slots, so one handler covers every
            // outcome.
            this.Publisher.ScheduleConnectedItem(new SyncGroupsPublisherItem(Account, started, finished, finished));
        }

        /// <summary>
        /// Two independent checks: a code in the listed set sets waiting-for-initialization, and if
        /// it is also a temporary code the second check overrides that with temporary-error status.
        /// </summary>
        private void ProcessAccountStandardErrors(int errorCode)
        {
            bool errorRequiresSettingBack = (errorCode == 201
                || errorCode == 202
                || errorCode == 3
                || errorCode == 205);

            if (errorRequiresSettingBack)
            {
                Account.SetWaitForInitStatus();
            }

            if (CampaignServices.IsTemporaryErrorCode(errorCode))
            {
                Account.SetTemporaryErrorStatus();
            }
        }

        /// <summary>
        /// Reached either after the group sync callback or in place of it; accounts without pages
        /// get nothing queued.
        /// </summary>
        private void SchedulePagesSyncOperation()
        {
            if (!Account.HasPages)
            {
                return;
            }

            Action<ProcessingItem, PublisherItem> started = (ProcessingItem pi, PublisherItem item) =>
            {
                var syncItem = item as SyncPagesPublisherItem;
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_SyncPagesOperation, syncItem.Account.Name), accountItem: syncItem.Account);
            };

            Action<ProcessingItem, PublisherItem> finished = (ProcessingItem pi, PublisherItem item) =>
            {
                var syncItem = item as SyncPagesPublisherItem;

                StandardErrorProcessing(pi);

                if (!pi.IsSuccesfull)
                {
                    //Don't schedule new task, will take next time
                    Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ErrorSyncPagesOperation, syncItem.Account.Name, 
                        pi.ErrorCode, pi.StrippedLogData), accountItem: syncItem.Account, isError: true);
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(pi.JsonResult))
                    {
                        var syncDto = CampaignServices.DeserializeJson<GroupSyncDTO[]>(pi.JsonResult);
                        // Entries missing a Name or Link are dropped and both values are trimmed
                        // before the pages are replaced.
                        Account.UpdatePages(syncDto.Where(x => x.Name != null && x.Link != null).Select(x => new Page(x.Name.Trim(), x.Link.Trim())).ToList());

                        //Make sure the groups list is updated in the campaigns - hack for now
                        AccountSyncNotifications.UpdatedPages(Account);
                        Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_FinalizedSyncPagesOperation, syncItem.Account.Name), accountItem: syncItem.Account);
                    }
                }
            };

            this.Publisher.ScheduleConnectedItem(new SyncPagesPublisherItem(Account, started, finished, finished));
        }
                
        /// <summary>
        /// Single entry point that every finished callback calls first, so that status changes from
        /// error codes happen before result handling.
        /// </summary>
        private void StandardErrorProcessing(ProcessingItem pi)
        {
            ProcessAccountStandardErrors(pi.ErrorCode);
        }

        /// <summary>
        /// Queues an automated login and its status callbacks.
        /// </summary>
        private void ScheduleLoginOperation()
        {
            //Give it some time for login, will be overwritten if login is successful
            Account.LoginNextRetryTime = CampaignServices.LocalDateTime.AddMinutes(1);

            var itemLogin = new LoginPublisherItem(Account, ScheduleLoginOperation_Started, ScheduleLoginOperation_Finished
                , ScheduleLoginOperation_Finished);

            itemLogin.AllowConnectedItemInCaseOfSuccess = true;

            this.Publisher.Schedule(itemLogin);
        }

        private void ScheduleLoginOperation_Started(ProcessingItem pi, PublisherItem item)
        {
            var loginItem = item as LoginPublisherItem;
            Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_LoginOperation, loginItem.Account.Name), accountItem: loginItem.Account);
        }

        /// <summary>
        /// Shortcut to Profile.RuntimeStatus; it throws if Profile is null.
        /// </summary>
        public RuntimeStatus Runtime
        {
            get
            {
                return Profile.RuntimeStatus;
            }
        }

        /// <summary>
        /// Reports completion, applies error codes, then either schedules a retry or chains a login
        /// check.
        /// </summary>
        private void ScheduleLoginOperation_Finished(ProcessingItem pi, PublisherItem item)
        {
            var loginItem = item as LoginPublisherItem;

            Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_FinalizedLoginOperation, loginItem.Account.Name), accountItem: loginItem.Account);

            StandardErrorProcessing(pi);

            if (!pi.IsSuccesfull)
            {
                // The status is left as StandardErrorProcessing set it; if it is still waiting for
                // initialization, the step retries the login after one minute.
                Account.LoginNextRetryTime = CampaignServices.LocalDateTime.AddMinutes(1);
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ErrorFinalizedLoginOperation, loginItem.Account.Name,
                    pi.ErrorCode, pi.StrippedLogData), accountItem: loginItem.Account, isError: true);
            }
            else
            {
                //schedule the login check as connected item in case of successfull login
                //With a delay of 3 seconds
                Action runWithDelay = () =>
                    {
                        //Give some tiem for it to setles
                        Thread.Sleep(3000);
                        ScheduleCheckLoginOperation();
                    };


                    // The three-second wait runs inside the action passed to ExecuteAsync, not in
                    // this callback.
                    CampaignServices.ExecuteAsync(runWithDelay);
            }
        }

        /// <summary>
        /// Queues a check of whether the session is logged in; its result decides between valid
        /// status, invalid credentials, or another retry.
        /// </summary>
        private void ScheduleCheckLoginOperation()
        {
            //Give it some time for login, will be overwritten if login is successful
            Account.LoginNextRetryTime = CampaignServices.LocalDateTime.AddMinutes(1);

            Action<ProcessingItem, PublisherItem> started = (ProcessingItem pi, PublisherItem item) =>
            {
                var checkItem = item as CheckLoginPublisherItem;
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_CheckLoginOperation, checkItem.Account.Name), accountItem: checkItem.Account);
            };

            Action<ProcessingItem, PublisherItem> finished = (ProcessingItem pi, PublisherItem item) =>
            {
                var checkItem = item as CheckLoginPublisherItem;
                StandardErrorProcessing(pi);

                //mark something for showing latest login/check time
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_FinalizedCheckLoginOperation, checkItem.Account.Name), accountItem: checkItem.Account);
                // Whatever the outcome, the retry time moves one minute ahead; the step uses it
                // only while the account is waiting for initialization.
                Account.LoginNextRetryTime = CampaignServices.LocalDateTime.AddMinutes(1);

                if (!pi.IsSuccesfull)
                {
                    //Need manual login again
                    if (CampaignServices.IsStandardErrorCode(pi.ErrorCode))
                    {
                        //Show popup notification
                        Profile.AddInvalidAccountNotification(Account);
                        //Wait for forget password
                        Account.SetInvalidCredentialsStatus();
                        Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ErrorFinalizedCheckLoginOperation, checkItem.Account.Name,
                            pi.ErrorCode, pi.StrippedLogData), accountItem: checkItem.Account, isError: true); 
                    }
                    else
                    {
                        //we know it's login failed
                        //Code will retry login
                        Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ErrorFinalizedLoginOperation, checkItem.Account.Name,
                            pi.ErrorCode, pi.StrippedLogData), accountItem: checkItem.Account, isError: true); 
                    }

                    return;
                }

                // Valid status is what ScheduleCampaign requires before it queues posts.
                Account.SetValidStatus();
            };

            this.Publisher.ScheduleConnectedItem(new CheckLoginPublisherItem(Account, started, finished, finished));
        }

        /// <summary>
        /// Forwards a status reported by the embedded browser to the publisher unchanged.
        /// </summary>
        public void ProcessMessageFromEmbeddedBrowser(ProcessingItemStatus itemStatus)
        {
            this.Publisher.ProcessMessageFromEmbeddedBrowser(itemStatus);
        }

        /// <summary>
        /// Opens the account's browser for the user; showDefaultSite additionally navigates to the
        /// account's login URL after the browser has initialized.
        /// </summary>
        public void OpenEmbeddedBrowser(bool showDefaultSite = false)
        {
            //Build the action to Execute
            Action runProcessing = () =>
            {
                //This will run in a separate thread
                var browser = BrowserProxyService.GetActiveBrowser(Account.UniqueName);
                browser.AccountName = Account.Name;

                browser.StartBrowserAndWaitToInitialize();
                browser.ShowBrowser();

                if (Account.UseManualLogin)
                {
                    browser.ShowConfirmButton();
                }

                if (showDefaultSite)
                {
                    browser.NavigateTo(Account.AccountEp.LoginUrl);
                }
            };

            CampaignServices.ExecuteAsync(runProcessing);
        }

        /// <summary>
        /// Queues the next post of a campaign for this account, or silently does nothing.
        /// </summary>
        public void ScheduleCampaign(Campaign campaign, HistoryScheduleItem schedulingItem)
        {
            if (Account.AccountStatus != AccountStatus.Valid)
            {
                //Cancel
                return;
            }

            // Allows at most one queued post per campaign for this account; the check runs on a
            // copy of the queue.
            if (this.Publisher.GetQueueCopy().Any(x => x is PostPublisherItem && (x as PostPublisherItem).Campaign == campaign))
            {
                //Could not schedule
                return;
            }

            // A null Post means there is nothing left to send for this history item.
            if (schedulingItem.Post == null)
            {
                //All items scheduled or error run updatecampaignResults to display status information
                return;
            }

            //Update sourceUrl and finalPost with links if necessary
            campaign.SetFinalSourceUrl(schedulingItem.Post);
            schedulingItem.FinalText = campaign.GetFinalPostText(schedulingItem.Post, Account);
            schedulingItem.SourceUrl = campaign.GetFinalSourceUrl(schedulingItem.Post, Account);

            // ChooseFirstCateg is true when the Gplus category is disabled, otherwise it takes the
            // scheduler's own flag; example: EnableGplusCategory false gives true regardless of
            // the flag.
            this.Publisher.Schedule(new PostPublisherItem(Account, BeforeSendCallback, SchedulePost_FinalizedCallback, SchedulePost_FinalizedCallback)
            {
                Campaign = campaign,
                Item = schedulingItem,
                PostText = schedulingItem.FinalText,
                //Done further above for plain text
                SourceUrl = schedulingItem.SourceUrl,
                ValidCategories = campaign.Scheduler.ValidCategories.GetStringArray(),
                InvalidCategories = campaign.Scheduler.InvalidCategories.GetStringArray(),
                ChooseFirstCateg = !campaign.Scheduler.EnableGplusCategory || campaign.Scheduler.ChooseFirstCateg
            });
        }

        /// <summary>
        /// Handles both success and error of a post: it applies error codes first and then, for
        /// final codes only, records the result.
        /// </summary>
        private void SchedulePost_FinalizedCallback(ProcessingItem processingItem, PublisherItem publisherItem)
        {
            var itemPost = publisherItem as PostPublisherItem;

            #region Partial Error Processing
            //Behavior is the same for all post success or error
            StandardErrorProcessing(processingItem);
            PostingErrorProcessing(processingItem, itemPost);

            
            // Returning here skips the statistics, FinalizeItem, the error fields and
            // PublishedDate, so the history item stays as it was.
            if (CampaignServices.IsTemporaryOrGlobalCode(processingItem.ErrorCode))
            {
                //Not final code, no reporting, retry posting later
                return;
            }
            #endregion
            #region Code branch on posting
            // A success clears the read-only counter that PostingErrorProcessing raises for this
            // destination.
            if (processingItem.IsSuccesfull)
            {
                itemPost.Item.Account.ResetDestinationReadOnlyCount(itemPost.Item.Destination);
            }
            #endregion
            #region Update post history
            // Counts every post with a final code, failed ones included.
            Profile.Statistics.IncrementPosts(CampaignServices.LocalDateTime, 1);

            //Quick dirty tab to show there was a publish
            Profile.RuntimeStatus.AddStatusItem(string.Format(Localizations.Status_PublishedPost, itemPost.Campaign.Name, itemPost.Account.Name), accountItem: itemPost.Account);

            // On success the JSON result is read as a string and passed to FinalizeItem; on
            // failure null is passed.
            string errorMessage = null;
            if (processingItem.IsSuccesfull)
            {
                errorMessage = processingItem.JsonResult.FromJson<String>();
            }
            else
            {
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ErrorFinalizedSendPost, itemPost.Campaign.Name,
                    processingItem.ErrorCode, processingItem.StrippedLogData), accountItem: itemPost.Account, isError: true);
            }

            itemPost.Item.Post.FinalizeItem(itemPost.Item, processingItem.IsSuccesfull, errorMessage);
            

            // The code is stored as text alongside the full LogData, not the stripped form used in
            // status lines.
            itemPost.Item.ErrorCode = processingItem.ErrorCode.ToString();
            itemPost.Item.ErrorMessage = processingItem.LogData;


            //Force percent and status update
            itemPost.Campaign.RefreshPublishingStatus();

            itemPost.Item.PublishedDate = CampaignServices.LocalDateTime;
            #endregion
                
        }

        #region Aux Operations for Post scheduling finalized

        /// <summary>
        /// Only error code 55 raises the destination's read-only counter; other codes leave it
        /// alone.
        /// </summary>
        private void PostingErrorProcessing(ProcessingItem processingItem, PostPublisherItem item)
        {
            if (processingItem.ErrorCode == 55)
            {
                //This is needed specially for wall posting, group posting can still get spam errors
                item.Item.Account.IncreaseDestinationReadOnlyCount(item.Item.Destination);
            }
        }
        #endregion

        /// <summary>
        /// Posts a status line when sending starts; items that are not posts are ignored.
        /// </summary>
        private void BeforeSendCallback(ProcessingItem processingItem, PublisherItem publisherItem)
        {
            var itemPost = publisherItem as PostPublisherItem;

            if (itemPost == null)
            {
                return;
            }

            //Quick dirty tab to show something is happening
            Profile.RuntimeStatus.AddStatusItem(String.Format(Localizations.Status_PublishingPost, itemPost.Campaign.Name, itemPost.Account.Name), accountItem: itemPost.Account);
        } 
        #endregion

        /// <summary>
        /// Restarts the account's browser with its proxy settings and cookies cleared, then calls
        /// Account.VerifyAccount when the browser finishes.
        /// </summary>
        public void VerifyAccount()
        {
            //This is to validate an account, delete the ACTIVE cookies
            var browser = BrowserProxyService.GetActiveBrowser(Account.UniqueName);
            browser.ProxyUrl = Account.ProxyUrl;
            browser.ProxyUsername = Account.ProxyUsername;
            browser.ProxyPwd = Account.ProxyPwd;
            browser.UseSOCKSProxy = Account.UseSOCKSProxy;
            // The external browser is stopped before the restart so the cookie deletion applies to
            // a fresh start.
            browser.KillExternalBrowser();
            browser.DeleteCookies = true;
            browser.FinalizedCallback = () => { Account.VerifyAccount(); };

            Action runProcessing = () =>
            {
                browser.StartBrowserAndWaitToInitialize();
            };

            CampaignServices.ExecuteAsync(runProcessing);
        }

        /// <summary>
        /// Same browser reset as VerifyAccount, but on completion the account returns to waiting
        /// for initialization, so the manager step logs it in again.
        /// </summary>
        public void ResetProxyAccount()
        {
            //This is to validate an account, delete the ACTIVE cookies
            var browser = BrowserProxyService.GetActiveBrowser(Account.UniqueName);
            browser.ProxyUrl = Account.ProxyUrl;
            browser.ProxyUsername = Account.ProxyUsername;
            browser.ProxyPwd = Account.ProxyPwd;
            browser.UseSOCKSProxy = Account.UseSOCKSProxy;
            browser.KillExternalBrowser();
            browser.DeleteCookies = true;
            browser.FinalizedCallback = () => { Account.SetWaitForInitStatus(); };

            Action runProcessing = () =>
            {
                browser.StartBrowserAndWaitToInitialize();

                // Reported only after StartBrowserAndWaitToInitialize returns.
                Runtime.AddStatusItem(string.Format(Localizations.StatusInfo_ResetProxy, Account.Name), accountItem: Account);
            };

            CampaignServices.ExecuteAsync(runProcessing);
        }

        /// <summary>
        /// Opens the link of a history item in the account's browser, but refuses while any item is
        /// queued for this account.
        /// </summary>
        public void BrowseEmbeddedHistoryItem(HistoryScheduleItem item)
        {
            // Any queued item counts, not just posts, so sync or login work also blocks browsing.
            if (Publisher.GetQueueCopy().Any())
            {
                //A task is operating with the account
                CampaignServices.MessageBoxDisplay(Localizations.StatusInfo_AccountEmbeddedBusy);
                return;
            }

            //Build the action to Execute
            Action runProcessing = () =>
            {
                //This will run in a separate thread
                var browser = BrowserProxyService.GetActiveBrowser(Account.UniqueName);
                browser.AccountName = Account.Name;

                browser.StartBrowserAndWaitToInitialize();
                browser.ShowBrowser();
                browser.NavigateTo(item.Link);
            };

            CampaignServices.ExecuteAsync(runProcessing);
        }
    }

    //Generate serialization contracts
    [DataContract]
    public class GroupSyncDTO
    {
        /// <summary>
        /// Name and Link are used for both groups and pages; the pages sync drops entries where
        /// either is null.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Link { get; set; }

        /// <summary>
        /// Only the group sync reads this, through GetGroupMemberFromText.
        /// </summary>
        [DataMember]
        public string MembersText { get; set; }
    }
}
