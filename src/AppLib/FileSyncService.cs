/*
 * Queues post transfers by key and works through them on one background loop, one post at a time.
 * OnStartCommand hands a key to Run or Cancel, and TransferQueuedAsync takes keys in order,
 * uploading posts of Direction 2 and downloading the rest. Each change of a post's State, progress
 * percentages included, goes through SetState to the database, to ApplicationState and to a local
 * broadcast. queue, working, runningKey and cancellation are shared with the loop and are changed
 * only under the lock on queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.LocalBroadcastManager.Content;

namespace AppLib
{
    // Sends the posts written on this device (the record, then the file) and downloads the files of received posts, one at a time.
    // Extras: "postId" = Post.Key; "cmd" = "run" (start or retry) or "cancel".
    [Service]
    public class FileSyncService : Service
    {
        /// <summary>
        /// Keys waiting, in the order they were asked for. Its lock also guards the three fields
        /// below.
        /// </summary>
        readonly List<string> queue = new List<string>();
        /// <summary>
        /// True while a TransferQueuedAsync loop runs, so a second Run adds to the queue instead of
        /// starting another loop.
        /// </summary>
        bool working;
        string runningKey;
        CancellationTokenSource cancellation;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            string key = intent.GetStringExtra("postId");
            Post post = ApplicationState.Current.Dal.QueryRecord<Post>("select * from Post where Key = ?", key);
            if (intent.GetStringExtra("cmd") == "cancel")
            {
                Cancel(post, key);
            }
            else
            {
                Run(post, key);
            }
            return StartCommandResult.NotSticky;
        }

        void Run(Post post, string key)
        {
            lock (queue)
            {
                // A key already queued or running is ignored, so repeated taps start one transfer.
                if (key == runningKey || queue.Contains(key))
                {
                    return;
                }
                // Queued state is -3 for a post to send and -4 for one to fetch, so the list sees
                // it before the transfer starts.
                SetState(post.ID, key, post.Direction == 2 ? -3 : -4);
                queue.Add(key);
                if (working)
                {
                    return;
                }
                working = true;
            }
            Task.Run(TransferQueuedAsync);
        }

        // A running transfer stops; a queued one is dropped. Either way the post can be tried again. A finished one stays as it is.
        void Cancel(Post post, string key)
        {
            lock (queue)
            {
                if (key == runningKey)
                {
                    // TransferAsync catches the cancellation and sets the state, so nothing is set
                    // here.
                    cancellation.Cancel();
                    return;
                }
                queue.Remove(key);
            }
            // A queued post that already finished keeps -2. Otherwise it gets -1 for an upload or
            // -6 for a download, the same as a running transfer that is cancelled.
            if (post.State != -2)
            {
                SetState(post.ID, key, post.Direction == 2 ? -1 : -6);
            }
        }

        async Task TransferQueuedAsync()
        {
            while (true)
            {
                string key;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        // working and runningKey are cleared in the same lock as the empty check,
                        // so a later Run sees working false and starts a new loop.
                        working = false;
                        runningKey = null;
                        return;
                    }
                    key = runningKey = queue[0];
                    queue.RemoveAt(0);
                    // A fresh source for each transfer, so a cancel stops only the one running.
                    cancellation = new CancellationTokenSource();
                }
                await TransferAsync(key, cancellation.Token);
            }
        }

        // The progress broadcasts carry the key that the list knows: a post written on this device keeps the key made on the device until it is sent whole.
        async Task TransferAsync(string key, CancellationToken token)
        {
            ApplicationState state = ApplicationState.Current;
            Post post = state.Dal.QueryRecord<Post>("select * from Post where Key = ?", key);
            try
            {
                if (post.Direction == 2)
                {
                    await UploadAsync(state, post, key, token);
                }
                else
                {
                    await DownloadAsync(state, post, key, token);
                }
                SetState(post.ID, key, -2);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only a cancel from Cancel lands here. An HttpClient timeout also throws
                // OperationCanceledException, but without this token cancelled, so it falls to the
                // next catch and sets -1.
                SetState(post.ID, key, post.Direction == 2 ? -1 : -6);
            }
            catch (Exception)
            {
                SetState(post.ID, key, -1);
            }
        }

        async Task UploadAsync(ApplicationState state, Post post, string key, CancellationToken token)
        {
            // A post whose record went out on an earlier try already has a ServerKey, so only its
            // file is sent again.
            if (post.ServerKey == null)
            {
                await InstMsgSyncService.SendPostAsync(state, post, token);
            }
            if (post.Type != 1)
            {
                var content = new FileContent(Path.Combine(state.MessageFilesPath, post.LocalImageFileName), percent => SetState(post.ID, key, percent), token);
                using (HttpResponseMessage response = await InstMsgSyncService.Http.PutAsync(state.ApiUrl + "/files/" + post.ServerKey, content, token))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
            // Done last, so a failed file upload leaves the device's key in place and the post can
            // be retried under it.
            state.Dal.Execute("update Post set Key = ServerKey where ID = ?", post.ID);
        }

        async Task DownloadAsync(ApplicationState state, Post post, string key, CancellationToken token)
        {
            string path = Path.Combine(state.MessageFilesPath, post.LocalImageFileName);
            try
            {
                using (HttpResponseMessage response = await InstMsgSyncService.Http.GetAsync(state.ApiUrl + "/files/" + post.Key, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    using (Stream input = await response.Content.ReadAsStreamAsync(token))
                    using (FileStream output = File.Create(path + ".part"))
                    {
                        await CopyAsync(input, output, response.Content.Headers.ContentLength ?? 0, percent => SetState(post.ID, key, percent), token);
                    }
                }
                File.Move(path + ".part", path, true);
            }
            finally
            {
                // Removes the part file after a failure or cancel. After a successful move it is
                // gone, and File.Delete does nothing for a missing file.
                File.Delete(path + ".part");
            }

            if (post.Type == 2)
            {
                Imaging.CreateThumbnail(path, Path.Combine(state.ThumbnailImagesPath, post.LocalImageFileName));
            }
        }

        // Copies the stream and reports the percentage copied each time it changes, from 0.
        internal static async Task CopyAsync(Stream input, Stream output, long length, Action<int> onProgress, CancellationToken token)
        {
            byte[] buffer = new byte[64 * 1024];
            long copied = 0;
            int percent = 0;
            int read;
            onProgress(0);
            while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                await output.WriteAsync(buffer, 0, read, token);
                copied += read;
                // For example, length 200000 and a first read of 65536 bytes gives 6553600/200000
                // = 32, so 32 is reported. Reads that leave the integer percentage unchanged
                // report nothing, and a length of 0 (unknown) reports only the 0.
                if (length > 0 && copied * 100 / length != percent)
                {
                    percent = (int)(copied * 100 / length);
                    onProgress(percent);
                }
            }
        }

        // The post's State in the database and in ApplicationState, and the "PostProgress" broadcast for the list.
        void SetState(int postId, string key, int postState)
        {
            ApplicationState state = ApplicationState.Current;
            // Each reported percentage is also written as the State, so 0 to 100 mean a transfer
            // in progress and the negative codes mean the rest.
            state.Dal.Execute("update Post set State = ? where ID = ?", postState, postId);
            state.BeingDownloadedPostId = key;
            state.BeingDownloadedState = postState;

            Intent intent = new Intent("PostProgress");
            intent.PutExtra("key", key);
            intent.PutExtra("code", postState);
            // Sent only within this app. The "code" extra is what AppServiceBroadcastReceiver
            // passes on.
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        // A file as the body of a request, reporting the percentage sent.
        class FileContent : HttpContent
        {
            readonly string path;
            readonly Action<int> onProgress;
            readonly CancellationToken token;

            public FileContent(string path, Action<int> onProgress, CancellationToken token)
            {
                this.path = path;
                this.onProgress = onProgress;
                this.token = token;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                using (FileStream input = File.OpenRead(path))
                {
                    await CopyAsync(input, stream, input.Length, onProgress, token);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // Gives the request a known length, so HttpClient can send Content-Length rather
                // than chunking the body.
                length = new FileInfo(path).Length;
                return true;
            }
        }
    }
}
