using System;
using System.Net;
using System.Text.RegularExpressions;

namespace MassPlanner.DTO.Models
{
    /// <summary>
    /// One item of an RSS or Atom feed, as FeedReader reads it. Summary and Content hold the
    /// item's HTML as the feed gives it; the Clean methods give plain text for posts.
    /// </summary>
    public class FeedData
    {
        /// <summary>
        /// The item's id (RSS guid, Atom id), or its link when it has none.
        /// </summary>
        public string ID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The item's short text (RSS description, Atom summary), HTML.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// The item's full text (RSS content:encoded, Atom content), HTML.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// The item's web page.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// An image of the item: an image enclosure, a media:content or media:thumbnail, or else
        /// the first img in the item's HTML; null when it has none.
        /// </summary>
        public string ImageURL { get; set; }

        /// <summary>
        /// The title as plain text on one line.
        /// </summary>
        public string GetCleanTitle()
        {
            return Regex.Replace(HtmlToText(Title), @"\s+", " ").Trim();
        }

        /// <summary>
        /// The summary, or the content when there is no summary, as plain text: line and
        /// paragraph breaks become new lines, other markup is dropped, entities are decoded.
        /// </summary>
        public string GetCleanText()
        {
            return HtmlToText(string.IsNullOrWhiteSpace(Summary) ? Content : Summary);
        }

        private static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</p\s*>|</div\s*>|</li\s*>|</h\d\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            text = WebUtility.HtmlDecode(text).Replace('\u00a0', ' ');
            text = Regex.Replace(text, @"[ \t\r\f\v]+", " ");
            text = Regex.Replace(text, @" ?\n ?", "\n");
            text = Regex.Replace(text, @"\n{3,}", "\n\n");
            return text.Trim().Replace("\n", Environment.NewLine);
        }
    }
}
