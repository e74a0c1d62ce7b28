/*
 * Holds one content feed's settings and status: its URL, which parts of each item go into a post
 * (link, image, text, title, source URL), error and post counts, and when it was last fetched.
 * Properties shown on screen raise change events, and setters that feed derived text also raise
 * the derived names. The numbered protobuf members define the saved form. New feeds come from
 * CreateFeed, which enables them. ForceUpdate clears LastUpdateDate so the next update pass picks
 * the feed up.
 */
using ProtoBuf;

namespace MassPlanner.Domain
{
    using System;

    using MassPlanner.Domain.Base;
    using MassPlanner.Properties;


    /// <summary>
    /// This class represents a source Xml(RSS, Atom) feed for the campaign to enrich posts
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class Feed : DomainBase
    {
        /// <summary>
        /// Number of feed errors
        /// </summary>
        int _noFeedErrors;

        /// <summary>
        /// Number of post generated from the feed
        /// </summary>
        int _noQueudPosts;

        /// <summary>
        /// Feed content and details
        /// </summary>
        string _details;

        /// <summary>
        /// Feed is enabled or not
        /// </summary>
        bool _isEnabled = false;

        /// <summary>
        /// Feed is deleted or not
        /// </summary>
        bool _isDeleted = false;

        /// <summary>
        /// The Feed URL as user typed it in
        /// </summary>
        string _feedUrl = null;

        /// <summary>
        /// The last feed error message
        /// </summary>
        string _lastError;

        /// <summary>
        /// Backs AddLink, which raises no change event.
        /// </summary>
        private bool addLink;

        /// <summary>
        /// Add Image to post
        /// </summary>
        bool _addImage = false;

        /// <summary>
        /// Use the feed title for content
        /// </summary>
        bool _useTitle = false;

        /// <summary>
        /// Last update datetime
        /// </summary>
        DateTime lastUpdateDate;        

        /// <summary>
        /// Backs AddText, which the constructor sets to true.
        /// </summary>
        private bool addText;


        /// <summary>
        /// The constructor starts this as an empty string rather than null.
        /// </summary>
        private string processedIds;

        /// <summary>
        /// Backs KeepSourceUrl, which raises no change event.
        /// </summary>
        private bool keepSourceUrl;

        /// <summary>
        /// Constructor sets everything for a new feed
        /// </summary>
        public Feed()
        {
            // A new Feed starts disabled; only CreateFeed turns IsEnabled on.
            ProcessedIds = String.Empty;
            AddText = true;
        }

        /// <summary>
        /// The feed URL as the user wrote it in
        /// </summary>
        [ProtoMember(1)]
        public string FeedURL
        {
            get { return _feedUrl; }
            set { _feedUrl = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The feed URL that is shortened so it fits the UI; computed, so not a protobuf member
        /// </summary>
        public string FeedURLShort
        {
            // Computed from FeedURL on each read; e.g. a 100-character URL becomes its first 80
            // characters plus two dots, 82 in all, while a URL of 80 or fewer passes through
            // unchanged.
            get
            {
                var shortUrl = FeedURL;
                if (FeedURL.Length > 80)
                {
                    shortUrl = FeedURL.Substring(0, 80) + "..";
                }
                return shortUrl;
            }
        }

        /// <summary>
        /// The number of posts the feed has sent
        /// </summary>
        [ProtoMember(3)]
        public int NoQueuedPosts
        {
            get { return _noQueudPosts; }
            set { _noQueudPosts = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Feed number of errors
        /// </summary>
        [ProtoMember(4)]
        public int NoFeedErrors
        {
            get { return _noFeedErrors; }
            set { _noFeedErrors = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The feed last error message
        /// </summary>
        [ProtoMember(5)]
        public string LastError
        {
            get { return _lastError; }
            // LastErrorText is derived from LastError, so it is announced too; otherwise bound
            // text would stay stale.
            set { _lastError = value; RaisePropertyChanged(); RaisePropertyChanged("LastErrorText"); }
        }

        /// <summary>
        /// The feed last error message as text
        /// </summary>
        public string LastErrorText
        {
            get
            {
                // An error that is null, empty or only whitespace counts as no error; any other
                // error follows the localized prefix.
                return string.IsNullOrWhiteSpace(LastError) ? Localizations.Campaign_Feed_NoError : Localizations.Campaign_Feed_InfoLastError + LastError;
            }
        }

        /// <summary>
        /// The feed last updated date
        /// </summary>
        [ProtoMember(6)]
        public DateTime LastUpdateDate { get => lastUpdateDate; set => lastUpdateDate = value; }

        /// <summary>
        /// Text enabled / disabled to name the checkbox when the status feed is toggled
        /// </summary>
        public string ToggleStatusText
        {
            get
            {
                // Derived from IsEnabled, whose setter raises this name.
                return IsEnabled ? Localizations.General_Enabled : Localizations.General_Disabled;
            }
        }

        /// <summary>
        /// The text for tooltips
        /// </summary>
        public string ToggleStatusTextTooltip
        {
            get
            {
                // Always empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// The feed is deleted or not
        /// </summary>
        [ProtoMember(7)]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                _isDeleted = value; RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Feed is enabled or not
        /// </summary>
        [ProtoMember(8)]
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged();
                // Both derived texts depend on IsEnabled, so each gets its own event.
                RaisePropertyChanged("ToggleStatusText");
                RaisePropertyChanged("ToggleStatusTextTooltip");
            }
        }




        /// <summary>
        /// The feed add link or not
        /// </summary>
        [ProtoMember(9)]
        public bool AddLink
        {
            get
            {
                return addLink;
            }
            // Unlike IsEnabled, this raises no change event, so views bound to AddLink see changes
            // made in code only when they read it again.
            set
            {
                addLink = value;
            }
        }

        /// <summary>
        /// Feed add image or not
        /// </summary>
        [ProtoMember(10)]
        public bool AddImage
        {
            get
            {
                return _addImage;
            }
            set
            {
                _addImage = value;
            }
        }

        [ProtoMember(11)]
        public bool AddText { get => addText; set => addText = value; }

        [ProtoMember(12)]
        public string ProcessedIds { get => processedIds; set => processedIds = value; }

        /// <summary>
        /// A factory method for creating a new feed
        /// </summary>
        /// <param name="url"></param>
        /// <param name="feedAddLink"></param>
        /// <param name="feedAddImage"></param>
        /// <param name="feedKeepSourceUrl"></param>
        /// <param name="feedKeepTitle"></param>
        /// <returns></returns>
        public static Feed CreateFeed(string url, bool feedAddLink, bool feedAddImage, bool feedKeepSourceUrl, bool feedKeepTitle, bool feedAddText)
        {
            // Arguments map by position: feedKeepSourceUrl sets KeepSourceUrl and feedKeepTitle
            // sets UseTitle. The feed always starts enabled, with zero counts and no error.
            return new Feed
            {
                FeedURL = url,
                IsEnabled = true,
                AddLink = feedAddLink,
                AddImage = feedAddImage,
                KeepSourceUrl = feedKeepSourceUrl,
                UseTitle = feedKeepTitle,
                AddText = feedAddText
            };
        }

        /// <summary>
        /// Feed keep source url
        /// </summary>
        [ProtoMember(13)]
        public bool KeepSourceUrl { get => keepSourceUrl; set => keepSourceUrl = value; }

        /// <summary>
        /// Feed keep title in description
        /// </summary>
        [ProtoMember(14)]
        public bool UseTitle
        {
            get
            {
                return _useTitle;
            }
            set
            {
                _useTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Resets LastUpdateDate to DateTime.MinValue, so the time since the last update is huge
        /// and the 30-minute test in FeedList.GetActiveUpdatableFeeds passes at once.
        /// </summary>
        public void ForceUpdate()
        {
            LastUpdateDate = default(DateTime);
        }
    }
}
