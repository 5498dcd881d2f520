using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppLib;
using SkiaSharp;
using Xunit;

namespace institute.Tests
{
    public class ComposerTests : AppTest
    {
        /// <summary>
        /// The database is queried again on each call, so a later call sees rows the UI thread
        /// wrote after an earlier one.
        /// </summary>
        List<Post> Posts() => Dal.QueryRecords<Post>("select * from Post where Direction = 2");

        // FileSyncService was started for the post; its file is named after the Key the post got on the device.
        void AssertUploadStarted(Post post)
        {
            // For a LocalImageFileName such as "abc.jpg" this gives "abc", the Key that the
            // intent's text must carry.
            string key = Path.GetFileNameWithoutExtension(post.LocalImageFileName);
            Assert.Contains(Device.StartedServices, i => i.ToString() == "FileSyncService postId=" + key + " cmd=run");
        }

        // The server holds the post's record, under its name, and a byte-identical file.
        void AssertSent(Post post, string file)
        {
            // Callers first assert a single post, because Posts()[0] on an empty list throws out
            // of WaitFor instead of letting it keep polling.
            Assert.True(Device.WaitFor(() => Posts()[0].State == -2));
            string key = Posts()[0].Key;
            // The server keeps the upload under its files folder, named by the post's Key alone.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(ServerData, "files", key)));
            Assert.Contains("\"resName\":\"" + post.ResName + "\"", File.ReadAllText(Path.Combine(ServerData, "posts", "demo", key + ".json")));
        }

        [Fact]
        public void TextMessageCountsAndSendsAsText()
        {
            Start();
            Console.Execute("menu message_new_text");

            // After "hello" is typed, the counter shows 5, one for each letter.
            Assert.Contains("TextView tvChar \"5\"", Console.Execute("type etMessage hello"));
            // The sync runs on other threads, so Execute waits for the text to reach the screen
            // instead of reading it straight away.
            string screen = Execute("tap btnSendAsText", "\"hello\"");

            Assert.StartsWith("== Home ==", screen);
            Assert.Contains("\"hello\"", screen);
            Post post = Assert.Single(Posts());
            Assert.Equal((1, "hello"), (post.Type, post.Txt));
            Assert.Contains(Device.StartedServices, i => i.ToString() == "InstMsgSyncService src=user");
        }

        [Fact]
        public void TextMessageRefusesEmptyTextAndCancelCloses()
        {
            Start();
            Console.Execute("menu message_new_text");

            Assert.Contains("[toast] Type a message first.", Console.Execute("tap btnSendAsText"));
            // Typing a blank must be refused like empty text, and no preview dialog may open.
            Console.Execute("type etMessage  ");
            string screen = Console.Execute("tap btnSendAsImage");
            Assert.Contains("[toast] Type a message first.", screen);
            Assert.DoesNotContain("[dialog]", screen);

            Assert.StartsWith("== Home ==", Console.Execute("tap btnCancel"));
            Assert.Empty(Posts());
        }

        [Fact]
        public void PostWrittenOfflineWaitsForSync()
        {
            Start();
            // With the device offline, the post stays on the device with State -3, no PostedAt, a
            // 32-digit hex Key and the sync-pending flag set, and no message sync service is
            // started.
            Device.Online = false;
            Console.Execute("menu message_new_text");
            Console.Execute("type etMessage hello");
            Console.Execute("tap btnSendAsText");

            Post post = Assert.Single(Posts());
            Assert.Equal((-3, DateTime.MinValue), (post.State, post.PostedAt));
            Assert.Matches("^[0-9a-f]{32}$", post.Key);
            Assert.True(Global.GetSyncPending());
            Assert.DoesNotContain(Device.StartedServices, i => i.ToString().StartsWith("InstMsgSyncService"));
        }

        [Fact]
        public void TextMessageAsImageDrawsTheThemeAlignmentAndWatermark()
        {
            Start();
            Console.Execute("menu message_new_text");
            Console.Execute("type etMessage hello");
            Assert.Contains("ImageView ivPreview [bitmap 320x240]", Console.Execute("tap btnSendAsImage"));
            // Spinner item 4 is the "Black Board" theme, whose background image is compared pixel
            // for pixel below.
            Assert.Contains("Spinner spinner \"Black Board\"", Console.Execute("item spinner 4"));
            Console.Execute("tap btnRight");
            Console.Execute("tap chkWatermark");
            Console.Execute("type sbWatermark 100");
            Console.Execute("button Send");

            Post post = Assert.Single(Posts());
            Assert.Equal(2, post.Type);
            Assert.True(File.Exists(Path.Combine(AppState.ThumbnailImagesPath, post.LocalImageFileName)));
            using (SKBitmap image = SKBitmap.Decode(Path.Combine(AppState.MessageFilesPath, post.LocalImageFileName)))
            using (SKBitmap board = SKBitmap.Decode(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "board_black.png")))
            {
                Assert.Equal(board.GetPixel(0, 0), image.GetPixel(0, 0));
                // The board's chalk-white text: the message right-aligned in the middle, the watermark at the bottom.
                var chalk = (from x in Enumerable.Range(0, image.Width) from y in Enumerable.Range(0, image.Height) where image.GetPixel(x, y).Red > 200 select (x, y)).ToList();
                // Every chalk pixel above y 200 starts right of the middle, so the message is
                // right-aligned; chalk below y 200 is the watermark.
                Assert.True(chalk.Where(p => p.y < 200).Min(p => p.x) > image.Width / 2);
                Assert.Contains(chalk, p => p.y > 200);
            }
            AssertUploadStarted(post);
        }

        [Fact]
        public void PhotoMessageShowsThePhotoAndSendsIt()
        {
            string photo = WriteJpeg(Path.Combine(Root, "class photo.jpg"), 640, 480);
            Start();

            // The photo menu sends an implicit GET_CONTENT intent, which the Device records
            // instead of opening another app; "pick" answers it with the file.
            Assert.Contains("[intent to another app] android.intent.action.GET_CONTENT type=image/*", Console.Execute("menu message_new_photo"));
            Assert.Contains("ImageView imgPrompt [bitmap 640x480]", Console.Execute("pick " + photo));
            Console.Execute("button Send");

            Post post = Assert.Single(Posts());
            Assert.Equal((2, "class photo.jpg"), (post.Type, post.ResName));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(AppState.MessageFilesPath, post.LocalImageFileName)));
            using (SKBitmap thumbnail = SKBitmap.Decode(Path.Combine(AppState.ThumbnailImagesPath, post.LocalImageFileName)))
            {
                // A 640x480 photo gives a thumbnail 200 pixels wide.
                Assert.Equal(200, thumbnail.Width);
            }
            AssertUploadStarted(post);
            AssertSent(post, photo);
        }

        [Fact]
        public void FileMessageSendsThePickedFile()
        {
            string file = Path.Combine(Root, "Homework week 3.pdf");
            File.WriteAllBytes(file, new byte[3000]);
            Start();

            Console.Execute("menu message_new_file");
            // A picked file is posted at once, with no confirm button, and the app goes back to
            // Home.
            Assert.StartsWith("== Home ==", Console.Execute("pick " + file));

            Post post = Assert.Single(Posts());
            Assert.Equal((3, "Homework week 3.pdf", "pdf", 3000L), (post.Type, post.ResName, post.FileExtension, post.FileSize));
            Assert.Equal(3000, new FileInfo(Path.Combine(AppState.MessageFilesPath, post.LocalImageFileName)).Length);
            AssertUploadStarted(post);
            AssertSent(post, file);

            // A file of the documents app: the last segment of its URI holds the folder too.
            string document = Path.Combine(Root, "Timetable.pdf");
            File.WriteAllBytes(document, new byte[10]);
            // %3A and %2F encode ':' and '/', so the last segment reads
            // "primary:Download/Timetable.pdf", and ResName must keep only "Timetable.pdf".
            var uri = Android.Net.Uri.Parse("content://com.android.externalstorage.documents/document/primary%3ADownload%2FTimetable.pdf");
            // ContentFiles maps the URI to a real file, so the app can read it through the Device.
            Device.ContentFiles[uri.ToString()] = document;
            Console.Execute("menu message_new_file");
            // AnswerPendingResult delivers the URI to the activity that asked for it, as a
            // documents picker would.
            Device.AnswerPendingResult(Android.App.Result.Ok, new Android.Content.Intent { Data = uri });
            Assert.Contains(Posts(), p => p.ResName == "Timetable.pdf" && p.FileSize == 10);
        }
    }
}
