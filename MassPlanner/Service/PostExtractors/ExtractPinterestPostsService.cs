/*
 * Collects images for posts. It loads a Pinterest search page for
 * CampaignServices.GetRandomKeywords(keywords), picks the pin links out of its HTML, then loads
 * each pin page for its image and description. The work runs on a background thread, pauses half a
 * second before each pin page and image download, and reports Results once through the callback
 * unless cancelled. Pin paths serve as ids, so skipIdList must hold the same path strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.DTO.Services;
using System.Text.RegularExpressions;
using System.Threading;

namespace MassPlanner.Service.PostExtractors
{
    public class ExtractPinterestPostsService : ICancelableAsyncOperation
    {
        public IPostExtractorCallback Callback { get; set; }
        List<PostImageInfo> Results = new List<PostImageInfo>();
        public ExtractPinterestPostsService(IPostExtractorCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// imageCount limits how many pin pages are visited, not how many images are returned, so
        /// fewer images come back when pins fail to load or parse.
        /// </summary>
        public void AsyncGetPinterestImages(IEnumerable<string> skipIdList, int imageCount, string keywords)
        {
            CampaignServices.ExecuteAsync(() =>
            {

                try
                {
                    var url = "http://www.pinterest.com/search/pins/?q=" + CampaignServices.GetRandomKeywords(keywords);

                    var extractedText = CampaignServices.DownloadUrl(url);
                    if (IsCancelled) return;
                    // A failed search-page download ends the job at once with the current results,
                    // which are normally empty.
                    if (extractedText == null)
                    {
                        Callback.ImagePostExtractionFinalized(Results);
                        return;
                    }
                    var linksList = new List<string>();
                    // Group 1 captures the pin path up to the next slash, such as /pin/123;
                    // non-greedy matching keeps each captured path short.
                    MatchCollection matches = Regex.Matches(extractedText, "href=\"(/pin/.*?)/", RegexOptions.Singleline);

                    foreach (Match match in matches)
                    {
                        if (match.Success)
                        {
                            var link = match.Groups[1].Value;
                            // Drops duplicates within the page and ids in skipIdList, keeping page
                            // order.
                            if (!linksList.Contains(link))
                            {
                                if (!skipIdList.Contains(link))
                                {
                                    linksList.Add(link);
                                }
                            }
                        }
                    }

                    if (IsCancelled) return;
                    int totalLinks = 0;
                    foreach (var link in linksList)
                    {
                        if (IsCancelled) return;

                        totalLinks++;
                        // The half-second pauses space out requests to the site.
                        Thread.Sleep(500);
                        var pinUrl = "http://www.pinterest.com/" + link;
                        var pinPageHtml = CampaignServices.DownloadUrl(pinUrl);
                        if (pinPageHtml == null)
                        {
                            // A failed page still counts toward imageCount.
                            if (totalLinks >= imageCount) break;
                            continue;
                        }

                        // The first src after an imageContainer class is taken as the image. Pages
                        // without one yield nothing but still count toward imageCount.
                        var match = Regex.Match(pinPageHtml, "class=\"imageContainer.*?src=\"(.*?)\"", RegexOptions.Singleline);
                        if (match.Success)
                        {
                            var src = match.Groups[1].Value;
                            var descriptionMatch = Regex.Match(pinPageHtml, "class=\"commentDescriptionContent.*?>(.*?)<", RegexOptions.Singleline);
                            // Stays empty when the page has no matching element; matched text is
                            // HTML-decoded.
                            string description = "";
                            if (descriptionMatch.Success)
                            {
                                description = descriptionMatch.Groups[1].Value;
                                description = CampaignServices.DecodeHtml(description);
                            }

                            Thread.Sleep(500);
                            var local = CampaignServices.DownloadUrlSaveAsImageFile(src);
                            if (local != null)
                            {
                                Results.Add(new PostImageInfo()
                                {
                                    ImageFilePath = local,
                                    Id = link,
                                    SourceUrl = "http://www.pinterest.com/" + link,
                                    Description = description
                                });
                            }
                        }
                        // Counts links tried, including failed ones.
                        if (totalLinks >= imageCount)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, and partial results are still reported below.
                    CampaignServices.LogException(ex, "AsyncGetPinterestImages");
                }
                if (IsCancelled) return;
                Callback.ImagePostExtractionFinalized(Results);
            });
        }

        public bool IsCancelled { get; set; }
        public void Cancel()
        {
            IsCancelled = true;
        }
    }
}
