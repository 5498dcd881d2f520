/*
 * The "cmd" extra picks the work, which runs on a pool thread; afterwards the service stops
 * itself, whatever the command was. DeleteLocalPosts reaches InstituteDal through
 * ApplicationState.Current and marks the matching posts deleted. It then removes image and
 * thumbnail files that no live post still uses, and sends one local "PostDeleted" broadcast per
 * post with its ID as the "key" extra.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.LocalBroadcastManager.Content;

namespace AppLib
{
    // Works on the posts kept on the device. "DeleteLocalPosts": "postIds" (comma-separated Post.ID), or all posts without it.
    [Service]
    public class InstAppMsgService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            // Returning null refuses binding, so the service only works through start commands.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The extras are read on the calling thread, so the background task captures plain
            // strings rather than the intent.
            string cmd = intent.GetStringExtra("cmd");
            string postIds = intent.GetStringExtra("postIds");

            Task.Run(() =>
            {
                if (cmd == "DeleteLocalPosts")
                {
                    DeleteLocalPosts(postIds);
                }
                StopSelf();
            });

            // NotSticky: if the process is killed during the task, the command is not delivered
            // again.
            return StartCommandResult.NotSticky;
        }

        void DeleteLocalPosts(string postIds)
        {
            ApplicationState state = ApplicationState.Current;
            InstituteDal dal = state.Dal;

            // Only posts not yet deleted are considered, so repeating a request changes nothing
            // and sends no second broadcast.
            List<Post> posts = dal.QueryRecords<Post>("select * from Post where IsDeleted = 0");
            if (!string.IsNullOrEmpty(postIds))
            {
                // "3,7" keeps posts 3 and 7; IDs that match no live post are ignored.
                List<int> ids = postIds.Split(',').Select(int.Parse).ToList();
                posts = posts.Where(p => ids.Contains(p.ID)).ToList();
            }

            // Posts newer than the limit set by the institute are not deleted.
            DateTime deleteDt = Global.GetMsgDeleteDt();
            if (deleteDt.Year > 2000)
            {
                // The comparison uses raw Ticks, so DateTimeKind plays no part, and a post dated
                // exactly at the limit is still deleted.
                posts = posts.Where(p => p.PostedAt.Ticks <= deleteDt.Ticks).ToList();
            }

            foreach (Post post in posts)
            {
                // Posts are marked before the file check below, so its count already excludes
                // them.
                dal.Execute("update Post set IsDeleted = 1 where ID = ?", post.ID);
            }

            // A file can be shared by several posts: it goes once no remaining post uses it.
            foreach (string fileName in posts.Select(p => p.LocalImageFileName).Where(f => !string.IsNullOrEmpty(f)).Distinct())
            {
                if (dal.ExecuteScalerValue<int>("select count(*) from Post where IsDeleted = 0 and LocalImageFileName = ?", fileName) == 0)
                {
                    File.Delete(Path.Combine(state.MessageFilesPath, fileName));
                    File.Delete(Path.Combine(state.ThumbnailImagesPath, fileName));
                }
            }

            // Broadcasts go out only after the database and the files have been updated, and the
            // local ID is sent as text.
            foreach (Post post in posts)
            {
                Intent intent = new Intent("PostDeleted");
                intent.PutExtra("key", post.ID.ToString());
                LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
            }
        }
    }
}
