/*
 * Turns an image reference into a local temporary file. A data URI is decoded in memory and saved,
 * and any other string is fetched with WebClient. The returned path belongs to the caller, which
 * must delete it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace MassPlanner.Service
{
    public static class DownloadImageService
    {
        public static string DownloadImage(string imageUrl)
        {
            // GetTempFileName already creates the empty file, so DownloadFile and Save overwrite
            // it.
            var imagePath = Path.GetTempFileName();
            if (IsBase64(imageUrl))
            {
                using (var img = GetImageFromBase64(imageUrl))
                {
                    img.Save(imagePath);
                }
                return imagePath;
            }
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(imageUrl, imagePath);
            }

            return imagePath;
        }

        private static bool IsBase64(string imageUrl)
        {
            return imageUrl.StartsWith("data:image");
        }

        public static Image GetImageFromBase64(string dataUri)
        {
            // Convert Base64 String to byte[]
            string base64 = dataUri.Split(',')[1];
            // The payload is everything after the first comma of the data URI; input without a
            // comma throws on the Split above.
            byte[] imageBytes = Convert.FromBase64String(base64);
            MemoryStream ms = new MemoryStream(imageBytes, 0,
                                                       imageBytes.Length);
            // Convert byte[] to Image
            ms.Write(imageBytes, 0, imageBytes.Length);
            return Image.FromStream(ms, true);
        }
    }
}
