/*
 * Holds one listed media file's full path and name; paths ending in .mp4 or .webm, in any letter
 * case, count as video.
 */
using System;

namespace Hub_Manager.Core
{
    public class MediaFileItem
    {
        public string FilePath { get; set; } = "";
        public string FileName { get; set; } = "";

        public bool IsVideo => FilePath.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase)
                            || FilePath.EndsWith(".webm", StringComparison.OrdinalIgnoreCase);
    }
}
