/*
 * Models one planned post: its text, the names of its images in the shared resource registry, its
 * scheduling configuration and one HistoryScheduleItem per destination. Every change to the text
 * or the image list goes through RefreshTextCounters, which recomputes the remaining character
 * counts and notifies the derived Handles, HasImage and HasSpin properties. Delivery follows a
 * fixed path: ScheduleSetMatrix adds the destination items, then FinalizeItem, StopItem, RetryItem
 * and Stop change them. Each of these ends in CheckStopStatus, which marks the post finished once
 * every item is finalized. The clone methods produce copies with empty schedule state and raised
 * image usage counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.ViewModel;
using MassPlanner.DTO.Services;
using MassPlanner.Domain.Base;
using MassPlanner.Properties;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class Post : DomainBase
    {
        public Post()
        {

        }

        #region Text counter
        /// <summary>
        /// Holds the remaining character counts for Twitter and Pinterest, plus flags for when they
        /// drop below zero. The counter setters update the flags themselves, so each count and its
        /// flag always agree.
        /// </summary>
        public class PostPlatformTextCounter : PropertyNotifier
        {
            public int TwCounter
            {
                get
                {
                    return _twCounter;
                }
                set
                {

                    _twCounter = value;
                    RaisePropertyChanged();
                    TwCounterSubZero = _twCounter < 0;
                }


            }
            public int PiCounter
            {
                get
                {
                    return _piCounter;
                }
                set
                {

                    _piCounter = value;
                    RaisePropertyChanged();
                    PiCounterSubZero = _piCounter < 0;
                }

            }

            public bool PiCounterSubZero
            {
                get
                {
                    return _piCounterSubZero;
                }
                set
                {
                    _piCounterSubZero = value;
                    RaisePropertyChanged();
                }
            }
            public bool TwCounterSubZero
            {
                get
                {
                    return _twCounterSubZero;
                }
                set
                {
                    _twCounterSubZero = value;
                    RaisePropertyChanged();
                }
            }
            int _piCounter;
            int _twCounter;
            bool _twCounterSubZero;
            bool _piCounterSubZero;

            /// <summary>
            /// Starts from 140 characters for Twitter and 500 for Pinterest. With an image, Twitter
            /// loses 23 and Pinterest loses the text length. Without an image, Pinterest is set to
            /// -1, so PiCounterSubZero turns true. A URL counts only when preceded by a space, and
            /// it takes 10 more from Twitter. Last, the text length comes off Twitter. For 50
            /// characters with an image and a " https:" link, Twitter gives 140 - 23 - 10 - 50 = 57
            /// and Pinterest gives 500 - 50 = 450. A null text leaves both counters unchanged.
            /// </summary>
            public void UpdateCounters(string text, bool hasImage)
            {
                if (text == null) return;
                int postTwitterLimit = 140; //TWEET LENGHT
                int postPinterestLimit = 500;
                int textLength = text.Length;
                if (hasImage)
                {
                    postTwitterLimit -= 23; //If post has image, twitter uses 23 chars to upload a pics
                    postPinterestLimit -= textLength;
                }
                else
                {
                    postPinterestLimit = -1;
                }
                if (text.ToLower().Contains(" http:") || text.ToLower().Contains(" https:"))
                {
                    postTwitterLimit -= 10; //If url detected, twitter takes only 10 chars
                }
                postTwitterLimit -= textLength;
                TwCounter = postTwitterLimit;
                PiCounter = postPinterestLimit;

            }
        }
        [NonSerialized]
        PostPlatformTextCounter _textCounter;
        /// <summary>
        /// Not serialized, and rebuilt on first access. The new counter is stored before
        /// RefreshTextCounters runs, because that method reads TextCounter again; calling it first
        /// would re-enter this getter without end.
        /// </summary>
        public PostPlatformTextCounter TextCounter
        {
            get
            {
                if (_textCounter == null)
                {

                    _textCounter = new PostPlatformTextCounter();
                    RefreshTextCounters();
                }
                return _textCounter;
            }
            set
            {
                _textCounter = value;
            }
        }

        #endregion

        string _sourceUrl;

        /// <summary>
        /// Fetched from the top view model's profile through the IOC container on every read and
        /// never stored. All image methods therefore need that view model and its profile to be
        /// available.
        /// </summary>
        public ExternalResourcesRegistry ResourcesRegistry { get { return IOCProvider.Instance.Get<TopViewModel>().Profile.ResourceRegistry; } }


        int _currentImageIndex;
        List<string> _imageRessources;
        bool _isFinished;
        PostType _postType;
        ObservableRangeCollection<HistoryScheduleItem> _scheduleItems;
        DateTime _scheduledDate;
        ObservableRangeCollection<SchedulingItem> _schedulingItems;
        string _text;
        [ProtoMember(2)]
        public PostType PostType
        {
            get
            {
                return _postType;
            }
            set
            {
                _postType = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(3)]
        public string Text
        {
            get
            {
                return _text;

            }
            set
            {
                _text = value;
                RaisePropertyChanged();
                RefreshTextCounters();
            }
        }

        public bool HasSpin
        {
            get
            {
                return Text != null && Text.Contains("{");
            }
        }

        public System.Windows.Media.Imaging.BitmapImage CurrentImageThumbnail
        {
            get
            {
                if (ImageResources.Count == 0) return null;
                // Looks up the registry record for the current image name and loads its thumbnail
                // by ThumbName, fresh rather than kept long in the cache. CurrentImageBig instead
                // loads the bitmap by the image name itself. Both return null when there are no images.
                return ResourcesRegistry.GetBitmap(ResourcesRegistry.GetImage(ImageResources[CurrentImageIndex]).ThumbName, longStayInCache: false);
            }
        }
        public System.Windows.Media.Imaging.BitmapImage CurrentImageBig
        {
            get
            {
                if (ImageResources.Count == 0) return null;
                return ResourcesRegistry.GetBitmap(ImageResources[CurrentImageIndex]);
            }
        }
        public string CurrentImageText
        {
            // Formats a 1-based position, so index 0 of 3 images is shown with 1 and 3.
            get { return String.Format(Localizations.Campaign_WhatPostCurrentImage, CurrentImageIndex + 1, ImageResources.Count); }
        }

        /// <summary>
        /// Reads -1 whenever there are no images. An index at or past the end is lowered by one
        /// step and written back, which covers removing the last image: with 3 images at index 2,
        /// deleting one leaves 2 images and the index reads 1. The setter also notifies the
        /// thumbnail, big image and position text that depend on the index.
        /// </summary>
        [ProtoMember(4)]
        public int CurrentImageIndex
        {
            get
            {
                if (ImageResources.Count == 0)
                {
                    _currentImageIndex = -1;
                }
                if (_currentImageIndex >= ImageResources.Count)
                {
                    _currentImageIndex -= 1;
                }
                return _currentImageIndex;
            }
            set
            {
                _currentImageIndex = value;
                RaisePropertyChanged();
                RaisePropertyChanged("CurrentImageThumbnail");
                RaisePropertyChanged("CurrentImageBig");
                RaisePropertyChanged("CurrentImageText");
            }
        }
        /// <summary>
        /// protobuf-net loads the list whole through the setter, so the text counters are
        /// refreshed once the images are there.
        /// </summary>
        [ProtoMember(5, OverwriteList = true)]
        public List<string> ImageResources
        {
            get
            {
                if (_imageRessources == null)
                {
                    _imageRessources = new List<string>();
                }
                return _imageRessources;
            }
            set
            {
                _imageRessources = value;
                RaisePropertyChanged();
                RefreshTextCounters();
            }
        }
        Dictionary<string, AccountScheduler> _accountSchedulers;
        /// <summary>
        /// unique name for account that this post has been scheduled
        /// </summary>
        [ProtoMember(6)]
        public Dictionary<string, AccountScheduler> AccountSchedulers
        {
            get
            {
                if (_accountSchedulers == null)
                {
                    _accountSchedulers = new Dictionary<string, AccountScheduler>();
                }
                return _accountSchedulers;
            }
            set
            {
                _accountSchedulers = value;
            }
        }
        /// <summary>
        /// Holds one entry per destination. The IsFinalized and IsSuccessful flags on these entries
        /// drive IsFinished and the two summary strings.
        /// </summary>
        [ProtoMember(7)]
        public ObservableRangeCollection<HistoryScheduleItem> ScheduleItems
        {
            get
            {
                if (_scheduleItems == null)
                {
                    _scheduleItems = new ObservableRangeCollection<HistoryScheduleItem>();
                }
                return _scheduleItems;
            }
            set
            {
                _scheduleItems = value;
                RaisePropertyChanged();
            }
        }
        [ProtoMember(8)]
        public bool IsFinished
        {
            get
            {

                return _isFinished;
            }
            set
            {
                _isFinished = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Shows finalized items over all items, while FinalizedSuccessfulDestinations shows
        /// successful items over finalized ones. With 4 items, 3 finalized and 2 of those
        /// successful, they format (3, 4) and (2, 3).
        /// </summary>
        public string FinalizedDestinations
        {
            get
            {
                return String.Format(Localizations.Campaign_HistoryDestinations, ScheduleItems.Count(x => x.IsFinalized), ScheduleItems.Count);
            }
        }
        public string FinalizedSuccessfulDestinations
        {
            get { return String.Format(Localizations.Campaign_HistoryDestinations, ScheduleItems.Count(x => x.IsFinalized && x.IsSuccessful), ScheduleItems.Count(x => x.IsFinalized)); }

        }


        [ProtoMember(9)]
        public DateTime ScheduledDate
        {
            get { return _scheduledDate; }
            set
            {
                _scheduledDate = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Contains original post id, in case this one was generated from original post by schedule action
        /// </summary>
        [ProtoMember(10)]
        public Guid OriginalPostId { get; set; }

        /// <summary>
        /// Contains scheduling configuration
        /// </summary>
        [ProtoMember(11)]
        public ObservableRangeCollection<SchedulingItem> SchedulingItems
        {
            get
            {
                if (_schedulingItems == null)
                {
                    _schedulingItems = new ObservableRangeCollection<SchedulingItem>();
                }
                return _schedulingItems;
            }
            set
            {
                _schedulingItems = value;
            }
        }
        /// <summary>
        /// Pinterest needs an image, while the other networks need an image or non-blank text.
        /// RefreshTextCounters notifies these properties.
        /// </summary>
        public bool HandlesPinterest { get { return HasImage; } }
        public bool HandlesFacebook { get { return HasImage || HasText(); } }
        public bool HandlesGooglePlus { get { return HasImage || HasText(); } }
        public bool HandlesTwitter { get { return HasImage || HasText(); } }
        /// <summary>
        /// Relies on TextCounter creating the counter on first use. It then raises change
        /// notifications for every property derived from the text and images, since those
        /// properties have no setters of their own.
        /// </summary>
        void RefreshTextCounters()
        {
            TextCounter.UpdateCounters(Text, ImageResources.Any());
            RaisePropertyChanged("HandlesPinterest");
            RaisePropertyChanged("HandlesTwitter");
            RaisePropertyChanged("HandlesFacebook");
            RaisePropertyChanged("HandlesGooglePlus");
            RaisePropertyChanged("HasImage");
            RaisePropertyChanged("HasSpin");

        }
        /// <summary>
        /// Only ImageText posts are checked. They fail when the text is blank and there is no
        /// image, which CurrentImageIndex reports as -1. Posts of any other type always pass.
        /// </summary>
        public bool IsValid()
        {
            if (this.PostType == PostType.ImageText)
            {
                if (string.IsNullOrWhiteSpace(Text) && CurrentImageIndex == -1) return false;
            }
            return true;
        }
        /// <summary>
        /// Registers the external file with the registry and stores the returned name. When the
        /// registry returns null, nothing is added and null is returned. Counters are refreshed
        /// because an image changes the limits.
        /// </summary>
        public ImageRessource AddImage(string fullExternalImagePath)
        {
            string imageName = ResourcesRegistry.RegisterImage(fullExternalImagePath);
            if (imageName == null) return null;
            ImageResources.Add(imageName);
            RefreshTextCounters();
            return ResourcesRegistry.GetImage(imageName);
        }
        /// <summary>
        /// Does nothing when there are no images. The name is removed from the list first.
        /// Assigning CurrentImageIndex to itself then reads the clamped index and raises the image
        /// notifications. Only after that is the image released from the registry and the counters
        /// refreshed.
        /// </summary>
        public void DeleteCurrentImage()
        {
            if (CurrentImageIndex == -1) return;
            string currentImage = ImageResources[CurrentImageIndex];
            ImageResources.Remove(currentImage);
            CurrentImageIndex = CurrentImageIndex;
            ResourcesRegistry.UnregisterImage(currentImage);
            RefreshTextCounters();
        }
        /// <summary>
        /// Releases every image this post lists from the registry, but leaves the list itself as it
        /// is.
        /// </summary>
        public void FreeResource()
        {
            foreach (string imageId in ImageResources)
            {
                ResourcesRegistry.UnregisterImage(imageId);
            }
        }
        /// <summary>
        /// Wraps from the last image back to 0. With no images the index reads -1, which equals
        /// Count - 1, so 0 is stored; the getter still reports -1.
        /// </summary>
        public void IncreaseImageIndex()
        {
            if (CurrentImageIndex == ImageResources.Count - 1)
            {
                CurrentImageIndex = 0;
            }
            else
                CurrentImageIndex += 1;

        }
        /// <summary>
        /// Wraps from 0 to the last image when there is one. At 0 with no images, nothing changes.
        /// </summary>
        public void DecreaseImageIndex()
        {
            if (CurrentImageIndex == 0)
            {
                if (ImageResources.Any())
                {
                    CurrentImageIndex = ImageResources.Count - 1;
                }
            }
            else
                CurrentImageIndex -= 1;
        }

        public static Post NewTextImagePost()
        {
            return new Post()
            {
                PostType = PostType.ImageText
            };
        }

        public void MaxImageIndex()
        {
            CurrentImageIndex = ImageResources.Count - 1;
        }


        /// <summary>
        /// Adds each account's UniqueName as a key with a null scheduler. Dictionary.Add throws
        /// ArgumentException when a key is already present, so passing an account that is already
        /// listed fails.
        /// </summary>
        public void ScheduleSetAccounts(IEnumerable<Account> accountsList)
        {
            foreach (var account in accountsList)
            {
                AccountSchedulers.Add(account.UniqueName, null);
            }
        }
        /// <summary>
        /// Stamps the post with the current local time and appends the destination items. With an
        /// empty sequence it checks the stop status at once. Because All is true for an empty
        /// collection, a post with no items at all becomes finished immediately.
        /// </summary>
        public void ScheduleSetMatrix(IEnumerable<HistoryScheduleItem> postItems)
        {
            ScheduledDate = CampaignServices.LocalDateTime;
            ScheduleItems.AddRange(postItems);
            if (!postItems.Any())
            {
                CheckStopStatus();
            }
        }


        /// <summary>
        /// Sets IsFinished and the end date when every item is finalized. It never sets IsFinished
        /// back to false; RetryItem does that itself.
        /// </summary>
        public void CheckStopStatus()
        {
            if (ScheduleItems.All(x => x.IsFinalized))
            {
                IsFinished = true;
                EndDate = CampaignServices.LocalDateTime;
            }
        }
        DateTime _enddDate;
        /// <summary>
        /// An unset end date is replaced on first read by the current local time and kept, so the
        /// value stays fixed after that read.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                if (_enddDate == default(DateTime))
                {
                    _enddDate = CampaignServices.LocalDateTime;
                }
                return _enddDate;
            }
            set
            {
                _enddDate = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Marks the item done with its outcome and link, then re-checks whether the whole post is
        /// finished and notifies both summary strings.
        /// </summary>
        public void FinalizeItem(HistoryScheduleItem item, bool isSuccessful, string postLink)
        {
            item.IsFinalized = true;
            item.IsSuccessful = isSuccessful;
            item.Link = postLink;

            CheckStopStatus();
            RaisePropertyChanged("FinalizedDestinations");
            RaisePropertyChanged("FinalizedSuccessfulDestinations");
        }
        /// <summary>
        /// Stopping one item is a failed finalization with no link.
        /// </summary>
        public void StopItem(HistoryScheduleItem scheduleItem)
        {
            FinalizeItem(scheduleItem, false, null);
        }

        /// <summary>
        /// Clears the item's result and error, reopens the post, and sets both the post's and the
        /// item's ScheduledDate to now, so CanBeScheduled on the item is true right away. Since the
        /// item is no longer finalized, CheckStopStatus leaves IsFinished false whenever the item
        /// belongs to ScheduleItems.
        /// </summary>
        public void RetryItem(HistoryScheduleItem scheduleItem)
        {
            scheduleItem.IsFinalized = false;
            scheduleItem.IsSuccessful = false;
            scheduleItem.ErrorCode = null;
            scheduleItem.ErrorMessage = null;
            IsFinished = false;
            ScheduledDate = CampaignServices.LocalDateTime;
            scheduleItem.ScheduledDate = CampaignServices.LocalDateTime;
            CheckStopStatus();
            RaisePropertyChanged("FinalizedDestinations");
            RaisePropertyChanged("FinalizedSuccessfulDestinations");
        }
        //HISTORY ACTIONS
        public Post GetReAddToActiveListClone()
        {
            // Gives the copy a new Id and empty schedule state but keeps its scheduling
            // configuration.
            Post post = CampaignServices.Clone<Post>(this);
            post.Id = Guid.NewGuid();
            post.IsFinished = false;
            post.AccountSchedulers = new Dictionary<string, AccountScheduler>();
            post.ScheduleItems = new ObservableRangeCollection<HistoryScheduleItem>();
            post.RegisterAllImages();
            return post;
        }

        /// <summary>
        /// Called on each new clone to increase the registry usage counter of every image the clone
        /// lists.
        /// </summary>
        private void RegisterAllImages()
        {
            foreach (var imageId in ImageResources)
            {
                ResourcesRegistry.GetImage(imageId).IncreaseUsageCounter();
            }
        }

        /// <summary>
        /// Unlike the re-add clone, this copy drops the scheduling configuration and records the
        /// source's Id in OriginalPostId.
        /// </summary>
        public Post GetSchedulingHistoryClone()
        {
            Post post = CampaignServices.Clone<Post>(this);
            post.SchedulingItems.Clear();
            post.Id = Guid.NewGuid();
            post.OriginalPostId = Id;
            post.IsFinished = false;
            post.AccountSchedulers = new Dictionary<string, AccountScheduler>();
            post.ScheduleItems = new ObservableRangeCollection<HistoryScheduleItem>();
            post.RegisterAllImages();
            return post;
        }

        /// <summary>
        /// Keeps the source's Id, unlike the other two clones. Schedule state is still reset and
        /// image counters are still increased.
        /// </summary>
        public Post GetEditActivePostClone()
        {
            Post post = CampaignServices.Clone<Post>(this);
            post.IsFinished = false;
            post.AccountSchedulers = new Dictionary<string, AccountScheduler>();
            post.ScheduleItems = new ObservableRangeCollection<HistoryScheduleItem>();
            post.RegisterAllImages();
            return post;
        }
        /// <summary>
        /// Finalizes every open item without touching IsSuccessful, so unlike StopItem it does not
        /// mark items as failed. Afterwards all items are finalized, so CheckStopStatus finishes
        /// the post.
        /// </summary>
        public void Stop()
        {
            foreach (var scheduleItem in ScheduleItems)
            {
                if (!scheduleItem.IsFinalized)
                {
                    scheduleItem.IsFinalized = true;
                }
            }
            CheckStopStatus();
            RaisePropertyChanged("FinalizedDestinations");
            RaisePropertyChanged("FinalizedSuccessfulDestinations");

        }
        public SchedulingItem AddNewPublishingItem()
        {
            SchedulingItem item = new SchedulingItem();
            SchedulingItems.Add(item);
            return item;
        }
        /// <summary>
        /// An id that matches no item is ignored.
        /// </summary>
        public void RemoveScheduledItem(Guid id)
        {
            SchedulingItem item = SchedulingItems.FirstOrDefault(x => x.Id == id);
            if (item != null)
                SchedulingItems.Remove(item);

        }

        /// <summary>
        /// Leaves exactly one default SchedulingItem.
        /// </summary>
        public void ResetScheduled()
        {
            SchedulingItems.Clear();
            SchedulingItems.Add(new SchedulingItem());
        }
        private bool HasText()
        {
            return !string.IsNullOrWhiteSpace(Text);
        }

        //Check if post can be handled by account 
        public bool CanHandleAccount(Account account)
        {
            // Facebook, Twitter and Google+ accounts are accepted regardless of content. Only
            // Pinterest depends on the post, through HandlesPinterest, and any other platform
            // returns false.
            switch (account.Platform)
            {
                case Platform.Facebook:
                case Platform.Twitter:
                case Platform.GooglePlus:
                    return true;
                case Platform.Pinterest:
                    return this.HandlesPinterest;
            }
            return false;
        }

        public bool HasImage
        {
            get
            {
                return ImageResources.Any();
            }
        }
        public string SourceUrl
        {
            get
            {
                return _sourceUrl;
            }
            set
            {
                _sourceUrl = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns every problem found, so an empty array means the post passed. The source URL is
        /// checked only when it is not blank.
        /// </summary>
        public PostValidationStatus[] Validate()
        {
            List<PostValidationStatus> list = new List<PostValidationStatus>();
            if (!IsValid())
            {
                list.Add(PostValidationStatus.MissingTextAndImage);
            }
            if (!string.IsNullOrWhiteSpace(SourceUrl) && !CampaignServices.IsValidUrl(SourceUrl))
            {
                list.Add(PostValidationStatus.InvalidSourceUrl);
            }
            return list.ToArray();
        }
    }
}
