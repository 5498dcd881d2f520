/*
 * Runs the app against a local institute server whose data lives in plain files: posts as JSON
 * under posts/demo, and post files under files, named by server key. Tests check refresh fetching
 * and sending, and downloads and uploads with their progress broadcasts. They also cover cancel
 * and retry, posts written offline, recovery after the server stops, and the boot-started
 * background sync with its notification. Several tests stall the server on purpose with a folder
 * or a named pipe where a file should be.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using AppLib;
using Xunit;

namespace institute.Tests
{
    public class SyncTests : AppTest
    {
        /// <summary>
        /// A small PNG kept inline so the download and upload tests can compare exact bytes.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mM4IScHRAwQCgAfJgQRSo6NIAAAAABJRU5ErkJggg==");

        // A post of the institute on the server, and its file if it has one.
        void ServerPost(string key, int type, string txt, string extension = "", byte[] file = null)
        {
            // The JSON is built by string formatting with a fixed posting time and sender. resName
            // joins key and extension, and that is the local file name a fetched post gets.
            Directory.CreateDirectory(Path.Combine(ServerData, "posts", "demo"));
            File.WriteAllText(Path.Combine(ServerData, "posts", "demo", key + ".json"),
                $"{{\"type\":{type},\"txt\":\"{txt}\",\"fileExtension\":\"{extension}\",\"resName\":\"{key}.{extension}\",\"postedAt\":\"2025-01-06T10:00:00Z\",\"postedByUser\":\"School Office\"}}");
            if (file != null)
            {
                Directory.CreateDirectory(Path.Combine(ServerData, "files"));
                File.WriteAllBytes(Path.Combine(ServerData, "files", key), file);
            }
        }

        int Seed(string key, int type, int state, int direction, string txt, string fileName = null)
        {
            // The extension is taken from the file name without its dot, and is empty when there
            // is no file.
            return Dal.InsertRecord(new Post { Key = key, Type = type, State = state, Direction = direction, Txt = txt, LocalImageFileName = fileName, ResName = fileName, FileExtension = Path.GetExtension(fileName ?? "").TrimStart('.') }).ID;
        }

        Post Row(int id) => Dal.QueryRecord<Post>("select * from Post where ID = ?", id);

        /// <summary>
        /// The failure message shows the state last read, for when the wait times out.
        /// </summary>
        void WaitForState(int id, int state) => Assert.True(Device.WaitFor(() => Row(id).State == state), "state " + Row(id).State);

        // The "PostProgress" broadcasts, as "key:code".
        List<string> LogProgress()
        {
            // The list is registered and read only through Device.Run, on the thread that runs
            // OnReceive, so it is never touched from two threads.
            var log = new ProgressLog();
            var filter = new IntentFilter();
            filter.AddAction("PostProgress");
            Device.Run(() => LocalBroadcastManager.GetInstance(Device.App).RegisterReceiver(log, filter));
            return log.Codes;
        }

        class ProgressLog : BroadcastReceiver
        {
            public readonly List<string> Codes = new List<string>();

            public override void OnReceive(Context context, Intent intent) => Codes.Add(intent.GetStringExtra("key") + ":" + intent.GetIntExtra("code", 0));
        }

        [Fact]
        public void RefreshFetchesNewPostsAndSendsTheWaitingTextPost()
        {
            ServerPost("1", 1, "School reopens on Monday");
            ServerPost("2", 2, "Our library", "png");
            // An outgoing text post waiting to be sent (state -3, direction 2), with a fresh GUID
            // key.
            int mine = Seed(Guid.NewGuid().ToString("N"), 1, -3, 2, "Can I come late?");
            Start();

            Console.Execute("menu message_refresh");
            WaitForState(mine, -2);
            Assert.True(Device.WaitFor(() => !Console.Screen().Contains("(refreshing)")));
            string screen = Console.Screen();

            Assert.Contains("School reopens on Monday", screen);
            Assert.Matches("\"Can I come late\\?\"\\s+TextView txt_posted_date", screen);
            Assert.Contains("list_img_image [ic_post_downloading]", screen);
            // The server numbers posts in order, so after keys 1 and 2 the sent post takes key 3
            // and is written as 3.json.
            Assert.Equal("3", Row(mine).Key);
            Assert.Contains("Can I come late?", File.ReadAllText(Path.Combine(ServerData, "posts", "demo", "3.json")));
            Post image = Dal.QueryRecord<Post>("select * from Post where Key = '2'");
            // The image post arrives incoming with state -6, named from its resName, and its file
            // is not fetched yet.
            Assert.Equal((-6, "2.png", 1), (image.State, image.LocalImageFileName, image.Direction));

            // Keys it already has, its own sent post among them, are not fetched again.
            Refresh();
            Assert.Equal(3, Dal.ExecuteScalerValue<int>("select count(*) from Post"));
        }

        [Fact]
        public void TappingAReceivedImageDownloadsItWithProgressThenOpensIt()
        {
            ServerPost("1", 2, "Our library", "png", Png);
            int id = Seed("1", 2, -6, 1, "Our library", "1.png");
            Start();
            var progress = LogProgress();

            Console.Execute("tap list_img_image 0");
            WaitForState(id, -2);

            // A download reports -4, then 0 and 100 percent, then -2 when done.
            Assert.Equal(new[] { "1:-4", "1:0", "1:100", "1:-2" }, Device.Run(() => progress.ToArray()));
            Assert.Equal(Png, File.ReadAllBytes(Path.Combine(AppState.MessageFilesPath, "1.png")));
            Assert.True(File.Exists(Path.Combine(AppState.ThumbnailImagesPath, "1.png")));
            Assert.Contains("list_img_image [bitmap 2x2]", Console.Screen());
            // Once the photo is downloaded, the same tap opens the gallery instead of downloading.
            Assert.StartsWith("== GalleryViewer ==", Console.Execute("tap list_img_image 0"));
        }

        // A photo post written on this device that waits to be tried again.
        int SeedFailedPhoto(string key, byte[] photo)
        {
            Directory.CreateDirectory(Path.Combine(DeviceFiles, "messages"));
            // The photo goes into the messages folder under the key-based name that the post
            // points to.
            File.WriteAllBytes(Path.Combine(DeviceFiles, "messages", key + ".png"), photo);
            return Seed(key, 2, -1, 2, "My drawing", key + ".png");
        }

        void AssertServerHolds(byte[] photo)
        {
            // The server stores the first upload under key 1, and holds exactly one post JSON.
            Assert.Equal(photo, File.ReadAllBytes(Path.Combine(ServerData, "files", "1")));
            Assert.Contains("My drawing", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(ServerData, "posts", "demo")))));
        }

        [Fact]
        public void RetrySendsTheUploadThatTheServerRefusedAndThePostTakesTheServersKey()
        {
            string key = Guid.NewGuid().ToString("N");
            int id = SeedFailedPhoto(key, Png);
            // The server refuses the file: a folder stands at its place.
            string serverFile = Directory.CreateDirectory(Path.Combine(ServerData, "files", "1")).FullName;
            Start();
            var progress = LogProgress();

            Console.Execute("tap list_img_cancel_layout 0");
            // The first retry fails against the folder and reports -1. Clearing the log leaves
            // only the second attempt's codes.
            Assert.True(Device.WaitFor(() => Device.Run(() => progress.Contains(key + ":-1"))));
            Device.Run(() => progress.Clear());
            Directory.Delete(serverFile);
            Console.Execute("tap list_img_cancel_layout 0");
            WaitForState(id, -2);

            // The list knows the post by the key made on this device until it is done.
            Assert.Equal(new[] { key + ":-3", key + ":0", key + ":100", key + ":-2" }, Device.Run(() => progress.ToArray()));
            Assert.Equal("1", Row(id).Key);
            // Seed sets no PostedAt; the finished send fills it in.
            Assert.True(Row(id).PostedAt.Year > 2014);
            AssertServerHolds(Png);
        }

        [Fact]
        public void CancelStopsARunningUploadAndLeavesThePostToRetry()
        {
            // One MiB of seeded random bytes, the same on each run, so the upload outgrows the
            // pipe buffer and blocks part-way.
            byte[] photo = new byte[1024 * 1024];
            new Random(1).NextBytes(photo);
            int id = SeedFailedPhoto(Guid.NewGuid().ToString("N"), photo);
            // The server holds the upload back: a FIFO that nobody reads, whose buffer fills.
            string serverFile = Directory.CreateDirectory(Path.Combine(ServerData, "files")).FullName + "/1";
            Process.Start("mkfifo", serverFile).WaitForExit();
            Start();

            Console.Execute("tap list_img_cancel_layout 0");
            // The state turns non-negative once the upload reports progress.
            Assert.True(Device.WaitFor(() => Row(id).State >= 0));
            Console.Execute("tap list_img_dload_cancel 0");
            WaitForState(id, -1);
            // Reading the pipe to its end frees the blocked server side. The pipe is then deleted,
            // so the retry writes to a plain file.
            Process.Start("dd", "if=" + serverFile + " of=/dev/null status=none").WaitForExit();
            File.Delete(serverFile);
            Console.Execute("tap list_img_cancel_layout 0");
            WaitForState(id, -2);

            AssertServerHolds(photo);
        }

        [Fact]
        public void PhotoAndFilePostsWrittenOfflineAreSentByTheNextSync()
        {
            string photo = WriteJpeg(Path.Combine(Root, "photo.jpg"), 64, 48);
            string file = Path.Combine(Root, "notes.txt");
            File.WriteAllText(file, "Notes");
            Start();
            // While offline, both posts are only stored. The photo needs a Send tap, while the
            // file is queued as soon as it is picked.
            Device.Online = false;
            Console.Execute("menu message_new_photo");
            Console.Execute("pick " + photo);
            Console.Execute("button Send");
            Console.Execute("menu message_new_file");
            Console.Execute("pick " + file);

            Device.Online = true;
            Console.Execute("menu message_refresh");
            Assert.True(Device.WaitFor(() => Dal.ExecuteScalerValue<int>("select count(*) from Post where Direction = 2 and State = -2") == 2));

            // The server gives keys in the order it receives posts: the photo gets 1 and the notes
            // get 2.
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(ServerData, "files", "1")));
            Assert.Equal("Notes", File.ReadAllText(Path.Combine(ServerData, "files", "2")));
        }

        [Fact]
        public void CancelStopsARunningDownloadAndLeavesThePostToDownload()
        {
            ServerPost("1", 2, "Our library", "png");
            // The server holds the file back: a FIFO that nobody writes to.
            Process.Start("mkfifo", Directory.CreateDirectory(Path.Combine(ServerData, "files")).FullName + "/1").WaitForExit();
            int id = Seed("1", 2, -6, 1, "Our library", "1.png");
            Start();

            Assert.Contains("list_img_dload_cancel", Console.Execute("tap list_img_image 0"));
            Console.Execute("tap list_img_dload_cancel 0");
            WaitForState(id, -6);

            // Cancel leaves no partial file behind and puts the post back at its download icon.
            Assert.Empty(Directory.GetFiles(AppState.MessageFilesPath));
            Assert.Contains("list_img_image [ic_post_downloading]", Console.Screen());
        }

        [Fact]
        public void FailuresLeaveThePostsToTryAgain()
        {
            int text = Seed(Guid.NewGuid().ToString("N"), 1, -3, 2, "Can I come late?");
            int file = Seed("1", 3, -6, 1, "Timetable", "1.txt");
            ServerPost("1", 3, "Timetable", "txt");
            Start();
            // The port is kept so a new server can take the same address after the first one is
            // stopped.
            int port = new Uri(Server.Url).Port;
            Server.Dispose();

            Console.Execute("menu message_refresh");
            WaitForState(text, -1);
            // Row 1 is the file post; tapping it tries the download, which fails.
            Console.Execute("tap list_audio_file_ly 1");
            WaitForState(file, -1);
            Assert.Contains("list_txt_error", Console.Screen());

            using (var server = new InstituteServer.Server(ServerData, port))
            {
                server.Start();
                ServerPost("1", 3, "Timetable", "txt", new byte[] { 77, 111, 110 });
                // Retry on the text post and a tap on the file post's row try both again against
                // the new server.
                Console.Execute("tap list_txt_error 0");
                Console.Execute("tap list_img_cancel_layout 1");
                WaitForState(text, -2);
                WaitForState(file, -2);
            }
            Assert.Contains("1.txt", Console.Execute("tap list_audio_file_ly 1"));
        }

        [Fact]
        public void BootStartsTheBackgroundSyncWhoseNewPostsRaiseANotification()
        {
            ServerPost("1", 1, "School reopens on Monday");
            Start();
            Console.Execute("menu message_refresh");
            // Waits for the foreground refresh to end, so the boot sync starts from a settled
            // state; that refresh raised no notification.
            Assert.True(Device.WaitFor(() => Console.Screen().Contains("School reopens on Monday") && !AppState.IsMsgSyncCallInProgress));
            Assert.Empty(Device.Notifications);

            ServerPost("2", 1, "Sports day on Friday");
            ServerPost("3", 1, "Bring your kit");
            // The delete limit date can't be had: the new posts count all the same.
            Directory.CreateDirectory(Path.Combine(ServerData, "msgdeletedt"));
            File.WriteAllText(Path.Combine(ServerData, "msgdeletedt", "demo.txt"), "next term");
            // The app stays open on the School screen while the boot broadcast starts the sync.
            Console.Execute("tap btnTheSchool");
            Console.Execute("broadcast android.intent.action.BOOT_COMPLETED");

            Assert.True(Device.WaitFor(() => Device.Notifications.Count > 0));
            // The two new posts give one notification and an unread count of 2.
            Assert.Equal("New messages: 2 new messages", Assert.Single(Device.Notifications).Value);
            Assert.Equal(2, Device.Run(() => Global.GetUnreadMesageCount()));
            Console.Execute("tap btnMessages");
            Assert.True(Device.WaitFor(() => Console.Screen().Contains("Bring your kit")));

            // With the app in the background, the sync runs as a foreground service.
            ServerPost("4", 1, "Exams start in May");
            Assert.StartsWith("== (no activity) ==", Console.Execute("back"));
            // After Back closes the app's screens, the next boot sync still notifies, now for the
            // single new post.
            Console.Execute("broadcast android.intent.action.BOOT_COMPLETED");
            Assert.True(Device.WaitFor(() => Device.Notifications.ContainsValue("New messages: 1 new message")));
        }
    }
}
