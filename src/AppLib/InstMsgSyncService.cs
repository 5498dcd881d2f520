using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.LocalBroadcastManager.Content;

namespace AppLib
{
    // Sends the text posts written on this device that wait to be sent and starts the sending of its other posts that wait, then fetches the institute's new posts and its delete limit date.
    // Extra "src": "user" when the user asked for it, "background" when the new posts are to raise a notification (then it runs as a foreground service).
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync)]
    public class InstMsgSyncService : Service
    {
        /// <summary>
        /// A single client is shared by both services and the package download, and reused for
        /// every request.
        /// </summary>
        internal static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Web defaults use camelCase names and read them case-insensitively.
        /// </summary>
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        /// <summary>
        /// Start commands reaching this instance run their syncs one after another.
        /// </summary>
        readonly SemaphoreSlim syncLock = new SemaphoreSlim(1);

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            ApplicationState state = ApplicationState.Current;
            bool background = intent.GetStringExtra("src") == "background";
            if (background)
            {
                // Required soon after Register's StartForegroundService; otherwise Android stops
                // the app.
                StartForeground(AppNotificationService.SyncNotificationId, AppNotificationService.SyncNotification(this));
            }
            // The flag is set before the task starts, so it is true as soon as the command
            // returns. The finally block clears it.
            state.IsMsgSyncCallInProgress = true;

            Task.Run(async () =>
            {
                await syncLock.WaitAsync();
                try
                {
                    // Each text post is sent separately, so one failure marks only that post -1
                    // and the loop goes on. A post at -1 is not picked up here again.
                    foreach (Post post in state.Dal.QueryRecords<Post>("select * from Post where Direction = 2 and Type = 1 and State = -3 and IsDeleted = 0"))
                    {
                        try
                        {
                            await SendPostAsync(state, post);
                            state.Dal.Execute("update Post set Key = ServerKey, State = -2 where ID = ?", post.ID);
                        }
                        catch (Exception)
                        {
                            state.Dal.Execute("update Post set State = -1 where ID = ?", post.ID);
                        }
                    }

                    // File posts are handed to FileSyncService, which ignores keys it already has
                    // queued or running.
                    foreach (Post post in state.Dal.QueryRecords<Post>("select * from Post where Direction = 2 and Type <> 1 and State = -3 and IsDeleted = 0"))
                    {
                        Intent fileIntent = new Intent(this, typeof(FileSyncService));
                        fileIntent.PutExtra("postId", post.Key);
                        fileIntent.PutExtra("cmd", "run");
                        StartService(fileIntent);
                    }

                    // A failure from here on skips SetSyncPending(false), so the sync stays
                    // pending.
                    int count = await FetchNewPostsAsync(state);
                    if (count > 0)
                    {
                        Global.IncreaseUnreadMessageCount(count);
                        LocalBroadcastManager.GetInstance(this).SendBroadcast(new Intent("NewPostReceived"));
                        if (background)
                        {
                            AppNotificationService.NotifyNewPosts(this, count);
                        }
                    }
                    DateTime? deleteDt = await Http.GetFromJsonAsync<DateTime?>(state.ApiUrl + "/msgdeletedt?inst=" + state.InstCode, Json);
                    // A null from the server is stored as DateTime.MinValue.
                    Global.SetMsgDeleteDt(deleteDt?.ToUniversalTime() ?? DateTime.MinValue);
                    Global.SetSyncPending(false);
                }
                catch (Exception)
                {
                    // The server can't be reached now; the next sync fetches what this one missed.
                }
                finally
                {
                    state.IsMsgSyncCallInProgress = false;
                    if (background)
                    {
                        StopForeground(StopForegroundFlags.Remove);
                    }
                    // The lock is released before the broadcast, so a listener that starts another
                    // sync does not wait on this one.
                    syncLock.Release();
                    LocalBroadcastManager.GetInstance(this).SendBroadcast(new Intent("MsgSyncFinished"));
                }
            });
            return StartCommandResult.NotSticky;
        }

        // Sends the record of a post written on this device; the post takes the server's key (as ServerKey) and time.
        internal static async Task SendPostAsync(ApplicationState state, Post post, CancellationToken token = default)
        {
            // Only these fields are sent; the Json options write them in camelCase.
            var record = new { post.Type, post.Txt, post.PostedBy, post.PostedByUser, post.ResName, post.FileExtension, post.FileSize, post.AudioDurationInMs };
            using (HttpResponseMessage response = await Http.PostAsJsonAsync(state.ApiUrl + "/posts?inst=" + state.InstCode, record, Json, token))
            {
                response.EnsureSuccessStatusCode();
                Post sent = await response.Content.ReadFromJsonAsync<Post>(Json, token);
                // The server's PostedAt replaces the MinValue set by NewPost.Send. Key keeps the
                // device key until the post is sent whole.
                state.Dal.Execute("update Post set ServerKey = ?, PostedAt = ?, PostedByUser = ? where ID = ?", sent.Key, sent.PostedAt, sent.PostedByUser, post.ID);
                // This in-memory copy is updated too, so UploadAsync finds the ServerKey without
                // reading the record again.
                post.ServerKey = sent.Key;
            }
        }

        // The posts after the highest key received from the server. The posts sent from this device come back too,
        // and are skipped by their keys. A file arrives not downloaded, to be fetched by FileSyncService when tapped.
        static async Task<int> FetchNewPostsAsync(ApplicationState state)
        {
            // Received keys are numbers, and 0 is used when there are none. With received keys 15
            // and 42, only posts after 42 are asked for.
            long after = state.Dal.ExecuteScalerValue<long>("select ifnull(max(cast(Key as integer)), 0) from Post where Direction <> 2");
            List<Post> posts = await Http.GetFromJsonAsync<List<Post>>(state.ApiUrl + "/posts?inst=" + state.InstCode + "&after=" + after, Json);
            int count = 0;
            foreach (Post post in posts)
            {
                // A post sent from this device matches its ServerKey while it still holds its
                // device key, and its Key once sent whole.
                if (state.Dal.ExecuteScalerValue<int>("select count(*) from Post where Key = ? or ServerKey = ?", post.Key, post.Key) > 0)
                {
                    continue;
                }
                post.Direction = 1;
                // A received text post is complete (-2); a file post waits to be downloaded (-6).
                post.State = post.Type == 1 ? -2 : -6;
                if (post.Type != 1)
                {
                    // For example, Key 42 with extension "jpg" gives "42.jpg".
                    post.LocalImageFileName = post.Key + "." + post.FileExtension;
                }
                state.Dal.InsertRecord(post);
                count++;
            }
            return count;
        }
    }
}
