using System;
using SQLite;

namespace AppLib
{
    // A message of the institute. Type: 1 text, 2 image, 3 file (a voice message when AudioDurationInMs is set).
    // State: 0..100 transfer %, -1 failed, -2 done, -3/-4/-5 queued (-4 for download), -6 not downloaded yet.
    // Direction: 2 for a post written on this device.
    [Table("Post")]
    public class Post
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed]
        public string Key { get; set; }
        public int Type { get; set; }
        public int State { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsTakenBack { get; set; }
        public string Txt { get; set; }
        public string LocalImageFileName { get; set; }
        public DateTime PostedAt { get; set; }
        public string PostedBy { get; set; }
        public string PostedByUser { get; set; }
        public int AudioDurationInMs { get; set; }
        public string ResName { get; set; }
        public string FileExtension { get; set; }
        public long FileSize { get; set; }
        public int Direction { get; set; }
        public int Visibility { get; set; }
        // The server's key of a post written on this device, once its record is sent; its Key, which the list knows, turns to it when the post is sent whole.
        public string ServerKey { get; set; }

        [Ignore]
        public string FileSizeText
        {
            get
            {
                if (FileSize >= 1024 * 1024)
                {
                    return (FileSize / (1024.0 * 1024.0)).ToString("0.0") + " MB";
                }
                return Math.Max(1, (FileSize + 1023) / 1024) + " KB";
            }
        }
    }

    public class PostGalleryDetail
    {
        public int ID { get; set; }
        public string LocalImageFileName { get; set; }
        public DateTime PostedAt { get; set; }
        public string PostedBy { get; set; }
        public string PostedByUser { get; set; }
    }

    public class PostQuickDetail
    {
        public int ID { get; set; }
        public string Key { get; set; }
        public DateTime PostedAt { get; set; }
        public string PostedByUser { get; set; }
        public int AudioDurationInMs { get; set; }
    }
}
