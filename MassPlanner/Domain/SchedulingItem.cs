/*
 * Decides whether a scheduled post is due at a given moment, in one of three modes: a single date,
 * chosen weekdays, or every N days counted from the start date. A caller passes the current time
 * to ShouldPublish. A true answer also records that calendar day in PublishedDays, so the same day
 * gives no second true while the entry is kept. StartDate seeds that list as well: a start at or
 * before now marks today as done, and a future start unmarks it. Entries older than three days are
 * pruned on every check.
 */
using System;
using System.Collections.Generic;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Services;

namespace MassPlanner.Domain
{
    [Serializable]
    public class SchedulingItem : PropertyNotifier
    {
        private DateTime _endDate;
        private bool _hasEndDate;
        private bool _isEnabled;
        private bool _isRepeat;
        private bool _isRepeatEveryXDays;
        /// <summary>
        /// Calendar dates (time part zero) that are already published. Checked before any mode
        /// rule, so a listed day always yields false.
        /// </summary>
        private List<DateTime> _publishedDays;
        private int _repeatEveryXDays;
        private DateTime _start;
        private bool[] weekDaysToPost;

        /// <summary>
        /// Defaults the interval to two days. The getter separately turns a stored 0 into 1.
        /// </summary>
        public SchedulingItem()
        {
            RepeatEveryXDays = 2;
        }

        /// <summary>
        /// Indexed by (int)DayOfWeek, so element 0 is Sunday and the array needs seven entries. A
        /// missing array reads as every day allowed.
        /// </summary>
        public bool[] WeekDaysToPost
        {
            get
            {
                if (weekDaysToPost == null)
                {
                    weekDaysToPost = new bool[] {true, true, true, true, true, true, true};
                }
                return weekDaysToPost;
            }
            set
            {
                weekDaysToPost = value;
                RaisePropertyChanged();
            }
        }

        public string StartDateText
        {
            get { return CampaignServices.DisplayDate(this.StartDate); }
        }

        /// <summary>
        /// An unset start becomes "now" through the setter, which also marks today as published. A
        /// fresh item therefore never fires on the day it was created.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                if (_start == default(DateTime))
                {
                    StartDate = CampaignServices.LocalDateTime;
                }

                return _start;
            }
            set
            {
                _start = value;
                // At 12:00, setting a start of yesterday 10:00 marks today as done, so the first
                // eligible day is tomorrow. Setting a start of tomorrow removes today's mark.
                if (_start <= CampaignServices.LocalDateTime)
                    AddPublishedDate(CampaignServices.LocalDateTime.Date);
                else
                    PublishedDays.Remove(CampaignServices.LocalDateTime.Date);
                RaisePropertyChanged();
                RaisePropertyChanged("StartDateText");
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                RaisePropertyChanged();
            }
        }

        public bool HasEndDate
        {
            get { return _hasEndDate; }
            set
            {
                _hasEndDate = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsRepeatActive
        {
            get { return IsRepeat || IsRepeatEveryXDays; }
        }

        /// <summary>
        /// Turning one repeat mode on turns the other off. Turning it off leaves the other alone,
        /// so both can be false, which selects single-date mode.
        /// </summary>
        public bool IsRepeat
        {
            get { return _isRepeat; }
            set
            {
                _isRepeat = value;
                if (_isRepeat)
                    _isRepeatEveryXDays = !value;
                RaisePropertyChanged();
                RaisePropertyChanged("IsRepeatEveryXDays");
                RaisePropertyChanged("IsRepeatActive");
            }
        }

        public bool IsRepeatEveryXDays
        {
            get { return _isRepeatEveryXDays; }
            set
            {
                _isRepeatEveryXDays = value;
                if (_isRepeatEveryXDays)
                    _isRepeat = !value;
                RaisePropertyChanged();
                RaisePropertyChanged("IsRepeat");
                RaisePropertyChanged("IsRepeatActive");
            }
        }

        /// <summary>
        /// A stored 0 reads as 1, so the modulo in IsValidRepeatDate never divides by zero.
        /// </summary>
        public int RepeatEveryXDays
        {
            get
            {
                if (_repeatEveryXDays == 0)
                    _repeatEveryXDays = 1;
                return _repeatEveryXDays;
            }
            set
            {
                _repeatEveryXDays = value;
                RaisePropertyChanged();
            }
        }

        public List<DateTime> PublishedDays
        {
            get
            {
                if (_publishedDays == null)
                {
                    _publishedDays = new List<DateTime>();
                }
                return _publishedDays;
            }
            set { _publishedDays = value; }
        }

        private void AddPublishedDate(DateTime date)
        {
            if (PublishedDays.Contains(date))
                return;
            PublishedDays.Add(date);
        }

        /// <summary>
        /// Pruning runs first, then the per-day and start-time guards, then exactly one mode rule.
        /// Only a mode rule that returns true records the day.
        /// </summary>
        public bool ShouldPublish(DateTime dateTime)
        {
            var day = dateTime.Date;

            ClearOldValue();

            if (PublishedDays.Contains(day))
                return false;
            if (dateTime < StartDate)
                return false;
            // IsRepeat is checked before IsRepeatEveryXDays, so weekday mode wins if both flags
            // are ever set.
            if (IsRepeat)
            {
                return ShouldPublishForIsRepeat(dateTime, day);
            }

            if (IsRepeatEveryXDays)
            {
                return ShouldPublishForIsRepeatEveryXDays(dateTime, day);
            }

            return ShouldPublishForSetDate(dateTime, day);
        }

        /// <summary>
        /// The earlier guard ensures dateTime is not before StartDate. With a start of 10:00, a
        /// check at 11:29 (89 minutes) publishes, and a check at 11:30 (90 minutes) does not.
        /// </summary>
        private bool ShouldPublishForSetDate(DateTime dateTime, DateTime date)
        {
            if ((dateTime - StartDate).TotalMinutes < 90)
            {
                AddPublishedDate(date);
                return true;
            }
            return false;
        }

        private bool ShouldPublishForIsRepeatEveryXDays(DateTime dateTime, DateTime date)
        {
            // Builds today's date at the start's time of day. The day passes from that time until
            // 90 minutes after it.
            var startDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, StartDate.Hour,
                StartDate.Minute, StartDate.Second);
            if (IsValidRepeatDate(date) && dateTime >= startDateTime && (dateTime - startDateTime).TotalMinutes < 90)
            {
                AddPublishedDate(date);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With a start of the 1st and N = 2, the 3rd gives 2 days, and 2 % 2 = 0, so it is valid.
        /// The 4th gives 1, so it is not. Dates before the start day are always invalid.
        /// </summary>
        public bool IsValidRepeatDate(DateTime date)
        {
            if (StartDate.Date > date)
            {
                return false;
            }
            return date.Subtract(StartDate.Date).Days%RepeatEveryXDays == 0;
        }

        private bool ShouldPublishForIsRepeat(DateTime dateTime, DateTime date)
        {
            // Same time-of-day construction as the every-N-days mode, with the weekday flag
            // standing in for the interval test.
            var startDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, StartDate.Hour,
                StartDate.Minute, StartDate.Second);
            if (IsValidDayOfTheWeek(dateTime) && dateTime >= startDateTime && (dateTime - startDateTime).TotalMinutes < 90)
            {
                AddPublishedDate(date);
                return true;
            }

            return false;
        }

        private bool IsValidDayOfTheWeek(DateTime dateTime)
        {
            return WeekDaysToPost[(int) dateTime.DayOfWeek];
        }

        /// <summary>
        /// Age is measured from CampaignServices.LocalDateTime, not from the time passed to
        /// ShouldPublish. Today's entry survives, so the per-day guard still holds.
        /// </summary>
        private void ClearOldValue()
        {
            PublishedDays.RemoveAll(x => (CampaignServices.LocalDateTime - x).TotalDays > 3);
        }

        private Guid _id;

        public Guid Id
        {
            // Guid.Empty is replaced on first read, as in DomainBase, so each item has its own id.
            get { return _id == Guid.Empty ? (_id = Guid.NewGuid()) : _id; }
            set
            {
                _id = value;
                RaisePropertyChanged();

            }
        }
    }
}
