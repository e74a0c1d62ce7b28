/*
 * Tests the profile's notification list and the statistics built from posts counted per day. The
 * notification tests add read-only destination notifications and check their order, the change
 * event and the unread count. The statistics tests count nine posts over a three-day span and
 * check the totals, the per-day extremes, the averages and the chart range.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using MassPlanner.Domain;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Dashboard notifications: a newer one replaces the older, reading them lowers the unread count.
    /// </summary>
    public class NotificationTests
    {
        private readonly Profile profile = new Profile();
        private readonly Account account = Account.NewAccount("Alice", Platform.Facebook);

        public NotificationTests()
        {
            // Initializes MvvmLight's DispatcherHelper on the test thread, so profile code that
            // goes through it has a dispatcher.
            DispatcherHelper.Initialize();
        }

        private void AddReadOnly(string link)
        {
            // The link passed to the group is what appears as the notification's SecondaryCode.
            profile.AddReadOnlyDestinationNotification(account, new Group("Cooks", link, 3));
        }

        [Fact]
        public void SameNotificationAgain_ReplacesTheOlderOneOnTop()
        {
            AddReadOnly("g/a");
            AddReadOnly("g/b");
            profile.MarkAllNotificationsAsRead();

            // Adding g/a again removes the older g/a and puts a new, unread one on top, so exactly
            // one notification is unread.
            AddReadOnly("g/a");

            Assert.Equal(new[] { "g/a", "g/b" }, profile.Notifications.Select(x => x.SecondaryCode));
            Assert.Equal(1, profile.NoUnreadNotifications);
        }

        [Fact]
        public void NewNotification_IsAnnouncedToTheBoundList()
        {
            var actions = new List<NotifyCollectionChangedAction>();
            profile.Notifications.CollectionChanged += (s, e) => actions.Add(e.Action);

            AddReadOnly("g/a");

            // The list announces a Reset rather than an Add, so bound views reload it whole.
            Assert.Contains(NotifyCollectionChangedAction.Reset, actions);
        }

        [Fact]
        public void ExpandingAndMarkingAllRead_LowerTheUnreadCount()
        {
            AddReadOnly("g/a");
            AddReadOnly("g/b");
            Assert.Equal(2, profile.NoUnreadNotifications);

            profile.ExpandNotification(profile.Notifications[0]);
            Assert.Equal(1, profile.NoUnreadNotifications);
            profile.MarkAllNotificationsAsRead();

            Assert.Equal(0, profile.NoUnreadNotifications);
            Assert.False(profile.HasUnreadNotifications);
        }

        [Fact]
        public void UnreadCount_IsCappedAtNine()
        {
            // Twelve notifications are kept, but the unread count stops at nine.
            for (int i = 0; i < 12; i++) AddReadOnly("g/" + i);

            Assert.Equal(12, profile.Notifications.Count);
            Assert.Equal(9, profile.NoUnreadNotifications);
        }
    }

    /// <summary>
    /// Dashboard statistics: posts counted per day, the chart range and the averages.
    /// </summary>
    public class StatisticsTests
    {
        private static readonly DateTime FirstDay = new DateTime(2020, 3, 1);

        private static Statistics PostsOnFirstAndThirdDay()
        {
            var statistics = new Statistics();
            // The 3 and 2 posts on the first day add up to 5; the second day gets nothing and the
            // third gets 4.
            statistics.IncrementPosts(FirstDay.AddHours(9), 3);
            statistics.IncrementPosts(FirstDay.AddHours(17), 2);
            statistics.IncrementPosts(FirstDay.AddDays(2).AddHours(10), 4);
            return statistics;
        }

        [Fact]
        public void PostsCountedPerDay_GiveTheAveragesOverRecordedDays()
        {
            var statistics = PostsOnFirstAndThirdDay();

            statistics.RefreshData();

            var averages = statistics.AverageSelectionResults;
            Assert.Equal(9, statistics.TotalPostsSent);
            // The empty second day counts as 0, so the minimum is 0 and the average is 9 posts
            // over 3 days, which is 3.0.
            Assert.Equal(new[] { 9, 5, 0 }, new[] { averages.TotalNumberOfPosts, averages.MaxPostPerDay, averages.MinPostPerDay });
            Assert.Equal(3.0, averages.AveragePostsPerDay);
        }

        [Fact]
        public void ChartData_RunsThirtyDaysEitherSideOfRecordedDays()
        {
            var statistics = PostsOnFirstAndThirdDay();

            var data = statistics.StatsData;

            // Three days of data plus 30 days before and 30 after give 63 entries; StatsData is
            // read here without calling RefreshData.
            Assert.Equal(63, data.Count);
            Assert.Equal(FirstDay.AddDays(-30), data.First().CurrentDate);
            Assert.Equal(5, data.Single(x => x.CurrentDate == FirstDay).NumberPerDay);
        }

        [Fact]
        public void AveragesOfEmptyRange_AreZero()
        {
            var statistics = PostsOnFirstAndThirdDay();

            // The start lies after the end, so the range is empty and every figure comes out as
            // zero, with no division by zero.
            var averages = statistics.BuildAverages(FirstDay.AddDays(1), FirstDay);

            Assert.Equal(new[] { 0, 0, 0 }, new[] { averages.TotalNumberOfPosts, averages.MaxPostPerDay, averages.MinPostPerDay });
            Assert.Equal(0.0, averages.AveragePostsPerDay);
        }
    }
}
