/*
 * Builds the Messages list from posts written straight into the database, then checks each row's
 * look, paging, the unread position, selection, copying, sharing, voice playback and opening a
 * file. The abstract base holds helpers the delete tests also use. They add posts, place files in
 * the device's message and thumbnail folders, write a WAV, and cut one row's text out of a screen
 * dump.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using AppLib;
using Xunit;

namespace institute.Tests
{
    // Posts put in the database before the app starts, and the Messages screen's rows.
    public abstract class MessageTest : AppTest
    {
        /// <summary>
        /// Computed once when the class loads, so every post from Add shares this time and tests
        /// can compare it with the clock time shown on screen.
        /// </summary>
        protected static readonly DateTime HourAgo = DateTime.UtcNow.AddHours(-1);

        /// <summary>
        /// Each post gets a fresh GUID key, and the file name goes into both LocalImageFileName and
        /// ResName.
        /// </summary>
        protected void Add(int type, string txt, string file = null, int state = -2, int audioMs = 0, long size = 0)
        {
            Dal.InsertRecord(new Post { Key = Guid.NewGuid().ToString("N"), Type = type, State = state, Txt = txt, LocalImageFileName = file, ResName = file, AudioDurationInMs = audioMs, FileSize = size, PostedAt = HourAgo });
        }

        protected string MessageFile(string folder, string name)
        {
            // Creates the folder under the device files first, so callers can write to the
            // returned path at once.
            return Path.Combine(Directory.CreateDirectory(Path.Combine(DeviceFiles, folder)).FullName, name);
        }

        protected void Jpeg(string folder, string name)
        {
            WriteJpeg(MessageFile(folder, name), 40, 30);
        }

        // A silent 8 kHz 8-bit mono WAV file of the given length.
        protected void Wav(string name, int ms)
        {
            using (var w = new BinaryWriter(File.Create(MessageFile("messages", name))))
            {
                // At 8000 one-byte samples a second, each millisecond takes 8 bytes: 3000 ms gives
                // 24000 bytes of data.
                int size = 8 * ms;
                w.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field: the 36 header bytes that
                // follow plus the data.
                w.Write(36 + size);
                w.Write("WAVEfmt ".ToCharArray());
                foreach (int value in new[] { 16, 0x10001, 8000, 8000, 0x80001 })
                {
                    w.Write(value);
                }
                w.Write("data".ToCharArray());
                w.Write(size);
                w.Write(new byte[size]);
            }
        }

        // The lines of list row N on the screen.
        protected static string Row(string screen, int n)
        {
            // The lazy match stops at the next "row N: ", at the llTabs layout line below the
            // list, or at the end. Because of the colon, Row(screen, 1) does not match "row 10: ".
            // For a dump with rows 0 and 1, Row(screen, 0) runs up to "row 1: ".
            return Regex.Match(screen, "row " + n + ": [\\s\\S]*?(?=row \\d+: |\n *LinearLayout llTabs|$)").Value;
        }
    }

    public class MessageTests : MessageTest
    {
        [Fact]
        public void ListShowsEachKindOfPostWithItsStateAndOpensAtTheFirstUnread()
        {
            Add(1, "Hello");
            Dal.InsertRecord(new Post { Type = 1, State = -3, Txt = "Sending", Direction = 2 });
            Dal.InsertRecord(new Post { Type = 1, State = -1, Txt = "Not sent", Direction = 2 });
            Add(2, "Photo", "p.jpg");
            Jpeg("thumbnails", "p.jpg");
            Add(2, null, "q.jpg", -6, size: 3000);
            Add(3, null, "v.wav", audioMs: 3000);
            Add(3, "Timetable", "doc.pdf", 40);
            Dal.InsertRecord(new Post { Type = 1, State = -2, IsTakenBack = true, Txt = "gone", PostedAt = HourAgo });
            // With three unread among the eight posts, the list opens at row 5, the first of the
            // last three.
            SetPreference("UnreadMessageCount", "3");

            string screen = Start();

            Assert.Contains("\"Hello\"", Row(screen, 0));
            Assert.Contains(HourAgo.ToLocalTime().ToString("HH:mm"), Row(screen, 0));
            // Rows 1 and 2 are outgoing posts. The state -3 one shows a busy indicator and no
            // date; the state -1 one shows a Retry button.
            Assert.Contains("list_img_waiting_prog (busy)", Row(screen, 1));
            Assert.DoesNotContain("txt_posted_date", Row(screen, 1));
            Assert.Contains("Button list_txt_error \"Retry\"", Row(screen, 2));
            Assert.Contains("ImageView list_img_image [bitmap 40x30]", Row(screen, 3));
            // The state -6 post has no thumbnail yet, so it shows a downloading icon and its
            // 3000-byte size as "3 KB".
            Assert.Contains("[ic_post_downloading]", Row(screen, 4));
            Assert.Contains("list_img_size \"3 KB\"", Row(screen, 4));
            Assert.Contains("audio_play_seek_bar 0/3000", Row(screen, 5));
            Assert.Contains("\"00:00 / 00:03\"", Row(screen, 5));
            // A state of 40 shows as progress 40 of 100.
            Assert.Contains("list_img_prog 40/100", Row(screen, 6));
            Assert.Contains("list_voice_txt \"doc.pdf\"", Row(screen, 6));
            Assert.Contains("\"* This message was deleted by sender.\"", Row(screen, 7));
            Assert.Contains("ListView lvMessage (scrolled to row 5)", screen);
        }

        [Fact]
        public void ShowMoreLoadsTenMorePosts()
        {
            // The 25 posts come 10 at a time under a "Show more messages" row. The first screen
            // shows Post 16 to 25. One tap shows Post 6 to 25, scrolled to row 10, where the old
            // first post now sits. A second tap shows all 25 with no "Show more" row, so Post 1 is
            // row 0.
            for (int i = 1; i <= 25; i++)
            {
                Add(1, "Post " + i);
            }
            string screen = Start();
            Assert.Contains("\"Show more messages\"", Row(screen, 0));
            Assert.Contains("\"Post 16\"", Row(screen, 1));
            Assert.DoesNotContain("row 11:", screen);

            screen = Console.Execute("item lvMessage 0");
            Assert.Contains("\"Post 6\"", Row(screen, 1));
            Assert.Contains("(scrolled to row 10)", screen);

            screen = Console.Execute("item lvMessage 0");
            Assert.Contains("\"Post 1\"", Row(screen, 0));
            Assert.Contains("\"Post 25\"", Row(screen, 24));
        }

        [Fact]
        public void MoreThanTenUnreadPostsAreListedFromTheFirstUnread()
        {
            for (int i = 1; i <= 25; i++)
            {
                Add(1, "Post " + i);
            }
            // Twelve unread of 25 puts the first unread at Post 14, more than one page back. The
            // list reaches back to it and scrolls it to row 2.
            SetPreference("UnreadMessageCount", "12");

            string screen = Start();

            Assert.Contains("\"Post 14\"", Row(screen, 2));
            Assert.Contains("(scrolled to row 2)", screen);
        }

        [Fact]
        public void SelectedTextsAreCopied()
        {
            Add(1, "First");
            Add(1, "Second");
            Dal.InsertRecord(new Post { Type = 1, State = -2, IsTakenBack = true, Txt = "gone" });
            Add(1, "Fourth");
            Start();

            // The repeated tap on list_txt_txt 3 toggles that text off again, so the count ends at
            // three and row 3 keeps the white unselected border.
            Assert.Contains("action mode: \" 1 selected\"", Console.Execute("longitem lvMessage 0"));
            Console.Execute("tap list_txt_txt 1");
            Console.Execute("tap list_txt_txt 2");
            Console.Execute("tap list_txt_txt 3");
            string screen = Console.Execute("tap list_txt_txt 3");
            Assert.Contains("action mode: \" 3 selected\" [message_action_menu_copy] Copy | [message_action_menu_delete] Delete", screen);
            Assert.Contains("msg_bg_layout [bg message_border_blue]", Row(screen, 1));
            Assert.Contains("msg_bg_layout [bg message_border_white]", Row(screen, 3));

            screen = Console.Execute("menu message_action_menu_copy");

            // Only First and Second carry text; they are joined by a blank line with CRLF breaks,
            // and copying also ends selection mode.
            Assert.Equal("First\r\n\r\nSecond", Device.Clipboard);
            Assert.Contains("[toast] Copied to clipboard.", screen);
            Assert.DoesNotContain("action mode", screen);
        }

        [Fact]
        public void OneSelectedImageOrFileIsShared()
        {
            Add(2, "Photo", "p.jpg");
            Add(3, null, "doc.pdf");
            Start();

            // Share is offered only while a single image or file is selected. Adding row 1 hides
            // it, and dropping row 0 leaves the PDF to share.
            Console.Execute("longitem lvMessage 0");
            string screen = Console.Execute("menu message_action_menu_share");
            Assert.Contains("[intent to another app] android.intent.action.SEND type=image/* android.intent.extra.STREAM=content://com.institute.app.provider/messages/p.jpg", screen);

            Assert.DoesNotContain("[message_action_menu_share]", Console.Execute("item lvMessage 1"));
            Console.Execute("item lvMessage 0");
            screen = Console.Execute("menu message_action_menu_share");
            Assert.Contains("[intent to another app] android.intent.action.SEND type=application/pdf android.intent.extra.STREAM=content://com.institute.app.provider/messages/doc.pdf", screen);
        }

        [Fact]
        public void VoiceMessagePlaysSeeksStopsAndEnds()
        {
            Add(3, null, "v.wav", audioMs: 6000);
            Wav("v.wav", 6000);
            Start();
            // With the volume at zero, playback warns with a toast.
            Device.MusicVolume = 0;

            string screen = Console.Execute("tap list_audio_play_stat 0", 50);
            Assert.Contains("list_audio_play_stat [pause_button]", screen);
            Assert.Contains("[toast] Please turn the volume up.", screen);
            // After a moment of play the bar should be between 1 and 3 seconds of the 6-second
            // file. Dragging it to 4000 moves it on to 4 or 5 seconds.
            Assert.True(Device.WaitFor(() => Regex.IsMatch(Console.Screen(), "audio_play_seek_bar [1-3]\\d{3}/6000\\s+TextView audio_play_time \"00:0[1-3] / 00:06\"")));

            Assert.Matches("audio_play_seek_bar [45]\\d{3}/6000", Console.Execute("type audio_play_seek_bar 4000 0", 50));

            screen = Console.Execute("tap list_audio_bg 0", 50);
            Assert.Contains("list_audio_play_stat [play_button]", screen);
            // Pausing freezes the position: it reads the same after 300 ms, and no wake lock is
            // held.
            string position = Regex.Match(screen, "audio_play_seek_bar \\d+/").Value;
            System.Threading.Thread.Sleep(300);
            Assert.Contains(position, Console.Screen());
            Assert.Empty(Device.WakeLocks);

            Console.Execute("tap list_audio_bg 0", 50);
            // Resuming plays to the end, after which the time resets to 00:00 and the button shows
            // play again.
            Assert.True(Device.WaitFor(() => Console.Screen().Contains("\"00:00 / 00:06\"") && Console.Screen().Contains("[play_button]")));
        }

        [Fact]
        public void FileOpensInAnotherApp()
        {
            Add(3, "Song", "song.mp3");
            Start();

            string screen = Console.Execute("tap list_voice_txt 0");

            Assert.Contains("[intent to another app] android.intent.action.VIEW type=audio/mpeg data=content://com.institute.app.provider/messages/song.mp3", screen);
        }
    }
}
