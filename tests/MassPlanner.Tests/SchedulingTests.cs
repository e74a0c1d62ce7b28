/*
 * Tests the three scheduling strategies with the local clock pinned by FixedHourClock to a set
 * hour. The standard tests check daily timers and how the hour window is cut into slots. The
 * volume tests check the gap, daily cap and window that control when a post is released, and the
 * scheduled tests check when a SchedulingItem should publish. A strategy moves a released post
 * from the active collection into history, so the tests check both collections.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Services;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Pins the hour of CampaignServices.LocalDateTime (the strategies read the clock themselves)
    /// by choosing a fixed-offset time zone through TZ, which Mono reads again after
    /// ClearCachedData; Dispose restores the zone.
    /// </summary>
    public sealed class FixedHourClock : IDisposable
    {
        /// <summary>
        /// Holds the zone in force before the clock was made, which may be null; Dispose puts it
        /// back, and setting null removes the variable.
        /// </summary>
        private readonly string oldZone = Environment.GetEnvironmentVariable("TZ");

        public static FixedHourClock AtHour(int hour)
        {
            var clock = new FixedHourClock();
            clock.SetHour(hour);
            return clock;
        }

        public void SetHour(int hour)
        {
            // For midday hours the offset stays within the zones' -12..+14 range, so the local
            // date is the UTC date and does not jump when the hour is moved on.
            var offset = hour - DateTime.UtcNow.Hour;
            // Etc/GMT-5 is five hours ahead of UTC.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset >= 0 ? "-" : "+") + Math.Abs(offset));
            // Clearing the cached data makes the local zone be read again, so the new TZ takes
            // effect.
            TimeZoneInfo.ClearCachedData();
            // Throwing here stops a test from running at the wrong hour when TZ is ignored.
            // Example: asked for 12 when UTC is 20, the offset is -8, TZ becomes Etc/GMT+8 and the
            // local hour is 12.
            if (CampaignServices.LocalDateTime.Hour != hour)
                throw new InvalidOperationException("The runtime does not take the time zone from TZ.");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TZ", oldZone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    /// <summary>
    /// A strategy at a fixed midday hour, with the campaign's active and history posts.
    /// </summary>
    public abstract class SchedulerTestsBase<T> : IDisposable where T : new()
    {
        /// <summary>
        /// Field initializers run before the constructor, so the hour is already 12 when the
        /// strategy is built; xUnit makes a new instance, and so a new clock and strategy, for each
        /// test.
        /// </summary>
        protected readonly FixedHourClock clock = FixedHourClock.AtHour(12);
        protected readonly ObservableRangeCollection<Post> active = new ObservableRangeCollection<Post>();
        protected readonly ObservableRangeCollection<Post> history = new ObservableRangeCollection<Post>();
        protected readonly T ep;

        protected SchedulerTestsBase()
        {
            DispatcherHelper.Initialize();
            ep = new T();
        }

        public void Dispose()
        {
            clock.Dispose();
        }
    }

    /// <summary>
    /// Standard campaigns: daily timers, each serving one post a day.
    /// </summary>
    public class StandardSchedulerTests : SchedulerTestsBase<StandardCampaignSchedulerEp>
    {

        private void OnlyTimerAt(int hour)
        {
            // Only the hour of the timer is varied; the clock stays at 12 throughout.
            ep.Timers.Clear();
            ep.Timers.Add(new Timer { Start = new DateTime(2000, 1, 1, hour, 0, 0) });
        }

        private static Post NewPost(string text)
        {
            var post = Post.NewTextImagePost();
            post.Text = text;
            return post;
        }

        [Fact]
        public void TimerUpToAnHourLate_MovesFirstPostToHistoryOncePerDay()
        {
            OnlyTimerAt(11);
            var first = NewPost("first");
            var second = NewPost("second");
            active.Add(first);
            active.Add(second);

            // With the clock at 12, the timer at 11 is an hour late and still fires; the second
            // call gets nothing because the timer serves one post a day.
            var taken = ep.ExtractPostForScheduling(active, history);
            var again = ep.ExtractPostForScheduling(active, history);

            Assert.Same(first, taken);
            Assert.Equal(new[] { first }, history);
            Assert.Equal(new[] { second }, active);
            Assert.Null(again);
        }

        [Theory]
        [InlineData(10)] // two hours late
        [InlineData(14)] // not yet due
        public void TimerOutsideItsHour_TakesNothing(int timerHour)
        {
            OnlyTimerAt(timerHour);
            var post = NewPost("waiting");
            active.Add(post);

            // Neither timer fires at 12, so the post stays active and history stays empty.
            Assert.Null(ep.ExtractPostForScheduling(active, history));
            Assert.Equal(new[] { post }, active);
            Assert.Empty(history);
        }

        [Fact]
        public void TimerWithNoPostWaiting_StaysOpenForAPostAddedLater()
        {
            OnlyTimerAt(11);

            // A run with nothing to send does not use up the timer, so the post added after it is
            // taken.
            var none = ep.ExtractPostForScheduling(active, history);
            var post = NewPost("late");
            active.Add(post);
            var taken = ep.ExtractPostForScheduling(active, history);

            Assert.Null(none);
            Assert.Same(post, taken);
        }

        [Theory]
        [InlineData(9, 17, 4, 480)]
        [InlineData(22, 2, 4, 240)] // overnight window
        public void Limits_SpreadOneTimerPerSlotOverTheWindow(int hour1, int hour2, int posts, int windowMinutes)
        {
            ep.Hour2Limit = new DateTime(2000, 1, 1, hour2, 0, 0);
            ep.Hour1Limit = new DateTime(2000, 1, 1, hour1, 0, 0);
            ep.NumberOfPostsPerDay = posts;

            Assert.Equal(posts, ep.Timers.Count);
            // Timer i must start in slot i. Example: 9 to 17 with 4 posts gives 480 / 4 =
            // 120-minute slots, so the second timer starts between 11:00 and 12:59.
            var slot = windowMinutes / posts;
            for (var i = 0; i < posts; i++)
            {
                var start = ep.Timers[i].Start;
                // Adding a whole day before the modulo keeps overnight values positive, since C# %
                // keeps the sign of the left side. Example: for a window of 22 to 2, a timer at
                // 01:30 gives (90 - 1320 + 1440) % 1440 = 210 minutes, which is slot 210 / 60 = 3.
                var minutesIntoWindow = (start.Hour * 60 + start.Minute - hour1 * 60 + 24 * 60) % (24 * 60);
                Assert.Equal(i, minutesIntoWindow / slot);
            }
        }

        [Fact]
        public void ZeroPostsPerDay_MeansTheDefaultFive()
        {
            ep.NumberOfPostsPerDay = 3;

            // Setting the count to 0 after 3 leaves five timers, so zero means the default and not
            // none.
            ep.NumberOfPostsPerDay = 0;

            Assert.Equal(5, ep.Timers.Count);
        }

        [Fact]
        public void ProtobufCopy_KeepsTheWindowAndTheTimers()
        {
            ep.Hour2Limit = new DateTime(2000, 1, 1, 17, 0, 0);
            ep.Hour1Limit = new DateTime(2000, 1, 1, 9, 0, 0);
            ep.NumberOfPostsPerDay = 3;

            // DeepClone round-trips the strategy through protobuf-net serialization, so the check
            // covers only what is serialized.
            var copy = ProtoBuf.Serializer.DeepClone(ep);

            Assert.Equal(new[] { ep.Hour1Limit, ep.Hour2Limit }, new[] { copy.Hour1Limit, copy.Hour2Limit });
            Assert.Equal(ep.Timers.Select(x => x.Start), copy.Timers.Select(x => x.Start));
        }
    }

    /// <summary>
    /// Volume campaigns: the gap between released posts, the daily cap and the daily window.
    /// </summary>
    public class VolumeSchedulerTests : SchedulerTestsBase<VolumeCampaignSchedulerEp>
    {

        private Post AddPost(string text)
        {
            var post = Post.NewTextImagePost();
            post.Text = text;
            active.Add(post);
            return post;
        }

        [Fact]
        public void ReleasedPost_HoldsTheNextUntilTheGapHasPassed()
        {
            var first = AddPost("first");
            var second = AddPost("second");

            var released = ep.ExtractPostForScheduling(active, history);
            released.IsFinished = true;
            // Once the first post is finished, the next call returns null; VolumeStartPostNow lets
            // the following call release the second post.
            var duringGap = ep.ExtractPostForScheduling(active, history);
            ep.VolumeStartPostNow();
            var afterGap = ep.ExtractPostForScheduling(active, history);

            Assert.Same(first, released);
            Assert.Null(duringGap);
            Assert.True(ep.IsWaitingForNextPost);
            Assert.Same(second, afterGap);
            // The newest released post comes first in history.
            Assert.Equal(new[] { second, first }, history);
            Assert.Empty(active);
        }

        [Fact]
        public void DailyCapReached_ReleasesNothingMoreToday()
        {
            ep.MaxPostsPerDay = 1;
            AddPost("first");
            AddPost("second");

            ep.ExtractPostForScheduling(active, history).IsFinished = true;
            ep.VolumeStartPostNow();
            // With a cap of 1, even ending the gap releases nothing more, and one post stays
            // active.
            var overCap = ep.ExtractPostForScheduling(active, history);

            Assert.Null(overCap);
            Assert.True(ep.HasFinishedPostsForTheDay);
            Assert.Single(active);
        }

        [Theory]
        [InlineData(10, 14, true)]
        [InlineData(14, 16, false)]
        [InlineData(22, 13, true)]  // overnight window, before its end
        [InlineData(13, 11, false)] // overnight window, outside
        public void DailyWindow_DecidesWhetherAPostIsReleased(int hour1, int hour2, bool released)
        {
            // The clock is at 12. That hour is inside 10 to 14 and outside 14 to 16. It is inside
            // 22 to 13, which runs past midnight, and outside 13 to 11, which covers 13:00 to
            // 11:00 the next day.
            ep.Hour1Limit = new DateTime(2000, 1, 1, hour1, 0, 0);
            ep.Hour2Limit = new DateTime(2000, 1, 1, hour2, 0, 0);
            var post = AddPost("post");

            var taken = ep.ExtractPostForScheduling(active, history);

            Assert.Equal(released ? post : null, taken);
            Assert.Equal(released, active.Count == 0);
        }
    }

    /// <summary>
    /// Scheduled campaigns: when a post's scheduling item is due (date, weekdays, every N days).
    /// </summary>
    public class ScheduledSchedulerTests : IDisposable
    {
        private readonly FixedHourClock clock = FixedHourClock.AtHour(12);
        /// <summary>
        /// Field initializers run in order, so this is computed after the clock is pinned: tomorrow
        /// at 10 in the pinned zone.
        /// </summary>
        private readonly DateTime tomorrowTen = CampaignServices.LocalDateTime.Date.AddDays(1).AddHours(10);

        public void Dispose()
        {
            clock.Dispose();
        }

        [Fact]
        public void ItemStartingLaterToday_IsDueOnceWhenItsTimeComes()
        {
            var item = new SchedulingItem { StartDate = CampaignServices.LocalDateTime.Date.AddHours(13) };

            var before = item.ShouldPublish(CampaignServices.LocalDateTime);
            // The item becomes due when its start hour comes, and a second check at the same time
            // is false, so it publishes once.
            clock.SetHour(13);
            var due = item.ShouldPublish(CampaignServices.LocalDateTime);
            var again = item.ShouldPublish(CampaignServices.LocalDateTime);

            Assert.False(before);
            Assert.True(due);
            Assert.False(again);
        }

        [Theory]
        [InlineData(-1, false)]
        [InlineData(89, true)]
        [InlineData(90, false)]
        public void SetDate_PublishesWithinNinetyMinutesOfTheStart(int minutesAfterStart, bool expected)
        {
            var item = new SchedulingItem { StartDate = tomorrowTen };

            // The item is due from its start up to, but not including, 90 minutes after it: -1 and
            // 90 are outside and 89 is inside.
            Assert.Equal(expected, item.ShouldPublish(tomorrowTen.AddMinutes(minutesAfterStart)));
        }

        [Fact]
        public void Weekdays_PublishOnlyOnTheChosenDay()
        {
            var chosen = tomorrowTen.AddDays(1).AddMinutes(30);
            var days = new bool[7];
            // DayOfWeek starts with Sunday at 0, so it indexes the seven-day array directly;
            // chosen is 10:30 on the day after tomorrow.
            days[(int)chosen.DayOfWeek] = true;
            var item = new SchedulingItem { StartDate = tomorrowTen, IsRepeat = true, WeekDaysToPost = days };

            Assert.False(item.ShouldPublish(chosen.AddDays(-1)));
            Assert.True(item.ShouldPublish(chosen));
            Assert.False(item.ShouldPublish(chosen.AddDays(1)));
        }

        [Fact]
        public void EveryNDays_PublishesOnlyOnMultiplesOfNFromTheStart()
        {
            var item = new SchedulingItem { StartDate = tomorrowTen, IsRepeatEveryXDays = true, RepeatEveryXDays = 3 };

            // Checks days 1 to 6 after the start, each at 10:30; with N = 3, only days 3 and 6
            // publish.
            var published = Enumerable.Range(1, 6).Where(day => item.ShouldPublish(tomorrowTen.AddDays(day).AddMinutes(30)));

            Assert.Equal(new[] { 3, 6 }, published);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RepeatingItem_WaitsForTheStartsTimeOfDay(bool weekdays)
        {
            var day = tomorrowTen.AddDays(3);
            var item = new SchedulingItem { StartDate = tomorrowTen, IsRepeat = weekdays, WeekDaysToPost = Enumerable.Repeat(true, 7).ToArray(), IsRepeatEveryXDays = !weekdays, RepeatEveryXDays = 3 };

            // Day 3 is allowed by both rules. Even so, 06:00 is before the start's 10:00 and is
            // refused, while 10:05 is accepted.
            Assert.False(item.ShouldPublish(day.AddHours(-4)));
            Assert.True(item.ShouldPublish(day.AddMinutes(5)));
        }
    }
}
