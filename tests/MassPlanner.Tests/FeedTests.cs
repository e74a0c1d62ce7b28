/*
 * Tests a campaign's feed handling against RSS files written to a temporary folder. Feeds are
 * added through the campaign's FeedList, the internal feed step is run by reflection, and the test
 * checks the posts, queue count and error count that result. Rewriting the same file between runs
 * is how a feed gains new items. The FeedList tests check which feeds are due and that duplicate
 * addresses are refused.
 */
using System;
using System.IO;
using System.Linq;
using MassPlanner.Domain;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Services.Interfaces;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// A campaign's feeds: which are polled, duplicates, and the feed step turning new items of a
    /// feed file into posts.
    /// </summary>
    public class FeedTests : IDisposable
    {
        /// <summary>
        /// The storage is built with FeedReader registered as the single IFeedReader, and Dispose
        /// releases it after each test.
        /// </summary>
        private readonly TempWorkingStorage storage =
            new TempWorkingStorage(x => x.ForSingletonOf<IFeedReader>().Use<FeedReader>());

        public void Dispose()
        {
            storage.Dispose();
        }

        /// <summary>
        /// FeedService is internal; the feed loop calls this step with the campaign as handler.
        /// </summary>
        private static void RunFeedStep(Campaign campaign)
        {
            // The type and method are found by name, so after a rename GetType or GetMethod
            // returns null and the call throws. A null target means a static method, and the four
            // arguments are the feed list, the campaign as handler, null and false.
            typeof(Campaign).Assembly.GetType("MassPlanner.Service.FeedService")
                .GetMethod("ExecuteFeedContentExtractorStep")
                .Invoke(null, new object[] { campaign.FeedList, campaign, null, false });
        }

        private static Feed AddFeed(Campaign campaign, string url)
        {
            // AddFeed takes its address from FeedURL, so FeedURL must be set first; the new feed
            // is taken as the last one in Feeds.
            campaign.FeedList.FeedURL = url;
            campaign.FeedList.AddFeed();
            return campaign.FeedList.Feeds.Last();
        }

        private string WriteRss(params string[] titles)
        {
            // Each title becomes the item's title, guid and link suffix, and "About" plus the
            // title becomes its description; titles go in unescaped, so they must be valid XML
            // text.
            var items = titles.Select(t => "<item><title>" + t + "</title><link>http://news.example/" + t +
                                           "</link><guid>" + t + "</guid><pubDate>Mon, 10 Jun 2024 10:00:00 GMT</pubDate><description>About " +
                                           t + "</description></item>");
            // Every call writes the same feed.xml, so a later call replaces the content of a feed
            // added earlier.
            var path = Path.Combine(storage.Folder, "feed.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title><link>http://news.example/</link><description>News</description>" +
                                    string.Concat(items) + "</channel></rss>");
            return path;
        }

        [Fact]
        public void FeedStep_TurnsEachNewItemIntoOneTextPost()
        {
            var campaign = new Campaign();
            var feed = AddFeed(campaign, WriteRss("Roses"));

            RunFeedStep(campaign);
            // The new item's ID is part of the one already processed.
            WriteRss("Roses", "Rose");
            // ForceUpdate is called so the second run takes the feed again even though the first
            // run has just updated it.
            feed.ForceUpdate();
            RunFeedStep(campaign);

            // A post's text is the title, a blank line, then the description, e.g. "Roses", two
            // line breaks, "About Roses".
            var gap = Environment.NewLine + Environment.NewLine;
            Assert.Equal(new[] { "Roses" + gap + "About Roses", "Rose" + gap + "About Rose" },
                         campaign.ActivePosts.Select(p => p.Text));
            Assert.Equal(2, feed.NoQueuedPosts);
        }

        [Fact]
        public void FeedStep_UnreadableFeed_CountsAnErrorAndAddsNothing()
        {
            var campaign = new Campaign();
            // The path names a file that is never written, so the read fails.
            var feed = AddFeed(campaign, Path.Combine(storage.Folder, "missing.xml"));

            RunFeedStep(campaign);

            Assert.Empty(campaign.ActivePosts);
            Assert.Equal(1, feed.NoFeedErrors);
            Assert.False(string.IsNullOrWhiteSpace(feed.LastError));
        }

        [Fact]
        public void FeedStep_ItemWhoseImageFails_LeavesTheLaterItemsForTheNextRun()
        {
            var campaign = new Campaign();
            campaign.FeedList.FeedAddImage = true;
            var path = WriteRss("Roses", "Broken", "Tulips");
            // With images on, the Broken item gets an enclosure pointing at a file that does not
            // exist, so taking its image fails.
            File.WriteAllText(path, File.ReadAllText(path).Replace("<guid>Broken</guid>",
                "<guid>Broken</guid><enclosure url=\"file:///missing/broken.jpg\" type=\"image/jpeg\" length=\"1\" />"));
            var feed = AddFeed(campaign, path);

            // After both runs Roses and Tulips are posts and Broken is not, and only one error is
            // counted, so the second run does not fail on Broken again.
            RunFeedStep(campaign);
            RunFeedStep(campaign);

            Assert.Equal(new[] { "Roses", "Tulips" }, campaign.ActivePosts.Select(p => p.Text.Split('\r', '\n')[0]));
            Assert.Equal(1, feed.NoFeedErrors);
        }

        [Fact]
        public void ActiveUpdatableFeeds_SkipDisabledAndRecentlyUpdatedFeeds()
        {
            var now = DateTime.UtcNow;
            var feeds = new FeedList();
            // Feed a was updated 31 minutes ago, b is disabled and c was updated 10 minutes ago;
            // only a is due, so the cutoff lies between 10 and 31 minutes.
            var due = AddFeedTo(feeds, "http://a.example/rss", now.AddMinutes(-31));
            var disabled = AddFeedTo(feeds, "http://b.example/rss", default(DateTime));
            feeds.ToggleStatusFeed(disabled);
            AddFeedTo(feeds, "http://c.example/rss", now.AddMinutes(-10));

            Assert.Equal(new[] { due }, feeds.GetActiveUpdatableFeeds(now));
        }

        private static Feed AddFeedTo(FeedList feeds, string url, DateTime lastUpdate)
        {
            feeds.FeedURL = url;
            feeds.AddFeed();
            var feed = feeds.Feeds.Last();
            feed.LastUpdateDate = lastUpdate;
            return feed;
        }

        [Fact]
        public void IsFeedUnique_RefusesAnAddressAlreadyInTheList()
        {
            var feeds = new FeedList { FeedURL = "http://news.example/rss" };
            feeds.AddFeed();

            Assert.False(feeds.IsFeedUnique("http://news.example/rss"));
            Assert.True(feeds.IsFeedUnique("http://other.example/rss"));
        }
    }
}
