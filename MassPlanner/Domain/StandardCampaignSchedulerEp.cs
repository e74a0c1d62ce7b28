/*
 * Daily-slot scheduling strategy that spreads NumberOfPostsPerDay timers across the window from
 * Hour1Limit to Hour2Limit, each with a random skew. ExtractPostForScheduling gives the first
 * active post to the earliest timer that has started, is at most one hour-number late and is not
 * finished in today's PublishHistory, then moves the post to the front of history. PublishHistory
 * keeps one record per day and per timer hour and minute, pruned after four days. Changing the
 * limits or the post count rebuilds the timers and clears today's records. With RandomizeTimers
 * on, the first call on a new date does the same and then marks timers that have already passed as
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.DTO.Services;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class StandardCampaignSchedulerEp : Base.PropertyNotifier, ICampaignSchedulerEp
	{
        /// <summary>
        /// This is not a proto member, so after a reload the first CheckRandomizeTimers call only
        /// records the date and does not rebuild.
        /// </summary>
        DateTime RandomizeTimerLastUpdateDate;

        private bool _randomizeTimers;
        private bool _showTimers;
        private int _noPostsPerDay;
            
        public void ToggleShowTimers()
        {
            ShowTimers = !ShowTimers;
        }

		/// <summary>
		/// Each assignment here rebuilds the timers through a setter. Hour2Limit is set while
		/// Hour1Limit is still default(DateTime), so the final rebuild, after Hour1Limit, is the
		/// one that counts. Both limits use 2000-01-01 because the overnight test compares full
		/// DateTime values.
		/// </summary>
		public StandardCampaignSchedulerEp()
		{
		    NumberOfPostsPerDay = 5;
		    Hour2Limit = new DateTime(2000, 1, 1, 23, 59, 0);
            Hour1Limit = new DateTime(2000, 1, 1, 0, 0, 0);
		}

		public bool HasWhereTab
		{
			get { return true; }
		}

		public bool CanAddMultiplePostsAtOnce
		{
			get { return true; }
		}

		public bool CanSchedulePosts
		{
			get { return false; }
		}

        /// <summary>
        /// Always takes the first active post; the history list is not consulted.
        /// </summary>
        private Post GetNextPostInLine(Base.ObservableRangeCollection<Post> activePosts, Base.ObservableRangeCollection<Post> historyPosts)
        {
            return activePosts.FirstOrDefault();
        }

        public bool HasCustomScheduleBehavior
        {
            get { return false; }
        }

        public int MaxMinutesBeforeStoppingPost
        {
            get { return 180; }
        }


        
        public virtual Post ExtractPostForScheduling(Base.ObservableRangeCollection<Post> activePosts, Base.ObservableRangeCollection<Post> historyPosts)
        {
            CheckRandomizeTimers();

            var now = CampaignServices.LocalDateTime;
            var day = now.Date;
            // The sort key is hour*100+minute, so 09:05 gives 905 and timers are tried from
            // earliest to latest.
            foreach (var timer in Timers.OrderBy(x=>x.Start.Hour*100+x.Start.Minute))
            {
                if (now.Hour < timer.Start.Hour || (now.Hour == timer.Start.Hour && now.Minute < timer.Start.Minute))
                {
                    continue;
                }

                // Lateness is measured in hour numbers only. A 09:00 timer stays eligible until
                // 10:59 and is skipped from 11:00, so a slot can be served up to just under two
                // hours late.
                if (now.Hour - timer.Start.Hour > 1)
                {
                    continue;
                }

                // already assigned
                if (PublishingHistory.IsTimerAssignedOrOld(timer, day))
                {
                    // Finished is set both on assignment and by MarkPassedTimersAsFinalized, so a
                    // slot fires at most once per day.
                    continue;
                }


                var post = GetNextPostInLine(activePosts, historyPosts);
                // With no post waiting, the slot is left unfinished, so a post added later inside
                // the window can still use it.
                if (post == null)
                {
                    return null;
                }
                PublishingHistory.AssignPost(timer, day, post.Id);
                activePosts.Remove(post);
                historyPosts.Insert(0, post);
                return post;
            }
            return null;
        }

	    public virtual bool HasNoPosts(Base.ObservableRangeCollection<Post> activePosts, Base.ObservableRangeCollection<Post> historyPosts)
	    {
            // An empty history counts as all finished, so a campaign with no posts at all reports
            // true.
            return activePosts.Count == 0 && historyPosts.All(x => x.IsFinished);
	    }

        public int MaxNumberOfDestinationsToSchedulePerPost()
        {
            return 0;
        }

        #region Logic

        [ProtoMember(1)]
        public bool RandomizeTimers
        {
            get { return _randomizeTimers; }
            set
            {
                _randomizeTimers = value;
                RaisePropertyChanged();
            }
        }

        void CheckRandomizeTimers()
        {
            if (!RandomizeTimers) return;
            // The first call only records today's date, and timers are rebuilt from the next date
            // change on.
            if (RandomizeTimerLastUpdateDate == default(DateTime))
            {
                RandomizeTimerLastUpdateDate = CampaignServices.LocalDateTime.Date;
                return;
            }

            if (CampaignServices.LocalDateTime.Date != RandomizeTimerLastUpdateDate)
            {
                // new day
                RandomizeTimerLastUpdateDate = CampaignServices.LocalDateTime.Date;
                 
                // only affecting todays timers

                BuildSimplifiedPublishingTimers(PublishingHistory, Timers, _noPostsPerDay);
                // The rebuild cleared today's history, so timers whose new times are already
                // behind the current minute are marked finished here to stop them being served
                // late.
                MarkPassedTimersAsFinalized(PublishingHistory, Timers);
            }

        }

        /// <summary>
        /// Per-day record of which timers have fired, keyed by date and by timer hour and minute.
        /// </summary>
        [Serializable]
        [ProtoContract]
        public class PublishHistory
        {
            [ProtoMember(1)]
            public List<PublishHistoryItem> DaysList { get; set; }

            public PublishHistory()
            {
                DaysList=new List<PublishHistoryItem>();
            }

            public void ClearOldHistory(DateTime currentDate)
            {
                // Days more than four days older are dropped. On the 10th, an entry for the 5th (5
                // days old) goes, while one for the 6th (4 days old) stays.
                var removes = DaysList.Where(x => (currentDate.Date - x.Day.Date).TotalDays > 4).ToList();
                foreach (var publishHistoryItem in removes)
                {
                    DaysList.Remove(publishHistoryItem);
                }
            }

            public bool IsTimerAssignedOrOld(Timer timer, DateTime date)
            {
                // The lookup creates missing day and timer entries, so even a read adds records.
                var dayItem = GetHistoryItem(date);
                var timerItem = dayItem.GetTimerItem(timer);
                return timerItem.Finished;
            }

            public void EndPublishingForTimer(Timer timer, DateTime date)
            {
                var dayItem = GetHistoryItem(date);
                var timerItem = dayItem.GetTimerItem(timer);
                // Pruning after the lookup never removes the current day's entry, since its age is
                // zero.
                ClearOldHistory(date);
                timerItem.Finished = true;
            }

            private PublishHistoryItem GetHistoryItem(DateTime date)
            {
                var dayItem = DaysList.FirstOrDefault(x => x.Day == date.Date);
                if (dayItem == null)
                {
                    dayItem = new PublishHistoryItem {Day = date.Date};
                    DaysList.Add(dayItem);
                }
                return dayItem;
            }

            public void AssignPost(Timer timer, DateTime date, Guid postId)
            {
                var dayItem = GetHistoryItem(date);
                var timerItem = dayItem.GetTimerItem(timer);
                ClearOldHistory(date);
                timerItem.AssignPost(postId);
                EndPublishingForTimer(timer, date);
            }

            public Guid GetTargetPost(Timer timer, DateTime date)
            {
                var dayItem = GetHistoryItem(date);
                var timerItem = dayItem.GetTimerItem(timer);
                // Returns Guid.Empty when nothing was assigned to this timer on that day.
                return timerItem.PostId;
            }

            public void ClearDayHistory(DateTime date)
            {
                // Used by timer rebuilds so that today's old slot records do not match the new
                // timers.
                var removes = DaysList.Where(x => date.Date == x.Day.Date).ToList();
                foreach (var publishHistoryItem in removes)
                {
                    DaysList.Remove(publishHistoryItem);
                }
            }
        }

        [Serializable]
        [ProtoContract]
        public class PublishHistoryItem
        {
            [ProtoMember(1)]
            public DateTime Day { get; set; }

            [ProtoMember(2)]
            public List<PublishHistoryTimer> TimersList { get; set; }

            public PublishHistoryItem()
            {
                TimersList = new List<PublishHistoryTimer>();
            }

            internal PublishHistoryTimer GetTimerItem(Timer timer)
            {
                // Matching uses Timer.AreEqual, so two timers with the same hour and minute share
                // one record. Storing a copy keeps the record's key fixed if the live timer's
                // Start changes later.
                var timerItem = TimersList.FirstOrDefault(x => x.Timer.AreEqual(timer));
                if (timerItem == null)
                {
                    timerItem = new PublishHistoryTimer {Timer = new Timer(timer)};
                    TimersList.Add(timerItem);
                }
                return timerItem;
            }
        }

        [Serializable]
        [ProtoContract]
        public class PublishHistoryTimer
        {
            [ProtoMember(1)]
            public Timer Timer { get; set; }

            [ProtoMember(2)]
            public Guid PostId { get; set; }

            [ProtoMember(3)]
            public bool Finished { get; set; }

            public void AssignPost(Guid postId)
            {
                PostId = postId;
            }
        }


        internal void MarkPassedTimersAsFinalized(PublishHistory history, System.Collections.ObjectModel.ObservableCollection<Timer> timers)
        {
            DateTime currentDate = GetCampaignDate;
            DateTime now = GetCampaignTime;
            history.ClearOldHistory(currentDate);

            // Only timers strictly earlier than the current minute are closed. At 10:15 a 10:15
            // timer stays open; at 10:16 it is finished.
            foreach (var x in 
                timers.Where(x => x.Start.Hour < now.Hour || (x.Start.Hour == now.Hour && x.Start.Minute < now.Minute)))
            {
                history.EndPublishingForTimer(x, currentDate);
            }
        }


        public DateTime GetCampaignTime
        {
            get
            {
                return CampaignServices.LocalDateTime;
            }
        }

        public DateTime GetCampaignDate
        {
            get
            {
                return CampaignServices.LocalDateTime.Date;
            }
        }






        [ProtoMember(6)]
        private DateTime _hour1Limit;
        [ProtoMember(7)]
        private DateTime _hour2Limit;

        [ProtoMember(2)]
        public bool ShowTimers
        {
            get { return _showTimers; }
            set
            {
                _showTimers = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both limits are stored through their fields (tags 6 and 7), so a load does not rebuild
        /// the saved timers. Each change rebuilds today's timers and clears today's history.
        /// </summary>
        public DateTime Hour1Limit
        {
            get { return _hour1Limit; }
            set
            {
                _hour1Limit = value;
                RaisePropertyChanged();
                BuildSimplifiedPublishingTimers(PublishingHistory, Timers, _noPostsPerDay);

            }
        }

        public DateTime Hour2Limit
        {
            get { return _hour2Limit; }
            set
            {
                _hour2Limit = value;
                RaisePropertyChanged();
                BuildSimplifiedPublishingTimers(PublishingHistory, Timers, _noPostsPerDay);
            }
        }

        [ProtoMember(3)]
        public int NumberOfPostsPerDay
        {
            get
            {
                // Reading turns zero into 5, and the getter rebuilds the timers whenever their
                // count differs, so a plain get can replace all timers.
                if (_noPostsPerDay == 0)
                {
                    _noPostsPerDay = 5;
                }

                if (_noPostsPerDay != Timers.Count)
                {
                    BuildSimplifiedPublishingTimers(PublishingHistory, Timers, _noPostsPerDay);
                }
                return _noPostsPerDay;
            }
            set
            {
                // Zero means the default of 5, as in the getter.
                _noPostsPerDay = value == 0 ? 5 : value;
                // Timers are rebuilt only when the count changes; setting the same number keeps
                // today's times.
                if (_noPostsPerDay != Timers.Count)
                {
                    BuildSimplifiedPublishingTimers(PublishingHistory, Timers, _noPostsPerDay);
                    MarkPassedTimersAsFinalized(PublishingHistory, Timers);
                }
                RaisePropertyChanged();

            }
        }

	    private PublishHistory _publishingHistory;

        [ProtoMember(4)]
        public PublishHistory PublishingHistory
        {
            get
            {
                if (_publishingHistory==null)
                {
                    _publishingHistory=new PublishHistory();
                }
                return _publishingHistory;
            }
            set { _publishingHistory = value; }
        }

        /// <summary>
        /// Spreads noPostsPerDay slots evenly over the window and skews each one randomly. For
        /// 09:00–17:00 with 4 posts: startMinutes=540, window 480, slot 120, and Next(3,60) adds 3–59
        /// minutes, so slot 1 lands between 11:03 and 11:59. Equal limits mean the full 1440
        /// minutes. A start after the end means an overnight window: 22:00–02:00 gives
        /// 1440-1320+120=240.
        /// </summary>
        internal void BuildSimplifiedPublishingTimers(PublishHistory history, Base.ObservableRangeCollection<Timer> timers, int noPostsPerDay)
        {
            timers.Clear();

            history.ClearDayHistory(GetCampaignDate);

            int startMinutes = Hour1Limit.Hour * 60 + Hour1Limit.Minute;
            int totalMinutes = 24*60;
            if (Hour1Limit!=Hour2Limit)
            {
                if (Hour1Limit<Hour2Limit)
                {
                    totalMinutes = Hour2Limit.Hour*60 + Hour2Limit.Minute-Hour1Limit.Hour*60-Hour1Limit.Minute;
                }
                else
                {
                    totalMinutes = (24 * 60)-Hour1Limit.Hour*60-Hour1Limit.Minute +
                                      Hour2Limit.Hour*60+Hour2Limit.Minute;
                }
            }
           
           
            int minutesPerSlot = totalMinutes/noPostsPerDay;
            // With more posts than minutes, the slot is forced to 1 minute. A half-slot of 3 or
            // less uses Next(3,5), a skew of 3 or 4 minutes that can exceed the slot, so timers
            // may share a minute or fall out of order.
            if (minutesPerSlot < 1)
            {
                minutesPerSlot = 1;
            }
            var random = new Random();

            for (var i = 0; i < noPostsPerDay; i++)
            {
                // generic timmer
                int minutes = startMinutes + i * minutesPerSlot;
                // skew
                minutes += random.Next(3, minutesPerSlot/2 > 3 ? minutesPerSlot/2 : 5);
                // The modulo wraps past midnight: 1510 minutes becomes 70, which is 01:10. Only
                // hour and minute are kept, on the 2000-01-01 reference date.
                var slotTime = TimeSpan.FromMinutes(minutes%(24*60));
                timers.Add(new Timer { Start = new DateTime(2000, 1, 1, slotTime.Hours, slotTime.Minutes, 0)});

            }
        }

        private Base.ObservableRangeCollection<Timer> _timers;

        /// <summary>
        /// protobuf-net replaces the list through the setter, so saved timers are not added to the
        /// ones the constructor built.
        /// </summary>
        [ProtoMember(5, OverwriteList = true)]
        public Base.ObservableRangeCollection<Timer> Timers
        {
            get
            {
                if (_timers == null)
                {
                    _timers = new Base.ObservableRangeCollection<Timer>();
                }
                return _timers;
            }
            set { _timers = value; }
        }

        public virtual bool CanUsePostNow
        {
            get { return true; }
        }

        public virtual bool EnforceMinimumPostLimit
        {
            get { return true; }
        }

        #endregion
	}
}
