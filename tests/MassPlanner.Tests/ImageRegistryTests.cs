/*
 * Tests the image registry on a blank PNG and a text file in a per-test temporary folder.
 * Registering copies the image and makes a thumbnail, a usage counter decides when unregistering
 * deletes both files, and content that is not an image is refused.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MassPlanner.Domain;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Image registry: an image is copied in with a thumbnail and freed when its last user lets go.
    /// </summary>
    public class ImageRegistryTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name gives each test instance its own folder, and Dispose deletes it
        /// with everything in it, the registry's files included.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ImageRegistryTests_" + Guid.NewGuid().ToString("N"));
        private readonly ExternalResourcesRegistry registry;

        public ImageRegistryTests()
        {
            Directory.CreateDirectory(folder);
            registry = new ExternalResourcesRegistry(Path.Combine(folder, "registry"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WritePng(string name, int width, int height)
        {
            var path = Path.Combine(folder, name);
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void RegisteredImage_IsCopiedWithThumbnailAndFreedByItsLastUser()
        {
            var source = WritePng("photo.png", 300, 200);

            var name = registry.RegisterImage(source);
            var image = registry.GetImage(name);
            image.IncreaseUsageCounter(); // a second post uses it

            var copy = registry.GetFullImagePath(name);
            var thumb = registry.GetFullImagePath(image.ThumbName);
            Assert.EndsWith(".png", name);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
            using (var thumbnail = Image.FromFile(thumb))
            {
                // A 300 by 200 source gives a 150 by 100 thumbnail, which is half size with the
                // same aspect ratio.
                Assert.Equal(new Size(150, 100), thumbnail.Size);
            }

            // Registration plus IncreaseUsageCounter make two users. The first release keeps the
            // copy, and the second deletes the copy and thumbnail but leaves the source.
            registry.UnregisterImage(name);
            Assert.True(File.Exists(copy));
            registry.UnregisterImage(name);

            Assert.False(File.Exists(copy));
            Assert.False(File.Exists(thumb));
            Assert.Null(registry.GetImage(name));
            Assert.True(File.Exists(source));
        }

        [Fact]
        public void FileThatIsNoImage_IsRefused()
        {
            var source = Path.Combine(folder, "notes.png");
            File.WriteAllText(source, "not an image");

            // The file has a .png name but text content, so the refusal depends on the content,
            // not the extension.
            Assert.Null(registry.RegisterImage(source));
            Assert.Empty(registry.ImageList);
        }
    }
}
