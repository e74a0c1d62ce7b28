using System;
using System.Collections.Generic;
using MassPlanner.DTO.Models;

namespace MassPlanner.DTO.Services.Interfaces
{
    /// <summary>
    /// Reads RSS and Atom feeds.
    /// </summary>
    public interface IFeedReader
    {
        /// <summary>
        /// True when the address answers with an RSS or Atom feed.
        /// </summary>
        bool IsValidFeed(string url);

        /// <summary>
        /// The feed's items published after since (UTC), or all of them with ignoreDate; items
        /// without a date are always included. Throws when the feed cannot be read.
        /// </summary>
        IEnumerable<FeedData> GetFeedItems(DateTime since, string url, bool ignoreDate);
    }
}
