using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace AppLib
{
    // The notification of posts fetched in the background, and the background sync that fetches them.
    public static class AppNotificationService
    {
        /// <summary>
        /// Both notifications post to this channel, and on Android 8 and later it must exist before
        /// anything is posted to it.
        /// </summary>
        const string ChannelId = "posts";
        const int NewPostsNotificationId = 1;
        /// <summary>
        /// InstMsgSyncService passes this id to StartForeground. It differs from
        /// NewPostsNotificationId, so the sync notice never replaces the new-posts one.
        /// </summary>
        internal const int SyncNotificationId = 2;

        // On boot or an update of the app: the notification channel, and a sync of the posts that came meanwhile.
        public static void Register(Context context)
        {
            // Channels exist only from Android 8. Creating a channel that already exists does not
            // add a second one.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel(ChannelId, "Messages", NotificationImportance.Default));
            }

            // The app may be in the background here, where Android 8 and later start only a foreground service.
            Intent intent = new Intent(context, typeof(InstMsgSyncService));
            intent.PutExtra("src", "background");
            // A service started this way must call StartForeground soon after. The "background"
            // extra is what makes InstMsgSyncService do so.
            ContextCompat.StartForegroundService(context, intent);
        }

        // Shown while the background sync runs as a foreground service.
        internal static Notification SyncNotification(Context context)
        {
            return new NotificationCompat.Builder(context, ChannelId)
                .SetSmallIcon(Android.Resource.Drawable.StatNotifyChat)
                .SetContentTitle("Checking for new messages")
                .Build();
        }

        /// <summary>
        /// The id is the same every time, so a later count replaces the earlier notification
        /// instead of stacking a new one.
        /// </summary>
        public static void NotifyNewPosts(Context context, int count)
        {
            Notification notification = new NotificationCompat.Builder(context, ChannelId)
                .SetSmallIcon(Android.Resource.Drawable.StatNotifyChat)
                .SetContentTitle("New messages")
                .SetContentText(count == 1 ? "1 new message" : count + " new messages")
                .Build();
            ((NotificationManager)context.GetSystemService(Context.NotificationService)).Notify(NewPostsNotificationId, notification);
        }
    }
}
