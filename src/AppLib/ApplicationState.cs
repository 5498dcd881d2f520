namespace AppLib
{
    public class ApplicationState
    {
        public ApplicationState()
        {
            Current = this;
        }

        // The state of the running app, for the services, which have no activity to reach it through.
        public static ApplicationState Current { get; private set; }

        public string MessageFilesPath { get; set; }

        public string ThumbnailImagesPath { get; set; }

        public string TempStoragePath { get; set; }

        public InstituteDal Dal { get; set; }

        public bool IsMsgSyncCallInProgress { get; set; }

        public string ApiUrl { get; set; }

        public string InstCode { get; set; }

        public string InstTitle { get; set; }

        public int LastOpenedPostCount { get; set; }

        // The Key of the post whose file FileSyncService is transferring, and its percentage.
        public string BeingDownloadedPostId { get; set; }

        public int BeingDownloadedState { get; set; }
    }
}
