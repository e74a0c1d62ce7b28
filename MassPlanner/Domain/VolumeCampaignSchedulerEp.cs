/*
 * Decides when a volume campaign may release its next queued post and when each account may
 * publish its share of posts already released. ExtractPostForScheduling is the entry point. It
 * checks the daily window, then stamps per-account items through CheckPerPostScheduling and
 * AdvancePostAccountTime. It then applies the gap between posts and the daily cap before moving
 * one post from the active list to the front of the history list. lastPublishDate,
 * PostScheduledToday and AccountSchedulers carry state between calls, and the numeric settings
 * clamp themselves whenever they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Services;
using ProtoBuf;
using MassPlanner.DTO;
using MassPlanner.Properties;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class VolumeCampaignSchedulerEp : PropertyNotifier, ICampaignSchedulerEp
    {
        public bool CanUsePostNow { get { return false; } }

        public VolumeCampaignSchedulerEp()
        {
            // Defaults are 480 minutes between released posts, 300 to 600 seconds between items of
            // one account, and a window spanning the whole day. MaxPostsPerDay is not set here, so
            // its getter turns the zero field into 3.
            MinimumUniquePostsMinutes = 60*8;
            MinimumPostSeconds = 300;
            MaximumPostSeconds = 600;

            MaximumPostsPerUniquePost = 50;

            Hour2Limit = new DateTime(2000, 1, 1, 23, 59, 0);
            Hour1Limit = new DateTime(2000, 1, 1, 0, 0, 0);

            PublishOnAllDestinations = true;
        }

        public bool CanAddMultiplePostsAtOnce
        {
            get { return true; }
        }

        public bool CanSchedulePosts
        {
            get { return false; }
        }

        private DateTime _hour1Limit;
        public DateTime Hour1Limit
        {
            get { return _hour1Limit; }
            set
            {
                _hour1Limit = value;
                RaisePropertyChanged();
            }
        }

        private DateTime _hour2Limit;
        public DateTime Hour2Limit
        {
            get { return _hour2Limit; }
            set
            {
                _hour2Limit = value;
                RaisePropertyChanged();
            }
        }

        private int _postScheduledToday;

        [ProtoMember(1)]
        public int PostScheduledToday
        {
            get { return _postScheduledToday; }
            set { _postScheduledToday = value; RaisePropertyChanged();
            }
        }
        public bool HasCustomScheduleBehavior { get { return true; } }
        /// <summary>
        /// 2880 minutes; CampaignScheduler.StopOldPosts stops unfinished posts whose scheduled date
        /// is older than this.
        /// </summary>
        public int MaxMinutesBeforeStoppingPost { get { return 60 * 48; } }
        public bool HasWhereTab { get { return true; } }

        /// <summary>
        /// Time of the last released post. It drives the gap check, the daily counter reset and the
        /// waiting text, and VolumeStartPostNow moves it back to open the gap at once.
        /// </summary>
        private DateTime lastPublishDate;
        private string _publishingCurrentStatusText;

        public string PublishingCurrentStatusText
        {
            get {
                // The waiting text shows when the gap ends; a post released at 09:00 with the
                // default 480 minutes reads as waiting until 17:00.
                if (IsWaitingForNextPost)
                {
                    return String.Format(Localizations.AccountStatusInfo_VolumeWaitingPost, lastPublishDate.AddMinutes(MinimumUniquePostsMinutes));
                }
                else if (HasFinishedPostsForTheDay)
                {
                    return Localizations.AccountStatusInfo_VolumeFinishedDay;
                }
                return Localizations.AccountStatusInfo_VolumePublishing; }
            
        }
        
        public bool IsWaitingForNextPost { get { return _isWaitingForNextPost; } set { _isWaitingForNextPost = value; RaisePropertyChanged(); RaisePropertyChanged("PublishingCurrentStatusText"); } }

        public bool HasFinishedPostsForTheDay { get { return _hasFinishedPostsForTheDay; } set { _hasFinishedPostsForTheDay = value; RaisePropertyChanged(); RaisePropertyChanged("PublishingCurrentStatusText"); } }

        public Post ExtractPostForScheduling(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts)
        {
            // Outside the window nothing happens, not even the per-account stamping below.
            if (!CanPublishNow)
                return null;

            // Stamping runs before the gap and cap checks, so accounts keep working through
            // already released posts even while no new post may be taken.
            CheckPerPostScheduling(historyPosts);
            DateTime now = CampaignServices.LocalDateTime;
            // Comparing calendar dates makes the cap apply per local day.
            if (now.Date != lastPublishDate.Date)
            {
                PostScheduledToday = 0;
            }

            // When every released post is finished, including an empty history, account times go
            // back to the default DateTime. The next AdvancePostAccountTime then gives each
            // account the current time instead of a random delay.
            if (historyPosts.All(x => x.IsFinished))
            {
                IsWaitingForNextPost = true;
                foreach (var pair in AccountSchedulers)
                {
                    var accountScheduler = pair.Value;
                    accountScheduler.NextPublishTime = new DateTime();
                }
            }
            else
            {
                IsWaitingForNextPost = false;
                // While posts are still running, a new one is held back until at least one
                // account's next publish time lies MinimumUniquePostsMinutes or more in the past;
                // an empty AccountSchedulers makes All true and also returns null.
                if (AccountSchedulers.All(x => (CampaignServices.LocalDateTime - x.Value.NextPublishTime).TotalMinutes < MinimumUniquePostsMinutes))
                    return null;
            }


            if ((CampaignServices.LocalDateTime - lastPublishDate).TotalMinutes < MinimumUniquePostsMinutes)
                    return null;


            // With a cap of 3, the first three releases pass, and the next call sets
            // HasFinishedPostsForTheDay and returns null until the date changes.
            if (PostScheduledToday < MaxPostsPerDay)
            {

                HasFinishedPostsForTheDay = false;
                var post = activePosts.FirstOrDefault();
                if (post != null)
                {
                    lastPublishDate = CampaignServices.LocalDateTime;
                    PostScheduledToday++;
                    activePosts.Remove(post);
                    // Inserting at index 0 keeps history ordered newest first, which
                    // GetNextItemsToPublish relies on when it reverses it.
                    historyPosts.Insert(0, post);
                    return post;
                }
            }
            else
            {
                HasFinishedPostsForTheDay = true;
                IsWaitingForNextPost = false;
            }
            return null;
        }

        private bool _isWaitingForNextPost;

        private bool _hasFinishedPostsForTheDay;

        public bool CanPublishNow
        {
            get
            {
                var now = CampaignServices.GetAllMinutes(CampaignServices.LocalDateTime);
                var p1 = CampaignServices.GetAllMinutes(Hour1Limit);
                var p2 = CampaignServices.GetAllMinutes(Hour2Limit);



                // Equal limits mean no window. If Hour1Limit is lower, now must lie between them
                // inclusive; if it is higher, the window wraps, so limits of 22:00 and 06:00
                // accept 23:00 and 05:00 but not 12:00.
                if (p1 == p2)
                    return true;
                else if (p1 < p2)
                {
                    return now >= p1 && now <= p2;
                }
                else
                {
                    return now >= p1 || now <= p2;
                }
            }


        }

        


        /// <summary>
        /// After a reset, an account's first item gets the current time. Later ones are pushed out
        /// by rnd between MinimumPostSeconds and MaximumPostSeconds, 300 to 600 seconds by default.
        /// </summary>
        public void AdvancePostAccountTime(Post post, string accountUniqueName)
        {
            DateTime prevDate = GetAccountScheduler(accountUniqueName).NextPublishTime;
            if (prevDate == new DateTime())
            {
                GetAccountScheduler(accountUniqueName).NextPublishTime = CampaignServices.LocalDateTime;
            }
            else
            {
                GetAccountScheduler(accountUniqueName).NextPublishTime = CampaignServices.LocalDateTime.AddSeconds(rnd.Next(MinimumPostSeconds, MaximumPostSeconds));
            }
        }

        private Dictionary<string, AccountScheduler> _accountSchedulers;
        public Dictionary<string, AccountScheduler> AccountSchedulers
        {
            get
            {
                if (_accountSchedulers == null)
                {
                    _accountSchedulers = new Dictionary<string, AccountScheduler>();
                }
                return (_accountSchedulers);
            }
            set
            {
                _accountSchedulers = value;
            }
        }

        public AccountScheduler GetAccountScheduler(string uniqueName)
        {
            if (!AccountSchedulers.ContainsKey(uniqueName))
            {
                AccountSchedulers.Add(uniqueName, new AccountScheduler());
            }
            return (AccountSchedulers[uniqueName]);
        }

        /// <summary>
        /// The first read of PublishOnAllDestinations on each instance sets this flag and forces
        /// the value to true, discarding anything assigned before that read.
        /// </summary>
        bool bublishOnAllDestinationsV1;

        private bool _publishOnAllDestinations;

        public bool PublishOnAllDestinations
        {
            get {
                if (!bublishOnAllDestinationsV1)
                {
                    bublishOnAllDestinationsV1 = true;
                    _publishOnAllDestinations = true;
                }
                return _publishOnAllDestinations; }
            set { _publishOnAllDestinations = value; RaisePropertyChanged(); }
        }

        private void CheckPerPostScheduling(ObservableRangeCollection<Post> historyPosts)
        {
            // Each account that is due, meaning its next publish time is not in the future, gets
            // exactly one undated, unscheduled, unfinalized item per post stamped on each call.
            // Stamping moves the account's time forward, which keeps it skipped until that time
            // passes.
            foreach (var post in historyPosts.Where(x => !x.IsFinished))
            {

                foreach (var accountScheduler in post.AccountSchedulers)
                {
                    if (GetAccountScheduler(accountScheduler.Key).NextPublishTime >= CampaignServices.LocalDateTime)
                        continue;

                    var item = post.ScheduleItems.FirstOrDefault(x => x.AccountUniqueName == accountScheduler.Key && !x.IsFinalized && !x.IsScheduled && !x.ScheduledDate.HasValue);

                    if (item == null)
                        continue;
                    AdvancePostAccountTime(post, accountScheduler.Key);

                    item.ScheduledDate = GetAccountScheduler(accountScheduler.Key).NextPublishTime;
                    item.IsScheduled = true;
                }
            }
        }

        public bool HasNoPosts(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts)
        {
            return activePosts.Count == 0 && historyPosts.All(x => x.IsFinished);
        }

        

        /// <summary>
        /// Zero means no cap, because SchedulePost trims destinations only when this is above zero.
        /// </summary>
        public int MaxNumberOfDestinationsToSchedulePerPost()
        {
            if (PublishOnAllDestinations)
                return 0;

            return MaximumPostsPerUniquePost;
        }

        public bool EnforceMinimumPostLimit { get { return true; } }

        int minimumPostSeconds;
        [ProtoMember(2)]
        public int MinimumPostSeconds { get {
            // Reading clamps: below 30 becomes 30, and a minimum at or above the maximum sets the
            // maximum to -1, which the MaximumPostSeconds getter turns into minimum + 60. For
            // example, min 700 and max 600 yield max 760; these setters raise PropertyChanged
            // during reads.
            if (minimumPostSeconds < 30)
            {
                MinimumPostSeconds = 30;
            }
            if (minimumPostSeconds >= maximumPostSeconds)
            {
                MaximumPostSeconds = -1;
            }
            return minimumPostSeconds; } set { minimumPostSeconds = value; RaisePropertyChanged(); }
        }

        int maximumPostSeconds;
        [ProtoMember(3)]
        public int MaximumPostSeconds
        {
            get {
                if (maximumPostSeconds < 35 || maximumPostSeconds <= minimumPostSeconds)
                {
                    MaximumPostSeconds = (this.minimumPostSeconds) + 60;
                }
                return maximumPostSeconds; } set { maximumPostSeconds = value; RaisePropertyChanged(); }
        }


        private int _minimumUniquePostsMinutes;

        [ProtoMember(4)]
        public int MinimumUniquePostsMinutes
        {
            get
            {
                if (_minimumUniquePostsMinutes < 10)
                {
                    MinimumUniquePostsMinutes = 10;
                }
                return _minimumUniquePostsMinutes;
            }
            set { _minimumUniquePostsMinutes = value; RaisePropertyChanged(); }
        }

        private int _maximumPostsPerUniquePost;
        [ProtoMember(5)]
        public int MaximumPostsPerUniquePost
        {
            get {
                // Zero or negative becomes 1, so the destination cap is never zero when
                // PublishOnAllDestinations is off.
                if (_maximumPostsPerUniquePost <= 0)
                {
                    MaximumPostsPerUniquePost = 1;
                }
                return _maximumPostsPerUniquePost; }
            set { _maximumPostsPerUniquePost = value; RaisePropertyChanged(); }
        }

        private int maxPostsPerDay;
        [ProtoMember(6)]
        public int MaxPostsPerDay
        {
            get
            {
                // Values outside 1 to 100 fall back to 3, written to the field directly and so
                // without a change notification.
                if (maxPostsPerDay < 1 || maxPostsPerDay > 100)
                {
                    maxPostsPerDay = 3;
                }
                return maxPostsPerDay;
            }
            set
            {
                maxPostsPerDay = value;
                RaisePropertyChanged();
            }
        }


        public void VolumeStartPostNow()
        {
            // Places the last release one minute beyond the gap (481 minutes ago by default), so
            // the next ExtractPostForScheduling passes the gap check; the window, cap and account
            // checks still apply.
            lastPublishDate = CampaignServices.LocalDateTime.AddMinutes(-MinimumUniquePostsMinutes - 1);
        }
    }
}
