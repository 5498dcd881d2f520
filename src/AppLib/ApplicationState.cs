namespace AppLib
{
    public class ApplicationState
    {
        public string ThumbnailImagesPath { get; set; }

        public int LastOpenedPostCount { get; set; }

        // The Key of the post whose file FileSyncService is transferring, and its percentage.
        public string BeingDownloadedPostId { get; set; }

        public int BeingDownloadedState { get; set; }
    }
}
