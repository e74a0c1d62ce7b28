/*
 * Collects local image files from a list of URLs on a background task. A URL that downloads as a
 * valid image is kept directly; anything else is read as HTML, and the images it references are
 * downloaded. Results pile up in ImagePathList and go to the callback once the whole list is done.
 * CancelOngoingOperation sets a flag that the loops check after every download, and a cancelled
 * run returns early without ever calling Finalized.
 */
using System;
using MassPlanner.DTO.Services;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MassPlanner.Service.PostExtractors;


namespace MassPlanner.Service
{
    public class ExtractImageService
    {
        /// <summary>
        /// Never reset in this class, so once it is set every later run stops after its first
        /// download until IsCancelled is set back to false.
        /// </summary>
        private bool _isCancelled;

        public ExtractImageService()
        {
            ImagePathList = new List<string>();
        }

        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        public void CancelOngoingOperation()
        {
            IsCancelled = true;
        }



        /// <summary>
        /// Not cleared when a run starts, so a second call appends to the paths of the first.
        /// </summary>
        public List<string> ImagePathList { get; set; }

        public void StartExtractingImages(IEnumerable<string> urlList, IExtractImageServiceResults callback)
        {
            CampaignServices.ExecuteAsyncLong(() =>
            {
                string localPath = null;
                foreach (string url in urlList)
                {
                    try
                    {
                        localPath = CampaignServices.DownloadUrlSaveAsImageFile(url);
                        if (IsCancelled)
                        {
                            // Nobody takes the file after a cancel, so it is not left behind.
                            CampaignServices.DeleteFile(localPath);
                            return;
                        }
                        if (CampaignServices.IsValidImage(localPath))
                        {
                            ImagePathList.Add(localPath);
                        }
                        else
                        {
                            // A download that is not a valid image is treated as an HTML page. Its
                            // file is deleted after the images are pulled out, while the image
                            // files themselves stay for the callback's owner.
                            ImagePathList.AddRange(ExtractImagesFromHtmlPage(File.ReadAllText(localPath), url));
                            CampaignServices.DeleteFile(localPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one URL is logged, and the loop goes on with the next.
                        CampaignServices.LogException(ex, "StartExtractingImages");
                    }
                    if (IsCancelled) return;

                }

                callback.Finalized(ImagePathList);
            });
        }

        private IEnumerable<string> ExtractImagesFromHtmlPage(string htmlText, string baseUrl)
        {
            var returnValue = new List<string>();

            // Matches only double-quoted src attributes inside IMG tags, case-insensitive;
            // single-quoted or unquoted src values are not found.
            Match m = Regex.Match(htmlText, @"IMG[^>]*src=""([^""]*)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                do
                {
                    try
                    {
                        string imageSrc = m.Groups[1].Value;
                        var uri = new Uri(new Uri(baseUrl), imageSrc);
                        var imagePath = CampaignServices.DownloadUrlSaveAsImageFile(uri.OriginalString);
                        if (IsCancelled)
                        {
                            CampaignServices.DeleteFile(imagePath);
                            return returnValue;
                        }
                        // Keeps only valid images larger than 3072 bytes; smaller or invalid
                        // downloads are deleted, and delete errors are ignored.
                        if (new FileInfo(imagePath).Length > 1024*3 && CampaignServices.IsValidImage(imagePath))
                        {
                            returnValue.Add(imagePath);
                        }
                        else
                        {
                            try
                            {
                                File.Delete(imagePath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "FeedExtractContent - inner 1");
                    }
                    // Move to next Image
                    m = m.NextMatch();
                    if (!m.Success)
                    {
                        break;
                    }
                } while (true);
            }
            return returnValue;
        }
    }
}
