/*
 * Keeps a local copy of each attached image under a GUID-based name in one folder, along with a
 * thumbnail, and counts how many references each copy has. RegisterImage checks and copies the
 * file, records it in ImageList and builds its thumbnail. UnregisterImage lowers the count and
 * deletes both files once it reaches zero. GetBitmap loads images by their stored name and can
 * keep them in a memory cache for ten minutes. ImageList is the only protobuf member, so the
 * folder paths and the cache are not part of the protobuf contract.
 */
using ProtoBuf;

namespace MassPlanner.Domain
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Caching;
    using System.Windows.Media.Imaging;

    using MassPlanner.DTO.Services;
    using MassPlanner.Domain.Base;


    /// <summary>
    /// This class has 2 roles:
    /// - Images auto upload to twitter is linked to the media_id_string identifier that comes from twitter.
    /// This class keeps track of that information
    /// - When an image is uploaded (either as photo url, or a local image), the image must be downloaded and resized before posting
    /// this class caches some of the resources to optimize the process.
    /// And Keeps track of the images guids, like image1.jpg, thumb_image2.png...
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ExternalResourcesRegistry : PropertyNotifier
    {
        /// <summary>
        /// Keeps track of the twitter media ids
        /// </summary>
        private Dictionary<string, ImageRessource> _imageList;

        /// <summary>
        /// Left out of binary serialization; when this is null the Cache getter falls back to the
        /// process-wide MemoryCache.Default.
        /// </summary>
        [NonSerialized]
        private ObjectCache _cache;

        /// <summary>
        /// The path that is used to keep all the images and thumbnails on the disk.
        /// This must be the relative path to the app folder
        /// </summary>
        public string ImageFolderPath { get; set; }

        /// <summary>
        /// The full path on disk where all the images and thumbnails are stored
        /// </summary>
        public string FullImageFolderPath { get; set; }

        /// <summary>
        /// Can be replaced; MemoryCache.Default is shared by the whole process, so entries stored
        /// here sit beside any other entries, keyed by full path.
        /// </summary>
        public ObjectCache Cache
        {
            get
            {
                if (_cache == null)
                {
                    _cache = MemoryCache.Default;
                }
                return _cache;
            }
            set
            {
                _cache = value;
            }
        }


        /// <summary>
        /// Resolves the full folder and creates it; CreateDirectory does nothing if the folder
        /// already exists.
        /// </summary>
        public ExternalResourcesRegistry(string imageFolderPath)
        {
            ImageFolderPath = imageFolderPath;
            FullImageFolderPath = CampaignServices.GetFullLocalPath(ImageFolderPath);
            Directory.CreateDirectory(FullImageFolderPath);
        }

        /// <summary>
        /// Sets no paths, so GetFullImagePath builds paths from whatever FullImageFolderPath is
        /// assigned later.
        /// </summary>
        public ExternalResourcesRegistry()
        {
        }


        /// <summary>
        /// imageName is a stored name such as an image's UniqueName or ThumbName, not an external
        /// path.
        /// </summary>
        public BitmapImage GetBitmap(string imageName, bool longStayInCache = true)
        {
            var fullPath = GetFullImagePath(imageName);
            // Skips the cache entirely: the image is loaded fresh and is not stored.
            if (!longStayInCache)
            {
                return CampaignServices.GetBitmapImage(fullPath) ;
            }
            var bitmap = Cache[fullPath] as BitmapImage;
            if (bitmap == null)
            {
                bitmap = CampaignServices.GetBitmapImage(fullPath);
                // Expiry is absolute, ten minutes after the service's local time; ObjectCache.Add
                // leaves an existing entry in place if another call stored one first.
                Cache.Add(fullPath, bitmap, new DateTimeOffset(CampaignServices.LocalDateTime.AddMinutes(10)));
            }
            return bitmap;
        }

        /// <summary>
        /// Registers the file in the local storage folder for this app.
        /// Will return this file's id in the storage folder
        /// </summary>
        /// <param name="fullExternalImagePath"></param>
        /// <returns></returns>
        public string RegisterImage(string fullExternalImagePath)
        {

            // Null means the file failed the validity check, and then nothing is copied or
            // recorded.
            var image = ImageRessource.NewImageResource(fullExternalImagePath);
            if (image == null) return null;
            // The list insert, file copy and thumbnail build run under one lock, so they don't
            // interleave with removals made under the same lock.
            lock (ImageList)
            {
                // Every call gets a fresh GUID name, so registering the same source twice makes
                // two separate entries and two copies.
                ImageList.Add(image.UniqueName, image);
                File.Copy(fullExternalImagePath, GetFullImagePath(image.UniqueName));
                BuildThumbnail(image);
            }
            // A new image starts at 0, so its count is 1 after this.
            image.IncreaseUsageCounter();
            return image.UniqueName;
        }

        /// <summary>
        /// Created on demand, so an instance built without a list never hands out null.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<string, ImageRessource> ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    _imageList = new Dictionary<string, ImageRessource>();
                }
                return _imageList;
            }
            set { _imageList = value; }
        }

        public ImageRessource GetImage(string uniqueName)
        {
            ImageRessource image;
            // An unknown name gives null rather than an exception.
            return ImageList.TryGetValue(uniqueName, out image) ? image : null;
        }

        private void BuildThumbnail(ImageRessource image)
        {
            var thumbNumber = rnd.Next(1000); //this helps clearing the wpf image default cache every few minutes
            // e.g. a stored name a.jpg with number 417 gives the thumbnail a.jpg.417.thumb in the
            // same folder.
            var thumb = image.UniqueName + "." + thumbNumber + ".thumb";
            image.ThumbName = thumb;
            CampaignServices.SaveThumbnail(GetFullImagePath(image.UniqueName),
                GetFullImagePath(thumb));
        }

        /// <summary>
        /// Unknown names are ignored. The files and the entry go only when the count reaches
        /// exactly zero; e.g. an image registered once is deleted on its first unregister.
        /// </summary>
        public void UnregisterImage(string uniqueName)
        {
            var image = GetImage(uniqueName);
            if (image == null) return;
            image.DecreaseUsageCounter();
            if (image.UsageCounter == 0)
            {
                // The files are deleted first, while the entry and its ThumbName are still
                // present.
                FreeResources(image);
                lock (ImageList)
                {
                    ImageList.Remove(uniqueName);
                }
            }
        }

        public string GetFullImagePath(string imageName)
        {
            // Plain concatenation with a backslash, so imageName has to be a bare file name for
            // the result to stay inside the folder.
            return FullImageFolderPath + "\\" + imageName;
        }

        private void FreeResources(ImageRessource image)
        {
            var imgPath = GetFullImagePath(image.UniqueName);
            var thumbPath = GetFullImagePath(image.ThumbName);
            // Missing files are skipped, so a pair that is already partly deleted does not throw.
            if (File.Exists(imgPath))
                File.Delete(imgPath);
            if (File.Exists(thumbPath))
                File.Delete(thumbPath);
        }

    }

    /// <summary>
    /// Record of one stored image; the numbered protobuf members must keep their numbers for saved
    /// lists to load.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ImageRessource : PropertyNotifier
    {
        private string _uniqueName;
        private string _thumbName;
        private string _originalName;
        private int _usageCounter;

        /// <summary>
        /// This un unique name for the file on disk. Is useful when referencing cashed wpf items and for optimization
        /// Storing a local copy of the file also helps sending emails to the users so that attachement images work
        /// </summary>

        [ProtoMember(1)]
        public string UniqueName { get => _uniqueName; set => _uniqueName = value; }

        /// <summary>
        /// Thumbname is what we use for media_id and for general tooltips where we have a thumbnail
        /// </summary>
        [ProtoMember(2)]
        public string ThumbName { get => _thumbName; set => _thumbName = value; }


        /// <summary>
        /// Original complete name. Should be used usefull only internally to create the appropriate extension name
        /// </summary>
        [ProtoMember(3)]
        public string OriginalName { get => _originalName; set => _originalName = value; }

        /// <summary>
        /// This class keeps track of how many times this image ressource is referenced by an account so we can delete it when there is no reference
        /// </summary>
        [ProtoMember(4)]
        public int UsageCounter { get => _usageCounter; set => _usageCounter = value; }

        /// <summary>
        /// Unbounded in both directions.
        /// </summary>
        public void IncreaseUsageCounter()
        {
            UsageCounter++;
        }
        public void DecreaseUsageCounter()
        {
            UsageCounter--;
        }

        /// <summary>
        /// Factory method so we have a single place for new file creation
        /// </summary>
        /// <param name="fullExternalImagePath"></param>
        /// <returns></returns>
        public static ImageRessource NewImageResource(string fullExternalImagePath)
        {
            // CampaignServices decides validity before any name is built.
            if (!CampaignServices.IsValidImage(fullExternalImagePath)) return null;
            var externalFileInfo = new FileInfo(fullExternalImagePath);
            var externalName = externalFileInfo.Name;
            var image = new ImageRessource();

            // Fallback when the file has no extension or an unsupported one; e.g. photo.gif is
            // stored under a GUID name ending in .jpg.
            var extension = ".jpg";
            var currentExtension = Path.GetExtension(externalName);
            if (!String.IsNullOrEmpty(currentExtension))
            {
                // A substring test on lowercased, trimmed text, so .PNG matches and is kept in its
                // original case.
                if (supportedExtensions.Any(x => currentExtension.Trim().ToLowerInvariant().Contains(x.Trim().ToLowerInvariant())))
                {
                    extension = currentExtension;
                }
            }
            // Only the file name is kept, not its directory.
            image.OriginalName = externalName;
            image.UniqueName = Guid.NewGuid().ToString() + extension;
            return image;
        }

        private static string[] supportedExtensions = new string[]
                                                      {
                                                          "jpg",
                                                          "png",
                                                          "jpeg"
                                                      };
    }
}
