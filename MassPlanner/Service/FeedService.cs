/*
 * Turns subscribed feeds into queued posts. AddFeed checks a new feed URL off the UI thread and
 * adds it on the UI thread. ExecuteFeedContentExtractorStep polls each due feed, builds a text or
 * image post for every unseen item and hands it to the IFeedHandler. Each feed keeps its own state
 * between runs: the comma-separated ProcessedIds, LastUpdateDate, the count of queued posts and
 * the error counters.
 */
using System;
using System.Linq;
using System.Threading;
using MassPlanner.DTO.Models;
using MassPlanner.DTO.Services;
using MassPlanner.Domain;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;
using MassPlanner.DTO.Services.Interfaces;
using System.Windows;
using MassPlanner.Properties;

namespace MassPlanner.Service
{
    internal static class FeedService
    {
        #region Public
        public static void AddFeed(RuntimeStatus runtimeStatus,IFeedHandler feedHandler)
        {
            // The checks run in order: uniqueness, then the http prefix, then a live IsValidFeed
            // call, so the network is reached only for a new http URL.
            CampaignServices.ExecuteAsync(() =>
            {
                if (!feedHandler.FeedList.IsFeedUnique(feedHandler.FeedList.FeedURL))
                {
                    MessageBox.Show(Localizations.Campaign_Feed_AlreadyExists);
                    return;
                }
                if (string.IsNullOrWhiteSpace(feedHandler.FeedList.FeedURL) ||
                    (!feedHandler.FeedList.FeedURL.ToLower().Trim().StartsWith("http")))
                {
                    MessageBox.Show(Localizations.Campaign_Feed_EnterValidHttp);
                    return;
                }
                var feedReader = IOCProvider.Instance.Get<IFeedReader>();
                var isValid = feedReader.IsValidFeed(feedHandler.FeedList.FeedURL);
                if (!isValid)
                {
                    MessageBox.Show(Localizations.Campaign_Feed_InvalidFeed);
                    return;
                }
                // Adding the feed and clearing the entered URL go through the UI dispatcher, since
                // this lambda runs on a worker.
                CampaignServices.CheckBeginInvokeOnUI(() =>
                {
                    feedHandler.FeedList.AddFeed();
                    runtimeStatus.AddStatusInfo(Localizations.AccountStatusInfo_FeedAdded, false);
                    feedHandler.FeedList.FeedURL = string.Empty;
                });
            });
        }

        public static void DeleteFeed(RuntimeStatus runtimeStatus, FeedList feedList, Feed feed)
        {
            feedList.RemoveFeed(feed);
            runtimeStatus.AddStatusInfo(Localizations.StatusInfo_FeedDeleted, false);
        }

        /// <summary>
        /// With onlyImages true, only image posts are queued and counted. Items without a usable
        /// image get no post at all, yet are still marked processed.
        /// </summary>
        public static void ExecuteFeedContentExtractorStep(FeedList feedList, IFeedHandler feedHandler,
            Action<int> showStatus, bool onlyImages = false)
        {
            // Sleeps 100 ms between feeds; each feed has its own try, so one failing feed does not
            // stop the rest.
            foreach (var activeFeed in feedList.GetActiveUpdatableFeeds(DateTime.UtcNow))
            {
                Thread.Sleep(100);
                try
                {
                    var feedReader = IOCProvider.Instance.Get<IFeedReader>();
                    var feedItems = feedReader.GetFeedItems(activeFeed.LastUpdateDate, activeFeed.FeedURL, false);
                    int count = 0;
                    // Items without an ID are skipped, as are IDs already listed in ProcessedIds.
                    feedItems = feedItems.Where(x => !string.IsNullOrWhiteSpace(x.ID)
                        && (!activeFeed.ProcessedIds.Split(',').Contains(x.ID)));
                    foreach (var item in feedItems)
                    {
                        // Marking the ID before the item is handled means items already queued are
                        // not queued again, and an item that throws is not tried again.
                        activeFeed.ProcessedIds += item.ID + ",";
                        long largestImageLength = -1;
                        string imgCandidate = null;
                        var fullText = GetFullPostText(feedHandler, item, activeFeed);
                        if (activeFeed.AddImage)
                        {
                            // The image is searched in Summary when it has one, otherwise in
                            // Content.
                            string imgText = item.Content;
                            if (item.Summary != null)
                            {
                                imgText = item.Summary;
                            }
                            if (imgText != null)
                            {
                                Match m = Regex.Match(imgText, @"IMG[^>]*src=""([^""]*)",
                                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                if (m.Success)
                                {
                                    do
                                    {
                                        // Only absolute http sources and protocol-relative ones
                                        // starting with // are tried; the latter get an http:
                                        // prefix.
                                        if (!string.IsNullOrWhiteSpace(m.Groups[1].Value) &&
                                            (m.Groups[1].Value.Trim().ToLower().StartsWith("http")
                                            || m.Groups[1].Value.Trim().ToLower().StartsWith("//")))
                                        {
                                            var fileName = Path.GetTempFileName();
                                            var downloadUrl = m.Groups[1].Value;
                                            if (m.Groups[1].Value.Trim().ToLower().StartsWith("//"))
                                            {
                                                downloadUrl = "http:" + downloadUrl;
                                            }
                                            try
                                            {
                                                using (WebClient client = new WebClient())
                                                {
                                                    client.DownloadFile(downloadUrl, fileName);
                                                }
                                                var fInfo = new FileInfo(fileName);
                                                // Each candidate is downloaded in full just to
                                                // measure it, and its temp file is deleted
                                                // afterwards. The largest file over 1024 bytes wins:
                                                // e.g. sizes 800, 5000 and 3000 bytes pick the 5000
                                                // one.
                                                if (fInfo.Length > largestImageLength && fInfo.Length > 1024)
                                                {
                                                    largestImageLength = fInfo.Length;
                                                    imgCandidate = downloadUrl;
                                                }
                                                File.Delete(fileName);
                                            }
                                            catch (Exception ex)
                                            {
                                                CampaignServices.LogException(ex, "FeedExtractContent - inner 1");
                                            }
                                        }
                                        m = m.NextMatch();
                                        if (!m.Success)
                                        {
                                            break;
                                        }

                                    } while (true);
                                    // With no candidate, the ImageURL already on the item stays.
                                    if (imgCandidate != null)
                                    {
                                        item.ImageURL = imgCandidate;
                                    }
                                }
                            }


                            if (!string.IsNullOrWhiteSpace(item.ImageURL))
                            {
                                // The chosen image is downloaded again to a temp file. An invalid
                                // file falls back to a text post, and the file is deleted
                                // afterwards either way.
                                var downloadedImagePath = DownloadImage(item.ImageURL);
                                if (CampaignServices.IsValidImage(downloadedImagePath))
                                {
                                    feedHandler.AddImagePost(downloadedImagePath, fullText,
                                        activeFeed.UseTitle, item.GetCleanTitle(), activeFeed.KeepSourceUrl, item.URL);
                                        
                                    if (onlyImages)
                                    {
                                        count++;
                                    }
                                }
                                else
                                {
                                    AddTextPost(feedHandler, fullText, onlyImages);
                                }
                                File.Delete(downloadedImagePath);
                            }
                            else
                            {
                                AddTextPost(feedHandler, fullText, onlyImages);
                            }
                        }
                        else
                        {
                            AddTextPost(feedHandler, fullText, onlyImages);
                        }
                        if (!onlyImages)
                        {
                            count++;
                        }
                    }
                    // The count is applied through CheckBeginInvokeOnUI, and showStatus is called
                    // only when at least one post was counted.
                    CampaignServices.CheckBeginInvokeOnUI(() =>
                    {
                        activeFeed.NoQueuedPosts += count;
                        if (count > 0 && showStatus != null)
                        {
                            showStatus(count);
                        }
                    });
                    // Set only when the step went through; the next run passes this time to
                    // GetFeedItems.
                    activeFeed.LastUpdateDate = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    // An exception stops this feed's items for this run and records only the last
                    // message. The update time stays, so the next run reads the rest again.
                    activeFeed.NoFeedErrors += 1;
                    activeFeed.LastError = ex.Message;
                }
            }
        }

        /// <summary>
        /// Returns null when the feed has AddText off. Otherwise, e.g. title T, text X and link U
        /// give T, two newlines, X, two newlines, U. The link part is added only with AddLink and a
        /// non-blank URL.
        /// </summary>
        private static string GetFullPostText(IFeedHandler feedHandler, FeedData feedData, Feed activeFeed)
        {
            if (!activeFeed.AddText) return null;
            var postText = GetPostText(feedData, feedHandler);

            if (activeFeed.AddLink && !string.IsNullOrWhiteSpace(feedData.URL))
            {
                postText += System.Environment.NewLine + System.Environment.NewLine + feedData.URL;
            }
            return postText;
        }

        /// <summary>
        /// feedHandler is not used here; the title and text come from GetCleanTitle and
        /// GetCleanText.
        /// </summary>
        private static string GetPostText(FeedData feedData, IFeedHandler feedHandler)
        {
            return string.Format("{0}{1}{2}", feedData.GetCleanTitle(), System.Environment.NewLine + System.Environment.NewLine,
                                     feedData.GetCleanText());

        }

        /// <summary>
        /// Delegates to DownloadImageService; the caller must delete the returned temp file.
        /// </summary>
        public static string DownloadImage(string imageUrl)
        {
            return DownloadImageService.DownloadImage(imageUrl);
        }


        private static void AddTextPost(IFeedHandler feedHandler, string postText, bool onlyImages)
        {
            if (onlyImages) return;
            feedHandler.AddTextPost(postText);
        }


        #endregion
    }
}
