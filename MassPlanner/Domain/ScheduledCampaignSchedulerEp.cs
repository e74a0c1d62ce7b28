/*
 * Scheduling strategy for campaigns whose posts carry their own scheduling items. It returns the
 * first active post that has an item due at the current local time, and records a clone of that
 * post at the front of the history list. The remaining members are fixed capability answers, such
 * as allowing Post Now and per-post scheduling but no Where tab.
 */
using System;
using MassPlanner.DTO.Services;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class ScheduledCampaignSchedulerEp : ICampaignSchedulerEp
	{
        public bool CanUsePostNow
        {
            get { return true; }
        }

	    public bool EnforceMinimumPostLimit
	    {
	        get { return false; }
	    }

	    public Post ExtractPostForScheduling(Base.ObservableRangeCollection<Post> activePosts, Base.ObservableRangeCollection<Post> historyPosts)
        {
            var now = CampaignServices.LocalDateTime;

            // Posts are tried in collection order, and the first due item of the first matching
            // post wins.
            foreach (var post in activePosts)
            {
                foreach (var schedulingItem in post.SchedulingItems)
                {
                    if (schedulingItem.ShouldPublish(now))
                    {
                        // The active post stays in its list; only the clone is returned and
                        // recorded.
                        var historyPost = post.GetEditActivePostClone();
                        historyPosts.Insert(0, historyPost);
                        return historyPost;
                    }
                }
            }

            return null;
        }

        public bool HasWhereTab
        {
            get { return false; }
        }

        public bool CanAddMultiplePostsAtOnce
        {
            get { return false; }
        }

        public bool CanSchedulePosts
        {
            get { return true; }
        }

        public bool HasNoPosts(Base.ObservableRangeCollection<Post> activePosts, Base.ObservableRangeCollection<Post> historyPosts)
        {
            // This strategy never reports the campaign as empty.
            return false;
        }

        public int MaxMinutesBeforeStoppingPost
        {
            get { return 180; }
        }

        public bool HasCustomScheduleBehavior
        {
            get { return false; }
        }

        public int MaxNumberOfDestinationsToSchedulePerPost()
        {
            return 0;
        }
    }
}
