/*
 * Reads an RSS or Atom feed from an address and turns its items into FeedData records. IsValidFeed
 * and GetFeedItems both load the feed through LoadFeed. GetFeedItems filters the items by date and
 * maps each kept item through ToFeedData, which picks the link, id, content and image. The image
 * lookup tries image enclosures first, then Media RSS elements, then the first img tag in the
 * summary or content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using MassPlanner.DTO.Models;
using MassPlanner.DTO.Services.Interfaces;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Reads RSS 2.0 and Atom 1.0 feeds through System.ServiceModel.Syndication.
    /// </summary>
    public class FeedReader : IFeedReader
    {
        private const string ContentModuleNamespace = "http://purl.org/rss/1.0/modules/content/";
        private const string MediaRssNamespace = "http://search.yahoo.com/mrss/";

        public bool IsValidFeed(string url)
        {
            try
            {
                // A feed that cannot be fetched or parsed throws rather than returning null, so
                // the catch below is the usual way this returns false.
                return LoadFeed(url) != null;
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "IsValidFeed " + url);
                return false;
            }
        }

        public IEnumerable<FeedData> GetFeedItems(DateTime since, string url, bool ignoreDate)
        {
            // Only a Local time is converted; a time of Unspecified kind is taken as UTC already.
            var sinceUtc = since.Kind == DateTimeKind.Local ? since.ToUniversalTime() : since;
            var result = new List<FeedData>();
            foreach (var item in LoadFeed(url).Items)
            {
                // DateTimeOffset.MinValue marks a date the feed does not give, so LastUpdatedTime
                // is the fallback when there is no publish date.
                var date = item.PublishDate != DateTimeOffset.MinValue ? item.PublishDate : item.LastUpdatedTime;
                // Undated items always pass. An item dated exactly at since is dropped: with since
                // at 10:00 UTC, an item at 10:00 is skipped and one at 10:01 is kept.
                if (!ignoreDate && date != DateTimeOffset.MinValue && date.UtcDateTime <= sinceUtc)
                {
                    continue;
                }
                result.Add(ToFeedData(item));
            }
            return result;
        }

        private static SyndicationFeed LoadFeed(string url)
        {
            // Ignoring the DTD lets feeds that carry a DOCTYPE load, where the default setting
            // would throw.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            using (var reader = XmlReader.Create(url, settings))
            {
                return SyndicationFeed.Load(reader);
            }
        }

        private static FeedData ToFeedData(SyndicationItem item)
        {
            // Prefers a link with no relationship or an alternate one, then any link that is not
            // an enclosure; the result is null when the item has only enclosures.
            var link = item.Links.FirstOrDefault(x => string.IsNullOrEmpty(x.RelationshipType) || x.RelationshipType == "alternate")
                       ?? item.Links.FirstOrDefault(x => x.RelationshipType != "enclosure");
            var data = new FeedData
            {
                Title = item.Title != null ? item.Title.Text : null,
                Summary = item.Summary != null ? item.Summary.Text : null,
                Content = GetContent(item),
                URL = link != null ? GetUri(link).AbsoluteUri : null
            };
            // Falls back to the link, so the ID is null when the item has neither an id nor a
            // usable link.
            data.ID = string.IsNullOrWhiteSpace(item.Id) ? data.URL : item.Id;
            // Must run after Summary and Content are set, because the last fallback scans them for
            // an img tag.
            data.ImageURL = GetImageUrl(item, data);
            return data;
        }

        private static Uri GetUri(SyndicationLink link)
        {
            // A relative link is resolved against the item's base URI when one is present.
            return link.Uri.IsAbsoluteUri || link.BaseUri == null ? link.Uri : new Uri(link.BaseUri, link.Uri);
        }

        /// <summary>
        /// Atom content, else the RSS content:encoded element.
        /// </summary>
        private static string GetContent(SyndicationItem item)
        {
            var text = item.Content as TextSyndicationContent;
            if (text != null) return text.Text;
            var encoded = item.ElementExtensions.ReadElementExtensions<string>("encoded", ContentModuleNamespace);
            return encoded.FirstOrDefault();
        }

        /// <summary>
        /// An image enclosure, else media:content / media:thumbnail (also inside media:group),
        /// else the first img of the summary or content.
        /// </summary>
        private static string GetImageUrl(SyndicationItem item, FeedData data)
        {
            var enclosure = item.Links.FirstOrDefault(x => x.RelationshipType == "enclosure" && IsImage(x.MediaType, x.Uri.ToString()));
            if (enclosure != null) return GetUri(enclosure).AbsoluteUri;

            foreach (var extension in item.ElementExtensions.Where(x => x.OuterNamespace == MediaRssNamespace))
            {
                var element = extension.GetObject<XElement>();
                // A thumbnail needs only a url. A content element must pass IsImage, using type
                // before medium and the url's extension when both are missing.
                var media = element.DescendantsAndSelf()
                    .Where(x => x.Name.LocalName == "content" || x.Name.LocalName == "thumbnail")
                    .FirstOrDefault(x => x.Attribute("url") != null
                        && (x.Name.LocalName == "thumbnail" || IsImage((string)x.Attribute("type") ?? (string)x.Attribute("medium"), (string)x.Attribute("url"))));
                if (media != null) return (string)media.Attribute("url");
            }

            foreach (var html in new[] { data.Summary, data.Content })
            {
                if (html == null) continue;
                // Takes the src of the first img tag, quoted with either ' or ".
                var m = Regex.Match(html, @"<img[^>]*?src\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // Decodes entities such as &amp; inside the attribute value.
                if (m.Success) return System.Net.WebUtility.HtmlDecode(m.Groups[1].Value.Trim());
            }
            return null;
        }

        /// <summary>
        /// A media type image/... (or medium "image"); without one, the file extension decides.
        /// </summary>
        private static bool IsImage(string mediaType, string url)
        {
            if (!string.IsNullOrEmpty(mediaType))
                return mediaType.StartsWith("image", StringComparison.OrdinalIgnoreCase);
            // "a.jpg?x=1" and "b.PNG" match; "a.jpgx" does not.
            return Regex.IsMatch(url ?? "", @"\.(jpe?g|png|gif|bmp|webp)(\?|#|$)", RegexOptions.IgnoreCase);
        }
    }
}
