/*
 * Holds the collection of feeds together with the form values used to create the next one. AddFeed
 * builds a Feed from those values through Feed.CreateFeed, and IsFeedUnique is a separate URL
 * check. GetActiveUpdatableFeeds picks the feeds due for fetching from the same collection.
 */
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MassPlanner.Domain.Base;

    [Serializable]
    [ProtoContract]
    public class FeedList : PropertyNotifier
    {
        /// <summary>
        /// List of feeds
        /// </summary>
        ObservableRangeCollection<Feed> _feeds = null;

        /// <summary>
        /// Feed keeps url in message
        /// </summary>
        bool _feedKeepSourceUrl = false;

        /// <summary>
        /// Feed keeps title in message
        /// </summary>
        bool _feedKeepTitle = false;

        /// <summary>
        /// Feed sets source url
        /// </summary>
        bool _feedSetSourceUrl = true;

        /// <summary>
        /// The feed URL that is added by the user
        /// </summary>
        string _feedURL = null;

        /// <summary>
        /// The feed add link
        /// </summary>
        bool _feedAddLink;

        /// <summary>
        /// The image feed add link
        /// </summary>
        bool _feedAddImage;

        private bool feedAddText;

        /// <summary>
        /// Constructor
        /// </summary>
        public FeedList()
        {
            this._feeds = new ObservableRangeCollection<Feed>();
            // Form defaults: text and source URL are on, every other option is off.
            FeedAddText = true;
            FeedSetSourceUrl = true;
        }
        /// <summary>
        /// Feed sets source Url
        /// </summary>
        public bool FeedSetSourceUrl
        {
            get
            {
                return _feedSetSourceUrl;
            }
            set
            {
                // Not a protobuf member, unlike the other form values.
                _feedSetSourceUrl = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The rss Feed URL
        /// </summary>
        [ProtoMember(1)]
        public string FeedURL
        {
            get { return _feedURL; }
            set
            {
                _feedURL = value; RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Add Link
        /// </summary>
        [ProtoMember(2)]
        public bool FeedAddLink
        {
            get { return _feedAddLink; }
            set
            {
                _feedAddLink = value; RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Add Image
        /// </summary>
        [ProtoMember(3)]
        public bool FeedAddImage
        {
            get { return _feedAddImage; }
            set
            {
                _feedAddImage = value; RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raises no change event, unlike the other form values. Required, so that false is written
        /// and not replaced by the constructor's true on load.
        /// </summary>
        [ProtoMember(4, IsRequired = true)]
        public bool FeedAddText { get => feedAddText; set => feedAddText = value; }

        /// <summary>
        /// Feed keeps source url
        /// </summary>
        [ProtoMember(5)]
        public bool FeedKeepSourceUrl
        {
            get
            {
                return _feedKeepSourceUrl;
            }
            set
            {
                _feedKeepSourceUrl = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Feed keeps title
        /// </summary>
        [ProtoMember(6)]
        public bool FeedKeepTitle
        {
            get
            {
                return _feedKeepTitle;
            }
            set
            {
                _feedKeepTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The list of feeds
        /// </summary>
        [ProtoMember(7)]
        public ObservableRangeCollection<Feed> Feeds
        {
            get
            {
                // Created on demand, so callers never get null.
                if (_feeds == null)
                {
                    _feeds = new ObservableRangeCollection<Feed>();
                }
                return _feeds;

            }
            private set
            {
                _feeds = value;

            }
        }

        /// <summary>
        /// A function that determines if a feed has been added already to the list
        /// </summary>
        public bool IsFeedUnique(string url)
        {
            // Exact, case-sensitive match on FeedURL. Returns true when no feed has this URL,
            // including when the list is empty; feeds marked IsDeleted still count.
            return Feeds.All(x => x.FeedURL != url);
        }

        public void AddFeed()
        {
            // FeedSetSourceUrl, not FeedKeepSourceUrl, becomes the new feed's KeepSourceUrl, and
            // FeedKeepTitle becomes UseTitle. No uniqueness check is made here.
            var newFeed = Feed.CreateFeed(FeedURL, FeedAddLink, FeedAddImage, FeedSetSourceUrl, FeedKeepTitle, FeedAddText);
            Feeds.Add(newFeed);
        }

        /// <summary>
        /// Remove feed
        /// </summary>
        public void RemoveFeed(Feed feed)
        {
            // Removes the feed from the collection outright; IsDeleted plays no part.
            Feeds.Remove(feed);
        }

        /// <summary>
        /// Change feed status
        /// </summary>
        public void ToggleStatusFeed(Feed feed)
        {
            // Goes through the IsEnabled setter, so the feed's toggle texts refresh too.
            feed.IsEnabled = !feed.IsEnabled;
        }


        public IEnumerable<Feed> GetActiveUpdatableFeeds(DateTime utcNow)
        {
            // Evaluated lazily, on enumeration. The age must be strictly over 30 minutes: with
            // utcNow at 10:31, a feed updated at 10:00 qualifies and one updated at 10:01 does
            // not. A feed never updated, or reset by ForceUpdate, has LastUpdateDate at
            // DateTime.MinValue and always qualifies.
            return Feeds.Where(x =>
                                x.IsEnabled
                                && !x.IsDeleted
                                && (utcNow - x.LastUpdateDate).TotalMinutes > 30);
        }
    }
}
