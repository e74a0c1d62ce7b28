/*
 * Writes an RSS 2.0 feed and an Atom feed to a per-test temporary folder and reads them back with
 * FeedReader. GetFeedItems takes a since date, a file path and a flag that ignores the date. The
 * tests check which items pass the date filter and what each item gives for ID, URL, cleaned title
 * and text, and image URL. Images come from an enclosure, an img tag in the content or a
 * media:content element. IsValidFeed is checked on both feeds and on a plain HTML page.
 */
using System;
using System.IO;
using System.Linq;
using MassPlanner.DTO.Services;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// FeedReader on an RSS file and an Atom file written by the tests.
    /// </summary>
    public class FeedReaderTests : IDisposable
    {
        /// <summary>
        /// A GUID in N form makes the folder name unique to this test instance; Dispose deletes it
        /// with all its files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "FeedReaderTests_" + Guid.NewGuid().ToString("N"));

        public FeedReaderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, string xml)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// The first of four items has a doubly escaped ampersand in its title and escaped HTML
        /// with a line break and a non-breaking space. The second has no guid and keeps its text
        /// and image in content:encoded. The third has its image in media:content, and the fourth
        /// is older than the first test's since date and has no image.
        /// </summary>
        private const string Rss = @"<?xml version=""1.0"" encoding=""utf-8""?>
<rss version=""2.0"" xmlns:content=""http://purl.org/rss/1.0/modules/content/"" xmlns:media=""http://search.yahoo.com/mrss/"">
  <channel>
    <title>Garden news</title>
    <link>http://garden.example/</link>
    <description>News</description>
    <item>
      <title>Roses &amp;amp; tulips</title>
      <link>http://garden.example/roses</link>
      <guid>roses-1</guid>
      <pubDate>Mon, 10 Jun 2024 10:00:00 GMT</pubDate>
      <description>&lt;p&gt;Plant &lt;b&gt;roses&lt;/b&gt; now.&lt;br/&gt;Water&amp;nbsp;daily.&lt;/p&gt;</description>
      <enclosure url=""http://garden.example/roses.jpg"" length=""1000"" type=""image/jpeg"" />
    </item>
    <item>
      <title>Lawn care</title>
      <link>http://garden.example/lawn</link>
      <pubDate>Wed, 12 Jun 2024 08:30:00 GMT</pubDate>
      <content:encoded><![CDATA[<div>Cut the lawn <img src=""http://garden.example/lawn.png"" alt=""lawn""/> weekly.</div>]]></content:encoded>
    </item>
    <item>
      <title>Trees</title>
      <link>http://garden.example/trees</link>
      <guid>trees-1</guid>
      <pubDate>Thu, 13 Jun 2024 08:30:00 GMT</pubDate>
      <description>Trees in autumn.</description>
      <media:content url=""http://garden.example/trees.jpg"" medium=""image"" />
    </item>
    <item>
      <title>Old item</title>
      <link>http://garden.example/old</link>
      <guid>old-1</guid>
      <pubDate>Sat, 01 Jun 2024 08:30:00 GMT</pubDate>
      <description>Old news</description>
    </item>
  </channel>
</rss>";

        /// <summary>
        /// The first entry has an HTML title, a published date and escaped HTML content with an
        /// image. The second has a link without rel, only an older updated date, and a summary
        /// instead of content.
        /// </summary>
        private const string Atom = @"<?xml version=""1.0"" encoding=""utf-8""?>
<feed xmlns=""http://www.w3.org/2005/Atom"">
  <title>Kitchen</title>
  <id>urn:kitchen</id>
  <updated>2024-06-12T10:00:00Z</updated>
  <entry>
    <title type=""html"">Bread &lt;em&gt;recipe&lt;/em&gt;</title>
    <id>urn:kitchen:bread</id>
    <link rel=""alternate"" href=""http://kitchen.example/bread"" />
    <updated>2024-06-12T10:00:00Z</updated>
    <published>2024-06-11T09:00:00Z</published>
    <content type=""html"">&lt;p&gt;Knead the dough.&lt;/p&gt;&lt;p&gt;&lt;img src=""http://kitchen.example/bread.jpg""&gt;Bake it.&lt;/p&gt;</content>
  </entry>
  <entry>
    <title>Soup</title>
    <id>urn:kitchen:soup</id>
    <link href=""http://kitchen.example/soup"" />
    <updated>2024-05-01T10:00:00Z</updated>
    <summary>Hot soup</summary>
  </entry>
</feed>";

        [Fact]
        public void RssItemsSinceDateAreReadWithCleanTextAndImages()
        {
            var path = Write("garden.xml", Rss);
            var since = new DateTime(2024, 6, 5, 0, 0, 0, DateTimeKind.Utc);

            var items = new FeedReader().GetFeedItems(since, path, false).ToList();

            // The since date leaves out the fourth item, and the title's double escaping decodes
            // to a single ampersand.
            Assert.Equal(new[] { "Roses & tulips", "Lawn care", "Trees" }, items.Select(x => x.GetCleanTitle()));

            var roses = items[0];
            Assert.Equal("roses-1", roses.ID);
            Assert.Equal("http://garden.example/roses", roses.URL);
            // The br tag becomes Environment.NewLine, the non-breaking space a plain space, and
            // the other tags are dropped.
            Assert.Equal("Plant roses now." + Environment.NewLine + "Water daily.", roses.GetCleanText());
            Assert.Equal("http://garden.example/roses.jpg", roses.ImageURL);

            var lawn = items[1];
            // With no guid, the item's link is used as its ID.
            Assert.Equal("http://garden.example/lawn", lawn.ID);
            Assert.Equal("Cut the lawn weekly.", lawn.GetCleanText());
            Assert.Equal("http://garden.example/lawn.png", lawn.ImageURL);

            Assert.Equal("http://garden.example/trees.jpg", items[2].ImageURL);
        }

        [Fact]
        public void RssItemsAllWithIgnoreDate()
        {
            var path = Write("garden.xml", Rss);

            // With ignoreDate true, the current time as since date still lets all four older items
            // through.
            var items = new FeedReader().GetFeedItems(DateTime.UtcNow, path, true).ToList();

            Assert.Equal(4, items.Count);
            // An item with no enclosure, img or media:content gets a null ImageURL.
            Assert.Null(items[3].ImageURL);
        }

        [Fact]
        public void AtomEntriesSinceDateAreReadWithCleanTextAndImages()
        {
            var path = Write("kitchen.xml", Atom);
            var since = new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc);

            var items = new FeedReader().GetFeedItems(since, path, false).ToList();

            // Only the bread entry is newer than the since date; the soup entry's only date is
            // older.
            var bread = Assert.Single(items);
            Assert.Equal("urn:kitchen:bread", bread.ID);
            Assert.Equal("Bread recipe", bread.GetCleanTitle());
            Assert.Equal("http://kitchen.example/bread", bread.URL);
            // The two paragraphs are joined by a line break, and the img tag is dropped from the
            // text while its src becomes ImageURL.
            Assert.Equal("Knead the dough." + Environment.NewLine + "Bake it.", bread.GetCleanText());
            Assert.Equal("http://kitchen.example/bread.jpg", bread.ImageURL);

            // A default DateTime as since date lets both entries through, and the soup entry's
            // summary serves as its text.
            var all = new FeedReader().GetFeedItems(default(DateTime), path, false).ToList();
            Assert.Equal(2, all.Count);
            Assert.Equal("Hot soup", all[1].GetCleanText());
        }

        [Fact]
        public void IsValidFeedTellsFeedsFromOtherFiles()
        {
            var reader = new FeedReader();

            Assert.True(reader.IsValidFeed(Write("garden.xml", Rss)));
            Assert.True(reader.IsValidFeed(Write("kitchen.xml", Atom)));
            // A page that is neither RSS nor Atom is rejected.
            Assert.False(reader.IsValidFeed(Write("page.html", "<html><body>no feed</body></html>")));
        }
    }
}
