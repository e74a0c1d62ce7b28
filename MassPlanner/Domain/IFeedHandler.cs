/*
 * Owner of a feed list (a campaign): FeedService checks and adds its feeds and turns their new
 * items into posts through it.
 */
namespace MassPlanner.Domain
{
    public interface IFeedHandler
    {
        FeedList FeedList { get; }

        void AddImagePost(string localFilename, string postText, bool useTitle, string title, bool keepSourceUrl = false, string sourceUrl = null);

        void AddTextPost(string postText);
    }
}
