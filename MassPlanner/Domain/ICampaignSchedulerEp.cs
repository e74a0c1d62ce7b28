/*
 * Timing strategy of a campaign (standard, scheduled or volume), chosen by EpResolver from the
 * campaign type. CampaignScheduler asks it for the next post to publish and for the rules that
 * differ between the campaign types.
 */
using MassPlanner.Domain.Base;

namespace MassPlanner.Domain
{
    public interface ICampaignSchedulerEp
    {
        bool CanUsePostNow { get; }

        bool EnforceMinimumPostLimit { get; }

        bool HasWhereTab { get; }

        bool CanAddMultiplePostsAtOnce { get; }

        bool CanSchedulePosts { get; }

        /// <summary>
        /// True when the strategy stamps the schedule items' dates itself, per account; otherwise
        /// every item gets the current time.
        /// </summary>
        bool HasCustomScheduleBehavior { get; }

        /// <summary>
        /// Age in minutes after which a scheduled post that has not finished is stopped.
        /// </summary>
        int MaxMinutesBeforeStoppingPost { get; }

        /// <summary>
        /// Returns the post that is due now (already recorded in historyPosts), or null.
        /// </summary>
        Post ExtractPostForScheduling(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts);

        bool HasNoPosts(ObservableRangeCollection<Post> activePosts, ObservableRangeCollection<Post> historyPosts);

        int MaxNumberOfDestinationsToSchedulePerPost();
    }
}
