using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace AppLib
{
    // The notification of posts fetched in the background, and the background sync that fetches them.
    public static class AppNotificationService
    {
        const string ChannelId = "posts";
        const int NewPostsNotificationId = 1;

        // On boot or an update of the app: the notification channel, and a sync of the posts that came meanwhile.
        public static void Register(Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel(ChannelId, "Messages", NotificationImportance.Default));
            }

            Intent intent = new Intent(context, typeof(InstMsgSyncService));
            intent.PutExtra("src", "background");
            context.StartService(intent);
        }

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
