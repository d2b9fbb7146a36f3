/*
 * Checks the per-app media listing against a temporary folder tree: images and videos only,
 * natural order, a video flag, and an empty result for an app with no folder.
 */
using System;
using System.IO;
using System.Linq;
using Hub_Manager.Core;
using Hub_Manager.Models;
using Xunit;

namespace Hub_Manager.Tests
{
    public class MediaServiceTests
    {
        [Fact]
        public void ListsImagesAndVideosInNaturalOrder()
        {
            var app = new AppItem { Name = "Media Test " + Guid.NewGuid().ToString("N") };
            string root = Directory.CreateTempSubdirectory().FullName;
            string folder = Directory.CreateDirectory(Path.Combine(root, "Media", app.Name)).FullName;
            foreach (var name in new[] { "shot10.png", "shot2.JPG", "clip.MP4", "notes.txt" })
                File.WriteAllText(Path.Combine(folder, name), "");

            var files = MediaService.GetAppMediaFiles(app, root);

            // Natural order puts shot2 before shot10, where plain ordinal sorting would not;
            // notes.txt is dropped and upper-case extensions still match.
            Assert.Equal(new[] { "clip.MP4", "shot2.JPG", "shot10.png" }, files.Select(f => f.FileName));
            Assert.True(files[0].IsVideo);
            Assert.Empty(MediaService.GetAppMediaFiles(new AppItem { Name = "Missing " + Guid.NewGuid() }, root));
        }
    }
}
