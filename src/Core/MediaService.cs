/*
 * Resolves an app's media folder by probing up to three candidate directories, then lists the
 * supported images and videos in it, sorted so that embedded numbers compare by value.
 * GetAppMediaFiles calls ResolveMediaFolder and wraps each matching path in a MediaFileItem.
 * LoadBitmapImageNoLock works on its own, reading a single image fully into memory before decoding
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Hub_Manager.Models;

namespace Hub_Manager.Core
{
    // ═════════════════════════════════════════════════════════
    // MediaService
    // ═════════════════════════════════════════════════════════

    /// <summary>
    /// Dịch vụ quản lý media cho mục Gallery.
    /// Đường dẫn thư mục: {thư mục exe}/Media/{AppFolderName},
    /// sau đó {suiteRootDir}/Media/{AppFolderName},
    /// và cuối cùng {thư mục cha của exe}/Media/{AppFolderName}
    /// </summary>
    public static class MediaService
    {
        /// <summary>
        /// Extensions are lower-case; the filter lower-cases each file's extension before matching,
        /// so IMG.PNG is still included.
        /// </summary>
        private static readonly string[] SupportedExtensions =
        {
            ".png", ".jpg", ".jpeg", ".bmp", ".mp4", ".webm"
        };

        public static string ResolveMediaFolder(AppItem app, string? suiteRootDir = null)
        {
            // A blank or whitespace MediaFolder falls back to the app's Name as the subfolder
            // name.
            string appFolderName = !string.IsNullOrWhiteSpace(app.MediaFolder)
                ? app.MediaFolder
                : app.Name;

            // 1. Hub_Manager.exe's own Media/ folder (app exe location)
            string exeDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            string primaryPath = Path.Combine(exeDir, "Media", appFolderName);
            if (Directory.Exists(primaryPath)) return primaryPath;

            // 2. Suite root/Media/ (injected via suiteRootDir)
            if (!string.IsNullOrWhiteSpace(suiteRootDir))
            {
                string suiteMediaPath = Path.Combine(suiteRootDir, "Media", appFolderName);
                if (Directory.Exists(suiteMediaPath)) return suiteMediaPath;
            }

            // 3. One level above exe dir (covers flat package layout without Hub_Manager/ subfolder)
            try
            {
                // BaseDirectory normally ends with a separator, and it was trimmed above so that
                // GetParent returns the real parent rather than the same folder.
                var parent = Directory.GetParent(exeDir);
                if (parent != null)
                {
                    string parentMediaPath = Path.Combine(parent.FullName, "Media", appFolderName);
                    if (Directory.Exists(parentMediaPath)) return parentMediaPath;
                }
            }
            catch { }

            // When no candidate exists, the first path is still returned, so callers must check
            // Directory.Exists themselves.
            return primaryPath;
        }

        public static List<MediaFileItem> GetAppMediaFiles(AppItem app, string? suiteRootDir = null)
        {
            var items = new List<MediaFileItem>();

            try
            {
                string folderPath = ResolveMediaFolder(app, suiteRootDir);
                if (!Directory.Exists(folderPath))
                    return items;

                // Only the top folder is searched. Padding makes shot2.png sort as
                // shot0000000002.png, ahead of shot0000000010.png.
                var files = Directory
                    .EnumerateFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly)
                    .Where(f => SupportedExtensions.Contains(
                        Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => NaturalSortKey(Path.GetFileName(f)))
                    .ToList();

                // The list is fully built before any item is added, so an enumeration error leaves
                // the result empty rather than partial.
                foreach (string filePath in files)
                {
                    items.Add(new MediaFileItem
                    {
                        FilePath = filePath,
                        FileName = Path.GetFileName(filePath)
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[MediaService] Could not enumerate media files: {ex.Message}");
            }

            return items;
        }

        /// <summary>
        /// Thông báo "Used by another process" xảy ra vì BitmapImage
        /// mặc định giữ file đến khi Freeze được gọi.
        /// </summary>
        public static BitmapImage? LoadBitmapImageNoLock(string filePath)
        {
            if (!File.Exists(filePath)) return null;
            try
            {
                // Reading every byte up front closes the file at once, so the bitmap never holds a
                // handle on it.
                byte[] bytes = File.ReadAllBytes(filePath);
                using var ms = new MemoryStream(bytes);
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, which is what lets the memory
                // stream be disposed when the method returns.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                bmp.Freeze();
                return bmp;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[MediaService] LoadBitmapImageNoLock failed: {ex.Message}");
                // A read or decode failure, including a file removed after the existence check,
                // yields null just like a missing file.
                return null;
            }
        }

        private static string NaturalSortKey(string input)
        {
            return Regex.Replace(input, @"\d+", m => m.Value.PadLeft(10, '0'));
        }
    }
}
