/*
 * Holds one extracted image with its text and source, and joins the title and description into the
 * text used for a post.
 */
using System;

namespace MassPlanner.Service.PostExtractors
{
    #region PostExtractor
    public class PostImageInfo
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        public string ImageFilePath { get; set; }
        public string SourceUrl { get; set; }
        /// <summary>
        /// Whitespace-only parts are left out, and a blank line separates the two. Title Sunset
        /// with Description Beach gives Sunset, two line breaks, then Beach; when both are empty
        /// the result is an empty string.
        /// </summary>
        public string FullText
        {
            get
            {
                string s = "";
                if (!string.IsNullOrWhiteSpace(Title))
                {
                    s += Title;
                }
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    if (!string.IsNullOrEmpty(s)) {
                        s = s + Environment.NewLine + Environment.NewLine;
                    }
                    s += Description;
                }

                return s;
            }
        }
    }


    #endregion
}
