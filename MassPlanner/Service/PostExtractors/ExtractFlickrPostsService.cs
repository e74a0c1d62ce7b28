/*
 * Searches Flickr for photos that match the keywords, downloads each new large image, and reports
 * the collected images once through the callback. The search runs on a background thread. It
 * searches by tag first and, when the tag results run out, again by free text, and both passes add
 * to the same Results list. Cancelling stops the work at the next check and suppresses the
 * callback. ICancelableAsyncOperation declares the cooperative cancel flag that both extractors
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.DTO.Services;
using FlickrNet;

namespace MassPlanner.Service.PostExtractors
{
    public class ExtractFlickrPostsService : ICancelableAsyncOperation
    {
        public IPostExtractorCallback Callback { get; set; }
        /// <summary>
        /// Shared by every call on this instance, including the text-search retry, so tag-pass
        /// results carry over; a second search on the same instance appends to earlier results.
        /// </summary>
        List<PostImageInfo> Results = new List<PostImageInfo>();
        public ExtractFlickrPostsService(IPostExtractorCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// skipIdList holds Flickr photo ids to leave out. Results are reported when imageCount is
        /// reached, when pages run out, or after an error, but never after cancellation.
        /// </summary>
        public void AsyncGetFlickrImages(IEnumerable<string> skipIdList, int imageCount, string keywords, string apiKey, string sharedSecret, bool tags = true)
        {
            CampaignServices.ExecuteAsync(() =>
            {
                // Page size. A page that returns fewer than 190 photos is treated as the last one.
                int pageSize = 200;
                try
                {

                    if (IsCancelled) return;
                    if (!string.IsNullOrWhiteSpace(apiKey))
                    {
                        apiKey = apiKey.Trim();
                    }
                    if (!string.IsNullOrWhiteSpace(sharedSecret))
                    {
                        sharedSecret = sharedSecret.Trim();
                    }
                    var flickr = new Flickr(apiKey, sharedSecret);

                    PhotoSearchOptions options = new PhotoSearchOptions();
                   
                    options.PerPage = pageSize;
                    options.MediaType = MediaType.Photos;
                    options.Extras = PhotoSearchExtras.AllExtras;
                    options.SortOrder = PhotoSearchSortOrder.Relevance;
                    if (tags)
                    {
                        options.Tags = keywords;
                    }
                    else
                    {
                        options.Text = keywords;
                    }
                    options.SafeSearch = SafetyLevel.None;

                    // Page numbers start at 1.
                    int index = 1;
                    while (true)
                    {
                        if (IsCancelled) return;
                        options.Page = index;

                        var searchResult = flickr.PhotosSearch(options);
                        foreach (var photo in searchResult)
                        {
                            if (!skipIdList.Contains(photo.PhotoId))
                            {
                                if (IsCancelled) return;
                                var local = CampaignServices.DownloadUrlSaveAsImageFile(photo.LargeUrl);
                                // Photos whose download returns null are skipped and do not count
                                // toward imageCount.
                                if (local != null)
                                {
                                    Results.Add(new PostImageInfo()
                                    {
                                        Description = CampaignServices.CleanHtml(photo.Description),
                                        Title = CampaignServices.CleanHtml(photo.Title),
                                        Id = photo.PhotoId,
                                        Url = photo.LargeUrl,
                                        SourceUrl = photo.WebUrl,
                                        ImageFilePath = local
                                    });
                                }
                            }
                            // Checked after every photo, skipped or not, so the search stops as
                            // soon as enough images are saved.
                            if (Results.Count >= imageCount)
                            {
                                if (IsCancelled) return;
                                Callback.ImagePostExtractionFinalized(Results);
                                return;
                            }
                        }
                        index++;
                        options.Page = index;

                        // Paging stops after a short page or after 10 pages. Example: imageCount
                        // 20, page 1 yields 12 saved images and page 2 returns 150 photos; the tag
                        // pass ends, and a text search starts again from page 1 with those 12
                        // kept.
                        if ((searchResult.Count < pageSize - 10) || index > 10)
                        {
                            if (tags)
                            {
                                if (IsCancelled) return;
                                // The retry runs as a new background task and makes the callback
                                // itself, so this task returns without calling it.
                                AsyncGetFlickrImages(skipIdList, imageCount, keywords, apiKey, sharedSecret, false);
                                return;
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, and the callback below still receives whatever was
                    // collected.
                    CampaignServices.LogException(ex, "GetFlickrImages");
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

    public interface ICancelableAsyncOperation
    {
        bool IsCancelled { get; set; }
        void Cancel();
    }
}
