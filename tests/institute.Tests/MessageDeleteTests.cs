/*
 * Checks how posts leave the Messages list: by selecting and deleting some, by deleting all under
 * the institute's delete limit, and by refreshing around a taken-back post. Each test listens for
 * the app's "PostDeleted" local broadcasts and waits for the expected count. It then checks the
 * screen, the database and the files in the device folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using Xunit;

namespace institute.Tests
{
    public class MessageDeleteTests : MessageTest
    {
        /// <summary>
        /// Records the "key" extra of each "PostDeleted" broadcast in arrival order. Here that key
        /// is the post's database ID as a string: Add gives each post a random key, yet the first
        /// deletion reports "1" and "3".
        /// </summary>
        class DeletedKeys : BroadcastReceiver
        {
            public readonly List<string> Keys = new List<string>();

            public override void OnReceive(Context context, Intent intent)
            {
                Keys.Add(intent.GetStringExtra("key"));
            }
        }

        /// <summary>
        /// Registered after Start, so it counts only deletions from then on.
        /// </summary>
        DeletedKeys ListenForDeletes()
        {
            var receiver = new DeletedKeys();
            var filter = new IntentFilter();
            filter.AddAction("PostDeleted");
            LocalBroadcastManager.GetInstance(Device.App).RegisterReceiver(receiver, filter);
            return receiver;
        }

        /// <summary>
        /// Counts rows not flagged IsDeleted, so posts the app marks as deleted drop out of the
        /// count.
        /// </summary>
        int PostsLeft => Dal.ExecuteScalerValue<int>("select count(*) from Post where IsDeleted = 0");

        [Fact]
        public void SelectedPostsAreDeletedWithTheFilesNoOtherPostUses()
        {
            // Two posts share a.jpg, so deleting First leaves the file for Second. Only when
            // Second goes too are the message and thumbnail copies removed.
            Add(2, "First", "a.jpg");
            Add(2, "Second", "a.jpg");
            Add(1, "Third");
            Jpeg("messages", "a.jpg");
            Jpeg("thumbnails", "a.jpg");
            Start();
            var deleted = ListenForDeletes();

            // A long press on row 0 starts selection and a plain tap adds row 2, so First and
            // Third are the ones deleted.
            Console.Execute("longitem lvMessage 0");
            Console.Execute("item lvMessage 2");
            Assert.Contains("[dialog] Delete selected messages?", Console.Execute("menu message_action_menu_delete"));
            Console.Execute("button Delete");

            Assert.True(Device.WaitFor(() => deleted.Keys.Count == 2));
            string screen = Console.Screen();
            Assert.Equal(new[] { "1", "3" }, deleted.Keys);
            Assert.Equal(1, PostsLeft);
            Assert.Contains("\"Second\"", Row(screen, 0));
            Assert.DoesNotContain("row 1:", screen);
            Assert.DoesNotContain("action mode", screen);
            Assert.True(File.Exists(MessageFile("messages", "a.jpg")));

            Console.Execute("longitem lvMessage 0");
            Console.Execute("menu message_action_menu_delete");
            Console.Execute("button Delete");

            Assert.True(Device.WaitFor(() => deleted.Keys.Count == 3));
            Assert.Contains("TextView lbl_message_no_item \"No messages\"", Console.Screen());
            Assert.False(File.Exists(MessageFile("messages", "a.jpg")));
            Assert.False(File.Exists(MessageFile("thumbnails", "a.jpg")));
        }

        // The institute's delete limit date on its server; null lifts it.
        void SetServerLimit(DateTime? limit)
        {
            // CreateDirectory makes the msgdeletedt folder if it is missing; the limit is written
            // in the round-trip "o" format.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(ServerData, "msgdeletedt")).FullName, "demo.txt");
            if (limit == null)
            {
                File.Delete(file);
                return;
            }
            File.WriteAllText(file, limit.Value.ToString("o"));
        }

        [Fact]
        public void DeleteAllKeepsPostsNewerThanTheInstitutesLimitUntilTheInstituteLiftsIt()
        {
            // The limit lies a day back. Old, posted a day before it, is deleted; New, posted an
            // hour ago, is kept, and the dialog warns with the limit's date.
            DateTime limit = DateTime.UtcNow.AddDays(-1);
            SetServerLimit(limit);
            Dal.InsertRecord(new AppLib.Post { Type = 3, State = -2, Txt = "Old", LocalImageFileName = "old.pdf", PostedAt = limit.AddDays(-1) });
            File.WriteAllText(MessageFile("messages", "old.pdf"), "pdf");
            Add(1, "New");
            Start();
            var deleted = ListenForDeletes();
            // Refresh runs before each delete-all, so the dialog follows the limit file as it
            // stands: a note while it exists, none after it is removed.
            Refresh();

            string screen = Console.Execute("menu message_delete_all");
            Assert.Contains("[dialog] Delete all messages?  NOTE: Because of the limit set by institute, messages newer than " + limit.ToString("dd-MMM-yyyy") + " will not be deleted.", screen);
            Console.Execute("button Delete");

            Assert.True(Device.WaitFor(() => deleted.Keys.Count == 1));
            screen = Console.Screen();
            Assert.Contains("\"New\"", Row(screen, 0));
            Assert.DoesNotContain("row 1:", screen);
            Assert.False(File.Exists(MessageFile("messages", "old.pdf")));

            SetServerLimit(null);
            Refresh();
            screen = Console.Execute("menu message_delete_all");
            Assert.DoesNotContain("NOTE", screen);
            Console.Execute("button Delete");
            Assert.True(Device.WaitFor(() => deleted.Keys.Count == 2));
            Assert.Equal(0, PostsLeft);
        }

        [Fact]
        public void RefreshedListShowsATakenBackVoiceMessageAsTakenBack()
        {
            // Deleting the only playable voice post leaves the taken-back one. It must show the
            // sender-deleted text and no seek bar, even though it has an audio duration.
            Add(3, null, "v.wav", audioMs: 3000);
            Dal.InsertRecord(new AppLib.Post { Type = 3, State = -2, IsTakenBack = true, AudioDurationInMs = 3000, PostedAt = HourAgo });
            Start();

            Console.Execute("longitem lvMessage 0");
            Console.Execute("menu message_action_menu_delete");
            Console.Execute("button Delete");

            Assert.True(Device.WaitFor(() => Console.Screen().Contains("\"* This message was deleted by sender.\"")));
            Assert.DoesNotContain("audio_play_seek_bar", Console.Screen());
        }
    }
}
