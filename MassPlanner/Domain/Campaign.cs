/*
 * Holds one posting campaign: its settings (type, allowed weekdays, signature, source URLs, URL
 * shortening), its wrapped destination lists, and a scheduler. Active and history post lists are
 * not stored on the campaign; they are fetched from ModelStorageService by the campaign Id on
 * every access. RefreshPublishingStatus runs after every change to posts, destinations or
 * IsStarted, and turns missing destinations or missing content into the Errors status. That status
 * in turn blocks CanPublish, which ExecuteSchedulerStep and GetNextItemsToSchedule check before
 * delegating to the scheduler. GetFinalPostText and GetFinalSourceUrl build the randomized text
 * and link used for each publication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.DTO;
using MassPlanner.DTO.Services;
using MassPlanner.Domain.Base;
using GalaSoft.MvvmLight.Messaging;
using ProtoBuf;
using MassPlanner.Service;
using FlickrNet;
using MassPlanner.DTO.Utils;
using MassPlanner.ViewModel;

namespace MassPlanner.Domain
{
    [ProtoContract]
    [Serializable]
    public class Campaign : DomainBase, MassPlanner.Domain.Base.IWrapperNotifications, IFeedHandler
    {
        /// <summary>
        /// Both percentages start at 50, so signature and global source URL apply to roughly half
        /// the posts until changed. Values assigned afterwards replace these.
        /// </summary>
        public Campaign()
        {
            this.SignaturePercentage = 50;
            this.SourceUrlPercentage = 50;
        }

        private CampaignType _campaignType;
        [ProtoMember(1)]
        public CampaignType CampaignType
        {
            get { return _campaignType; }
            set { _campaignType = value; }
        }


        /// <summary>
        /// Seven flags indexed by (int)DayOfWeek, so index 0 is Sunday and index 6 is Saturday. A
        /// null array is lazily replaced with all true, which allows every day.
        /// </summary>
        private bool[] weekDaysToPost;
        public bool[] WeekDaysToPost 
        {
            get
            {
                if (weekDaysToPost == null)
                {
                    this.weekDaysToPost = new bool[] { true, true, true, true, true, true, true };
                }

                return weekDaysToPost;
            }
            set
            {
                this.weekDaysToPost = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Created on first read, so callers never get null.
        /// </summary>
        private PostExtractorInfo _postExtractorInfo;
        public PostExtractorInfo PostExtractorInfo 
        {
            get
            {
                if (_postExtractorInfo == null)
                {
                    _postExtractorInfo = new PostExtractorInfo();
                }
                return _postExtractorInfo;
            }
            set
            {
                this._postExtractorInfo = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Maps the type to a localized label, and any unlisted value yields an empty string.
        /// </summary>
        public string CampaignTypeText
        {
            get
            {
                switch(this.CampaignType)
                {
                    case MassPlanner.Domain.CampaignType.Scheduled:
                        return Properties.Localizations.Campaign_Type_Scheduled;
                    case MassPlanner.Domain.CampaignType.Standard:
                        return Properties.Localizations.Campaign_Type_Standard;
                    case MassPlanner.Domain.CampaignType.Volume:
                        return Properties.Localizations.Campaign_Type_Volume;
                    default:
                        return "";
                }
            }
        }

        private bool _useFileNameAsTextPost;
        [ProtoMember(2)]
        public bool UseFileNameAsTextPost
        {
            get { return _useFileNameAsTextPost; }
            set { _useFileNameAsTextPost = value; RaisePropertyChanged(); }
        }

        private bool _addUniquePosts;
        [ProtoMember(3)]
        public bool AddUniquePosts
        {
            get { return _addUniquePosts; }
            set { _addUniquePosts = value; RaisePropertyChanged();  }
        }

        /// <summary>
        /// The Errors status is set by RefreshPublishingStatus when there is no destination or no
        /// content, so a started campaign still cannot publish until both exist.
        /// </summary>
        public bool CanPublish
        {
            get
            {
                return this.IsStarted && this.PublishingStatus != CampaignPublishingStatus.Errors;
            }            
        }

        /// <summary>
        /// Lazily created. The setter accepts null, and the next read then replaces it with an
        /// empty FeedList.
        /// </summary>
        private FeedList _feedList;
        [ProtoMember(4)]
        public FeedList FeedList
        {
            get {
                if (_feedList == null)
                {
                    _feedList = new FeedList();
                }
                return _feedList; }
            set { _feedList = value; }
        }         
        
      
        /// <summary>
        /// GetPost always returns a new post, so the null check always passes. Only postText and
        /// sourceUrl are copied onto it before it is added through the UI dispatch helper.
        /// </summary>
        public void AddImagePost(string localFilename, string postText,bool useTitle,string title, bool keepSourceUrl = false, string sourceUrl = null)
        {
            var imagePost = GetPost(localFilename);
            if (imagePost != null)
            {
                imagePost.Text = postText;
                imagePost.SourceUrl = sourceUrl;

                CampaignServices.CheckBeginInvokeOnUI(() =>
                {
                    AddPost(imagePost);                   
                });
            }                                    
        }

        public void AddTextPost(string postText)
        {
            // Null or empty text adds nothing.
            if (string.IsNullOrEmpty(postText))
            {
                return;
            }

            var post = Post.NewTextImagePost();
            post.Text = postText;

            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                AddPost(post);
            });
        }

        /// <summary>
        /// Builds a standalone post holding one image, without adding it to the campaign.
        /// </summary>
        public Post GetPost(string localFilename)
        {
            var post = Post.NewTextImagePost();
            post.AddImage(localFilename);
            return post;
        }

        public static Campaign NewCampaign(string name, ExternalResourcesRegistry resourceRegistry, CampaignType campaignType)
        {
            return new Campaign {CampaignType = campaignType, Name = name, ResourceRegistry = resourceRegistry };
        }

        /// <summary>
        /// Not serialized, so it is resolved from the IOC container on first use, and again after
        /// the object is rebuilt.
        /// </summary>
        [NonSerialized()]
        private ModelStorageService cacheModelStorageService;

        public ModelStorageService ModelStorage
        {
            get
            {
                if (cacheModelStorageService == null)
                    cacheModelStorageService = IOCProvider.Instance.Get<ModelStorageService>();

                return cacheModelStorageService;
            }
        }

        /// <summary>
        /// Looked up by Id on every access with nothing cached here, so Id must already be
        /// assigned.
        /// </summary>
        public PostsStorage ActivePostsStorage
        {
            get
            {                
                return ModelStorage.GetPostStorage(this.Id);
            }
        }

        public ObservableRangeCollection<Post> ActivePosts
        {
            get
            {
                return ActivePostsStorage.PostList;
            }
        }

        public PostsStorage HistoryPostsStorage
        {
            get
            {
                return ModelStorage.GetHistoryPostStorage(this.Id);
            }
        }

        public ObservableRangeCollection<Post> HistoryPosts
        {
            get
            {
                return HistoryPostsStorage.PostList;
            }
        }                
        
        public bool CanUsePostNow
        {
            get
            {
                return this.Scheduler.SchedulerEp.CanUsePostNow;
            }
        }

        private CampaignScheduler _scheduler;
        public CampaignScheduler Scheduler
        {
            get
            {
                // The scheduler receives CampaignType only when it is first created, so a later
                // type change does not reach an existing scheduler.
                if (_scheduler == null)
                {
                    _scheduler = new CampaignScheduler(this.CampaignType);                    
                }

                // Restores the back-reference when it is missing, for instance after a scheduler
                // is assigned through the setter.
                if (_scheduler.Campaign == null)
                {
                    _scheduler.Campaign = this;
                }

                return _scheduler;
            }
            set
            {
                _scheduler = value;
                RaisePropertyChanged();
            }
        }

        public void PostNow(Post post)
        {                    
            // Moving a post between lists can change whether content exists, hence the status
            // refresh.
            Scheduler.PostNow(ActivePosts, HistoryPosts, post, WrappedDestinationLists);
            RefreshPublishingStatus();
        }

        public void ExecuteSchedulerStep()
        {
            // Three gates must pass before the scheduler runs: started without errors, today
            // allowed, and at least one selected list with a selected group, page or wall.
            if (!this.CanPublish)
                return;

            if (!CanPublishToday)
                return;

            if (!WrappedDestinationLists.Any(x => x.IsSelected && 
                                                    (x.WrappedElement.TotalSelectedGroups > 0 || 
                                                    x.WrappedElement.TotalSelectedPages > 0 || 
                                                    x.WrappedElement.TotalSelectedWalls > 0)))
                return;          

            if (Scheduler.ExecuteSchedulerStep(ActivePosts, HistoryPosts, WrappedDestinationLists))
            {
                // The counter grows only when the scheduler reports that it published something.
                TotalPublishedPosts += 1;
                RefreshPublishingStatus();
            }
            
        }                

        public bool CanPublishToday
        {
            get
            {               
                // Example: on a Wednesday DayOfWeek is 3, so WeekDaysToPost[3] decides.
                return this.WeekDaysToPost[(int)CampaignDateTime.DayOfWeek];              
            }
        }


        /// <summary>
        /// Read from the current profile on every call. It is separate from the ResourceRegistry
        /// field that NewCampaign assigns.
        /// </summary>
        public ExternalResourcesRegistry ResourcesRegistry
        {
            get
            {
                return IOCProvider.Instance.Get<TopViewModel>().Profile.ResourceRegistry;
            }
        }
       

        public DateTime CampaignDateTime
        {
            get
            {
                return CampaignServices.LocalDateTime;
            }
        }

        public List<Tuple<string, HistoryScheduleItem>> GetNextItemsToSchedule()
        {
            // Returns an empty list rather than null when publishing is blocked.
            if (!CanPublish)
                return new List<Tuple<string, HistoryScheduleItem>>();

            // Old history posts are stopped first, then the next items are read from the same
            // history list.
            this.Scheduler.StopOldPosts(this.HistoryPosts);
            return Scheduler.GetNextItemsToPublish(this.HistoryPosts);
        }

        /// <summary>
        /// Builds the text actually sent: optional spun signature, spun post text, signature
        /// appended, optional URL shortening, then the account's own filter.
        /// </summary>
        public string GetFinalPostText(Post post, Account account)
        {
            var finalText = post.Text;
            string randomizedSignature = "";

            if (this.EnableSignature && !string.IsNullOrWhiteSpace(this.SignatureText))
            {
                // Next(1, 100) yields 1 to 99. With SignaturePercentage 50, draws 1 to 50 add the
                // signature (50 of 99 values), 100 always adds it and 0 never does.
                var index = PropertyNotifier.rnd.Next(1, 100);
                if (index <= this.SignaturePercentage)
                {
                    randomizedSignature = this.SignatureText;
                    var signatureRes = MassPlanner.DTO.Services.CampaignServices.RandomSpinText(randomizedSignature);
                    // A signature with invalid spin syntax is dropped entirely. Post text with
                    // invalid syntax is instead kept unspun.
                    if (!signatureRes.IsValidSyntax)
                    {
                        randomizedSignature = "";
                    }
                    else
                    {
                        randomizedSignature = signatureRes.Result;
                    }
                }
            }
            
            if (!string.IsNullOrWhiteSpace(finalText))
            {
                var randomizedText = CampaignServices.RandomSpinText(finalText);
                if (randomizedText.IsValidSyntax)
                {
                    finalText = randomizedText.Result;
                }
            }

            //add the signature here            
            if (!string.IsNullOrWhiteSpace(randomizedSignature))
            {
                // The signature follows a blank line, and shortening runs after this, so URLs in
                // the signature are shortened too.
                finalText = finalText + Environment.NewLine + Environment.NewLine + randomizedSignature;
            }

            if(this.EnableUrlMinify)            
            {
                finalText = CampaignServices.ShortenUrlFromText(finalText);                    
            }                                        

            // The account filter runs last and receives whether the post has an image.
            finalText = account.AccountEp.FilterPostText(finalText, post.HasImage);

            // An empty result becomes two spaces, so callers never get an empty string.
            return string.IsNullOrEmpty(finalText) ? "  " : finalText;
        }

        private ExternalResourcesRegistry _resourceRegistry;
        [ProtoMember(8)]
        public ExternalResourcesRegistry ResourceRegistry
        {
            get { return _resourceRegistry; }
            set
            {
                _resourceRegistry = value;
            }
        }        
        
        private bool _isStarted;
        [ProtoMember(9)]
        public bool IsStarted
        {
            get { return _isStarted; }
            set { 
                _isStarted = value;
                RaisePropertyChanged();
                // Starting or stopping recomputes the status, so CanPublish reflects current
                // destinations and content immediately.
                RefreshPublishingStatus();
            }
        }

        private CampaignPublishingStatus _publishingStatus;
        [ProtoMember(10)]
        public CampaignPublishingStatus PublishingStatus
        {
            get { return _publishingStatus; }
            set { _publishingStatus = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// No setter, so the same collection instance is kept and updated in place by
        /// SynchronizeDestinationLists.
        /// </summary>
        private ObservableRangeCollection<CampaignDestinationListtWrapper> _wrappedDestinationLists;
        [ProtoMember(11)]
        public ObservableRangeCollection<CampaignDestinationListtWrapper> WrappedDestinationLists
        {
            get
            {
                if (_wrappedDestinationLists == null)
                {
                    _wrappedDestinationLists = new ObservableRangeCollection<CampaignDestinationListtWrapper>();
                }
                return _wrappedDestinationLists;
            }
        }

        public void SynchronizeDestinationLists(IEnumerable<DestinationList> destList)
        {
            var comparer = new CampaigDestinationListtWrapperEqualityComparer();
                            
            // New wrappers are built on every call. The comparer matches them to existing entries
            // by the wrapped list's Id, not by wrapper identity.
            var wrappers = destList.Select(x => new CampaignDestinationListtWrapper(x, this)).ToList();
            LocalServices.SynchronizeLists(wrappers, WrappedDestinationLists, comparer);
        }


        /// <summary>
        /// Holds the human-readable reasons for the Errors status, and is rebuilt on every
        /// RefreshPublishingStatus.
        /// </summary>
        private ObservableRangeCollection<string> _publishingStatusInfoText;
        [ProtoMember(12)]
        public ObservableRangeCollection<string> PublishingStatusInfoText
        {
            get
            {
                if (_publishingStatusInfoText == null)
                {
                    _publishingStatusInfoText = new ObservableRangeCollection<string>();
                }
                return _publishingStatusInfoText;
            }
        }

        /// <summary>
        /// The wrapper callbacks only recompute the status, because any added or removed item can
        /// change whether destinations exist.
        /// </summary>
        public void ItemAdded(object source)
        {
            RefreshPublishingStatus();
        }


        public void ItemRemoved(object source)
        {
            RefreshPublishingStatus();
        }

        public void RefreshSubItems()
        {
            RefreshPublishingStatus();
        }

        public bool HasDestinations()
        {
            // Counts all destination kinds through TotalSelectedDestinations, while
            // ExecuteSchedulerStep checks the group, page and wall totals separately.
            return this.WrappedDestinationLists.Any(x => x.IsSelected &&
                                                        x.WrappedElement.TotalSelectedDestinations > 0);
        }

        public string DestinationsDetailedText
        {
            get
            {
                var selectedPages = this.WrappedDestinationLists.Where(x => x.IsSelected)
                                                .Sum(x => x.WrappedElement.TotalSelectedPages);
                var selectedWalls = this.WrappedDestinationLists.Where(x => x.IsSelected)
                                                .Sum(x => x.WrappedElement.TotalSelectedWalls);
                var selectedGroups = this.WrappedDestinationLists.Where(x => x.IsSelected)
                                                .Sum(x => x.WrappedElement.TotalSelectedGroups);

                // Accounts are de-duplicated across lists by the element's equality. Two selected
                // lists, one with 2 walls and one with 1, that share one account give 3 walls and
                // 1 account.
                var accCount = this.WrappedDestinationLists.Where(x => x.IsSelected)
                                            .SelectMany(x => x.WrappedElement
                                            .WrappedAccounts.Where(y => y.IsSelected)
                                            .Select(u => u.WrappedElement))
                                            .Distinct().Count();

                // Format arguments go in the order walls, pages, groups, accounts, and the
                // localized string must use that order.
                return string.Format(Properties.Localizations.Campaign_DestinationsDetailedText, selectedWalls,selectedPages,selectedGroups,accCount);
            }
        }

        public int NumberOfSelectedDestinations
        {
            get
            {
                return this.WrappedDestinationLists.Where(x => x.IsSelected)
                                    .Sum(x => x.WrappedElement.TotalSelectedDestinations);
            }
        }

        public void RefreshPublishingStatus()
        {            

            // Starts as Active and can only move to Errors here. Both error messages may be added
            // in one pass.
            var status = CampaignPublishingStatus.Active;
                                
            // The lock keeps two concurrent refreshes from interleaving their clear and add steps
            // on the shared list.
            lock (this.PublishingStatusInfoText)
            {                
                // Suspending means the Clear and each Add raise nothing, since suspended events
                // are dropped. The explicit reset afterwards then tells observers about the final
                // contents once.
                this.PublishingStatusInfoText.SuspendCollectionChangedEvent();
                this.PublishingStatusInfoText.Clear();

                if(!HasDestinations())
                    {
                    status = CampaignPublishingStatus.Errors;
                    this.PublishingStatusInfoText.Add("Please select at least one non empty destination list (Where to Publish)");
                }

                if (this.Scheduler.HasNoPosts(this.ActivePosts, this.HistoryPosts))
                {
                    status = CampaignPublishingStatus.Errors;
                    this.PublishingStatusInfoText.Add("Your campaign doesn`t have any content to be published (What to Publish)");
                }

                this.PublishingStatusInfoText.ResumeCollectionChangedEvent();
                this.PublishingStatusInfoText.SendResetNotification();
            }
            

            this.PublishingStatus = status;

            // These computed properties depend on the destinations, the status or the post counts,
            // so they are re-announced after every refresh.
            RaisePropertyChanged("NumberOfSelectedDestinations");
            RaisePropertyChanged("DestinationsDetailedText");
            RaisePropertyChanged("ShowOverviewStats");
            RaisePropertyChanged("PendingPostsDetailedText");
        }

        public string PendingPostsDetailedText
        {
            get
            {
                return string.Format(Properties.Localizations.PendingPostsDetailedText, this.ActivePosts.Count);
            }
        }

        private int _totalPublishedPosts;
        /// <summary>
        /// The setter also announces PublishedPostsDetailedText, which is derived from this count.
        /// </summary>
        public int TotalPublishedPosts
        {
            get
            {
                return _totalPublishedPosts;
            }
            set
            {
                _totalPublishedPosts = value;
                RaisePropertyChanged();
                RaisePropertyChanged("PublishedPostsDetailedText");
            }
        }

        public string PublishedPostsDetailedText
        {
            get
            {
                return string.Format(Properties.Localizations.PublishedPostsDetailedText, this.TotalPublishedPosts);
            }
        }        

        public bool ShowOverviewStats
        {
            get
            {
                return PublishingStatus != CampaignPublishingStatus.Errors;
            }
        }

        public void ToggleIsStarted()
        {
            this.IsStarted = !this.IsStarted;
        }

        private bool _enableSignature;
        public bool EnableSignature
        {
            get
            {
                return _enableSignature;
            }
            set
            {
                _enableSignature = value;
                RaisePropertyChanged();
            }
        }

        private bool _enableSourceUrl;
        public bool EnableSourceUrl
        {
            get
            {
                return this._enableSourceUrl;
            }
            set
            {
                this._enableSourceUrl = value;
                RaisePropertyChanged();
            }
        }

        private int _sourceUrlPercentage;
        public int SourceUrlPercentage
        {
            get
            {
                return this._sourceUrlPercentage;
            }
            set
            {
                this._sourceUrlPercentage = value;
                RaisePropertyChanged();
            }
        }

        private string _globalSourceUrl;
        public string GlobalSourceUrl
        {
            get
            {
                return _globalSourceUrl;
            }
            set
            {
                _globalSourceUrl = value;
                RaisePropertyChanged();
            }
        }
        private bool _enableUrlMinify;
        public bool EnableUrlMinify
        {
            get
            {
                return _enableUrlMinify;
            }
            set
            {
                _enableUrlMinify = value;
                RaisePropertyChanged();
            }
        }

        private string _signatureText;
        [ProtoMember(14)]
        public string SignatureText
        {
            get
            {
                return _signatureText;
            }
            set
            {
                _signatureText = value;
                RaisePropertyChanged();
            }
        }

        private int _signaturePercentage;
        [ProtoMember(15)]
        public int SignaturePercentage
        {
            get
            {
                return _signaturePercentage;
            }
            set
            {
                _signaturePercentage = value;
                RaisePropertyChanged();
            }
        }

        public void RemovePost(Post post)
        {
            // List changes happen under a lock on the list itself, the same lock AddPost and
            // DeleteActivePosts take.
            lock (this.ActivePosts)
            {
                this.ActivePosts.Remove(post);
            }
            // Resources are released only after the post has left the active list.
            post.FreeResource();
            RefreshPublishingStatus();         
            RaisePropertyChanged("PendingPostsDetailedText");
        }

        public void AddPost(Post post)
        {
            lock (this.ActivePosts)
            {
                this.ActivePosts.Add(post);
            }
            RefreshPublishingStatus();

            RaisePropertyChanged("PendingPostsDetailedText");
        }

        public void StopPost(Post post)
        {
            // Stopping can change whether any content remains, so the status is recomputed.
            post.Stop();
            RefreshPublishingStatus();
        }

        public bool IsImageUnique(ImageRessource newImage)
        {
            // With uniqueness turned off every image is accepted without checking.
            if (!this.AddUniquePosts)
                return true;

            return !this.ActivePosts.Any(x => x.ImageResources.Any(y => this.ResourcesRegistry.GetImage(y).OriginalName == newImage.OriginalName));
            
        }
        
        public void RemoveScheduledItem(Guid id)
        {            
            // Only active posts are asked to drop the item; history posts are untouched.
            foreach (Post post in this.ActivePosts)
            {
                post.RemoveScheduledItem(id);
            }
        }

        public void SetFinalSourceUrl(Post post)
        {
            // An invalid URL is cleared to null, so GetFinalSourceUrl can fall back to the global
            // setting.
            if (!CampaignServices.IsValidUrl(post.SourceUrl))
            {
                post.SourceUrl = null;
            }
        }

        public string GetFinalSourceUrl(Post post, Account account)
        {
            // A post's own URL always wins over the global setting.
            if (!string.IsNullOrWhiteSpace(post.SourceUrl))
                return post.SourceUrl;
                        
            if (this.EnableSourceUrl)
            {            
                // Uses the same 1 to 99 draw as the signature, so SourceUrlPercentage 50 applies
                // on 50 of 99 draws.
                var index = PropertyNotifier.rnd.Next(1, 100);
                if (index <= this.SourceUrlPercentage)
                {
                    if (!string.IsNullOrWhiteSpace(GlobalSourceUrl))
                    {
                            // The global setting holds one URL per line. Blank lines are dropped,
                            // the order is shuffled, and the first valid entry is returned, or
                            // null if none is valid.
                            var shuffledUrls = this.GlobalSourceUrl.Trim().Split(new string[] { Environment.NewLine },StringSplitOptions.RemoveEmptyEntries).Randomize();
                        
                            return shuffledUrls.FirstOrDefault(x => CampaignServices.IsValidUrl(x));
                    }
                }
            }
            return null;
        }

        public void DeletePosts()
        {
            // Releases the resources of both active and history posts, empties both lists under
            // their locks, then recomputes status and the pending-count text.
            foreach (Post post in this.ActivePosts)
            {
                post.FreeResource();
            }

            foreach (Post post in this.HistoryPosts)
            {
                post.FreeResource();
            }

            lock (this.ActivePosts)
            {
                this.ActivePosts.Clear();
            }
            lock (this.HistoryPosts)
            {
                this.HistoryPosts.Clear();
            }
            RefreshPublishingStatus();
            RaisePropertyChanged("PendingPostsDetailedText");
        }

        public void ToggleStatusFeed(Feed feed)
        {
            FeedList.ToggleStatusFeed(feed);
        }

        public void StopScheduleItem(HistoryScheduleItem scheduleItem)
        {
            // Stopping and retrying act on the post that owns the item. Only a retry can bring
            // back content, so only it refreshes status.
            scheduleItem.Post.StopItem(scheduleItem);
        }

        public void RetryScheduleItem(HistoryScheduleItem scheduleItem)
        {
            scheduleItem.Post.RetryItem(scheduleItem);
            RefreshPublishingStatus();
        }

        public bool IsUniqueTextPost(string postText)
        {
            // The comparison is trimmed and case-sensitive, so "Hi " matches "Hi" but "hi" does
            // not. An empty active list always gives true.
            return this.ActivePosts.All(x => x.Text == null || x.Text.Trim() != postText.Trim());
        }

        public void DeleteActivePosts()
        {            
            // Resources are released first, then the list is emptied under its lock.
            foreach (Post post in this.ActivePosts)
            {                
                post.FreeResource();
            }
            
            lock (this.ActivePosts)
            {
                this.ActivePosts.Clear();
            }
            RefreshPublishingStatus();
            RaisePropertyChanged("PendingPostsDetailedText");
        }
    }
}
