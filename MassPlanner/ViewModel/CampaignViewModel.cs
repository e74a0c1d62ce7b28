/*
 * Acts as the view model behind the campaign screens, exposing every user action as a lazily
 * created RelayCommand that works on the shared CurrentCampaign and on the Profile that owns all
 * campaigns. Single posts are composed in EditPost and go into the campaign through AddPost. Bulk
 * imports from files, image folders or Flickr and Pinterest searches fill the EditPostList staging
 * collection first. CloseEditPostList then merges that collection into
 * CurrentCampaign.ActivePosts, and CancelEditPostList frees it. Most commands assume
 * CurrentCampaign has been set by OpenEditCampaign, so it must run before any post, feed or
 * scheduling command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using MassPlanner.DTO.Services;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using MassPlanner.Properties;
using MassPlanner.Service;
using MassPlanner.Service.PostExtractors;
using MassPlanner.View.Tools;
using System.Windows;

namespace MassPlanner.ViewModel
{
    /// <summary>
    /// Hands itself to the extraction services as their callback, so each search ends in
    /// ImagePostExtractionFinalized on this same instance.
    /// </summary>
    public class CampaignViewModel : BaseViewModel, IPostExtractorCallback
    {
        #region Properties

        Campaign _selectedCampaign;
        public Navigation Navigation { get; set; }
        public Profile Profile { get; set; }

        /// <summary>
        /// Breadcrumbs are rebuilt whenever a campaign is opened or created, so the back path
        /// always leads to the campaign list.
        /// </summary>
        public IBreadCrumbManager BreadCrumbManager
        {
            get;
            set;
        }

        #endregion

        RelayCommand _addFeedCommand;
        public RelayCommand AddFeedCommand
        {
            get
            {
                return _addFeedCommand ??
                       (_addFeedCommand = new RelayCommand(AddFeed));
            }
        }
        /// <summary>
        /// Runs against whatever campaign is current; FeedService receives the runtime status so it
        /// can report progress there.
        /// </summary>
        private void AddFeed()
        {
            FeedService.AddFeed(Runtime, CurrentCampaign);
        }

        RelayCommand _startFlickrExtractionCommand;
        public RelayCommand StartFlickrExtractionCommand
        {
            get
            {
                return _startFlickrExtractionCommand ??
                       (_startFlickrExtractionCommand = new RelayCommand(StartFlickrExtraction));
            }
        }

        RelayCommand _startPinterestExtractionCommand;
        public RelayCommand StartPinterestExtractionCommand
        {
            get
            {
                return _startPinterestExtractionCommand ??
                       (_startPinterestExtractionCommand = new RelayCommand(StartPinterestExtraction));
            }
        }
        /// <summary>
        /// Rejects a blank or whitespace-only keyword before anything is created, so no busy
        /// indicator is left running on bad input.
        /// </summary>
        private void StartPinterestExtraction()
        {
            string keyword = CurrentCampaign.PostExtractorInfo.PinterestKeyword;

            if (string.IsNullOrWhiteSpace(keyword))
            {
                Navigation.DisplayErrorMessage(Localizations.Campaign_Pinterest_InvalidKeyword);
                return;
            }

            // The keyword is registered before the search starts, so it is recorded even if the
            // search returns nothing.
            CurrentCampaign.PostExtractorInfo.RegisterPinterestNewKeyword(keyword);

            // The field stays non-null until the callback clears it, and
            // ImagePostExtractionFinalized checks it to apply the Pinterest options.
            pinterestPostsService = new ExtractPinterestPostsService(this);
            Navigation.StartBusyIndicator(pinterestPostsService);

            // The campaign's stored Pinterest id list is passed in, and the callback adds every
            // returned id to that same list, so later searches receive all ids collected so far.
            pinterestPostsService.AsyncGetPinterestImages(CurrentCampaign.PostExtractorInfo.PinterestIdList,
                                                        CurrentCampaign.PostExtractorInfo.PinterestNumberOfPosts,
                                                        keyword);
        }

        /// <summary>
        /// At most one of these two fields is expected to be set while a search runs, because the
        /// callback uses them to tell which site produced the results.
        /// </summary>
        ExtractFlickrPostsService flickrPostsService;
        ExtractPinterestPostsService pinterestPostsService;
        /// <summary>
        /// Checks the profile-wide API key before the campaign keyword, so a missing key is
        /// reported first even when the keyword is also blank.
        /// </summary>
        private void StartFlickrExtraction()
        {
            string keyword = CurrentCampaign.PostExtractorInfo.FlickrKeyword;

            if (string.IsNullOrWhiteSpace(Profile.PostExtractorInfo.FlickrApiKey))
            {
                Navigation.DisplayErrorMessage(Localizations.Campaign_Flickr_InvalidApiKey);
                return;
            }

            if (string.IsNullOrWhiteSpace(keyword))
            {
                Navigation.DisplayErrorMessage(Localizations.Campaign_Flickr_InvalidKeyword);
                return;
            }

            CurrentCampaign.PostExtractorInfo.RegisterFlickrNewKeyword(keyword);

            flickrPostsService = new ExtractFlickrPostsService(this);
            Navigation.StartBusyIndicator(flickrPostsService);

            // Passes the profile's API key together with the campaign's id list, post count and
            // keyword; the results come back through ImagePostExtractionFinalized.
            flickrPostsService.AsyncGetFlickrImages(CurrentCampaign.PostExtractorInfo.FlickrIdList,
                                                     CurrentCampaign.PostExtractorInfo.FlickrNumberOfPosts,
                                                     keyword, Profile.PostExtractorInfo.FlickrApiKey, null);
        }

        /// <summary>
        /// Stops the busy indicator first, so the UI is released even when the search returned null
        /// or no images.
        /// </summary>
        public void ImagePostExtractionFinalized(IEnumerable<PostImageInfo> posts)
        {
            Navigation.StopBusyIndicator();

            if (posts != null && posts.Any())
            {
                List<Post> editPosts = new List<Post>();
                // Each result is first trimmed to the campaign's options for its source site, then
                // turned into a text-and-image post in the staging list.
                foreach (var post in posts)
                {
                    if (flickrPostsService != null)
                    {
                        // The id is recorded even if the image later fails to load, so it still
                        // ends up in the id list passed to the next search.
                        CurrentCampaign.PostExtractorInfo.AddFlickrId(post.Id);

                        // When the campaign does not want source links, the URL is cleared here,
                        // so the post built below gets a null SourceUrl.
                        if (!CurrentCampaign.PostExtractorInfo.FlickrGetSourceUrl)
                        {
                            post.SourceUrl = null;
                        }

                        // Clearing both Title and Description here affects what FullText supplies
                        // as post text further down.
                        if (!CurrentCampaign.PostExtractorInfo.FlickrGetText)
                        {
                            post.Title = null;
                            post.Description = null;
                        }
                    }

                    if (pinterestPostsService != null)
                    {
                        CurrentCampaign.PostExtractorInfo.AddPinterestId(post.Id);

                        if (!CurrentCampaign.PostExtractorInfo.PinterestGetSourceUrl)
                        {
                            post.SourceUrl = null;
                        }

                        if (!CurrentCampaign.PostExtractorInfo.PinterestGetText)
                        {
                            post.Title = null;
                            post.Description = null;
                        }
                    }

                    Post editPost = Post.NewTextImagePost();
                    // AddImage can return null; such a result is skipped below, so a search
                    // returning 10 images of which 2 fail to load stages 8 posts.
                    ImageRessource image = editPost.AddImage(post.ImageFilePath);
                    editPost.SourceUrl = post.SourceUrl;

                    if (image != null)
                    {
                        editPost.Text = post.FullText;
                        editPosts.Add(editPost);
                    }
                }

                EditPostList.AddRange(editPosts);
                IsEditPostsEditMode = false;

                // The popup is opened through CampaignServices.CheckBeginInvokeOnUI rather than
                // directly, because this callback is raised by the extraction service.
                CampaignServices.CheckBeginInvokeOnUI(() =>
                {
                    // Passing false opens the popup in add mode, matching IsEditPostsEditMode
                    // being false, so CloseEditPostList reports the number of added posts.
                    this.Navigation.DisplayEditPostsPopup(false);
                });
            }

            // Both services are cleared on every completion, including empty results, so the next
            // callback is attributed only to a newly started search.
            flickrPostsService = null;
            pinterestPostsService = null;
        }

        /// <summary>
        /// Both tab sets are built before ResetEditPost, so the screen always starts with a blank
        /// text-and-image post in EditPost.
        /// </summary>
        public CampaignViewModel(Navigation navigation, Profile profile, IBreadCrumbManager breadCrumbManager)
        {
            Navigation = navigation;
            Profile = profile;
            BreadCrumbManager = breadCrumbManager;

            CampaignsTopTabs = new TabsViewModel(10);
            CampaignsWhereTabs = new TabsViewModel(10);

            ResetEditPost();
        }

        /// <summary>
        /// Replaces rather than clears the post, so the instance just handed to the campaign by
        /// AddPost is not changed afterwards.
        /// </summary>
        void ResetEditPost()
        {
            EditPost = Post.NewTextImagePost();
        }

        Post _editPost;
        /// <summary>
        /// Setting this raises a change notification, so the editor binding switches to the new
        /// blank post after each add.
        /// </summary>
        public Post EditPost
        {
            get
            {
                return _editPost;
            }
            set
            {
                _editPost = value;
                RaisePropertyChanged();
            }
        }

        RelayCommand _toggleShowTimers;
        public RelayCommand ToggleShowTimersCommand
        {
            get
            {
                return _toggleShowTimers ??
                       (_toggleShowTimers = new RelayCommand(ToggleShowTimers));
            }
        }
        /// <summary>
        /// Only standard campaigns have this scheduler type; for any other campaign type the cast
        /// yields null and the command does nothing.
        /// </summary>
        void ToggleShowTimers()
        {
            var schedulerEp = CurrentCampaign.Scheduler.SchedulerEp as StandardCampaignSchedulerEp;
            if (schedulerEp == null) return;

            schedulerEp.ToggleShowTimers();
        }

        RelayCommand _volumeStartPostNowCommand;
        public RelayCommand VolumeStartPostNowCommand
        {
            get
            {
                return _volumeStartPostNowCommand ??
                       (_volumeStartPostNowCommand = new RelayCommand(VolumeStartPostNow));
            }
        }

        /// <summary>
        /// Same pattern as ToggleShowTimers: the call only reaches volume campaign schedulers and
        /// is ignored for every other type.
        /// </summary>
        void VolumeStartPostNow()
        {
            var schedulerEp = CurrentCampaign.Scheduler.SchedulerEp as VolumeCampaignSchedulerEp;
            if (schedulerEp == null) return;

            schedulerEp.VolumeStartPostNow();
        }

        public TabsViewModel CampaignsTopTabs { get; set; }
        public TabsViewModel CampaignsWhereTabs { get; set; }
        /// <summary>
        /// Runtime and RuntimeStatus both return Profile.RuntimeStatus, so status messages from
        /// either one land in the same place.
        /// </summary>
        public RuntimeStatus Runtime
        {
            get
            {
                return Profile.RuntimeStatus;
            }
        }

        RelayCommand _addCampaignCommand;
        public RelayCommand AddCampaignCommand
        {
            get
            {
                return _addCampaignCommand ??
                       (_addCampaignCommand = new RelayCommand(AddCampaign));
            }
        }

        public RuntimeStatus RuntimeStatus
        {
            get
            {
                return Profile.RuntimeStatus;
            }
        }

        /// <summary>
        /// Only opens the type chooser; the chosen command below then creates the campaign and
        /// closes that popup.
        /// </summary>
        private void AddCampaign()
        {
            Navigation.DisplayNewCampaignPopup();
        }

        RelayCommand _addStandardCampaignCommand;
        public RelayCommand AddStandardCampaignCommand
        {
            get
            {
                return _addStandardCampaignCommand ??
                       (_addStandardCampaignCommand = new RelayCommand(AddStandardCampaign));
            }
        }
        /// <summary>
        /// Creates, logs the generated name and then closes the popup; the volume and scheduled
        /// variants differ only in the campaign type passed.
        /// </summary>
        void AddStandardCampaign()
        {
            var campaign = AddCampaign(CampaignType.Standard);
            RuntimeStatus.AddStatusInfo(string.Format(Localizations.StatusInfo_CampaignAdded, campaign.Name));
            Navigation.CloseCurrentPopup();
        }

        RelayCommand _addVolumeCampaignCommand;
        public RelayCommand AddVolumeCampaignCommand
        {
            get
            {
                return _addVolumeCampaignCommand ??
                       (_addVolumeCampaignCommand = new RelayCommand(AddVolumeCampaign));
            }
        }
        void AddVolumeCampaign()
        {
            var campaign = AddCampaign(CampaignType.Volume);
            RuntimeStatus.AddStatusInfo(string.Format(Localizations.StatusInfo_CampaignAdded, campaign.Name));
            Navigation.CloseCurrentPopup();
        }

        RelayCommand _addScheduledCampaignCommand;
        public RelayCommand AddScheduledCampaignCommand
        {
            get
            {
                return _addScheduledCampaignCommand ??
                       (_addScheduledCampaignCommand = new RelayCommand(AddScheduledCampaign));
            }
        }
        void AddScheduledCampaign()
        {
            var campaign = AddCampaign(CampaignType.Scheduled);
            RuntimeStatus.AddStatusInfo(string.Format(Localizations.StatusInfo_CampaignAdded, campaign.Name));
            Navigation.CloseCurrentPopup();
        }

        RelayCommand<Post> _AddNewEditPostSchedulingCommand;
        public RelayCommand<Post> AddNewEditPostSchedulingCommand
        {
            get
            {
                return _AddNewEditPostSchedulingCommand ??
                       (_AddNewEditPostSchedulingCommand = new RelayCommand<Post>(AddNewEditPostScheduling));
            }
        }
        /// <summary>
        /// The new item is created on the given post and immediately opened in the scheduling popup
        /// through CurrentSchedulingItem.
        /// </summary>
        void AddNewEditPostScheduling(Post post)
        {
            OpenEditSchedulingItem(post.AddNewPublishingItem());
            Runtime.AddStatusInfo(Localizations.StatusInfo_AddPublishingItem);
        }

        RelayCommand<Guid> _RemoveScheduledItemCommand;
        public RelayCommand<Guid> RemoveScheduledItemCommand
        {
            get
            {
                return _RemoveScheduledItemCommand ??
                       (_RemoveScheduledItemCommand = new RelayCommand<Guid>(RemoveScheduledItem));
            }
        }
        /// <summary>
        /// Removes the id from the post being composed, the posts being edited and the current
        /// campaign, so an item that is already stored on the campaign also disappears there.
        /// </summary>
        public void RemoveScheduledItem(Guid id)
        {
            EditPost.RemoveScheduledItem(id);
            foreach (var post in EditPostList) post.RemoveScheduledItem(id);
            CurrentCampaign.RemoveScheduledItem(id);

            Runtime.AddStatusInfo(Localizations.StatusInfo_DeletePublishingItem);
        }

        /// <summary>
        /// Resets the tabs before creating the campaign, then opens it for editing so the user
        /// lands on the new campaign.
        /// </summary>
        private Campaign AddCampaign(CampaignType campaignType)
        {
            ResetCampaignTabs();

            // Names come from the current count plus one; with three campaigns the localized name
            // is formatted with 4. A number freed by an earlier deletion can therefore be produced
            // again.
            int nextId = Profile.CampaignListCopy.Count() + 1;
            string campaignName = string.Format(Localizations.Campaign_Name , nextId);
            var campaign = Profile.AddNewCampaign(campaignName, campaignType);
            // The destination lists are copied from the profile before the editor opens, so the
            // new campaign shows all existing lists.
            campaign.SynchronizeDestinationLists(Profile.DestinationListCopy);

            OpenEditCampaign(campaign);
            // Set again after OpenEditCampaign has configured the breadcrumb, so the back button
            // stays visible for a new campaign.
            BreadCrumbManager.BackIsVisible = true;
            BreadCrumbManager.SetCampaignBack();

            return campaign;
        }

        /// <summary>
        /// Passes the same "0" key to both tab sets so every opened or created campaign starts on
        /// the same tabs.
        /// </summary>
        private void ResetCampaignTabs()
        {
            CampaignsTopTabs.TabClick("0");
            CampaignsWhereTabs.TabClick("0");
        }

        RelayCommand<Campaign> _deleteCampaignCommand;
        public RelayCommand<Campaign> DeleteCampaignCommand
        {
            get
            {
                return _deleteCampaignCommand ??
                       (_deleteCampaignCommand = new RelayCommand<Campaign>(DeleteCampaign));
            }
        }
        /// <summary>
        /// Nothing changes unless the user confirms. After that the campaign leaves the profile
        /// first, its posts are deleted and its storage is removed last.
        /// </summary>
        private void DeleteCampaign(Campaign campaign)
        {
            if (this.Navigation.DisplayConfirmationMessage(Localizations.Campaign_ConfirmDelete))
            {
                Profile.DeleteCampaign(campaign);
                RuntimeStatus.AddStatusInfo(string.Format(Localizations.StatusInfo_CampaignDeleted, campaign.Name));
                campaign.DeletePosts();

                ModelStorage.DeleteCampaignStorage(campaign);
            }
        }

        RelayCommand<Feed> _toggleStatusFeedCommand;
        public RelayCommand<Feed> ToggleStatusFeedCommand
        {
            get
            {
                return _toggleStatusFeedCommand ??
                       (_toggleStatusFeedCommand = new RelayCommand<Feed>(ToggleStatusFeed));
            }
        }
        private void ToggleStatusFeed(Feed feed)
        {
            CurrentCampaign.ToggleStatusFeed(feed);
        }

        RelayCommand<Feed> _forceFeedUpdateCommand;
        public RelayCommand<Feed> ForceFeedUpdateCommand
        {
            get
            {
                return _forceFeedUpdateCommand ??
                       (_forceFeedUpdateCommand = new RelayCommand<Feed>(ForceFeedUpdate));
            }
        }
        /// <summary>
        /// The status line is written before ForceUpdate runs, so the message appears even if the
        /// update itself throws.
        /// </summary>
        private void ForceFeedUpdate(Feed feed)
        {
            Runtime.AddStatusInfo(Localizations.AccountStatusInfo_FeedForceUpdate);
            feed.ForceUpdate();
        }

        RelayCommand<Feed> _deleteFeedCommand;
        public RelayCommand<Feed> DeleteFeedCommand
        {
            get
            {
                return _deleteFeedCommand ??
                       (_deleteFeedCommand = new RelayCommand<Feed>(DeleteFeed));
            }
        }
        /// <summary>
        /// After confirmation, FeedService removes the feed from the current campaign's feed list,
        /// not from the campaign passed to the view.
        /// </summary>
        private void DeleteFeed(Feed feed)
        {
            if (this.Navigation.DisplayConfirmationMessage(Localizations.Campaign_ConfirmDeleteFeed))
            {
                FeedService.DeleteFeed(RuntimeStatus, CurrentCampaign.FeedList, feed);
            }
        }

        RelayCommand _showAdvancedSettingsCommand;
        public RelayCommand ShowAdvancedSettingsCommand
        {
            get
            {
                return _showAdvancedSettingsCommand ??
                       (_showAdvancedSettingsCommand = new RelayCommand(ShowAdvancedSettings));
            }
        }
        private void ShowAdvancedSettings()
        {
            Navigation.DisplayAdvancedSettingsPopup();
        }

        RelayCommand<Post> _addPostImagesCommand;
        public RelayCommand<Post> AddPostImagesCommand
        {
            get
            {
                return _addPostImagesCommand ??
                       (_addPostImagesCommand = new RelayCommand<Post>(AddPostImages));
            }
        }
        /// <summary>
        /// A null or empty selection means the dialog was cancelled and nothing is changed.
        /// </summary>
        private void AddPostImages(Post post)
        {
            string[] files = this.Navigation.DisplayGetImagesPopup(GetImagesPopupType.AddMultipleImagesToPost);

            if (files != null && files.Any())
            {
                foreach (var file in files)
                {
                    post.AddImage(file);
                }
                // Runs after all files are added, so the post's image index is updated once for
                // the whole selection.
                post.MaxImageIndex();

                // The reported number is the count of selected files, for example 4 when four
                // files were picked, whether or not each AddImage succeeded.
                Runtime.AddStatusInfo(string.Format(Localizations.StatusInfo_AddImages, files.Count()));
            }
        }

        RelayCommand<Post> _checkSpinSyntaxCommand;
        public RelayCommand<Post> CheckSpinSyntaxCommand
        {
            get
            {
                return _checkSpinSyntaxCommand ??
                       (_checkSpinSyntaxCommand = new RelayCommand<Post>(CheckSpinSyntax));
            }
        }
        /// <summary>
        /// RandomSpinText both checks the syntax and produces one random variant; only that single
        /// variant is shown when the syntax is valid.
        /// </summary>
        private void CheckSpinSyntax(Post post)
        {
            var check = CampaignServices.RandomSpinText(post.Text);

            if (check.IsValidSyntax)
            {
                MessageBox.Show(string.Format(Localizations.Campaign_Spin1, check.Result));
            }
            else
            {
                MessageBox.Show(Localizations.Campaign_Spin2);
            }
        }

        RelayCommand<Post> _postNowCommand;
        public RelayCommand<Post> PostNowCommand
        {
            get
            {
                return _postNowCommand ??
                       (_postNowCommand = new RelayCommand<Post>(PostNow));
            }
        }
        /// <summary>
        /// Immediate publishing is refused with a message box while the current campaign is
        /// stopped.
        /// </summary>
        private void PostNow(Post post)
        {
            if (!CurrentCampaign.IsStarted)
            {
                CampaignServices.MessageBoxDisplay(Localizations.AccountStatusInfo_CannotPublishNow);
                return;
            }

            CurrentCampaign.PostNow(post);
            Runtime.AddStatusInfo(Localizations.StatusInfo_PostNow);
        }

        RelayCommand<Post> _removePostCommand;
        public RelayCommand<Post> RemovePostCommand
        {
            get
            {
                return _removePostCommand ??
                       (_removePostCommand = new RelayCommand<Post>(RemovePost));
            }
        }
        private void RemovePost(Post post)
        {
            CurrentCampaign.RemovePost(post);
            Runtime.AddStatusInfo(Localizations.StatusInfo_RemovePost);
        }

        RelayCommand<Post> _editPostCommand;
        public RelayCommand<Post> EditPostCommand
        {
            get
            {
                return _editPostCommand ??
                       (_editPostCommand = new RelayCommand<Post>(EditPostPopup));
            }
        }
        /// <summary>
        /// A clone is staged instead of the active post itself, so cancelling leaves the live post
        /// untouched; CloseEditPostList later matches the clone back by its Id.
        /// </summary>
        private void EditPostPopup(Post post)
        {
            EditPostList.Clear();
            EditPostList.Add(post.GetEditActivePostClone());
            // Edit mode makes CloseEditPostList skip the added-posts status message.
            IsEditPostsEditMode = true;

            this.Navigation.DisplayEditPostsPopup(true);
            Runtime.AddStatusInfo(Localizations.StatusInfo_EditPost);
        }

        RelayCommand _addMultipleTextPostCommand;
        public RelayCommand AddMultipleTextPostCommand
        {
            get
            {
                return _addMultipleTextPostCommand ??
                       (_addMultipleTextPostCommand = new RelayCommand(AddMultipleTextPost));
            }
        }
        /// <summary>
        /// Appends 50 blank posts without clearing the staging list first, so any posts still
        /// staged stay in the popup.
        /// </summary>
        private void AddMultipleTextPost()
        {
            for (int i = 0; i < 50; i++)
            {
                EditPostList.Add(Post.NewTextImagePost());
            }

            IsEditPostsEditMode = false;
            this.Navigation.DisplayEditPostsPopup(false);
        }

        RelayCommand _addMultipleTextPostsFromFileCommand;
        public RelayCommand AddMultipleTextPostsFromFileCommand
        {
            get
            {
                return _addMultipleTextPostsFromFileCommand ??
                       (_addMultipleTextPostsFromFileCommand = new RelayCommand(AddMultipleTextPostsFromFile));
            }
        }
        /// <summary>
        /// Leftover staged posts are freed first, so only paragraphs from this file appear in the
        /// popup.
        /// </summary>
        void AddMultipleTextPostsFromFile()
        {
            CleanEditPost();

            string filePath = this.Navigation.DisplayGetMultipleTextPostsPopup();
            // A null result means no file was chosen, and the now empty staging list is left as it
            // is.
            if (filePath == null)
                return;

            string[] paragraphs = CampaignServices.ExtractMultipleTextPostsFromFile(filePath);
            int count = 0;
            int duplicatePosts = 0;
            // Only paragraphs the campaign reports as unique are staged; with 5 paragraphs of
            // which 2 already exist, count ends at 3.
            foreach (var paragraph in paragraphs)
            {
                if (CurrentCampaign.IsUniqueTextPost(paragraph))
                {
                    var post = Post.NewTextImagePost();
                    post.Text = paragraph;
                    EditPostList.Add(post);

                    count++;
                }
                else
                {
                    duplicatePosts++;
                }
            }

            // The status line is reset on the UI thread, and when no paragraph was staged a
            // message box is shown instead of the popup.
            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                Runtime.AddStatusInfo(string.Empty);
                if (count == 0)
                {
                    CampaignServices.MessageBoxDisplay(Localizations.AccountStatusInfo_TextImportUniquePosts);
                }
            });

            // The popup opens only when something was staged, so a file made only of existing
            // texts ends with just the message.
            if (count > 0)
            {
                IsEditPostsEditMode = false;
                Navigation.DisplayEditPostsPopup(false);
            }
        }

        RelayCommand _addMultipleImagePostCommand;
        public RelayCommand AddMultipleImagePostCommand
        {
            get
            {
                return _addMultipleImagePostCommand ??
                       (_addMultipleImagePostCommand = new RelayCommand(AddMultipleImagePost));
            }
        }
        /// <summary>
        /// Each selected file becomes one staged post; files whose image the campaign already holds
        /// are dropped before staging.
        /// </summary>
        private void AddMultipleImagePost()
        {
            string[] files = this.Navigation.DisplayGetImagesPopup(GetImagesPopupType.AddMultiplePosts);

            if (files != null && files.Any())
            {
                List<Post> posts = new List<Post>();

                foreach (var file in files)
                {
                    var post = Post.NewTextImagePost();
                    var img = post.AddImage(file);
                    // A file that does not load as an image gives no post.
                    if (img == null) continue;

                    // The file name is used as text before the uniqueness check, so the option
                    // applies only to posts that are actually staged.
                    if (CurrentCampaign.UseFileNameAsTextPost)
                    {
                        post.Text = img.OriginalName;
                    }

                    if (!CurrentCampaign.IsImageUnique(img))
                    {
                        // A duplicate image is unregistered from the profile's resource registry
                        // under its unique name, and its post is never added.
                        Profile.ResourceRegistry.UnregisterImage(img.UniqueName);
                    }
                    else
                        posts.Add(post);
                }

                EditPostList.AddRange(posts);
                IsEditPostsEditMode = false;
                Navigation.DisplayEditPostsPopup(false);
            }
        }

        /// <summary>
        /// False when the staging list holds new posts, true when it holds a clone of one active
        /// post; it controls only the status message on close.
        /// </summary>
        public bool IsEditPostsEditMode { get; set; }

        ObservableRangeCollection<Post> _editPostList;
        /// <summary>
        /// Created lazily on first access, so bindings never receive null. The setter raises no
        /// change notification.
        /// </summary>
        public ObservableRangeCollection<Post> EditPostList
        {
            get
            {
                if (_editPostList == null)
                {
                    _editPostList = new ObservableRangeCollection<Post>();
                }

                return _editPostList;
            }
            set
            {
                _editPostList = value;
            }
        }

        RelayCommand<Post> _historyShowDetailsCommand;
        public RelayCommand<Post> HistoryShowDetailsCommand
        {
            get
            {
                return _historyShowDetailsCommand ??
                       (_historyShowDetailsCommand = new RelayCommand<Post>(HistoryShowDetails));
            }
        }
        private void HistoryShowDetails(Post post)
        {
            Navigation.DisplayHistoryDetailsPopup(post);
        }

        RelayCommand<Post> _reAddCommand;
        public RelayCommand<Post> ReAddCommand
        {
            get
            {
                return _reAddCommand ??
                       (_reAddCommand = new RelayCommand<Post>(ReAdd));
            }
        }
        /// <summary>
        /// A clone is added, so the history entry stays as it is while a copy goes back into the
        /// active list.
        /// </summary>
        private void ReAdd(Post post)
        {
            CurrentCampaign.AddPost(post.GetReAddToActiveListClone());
            Runtime.AddStatusInfo(Localizations.StatusInfo_ReAddPost);
        }

        RelayCommand<Post> _stopPostCommand;
        public RelayCommand<Post> StopPostCommand 
        {
            get
            {
                return _stopPostCommand ??
                       (_stopPostCommand = new RelayCommand<Post>(StopPost));
            }
        }

        private void StopPost(Post post)
        {
            CurrentCampaign.StopPost(post);
            Runtime.AddStatusInfo(Localizations.StatusInfo_StopPost);
        }

        RelayCommand<Post> _editPostPreviousImageCommand;
        public RelayCommand<Post> EditPostPreviousImageCommand
        {
            get
            {
                return _editPostPreviousImageCommand ??
                       (_editPostPreviousImageCommand = new RelayCommand<Post>(EditPostPreviousImage));
            }
        }
        /// <summary>
        /// Moves the post's displayed image back one place; the range handling is left to the post.
        /// </summary>
        private void EditPostPreviousImage(Post post)
        {
            post.DecreaseImageIndex();
        }


        RelayCommand<Post> _editPostNextImageCommand;
        public RelayCommand<Post> EditPostNextImageCommand
        {
            get
            {
                return _editPostNextImageCommand ??
                       (_editPostNextImageCommand = new RelayCommand<Post>(EditPostNextImage));
            }
        }

        private void EditPostNextImage(Post post)
        {
            post.IncreaseImageIndex();
        }

        RelayCommand _addPostCommand;
        public RelayCommand AddPostCommand
        {
            get
            {
                return _addPostCommand ??
                       (_addPostCommand = new RelayCommand(AddPost));
            }
        }

        /// <summary>
        /// Uses the post's own validation and adds a missing-schedule error for scheduled
        /// campaigns; the post is added only when no errors remain.
        /// </summary>
        private void AddPost()
        {
            var validationErrors = EditPost.Validate();
            if (CurrentCampaign.CampaignType == CampaignType.Scheduled && !EditPost.SchedulingItems.Any())
            {
                // Union appends the extra status after the post's own errors, so the schedule
                // error is only shown when validation found nothing else.
                validationErrors = validationErrors.Union(new List<PostValidationStatus>() { PostValidationStatus.MissingScheduledItems }).ToArray();
            }

            if (validationErrors.Any())
            {
                DisplayPostValidationErrors(validationErrors);
            }
            else
            {
                CurrentCampaign.AddPost(EditPost);
                // A new blank post replaces the one just handed to the campaign, so later edits in
                // the form do not change the added post.
                ResetEditPost();
                Runtime.AddStatusInfo(Localizations.StatusInfo_AddPost);
            }
        }

        /// <summary>
        /// Only the first error is shown. For example, missing text and image plus no schedule
        /// shows only the missing text-and-image message, and an unlisted status shows an empty
        /// message.
        /// </summary>
        private void DisplayPostValidationErrors(PostValidationStatus[] errorList)
        {
            PostValidationStatus status = errorList.First();
            string msg = "";

            switch (status)
            {
                case PostValidationStatus.MissingTextAndImage:
                    msg = Localizations.Campaign_PostMissingTextAndImage;
                    break;

                case PostValidationStatus.InvalidSourceUrl:
                    msg = Localizations.Campaign_PostInvalidSourceUrl;
                    break;

                case PostValidationStatus.MissingScheduledItems:
                    msg = Localizations.Campaign_PostInvalidScheduledItems;
                    break;
            }

            CampaignServices.MessageBoxDisplay(msg);
        }


        RelayCommand _closeEditPostListCommand;
        public RelayCommand CloseEditPostListCommand
        {
            get
            {
                return _closeEditPostListCommand ??
                       (_closeEditPostListCommand = new RelayCommand(CloseEditPostList));
            }
        }
        /// <summary>
        /// Merges staged posts into the active list: posts with a known Id replace their originals
        /// in place, and new valid posts are appended.
        /// </summary>
        private void CloseEditPostList()
        {
            int addedPosts = 0;

            //When a single post get edited, this method will update Campaign.ActivePost to reflect change.
            CurrentCampaign.ActivePosts.SuspendCollectionChangedEvent();
            // Change events stay suspended during the loop and a single reset notification
            // follows, so the view does not react to each remove, insert or add.
            foreach (var post in EditPostList)
            {
                Post existingPost = CurrentCampaign.ActivePosts.FirstOrDefault(x => x.Id == post.Id);

                if (existingPost != null)
                {
                    var validationErrors = post.Validate();
                    // Stops at the first invalid edited post, resuming events first so the list is
                    // not left suspended; the staging list and popup stay open for correction.
                    if (validationErrors.Any())
                    {
                        CurrentCampaign.ActivePosts.ResumeCollectionChangedEvent();
                        DisplayPostValidationErrors(validationErrors);
                        return;
                    }

                    // Taking the index before removing puts the edited post back in its original
                    // position, and the replaced post's resources are released.
                    int index = CurrentCampaign.ActivePosts.IndexOf(existingPost);
                    CurrentCampaign.ActivePosts.Remove(existingPost);
                    existingPost.FreeResource();
                    CurrentCampaign.ActivePosts.Insert(index, post);
                }
                else
                {
                    // New posts that fail IsValid are skipped without a message, so addedPosts
                    // counts only those actually appended.
                    if (post.IsValid())
                    {
                        CurrentCampaign.ActivePosts.Add(post);
                        addedPosts++;
                    }
                }
            }

            // The staged posts now belong to the active list, so the staging list is cleared
            // without freeing them, unlike CleanEditPost.
            EditPostList.Clear();
            CurrentCampaign.ActivePosts.ResumeCollectionChangedEvent();
            // A reset is sent after resuming because the changes made while suspended raised no
            // individual notifications.
            CurrentCampaign.ActivePosts.SendResetNotification();
            Navigation.CloseCurrentPopup();
            // Refreshed after the popup closes, so the campaign's publishing status reflects the
            // new and replaced posts.
            CurrentCampaign.RefreshPublishingStatus();

            if (!IsEditPostsEditMode)
            {
                Runtime.AddStatusInfo(string.Format(Localizations.StatusInfo_AddedPosts, (addedPosts)));
            }
        }

        RelayCommand _cancelEditPostListCommand;
        public RelayCommand CancelEditPostListCommand
        {
            get
            {
                return _cancelEditPostListCommand ??
                       (_cancelEditPostListCommand = new RelayCommand(CancelEditPostList));
            }
        }
        public void CancelEditPostList()
        {
            CleanEditPost();
            Navigation.CloseCurrentPopup();
        }

        /// <summary>
        /// Frees every staged post before clearing, so the resources of discarded posts are
        /// released; used on cancel and before a file import.
        /// </summary>
        private void CleanEditPost()
        {
            foreach (var post in EditPostList)
            {
                post.FreeResource();
            }

            EditPostList.Clear();
        }

        RelayCommand<Post> _editPostDeleteImageCommand;
        public RelayCommand<Post> EditPostDeleteImageCommand
        {
            get
            {
                return _editPostDeleteImageCommand ??
                       (_editPostDeleteImageCommand = new RelayCommand<Post>(EditPostDeleteImage));
            }
        }
        private void EditPostDeleteImage(Post post)
        {
            post.DeleteCurrentImage();
        }

        RelayCommand<Campaign> _toggleCampaignStartedCommand;
        public RelayCommand<Campaign> ToggleCampaignStartedCommand
        {
            get
            {
                return _toggleCampaignStartedCommand ??
                       (_toggleCampaignStartedCommand = new RelayCommand<Campaign>(SwitchCampaignStarted));
            }
        }

        RelayCommand _shufflePostsCommand;
        public RelayCommand ShufflePostsCommand
        {
            get
            {
                return _shufflePostsCommand ??
                       (_shufflePostsCommand = new RelayCommand(ShufflePosts));
            }
        }
        /// <summary>
        /// Changes only the order of the active posts; nothing is added or removed.
        /// </summary>
        public void ShufflePosts()
        {
            CurrentCampaign.ActivePosts.Randomize();
            Runtime.AddStatusInfo(Localizations.StatusInfo_ShufflePosts);
        }

        RelayCommand _deleteAllPostsCommand;
        public RelayCommand DeleteAllPostsCommand
        {
            get
            {
                return _deleteAllPostsCommand ??
                       (_deleteAllPostsCommand = new RelayCommand(DeleteAllPosts));
            }
        }
        /// <summary>
        /// Deletes only the active posts of the current campaign, and only after the user confirms.
        /// </summary>
        public void DeleteAllPosts()
        {
            if (this.Navigation.DisplayConfirmationMessage(Localizations.Campaign_ConfirmDeletePosts))
            {
                CurrentCampaign.DeleteActivePosts();
                Runtime.AddStatusInfo(Localizations.StatusInfo_DeletePosts);
            }
        }

        /// <summary>
        /// A null argument means the command came from the campaign's own screen, so the current
        /// campaign is toggled and used for the status message.
        /// </summary>
        void SwitchCampaignStarted(Campaign campaign)
        {
            if (campaign != null)
            {
                campaign.ToggleIsStarted();
            }
            else
            {
                CurrentCampaign.ToggleIsStarted();
                campaign = CurrentCampaign;
            }

            // The state is read after toggling, so a campaign that was stopped reports the started
            // message.
            if (campaign.IsStarted)
            {
                Runtime.AddStatusInfo(string.Format(Localizations.StatusInfo_CampaignStarted, campaign.Name));
            }
            else
            {
                Runtime.AddStatusInfo(string.Format(Localizations.StatusInfo_CampaignStopped, campaign.Name));
            }
        }

        RelayCommand<Campaign> _openEditCampaignCommand;
        public RelayCommand<Campaign> OpenEditCampaignCommand
        {
            get
            {
                return _openEditCampaignCommand ??
                       (_openEditCampaignCommand = new RelayCommand<Campaign>(OpenEditCampaign));
            }
        }

        public Campaign CurrentCampaign
        {
            get
            {
                return _currentCampaign;
            }
            set
            {
                _currentCampaign = value;
                RaisePropertyChanged();
            }
        }
        Campaign _currentCampaign;

        /// <summary>
        /// Rebuilds the breadcrumb as list then campaign, where the campaign crumb reuses this same
        /// command with the campaign as its argument to reopen it.
        /// </summary>
        public void OpenEditCampaign(Campaign campaign)
        {
            ResetCampaignTabs();

            BreadCrumbManager.ResetBreadCrumb();
            BreadCrumbManager.AddCampaignListBreadCrumb();
            BreadCrumbManager.AddBreadCrumb(new BreadCrumb(campaign.Name, OpenEditCampaignCommand, campaign));

            BreadCrumbManager.BackIsVisible = true;
            BreadCrumbManager.SetCampaignBack();

            // The current campaign is set before the window opens, so the window binds to the
            // chosen campaign rather than the previous one.
            CurrentCampaign = campaign;
            this.Navigation.OpenEditCampaignWindow();
        }

        /// <summary>
        /// Returns campaigns where the given list is wrapped and also selected; a list that is
        /// present but not selected does not count.
        /// </summary>
        public IEnumerable<Campaign> GetCampaignsInUse(DestinationList destinationList)
        {
            var campaigns = from x in Profile.CampaignListCopy
                            where x.WrappedDestinationLists.Any(y => y.WrappedElement == destinationList && y.IsSelected)
                            select x;

            // ToList takes the result once from Profile.CampaignListCopy, so the caller gets a
            // fixed list rather than a query that would run again.
            return campaigns.ToList();
        }

        /// <summary>
        /// Removes the post from the staging list only; its resources are not freed here.
        /// </summary>
        public void DeleteEditPost(Post post)
        {
            EditPostList.Remove(post);
        }

        /// <summary>
        /// Copies the given post's source URL to every staged post, including the given post
        /// itself.
        /// </summary>
        public void CopySourceUrlEditPost(Post post)
        {
            foreach (var editPost in EditPostList)
            {
                editPost.SourceUrl = post.SourceUrl;
            }
        }

        /// <summary>
        /// Same as CopySourceUrlEditPost but for the text, overwriting the text of every staged
        /// post.
        /// </summary>
        public void CopyTextEditPost(Post post)
        {
            foreach (var editPost in EditPostList)
            {
                editPost.Text = post.Text;
            }
        }

        public SchedulingItem CurrentSchedulingItem
        {
            get
            {
                return _currentSchedulingItem;
            }
            set
            {
                _currentSchedulingItem = value;
                RaisePropertyChanged();
            }
        }
        SchedulingItem _currentSchedulingItem;

        /// <summary>
        /// The scheduling popup edits whatever CurrentSchedulingItem holds, so the item has to be
        /// set before the popup is shown.
        /// </summary>
        public void OpenEditSchedulingItem(SchedulingItem schItem)
        {
            CurrentSchedulingItem = schItem;
            Navigation.DisplayEditSchedulingItemPopup();
        }

        /// <summary>
        /// Forwards the campaign to the profile, which records the low-post notification.
        /// </summary>
        public void AddLowPostNotification(Campaign campaign)
        {
            Profile.AddLowPostNotification(campaign);
        }
    }
}
