using System;
using System.IO;
using Android.App;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;

namespace AppLib
{
    // A post written on this device: saved to wait for sending (State -3), its file in the messages folder.
    public static class NewPost
    {
        // Copies a file that another app gave into the temp folder, under its own name (a new one when the URI has none).
        public static string CopyToTemp(Activity activity, Android.Net.Uri uri)
        {
            // GetFileName drops any folder part of the segment. A temp file of the same name is
            // overwritten.
            string tempPath = Path.Combine(ApplicationState.Current.TempStoragePath, Path.GetFileName(uri.LastPathSegment ?? Guid.NewGuid().ToString("N")));
            using (Stream input = activity.ContentResolver.OpenInputStream(uri))
            using (FileStream output = File.Create(tempPath))
            {
                input.CopyTo(output);
            }
            return tempPath;
        }

        // Saves the post, with the file moved into the messages folder, starts its sending and closes the composer.
        public static void Send(Activity activity, Post post, string filePath)
        {
            ApplicationState appState = ApplicationState.Current;

            // The device key is 32 hex digits without dashes. It gives way to ServerKey once the
            // post is sent whole.
            post.Key = Guid.NewGuid().ToString("N");
            post.Direction = 2;
            post.State = -3;
            post.PostedAt = DateTime.MinValue;   // the list hides the time until the post is sent

            if (filePath != null)
            {
                post.ResName = Path.GetFileName(filePath);
                post.FileExtension = Path.GetExtension(filePath).TrimStart('.');
                // The stored name is the key plus the extension, so two files with the same name
                // never collide; ResName keeps the original name.
                post.LocalImageFileName = post.Key + Path.GetExtension(filePath);
                string localPath = Path.Combine(appState.MessageFilesPath, post.LocalImageFileName);
                File.Move(filePath, localPath);
                // The size is read after the move, from the file that will be sent.
                post.FileSize = new FileInfo(localPath).Length;
                if (post.Type == 2)
                {
                    Imaging.CreateThumbnail(localPath, Path.Combine(appState.ThumbnailImagesPath, post.LocalImageFileName));
                }
            }

            // The record is saved only after the file is in place.
            appState.Dal.InsertRecord(post);

            // 0 means no connection. The post stays at -3 and pending, so a later sync sends it.
            if (Global.GetInternetConnectionType() == 0)
            {
                Global.SetSyncPending(true);
            }
            else if (post.Type == 1)
            {
                Intent intent = new Intent(activity, typeof(InstMsgSyncService));
                intent.PutExtra("src", "user");
                activity.StartService(intent);
            }
            else
            {
                Intent intent = new Intent(activity, typeof(FileSyncService));
                intent.PutExtra("postId", post.Key);
                intent.PutExtra("cmd", "run");
                activity.StartService(intent);
            }

            // The list is told about the new post before the composer closes.
            LocalBroadcastManager.GetInstance(activity).SendBroadcast(new Intent("NewPostReceived"));
            activity.Finish();
        }
    }
}
