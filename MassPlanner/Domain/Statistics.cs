/*
 * Records posts sent per calendar day and follow/unfollow totals, and turns the daily counts into
 * chart data and averages. IncrementPosts fills PostsPerDay, the one shared store. StatsData,
 * Start, End, Interval and BuildAverages all read that store through GetStats, which counts a
 * missing day as zero. Start and End widen the recorded range by 30 days on each side, and
 * StatsData walks that wider range one day at a time. RefreshData announces StatsData again and
 * rebuilds the averages over the recorded days only, storing them in AverageSelectionResults for
 * binding.
 */
namespace MassPlanner.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MassPlanner.Domain.Base;

    /// <summary>
    /// One chart point, a day and its post count, as produced by StatsData.
    /// </summary>
    public class StatisticsItem
    {
        private int numberPerDay;
        private DateTime currentDate;

        public int NumberPerDay
        {
            get { return numberPerDay; }
            set { numberPerDay = value; }
        }

        public DateTime CurrentDate
        {
            get { return currentDate; }
            set { currentDate = value; }
        }
    }

    [Serializable]
    public class Statistics : DomainBase
    {
        private int _totalPostsSent;
        private int _totalUniquePostsSent;
        private int totalNumberOfFollowedBackPersons;
        private int totalNumberOfFollowedPersons;
        private int totalNumberOfUnFollowedPersons;
        private int igTotalNumberOfUnFollowedPersons;
        private int igTotalNumberOfFollowedPersons;


        private AverageSelectionResults _averageSelectionResults;

        #region PROPERTIES

        #region Statistics data
        /// <summary>
        /// Keys are always midnight dates, because IncrementPosts and GetStats strip the time of
        /// day before using a key.
        /// </summary>
        private Dictionary<DateTime, int> _postPerDay;
        public Statistics()
        {
            PostsPerDay = new Dictionary<DateTime, int>();
            
        }
        /// <summary>
        /// Adds to both the running total and the day's bucket; e.g. calls with 3 at 09:00 and 2 at
        /// 17:00 of one day leave that day at 5 and raise TotalPostsSent by 5.
        /// </summary>
        public void IncrementPosts(DateTime day, int totalPerPost)
        {
            this.TotalPostsSent = this.TotalPostsSent + totalPerPost;
            // Dropping the time keeps all posts of one day under one key; without it every
            // distinct time would open its own entry.
            day = day.Date;

            if (!this.PostsPerDay.ContainsKey(day))
            {
                this.PostsPerDay.Add(day, 0);
            }

            PostsPerDay[day] = PostsPerDay[day] + totalPerPost;
        }

        public void IncrementUniquePosts(DateTime day)
        {
            this.TotalUniquePostsSent = this.TotalUniquePostsSent + 1;
        }

        public AverageSelectionResults AverageSelectionResults
        {
            get { return _averageSelectionResults; }
            set { _averageSelectionResults = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Walks every day from start to end inclusive; e.g. days with 3, 0 and 5 posts give total
        /// 8, min 0, max 5 and average 8/3 ≈ 2.67. If start is after end the loop never runs and
        /// every result stays zero.
        /// </summary>
        public AverageSelectionResults BuildAverages(DateTime statsSelectionStart, DateTime statsSelectionEnd)
        {
            var results = new AverageSelectionResults();
            var day = statsSelectionStart;
            var sum = 0;
            var count = 0;
            var min = int.MaxValue;
            var max = 0;
            while (day <= statsSelectionEnd)
            {
                var postsOnDay = GetStats(day);
                sum += postsOnDay;
                count++;
                if (postsOnDay < min) min = postsOnDay;
                if (postsOnDay > max) max = postsOnDay;
                day = day.AddDays(1);
            }
            // Guards the division, and keeps the int.MaxValue seed out of MinPostPerDay when no
            // day was visited.
            if (count > 0)
            {
                results.TotalNumberOfPosts = sum;
                results.MaxPostPerDay = max;
                results.MinPostPerDay = min;
                results.AveragePostsPerDay = (sum * 1.0) / count;
            }
            // Assigning through the property raises a change event, so bound views update as well
            // as the caller.
            this.AverageSelectionResults = results;
            return results;
        }

        /// <summary>
        /// Uses the first and last recorded day; with no data both are DateTime.MinValue, so one
        /// day is walked and every value comes out zero.
        /// </summary>
        internal AverageSelectionResults BuildAverages()
        {
            return BuildAverages(this.GetActualStart(), this.GetActualEnd());
        }


        #region Persons statistics
        public int TotalNumberOfFollowedPersons
        {
            get { return totalNumberOfFollowedPersons; }
            set { totalNumberOfFollowedPersons = value;RaisePropertyChanged(); }
        }

        public int IgTotalNumberOfFollowedPersons
        {
            get { return igTotalNumberOfFollowedPersons; }
            set { igTotalNumberOfFollowedPersons = value; RaisePropertyChanged(); }
        }

        public int TotalNumberOfFollowedBackPersons
        {
            get { return totalNumberOfFollowedBackPersons; }
            set { totalNumberOfFollowedBackPersons = value; RaisePropertyChanged(); }
        }

        public int TotalNumberOfUnFollowedPersons
        {
            get { return totalNumberOfUnFollowedPersons; }
            set { totalNumberOfUnFollowedPersons = value; RaisePropertyChanged(); }
        }

        public int IgTotalNumberOfUnFollowedPersons
        {
            get { return igTotalNumberOfUnFollowedPersons; }
            set { igTotalNumberOfUnFollowedPersons = value; RaisePropertyChanged(); }
        }

        public void IncrementPersonsFollowedStatistics(int nrPersons)
        {
            TotalNumberOfFollowedPersons = TotalNumberOfFollowedPersons + nrPersons;
        }

        public void IncrementPersonsFollowedBackStatistics(int nrPersons)
        {
            TotalNumberOfFollowedBackPersons = TotalNumberOfFollowedBackPersons + nrPersons;
        }

        public void IncrementPersonsUnFollowedStatistics(int nrPersons)
        {
            TotalNumberOfUnFollowedPersons = TotalNumberOfUnFollowedPersons + nrPersons;
        }
        #endregion

        public int TotalUniquePostsSent
        {
            get { return _totalUniquePostsSent; }
            set { _totalUniquePostsSent = value; RaisePropertyChanged(); }
        }
        public int TotalPostsSent
        {
            get { return _totalPostsSent; }
            set { _totalPostsSent = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Rebuilt on every read and raises no event by itself, which is why RefreshData raises one
        /// for it.
        /// </summary>
        public List<StatisticsItem> StatsData
        {
            get
            {
                var current = this.Start;

                var list = new List<StatisticsItem>();
                // Stops the walk 15 days past today in UTC, so a distant End does not produce a
                // long list.
                var maximumEndDate = DateTime.UtcNow.Date.AddDays(15);
                // At least one item is always added before the end tests run.
                while (true)
                {
                    list.Add(new StatisticsItem { NumberPerDay = GetStats(current), CurrentDate = current });
                    current = current.AddDays(1);

                    if (current > this.End || current > maximumEndDate)
                        break;
                }

                return list;
            }
        }

        /// <summary>
        /// Spacing for chart labels: a span under 15 days gives 1, otherwise totalDays / 15 + 1,
        /// e.g. 100 days gives 7; from 300 days on the result would pass 20 and is held at 20.
        /// </summary>
        public int Interval
        {
            get
            {
                var totalDays = this.End.Subtract(this.Start).Days;

                if (totalDays < 15)
                    return 1;

                var interval = totalDays / 15 + 1;

                return interval > 20 ? 20 : interval;
            }
        }

        public DateTime Start
        {
            get
            {
                // With no data the range runs one year either side of now, with the time of day
                // included.
                if (PostsPerDay.Count == 0) return DateTime.Now.AddYears(-1);
                // Pads thirty days before the first recorded day; End pads thirty days after the
                // last.
                return GetActualStart().AddDays(-30);
            }
        }

        public DateTime End
        {
            get
            {
                if (PostsPerDay.Count == 0) return DateTime.Now.AddYears(1);
                return GetActualEnd().AddDays(30);
            }
        }


        public Dictionary<DateTime, int> PostsPerDay { get => _postPerDay; private set => _postPerDay = value; }

        private int GetStats(DateTime dt)
        {
            var day = dt.Date;

            // A day with no entry counts as zero.
            return PostsPerDay.ContainsKey(day) ? PostsPerDay[day] : 0;
        }

        private DateTime GetActualStart()
        {
            // Dictionary keys have no order, so they are sorted first; an empty dictionary yields
            // default(DateTime).
            return PostsPerDay.Keys.OrderBy(x => x).FirstOrDefault();
        }

        private DateTime GetActualEnd()
        {
            return PostsPerDay.Keys.OrderBy(x => x).LastOrDefault();
        }

        #endregion
        #endregion
        /// <summary>
        /// Call after PostsPerDay changes: the event makes bindings read StatsData again, and
        /// BuildAverages replaces AverageSelectionResults using the recorded days.
        /// </summary>
        public void RefreshData()
        {
            RaisePropertyChanged("StatsData");
            BuildAverages();
        }
    }

    /// <summary>
    /// Result holder for BuildAverages; every value stays zero when no day was walked.
    /// </summary>
    [Serializable]
    public class AverageSelectionResults
    {
        private double _averagePostsPerDay = 0.0;
        private int _maxPostPerDay = 0;
        private int _minPostPerDay = 0;
        private int _totalNumberOfPosts;

        public double AveragePostsPerDay { get => _averagePostsPerDay; set => _averagePostsPerDay = value; }
        public int MaxPostPerDay { get => _maxPostPerDay; set => _maxPostPerDay = value; }
        public int MinPostPerDay { get => _minPostPerDay; set => _minPostPerDay = value; }
        public int TotalNumberOfPosts { get => _totalNumberOfPosts; set => _totalNumberOfPosts = value; }
    }
}
