/*
 * Turns a released post into per-destination schedule items and leaves timing rules to an
 * ICampaignSchedulerEp chosen by CampaignType. ExecuteSchedulerStep asks that strategy for the
 * next due post, while PostNow moves a chosen post by hand. Both then raise a low-post
 * notification if due, trim the history and build the post's destination matrix in SchedulePost.
 * GetNextItemsToPublish later hands out at most one schedulable item per account, and StopOldPosts
 * stops posts that have run longer than the strategy allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.DTO;
using MassPlanner.DTO.Services;
using MassPlanner.ViewModel;
using System.ServiceModel.Syndication;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using ProtoBuf;
using MassPlanner.DTO.Utils;
using Xceed.Wpf.Toolkit;

namespace MassPlanner.Domain
{
    [Serializable]
    public class CampaignScheduler : PropertyNotifier
    {

        private string _validCategories;
        private string _invalidCategories;
        private bool _chooseFirstCateg;
        private int _numberOfPostsToTriggerNotification;

        /// <summary>
        /// Null until SchedulerEp is first read, which then creates it from CampaignType.
        /// </summary>
        private ICampaignSchedulerEp schedulerEp;

        private bool _enableGplusCategory;

        public bool EnableGplusCategory
        {
            get { return _enableGplusCategory; }
            set { _enableGplusCategory = value; RaisePropertyChanged(); }
        }

        public CampaignType CampaignType { get; set; }

        /// <summary>
        /// Excluded from binary serialization, so after such a restore it holds no value until
        /// Campaign is assigned again.
        /// </summary>
        [NonSerialized]
        private Campaign _campaign;


        public string ValidCategories
        {
            get { return _validCategories; }
            set { _validCategories = value; RaisePropertyChanged(); }
        }

        public string InvalidCategories
        {
            get { return _invalidCategories; }
            set { _invalidCategories = value; RaisePropertyChanged(); }
        }

        public bool ChooseFirstCateg
        {
            get { return _chooseFirstCateg; }
            set { _chooseFirstCateg = value; RaisePropertyChanged(); }
        }


        public bool IsStandardCampaign { get { return CampaignType == CampaignType.Standard; } }

        public bool IsVolumeCampaign { get { return CampaignType == CampaignType.Volume; } }

        public CampaignScheduler(CampaignType campaignType)
        {

            CampaignType = campaignType;

            ChooseFirstCateg = true;
            

            // Warns when five posts remain queued; zero disables the warning in
            // CheckLowPostNotifications.
            NumberOfPostsToTriggerNotification = 5;
        }

        public int NumberOfPostsToTriggerNotification
        {
            get { return _numberOfPostsToTriggerNotification; }
            set { _numberOfPostsToTriggerNotification = value; RaisePropertyChanged(); }
        }

        public bool HasWhereTab { get { return SchedulerEp.HasWhereTab; } }
        public bool CanAddMultiplePostsAtOnce { get { return SchedulerEp.CanAddMultiplePostsAtOnce; } }
        public bool CanSchedulePosts { get { return SchedulerEp.CanSchedulePosts; } }

        [ProtoMember(2)]
        public ICampaignSchedulerEp SchedulerEp
        {
            get
            {
                // Resolved once and reused; assigning SchedulerEp replaces the strategy.
                if (schedulerEp == null)
                {
                    schedulerEp = EpResolver.GetCampaignSchedulerEp(CampaignType);
                }
                return schedulerEp;
            }
            set { schedulerEp = value; RaisePropertyChanged(); }
        }

        #region Volume

        public bool ExecuteSchedulerStep(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts, ObservableRangeCollection<CampaignDestinationListtWrapper> campaignDestinationListWrappers)
        {
            // The strategy applies its timing rules and itself moves the post from activePosts to
            // historyPosts, so null means nothing is due and this step returns false.
            Post post = SchedulerEp.ExtractPostForScheduling(activePosts, historyPosts);

            if (post == null)
                return false;

            CheckLowPostNotifications(activePosts);
            CheckHistoryLimits(historyPosts);

            SchedulePost(post, campaignDestinationListWrappers);

            return true;
        }

        public List<Tuple<string, HistoryScheduleItem>> GetNextItemsToPublish(ObservableRangeCollection<Post> historyPosts)
        {
            // History is newest first, so reversing puts the oldest unfinished post first. Each
            // account then gets the first schedulable item from the oldest post that has one, and
            // Schedule() is called on it before it is returned.
            var posts = historyPosts.Where(x => !x.IsFinished).Reverse().ToList();
            var accounts = posts.SelectMany(x => x.AccountSchedulers.Select(y => y.Key)).Distinct();
            var items = posts.SelectMany(x => x.ScheduleItems.Where(y => y.CanBeScheduled())).ToList();

            var results = new List<Tuple<string, HistoryScheduleItem>>();

            foreach (var account in accounts)
            {
                var item = items.FirstOrDefault(x => x.AccountUniqueName == account);

                if (item == null)
                    continue;

                item.Schedule();
                results.Add(new Tuple<string, HistoryScheduleItem>(account, item));
            }

            return results;
        }

        public void PostNow(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts, Post post, ObservableRangeCollection<CampaignDestinationListtWrapper> campaignDestinationListWrappers)
        {
            // Each collection is locked around its own change. The notification check and trimming
            // run after the insert so they see the new counts.
            lock (activePosts)
            {
                activePosts.Remove(post);
            }

            lock (historyPosts)
            {
                historyPosts.Insert(0, post);
            }

            CheckLowPostNotifications(activePosts);
            CheckHistoryLimits(historyPosts);

            SchedulePost(post, campaignDestinationListWrappers);
        }

        private void SchedulePost(Post post, ObservableRangeCollection<CampaignDestinationListtWrapper> campaignDestinationListWrappers)
        {
            // Only selected destination lists count. An account present in several lists is
            // registered once through Distinct.
            var destinationLists = campaignDestinationListWrappers.Where(x => x.IsSelected).Select(x => x.WrappedElement).ToList();
            var accounts = destinationLists.SelectMany(x => x.GetSelectedAccounts()).Distinct();

            post.ScheduleSetAccounts(accounts);

            var historyScheduleItems = new List<HistoryScheduleItem>();

            // Strategies with custom schedule behavior get items with a null ScheduledDate and
            // stamp them per account later; the rest get the current time for every item.
            DateTime? scheduledDate = null;
            if (!SchedulerEp.HasCustomScheduleBehavior)
            {
                scheduledDate = CampaignServices.LocalDateTime;
            }

            // Accounts are visited in random order. Because a page or group whose Link is already
            // listed is skipped, a destination shared by several accounts goes to whichever
            // account comes first in that order.
            foreach (var account in destinationLists.SelectMany(x => x.GetSelectedAccountsWrapper()).Randomize())
            {
                if (!post.CanHandleAccount(account.WrappedElement))
                    continue;

                foreach (var page in account.WrappedPages.Where(x => x.IsSelected))
                {
                    if (historyScheduleItems.Any(x => x.Destination.Link == page.WrappedElement.Link))
                        continue;

                    var historyItem = new HistoryScheduleItem
                    {
                        AccountName = account.WrappedElement.Name,
                        AccountPlatform = account.WrappedElement.PlatformRoot,
                        AccountUniqueName = account.WrappedElement.UniqueName,
                        Destination = page.WrappedElement,
                        ScheduledDate = scheduledDate,
                        Post = post
                    };

                    historyScheduleItems.Add(historyItem);
                }


                foreach (var group in account.WrappedGroups.Where(x => x.IsSelected))
                {
                    if (historyScheduleItems.Any(x => x.Destination.Link == group.WrappedElement.Link))
                        continue;

                    var historyItem = new HistoryScheduleItem
                    {
                        AccountName = account.WrappedElement.Name,
                        AccountPlatform = account.WrappedElement.PlatformRoot,
                        AccountUniqueName = account.WrappedElement.UniqueName,
                        Destination = group.WrappedElement,
                        ScheduledDate = scheduledDate,
                        Post = post
                    };

                    historyScheduleItems.Add(historyItem);
                }


                // Walls are added without the Link check used for pages and groups.
                if (account.WrappedWall.IsSelected)
                {
                    historyScheduleItems.Add(new HistoryScheduleItem
                    {
                        AccountName = account.WrappedElement.Name,
                        AccountPlatform = account.WrappedElement.PlatformRoot,
                        AccountUniqueName = account.WrappedElement.UniqueName,
                        Destination = account.WrappedWall.WrappedElement,
                        ScheduledDate = scheduledDate,
                        Post = post
                    });
                }
            }

            // A positive cap keeps a random subset: 120 items with a cap of 50 leave 50, while
            // zero keeps them all.
            var maxToPost = SchedulerEp.MaxNumberOfDestinationsToSchedulePerPost();
            if(maxToPost > 0)
            {
                historyScheduleItems = historyScheduleItems.Randomize().Take(maxToPost).ToList();
            }

            post.ScheduleSetMatrix(historyScheduleItems);
        }
        #endregion
        private void CheckLowPostNotifications(ObservableRangeCollection<Post> activePosts)
        {
            // Fires only when the count equals the threshold exactly, such as when the list drops
            // from 6 to 5 by default, so each crossing gives one notification.
            if (NumberOfPostsToTriggerNotification == 0)
                return;
            if (activePosts.Count == NumberOfPostsToTriggerNotification)
            {
                var viewModel = IOCProvider.Instance.Get<TopViewModel>();
                viewModel.CampaignViewModel.AddLowPostNotification(Campaign);
            }
        }

        private void CheckHistoryLimits(ObservableRangeCollection<Post> historyPosts)
        {
            // Each caller inserts one post before this runs, so removing the single last, oldest
            // entry keeps history at 500.
            lock (historyPosts)
            {
                if (historyPosts.Count > 500)
                {
                    historyPosts.RemoveAt(historyPosts.Count - 1);
                }
            }
        }

        public bool HasNoPosts(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts)
        {
            return SchedulerEp.HasNoPosts(activePosts, historyPosts);
        }

        public void StopOldPosts(ObservableRangeCollection<Post> historyPosts)
        {
            // Compares each unfinished post's ScheduledDate with the strategy's limit, such as
            // 2880 minutes for the volume scheduler, and stops the posts that exceed it.
            var oldPosts = historyPosts.Where(x => !x.IsFinished &&
            (CampaignServices.LocalDateTime - x.ScheduledDate).TotalMinutes > SchedulerEp.MaxMinutesBeforeStoppingPost
            );

            foreach (var post in oldPosts)
            {
                post.Stop();
            }
        }

        public bool EnforceMinimumPostLimit { get { return SchedulerEp.EnforceMinimumPostLimit; } }


        public Campaign Campaign
        {
            get
            {
                return _campaign;
            }
            set
            {
                _campaign = value;
            }
        }
    }
}
