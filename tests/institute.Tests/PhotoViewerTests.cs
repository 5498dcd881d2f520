/*
 * Checks both photo viewers. The gallery opened from a photo post pages through downloaded photos,
 * rotates each post into a new file, shares and opens them, and drops pages when "PostDeleted"
 * broadcasts arrive. It closes when no page is left, and still fills in when its load outlasts a
 * visit to another screen. The Student Zone viewer shows one local photo with its titles and
 * rotates that file in place. The photos are real images whose halves differ in colour, so Shape
 * can read size and orientation straight from the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AndroidX.LocalBroadcastManager.Content;
using AppLib;
using SkiaSharp;
using Xunit;

namespace institute.Tests
{
    public class PhotoViewerTests : AppTest
    {
        // A photo larger than the screen: its left half red, its right half blue.
        static void WritePhoto(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new SKBitmap(2400, 1200))
            using (var canvas = new SKCanvas(bitmap))
            using (var stream = File.Create(path))
            {
                canvas.Clear(SKColors.Blue);
                // Red fills the left half, so the colour at the top-left corner tells the turn.
                // Turning right brings the original bottom-left, red, to the top-left; turning
                // left brings the top-right, blue.
                canvas.DrawRect(0, 0, 1200, 1200, new SKPaint { Color = SKColors.Red });
                bitmap.Encode(stream, path.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
            }
        }

        // The size of the photo and the colour of its top-left corner.
        static string Shape(string path)
        {
            using (var bitmap = SKBitmap.Decode(path))
            {
                // Pixel (5,5) sits clear of the edge; a red channel above 128 counts as red.
                return bitmap.Width + "x" + bitmap.Height + (bitmap.GetPixel(5, 5).Red > 128 ? " red" : " blue");
            }
        }

        /// <summary>
        /// Writes the full photo and its thumbnail, then inserts a state -2 image post keyed by
        /// file name plus day and returns its ID.
        /// </summary>
        int DownloadedPhotoPost(string file, int day)
        {
            WritePhoto(Path.Combine(DeviceFiles, "messages", file));
            Imaging.CreateThumbnail(Path.Combine(DeviceFiles, "messages", file), Path.Combine(Directory.CreateDirectory(Path.Combine(DeviceFiles, "thumbnails")).FullName, file));
            return Dal.InsertRecord(new Post { Key = file + day, Type = 2, State = -2, LocalImageFileName = file, PostedAt = Day(day) }).ID;
        }

        static DateTime Day(int day) => new DateTime(2024, 3, day, 9, 30, 0, DateTimeKind.Utc);

        static string Shown(int day) => "TextView tvDate \"" + Day(day).ToLocalTime().ToString("dd-MMM HH:mm") + "\"";

        string PostFile(int id) => Dal.QueryRecord<Post>("select * from Post where ID = ?", id).LocalImageFileName;

        [Fact]
        public void TappedPhotoOpensGalleryOfDownloadedPhotosThatRotatesSharesAndOpens()
        {
            // Two posts share a.jpg. The gallery leaves out k4, which has no file, so it counts
            // three photos.
            DownloadedPhotoPost("a.jpg", 1);
            int shared = DownloadedPhotoPost("a.jpg", 2);
            DownloadedPhotoPost("b.jpg", 3);
            Dal.InsertRecord(new Post { Key = "k4", Type = 2, State = -6, PostedAt = Day(4) });
            Start();

            Execute("tap list_img_image 1", "TextView customTitle \"2 of 3\"");
            Assert.Contains(Shown(2), Console.Screen());
            Assert.True(((GalleryViewer)Device.TopActivity).PhotoPager.IsSwipeEnabled);

            // Rotating gives the shared post a new file and thumbnail, while a.jpg stays as it was
            // for the other post.
            Execute("menu menuRotateRight", "[bitmap 1200x2400]");
            string rotated = PostFile(shared);
            Assert.Equal("1200x2400 red", Shape(Path.Combine(DeviceFiles, "messages", rotated)));
            Assert.Equal("100x200 red", Shape(Path.Combine(DeviceFiles, "thumbnails", rotated)));
            Assert.Equal("2400x1200 red", Shape(Path.Combine(DeviceFiles, "messages", "a.jpg")));
            Assert.Equal("a.jpg", PostFile(shared - 1));

            Execute("menu menuRotateLeft", "[bitmap 2400x1200]");
            Assert.Equal("2400x1200 red", Shape(Path.Combine(DeviceFiles, "messages", PostFile(shared))));
            // Turning back writes yet another file rather than reusing the first rotated one.
            Assert.NotEqual(rotated, PostFile(shared));

            Execute("item photoPager 2", "TextView customTitle \"3 of 3\"");
            Assert.Contains(Shown(3), Console.Screen());
            string screen = Console.Execute("menu menuShare");
            Assert.Contains("android.intent.action.SEND type=image/* android.intent.extra.STREAM=content://", screen);
            // Share and Open both point at the file of the photo on screen.
            Assert.EndsWith("/files/messages/b.jpg)", screen);
            screen = Console.Execute("menu menuOpen");
            Assert.Contains("android.intent.action.VIEW type=image/* data=content://", screen);
            Assert.EndsWith("/files/messages/b.jpg)", screen);
        }

        [Fact]
        public void GalleryDropsThePagesOfDeletedPostsAndClosesWhenNoneIsLeft()
        {
            DownloadedPhotoPost("a.jpg", 1);
            DownloadedPhotoPost("b.jpg", 2);
            DownloadedPhotoPost("c.jpg", 3);
            Start();
            Execute("tap list_img_image 2", "TextView customTitle \"3 of 3\"");

            // The first page is not made yet: the viewer keeps pages only beside the one on screen.
            PostDeleted(1);
            Assert.Contains(Shown(3), Execute("wait 10", "TextView customTitle \"2 of 2\""));

            PostDeleted(2);
            PostDeleted(3);
            Assert.True(Device.WaitFor(() => Device.TopActivity is Home));
        }

        void PostDeleted(int postId)
        {
            LocalBroadcastManager.GetInstance(Device.App).SendBroadcast(new Android.Content.Intent("PostDeleted").PutExtra("key", postId.ToString()));
        }

        [Fact]
        public void StudentZoneOpensLocalPhotoInPhotoViewerThatRotatesSharesAndOpens()
        {
            string photo = Path.Combine(DeviceFiles, "LocalData", "album", "p.png");
            WritePhoto(photo);
            Start();
            Console.Execute("tap btnStudentZone");
            // FragmentManager keeps its added fragments in a non-public field, read here by
            // reflection to reach the Student Zone fragment.
            var fragments = (List<AndroidX.Fragment.App.Fragment>)typeof(AndroidX.Fragment.App.FragmentManager).GetField("Added", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(((Home)Device.TopActivity).SupportFragmentManager);
            var studentZone = fragments.OfType<StudentZoneFragment>().Single();

            // A missing file leaves the app on Home.
            Device.Run(() => studentZone.OpenLocalPhotoInViewer("album", "missing.png", "png", "Our trip", "Trip", "March", "Day 1", "", "Lake"));
            Assert.StartsWith("== Home ==", Console.Execute("wait 10"));

            Device.Run(() => studentZone.OpenLocalPhotoInViewer("album", "p.png", "png", "Our trip", "Trip", "March", "Day 1", "", "Lake"));
            string screen = Execute("wait 10", "[bitmap 2400x1200]");
            Assert.Contains("Toolbar toolbar \"Trip\" \"March\"", screen);
            Assert.Contains("TextView details_title3 \"Day 1\"", screen);
            // The empty fourth title gets no view.
            Assert.DoesNotContain("details_title4", screen);
            Assert.Contains("TextView details_title5 \"Lake\"", screen);

            Execute("menu action_rotateright", "[bitmap 1200x2400]");
            // Unlike the gallery, this viewer rotates the photo file itself.
            Assert.Equal("1200x2400 red", Shape(photo));
            Execute("menu action_rotateleft", "[bitmap 2400x1200]");
            Assert.Equal("2400x1200 red", Shape(photo));

            screen = Console.Execute("menu action_share");
            Assert.Contains("android.intent.action.SEND type=image/* android.intent.extra.STREAM=content://", screen);
            Assert.Contains("android.intent.extra.TEXT=Our trip android.intent.extra.SUBJECT=Our trip (", screen);
            // The shared copy's path is the last parenthesised part of the screen. It must sit in
            // the temp folder and hold the same bytes as the photo.
            string copy = screen.Substring(screen.LastIndexOf('(') + 1).TrimEnd(')');
            Assert.Equal(Path.Combine(DeviceFiles, "temp"), Path.GetDirectoryName(copy));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(copy));

            screen = Console.Execute("menu action_open");
            Assert.Contains("android.intent.action.VIEW type=image/* data=content://", screen);
            Assert.EndsWith("/files/LocalData/album/p.png)", screen);

            // The viewer closes while the rotated photo decodes: the UI thread waits for the rotated file,
            // so that the viewer finishes right after the decode starts.
            Console.Execute("menu action_rotateright", 0);
            Device.Run(() =>
            {
                // Shape throws while the rotated file is only partly written, so a failed read
                // counts as not done yet.
                Assert.True(SpinWait.SpinUntil(() => { try { return Shape(photo) == "1200x2400 red"; } catch (Exception) { return false; } }, 10000));
                Thread.Sleep(300);
                Device.Post(() => Device.TopActivity.Finish());
            });
            // Closing in the middle of the decode must still bring back Home with no dialog left
            // open.
            Assert.True(Device.WaitFor(() => Device.TopActivity is Home && Device.Dialogs.Count == 0));
        }

        [Fact]
        public void GalleryLoadedWhileTheUserWasAwayShowsAllPhotosOnReturn()
        {
            DownloadedPhotoPost("a.jpg", 1);
            DownloadedPhotoPost("b.jpg", 2);
            Start();

            // The photos load slowly: another connection holds the database meanwhile.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(DeviceFiles, "institute.db")))
            {
                // The exclusive transaction blocks the gallery's query while the test opens the
                // gallery, covers it with DocViewer and backs out again. The rollback lets the
                // load finish after the return.
                db.Execute("begin exclusive");
                Console.Execute("tap list_img_image 1", 0);
                Console.Execute("start DocViewer url=file:///dev/null", 0);
                Assert.StartsWith("== GalleryViewer ==", Console.Execute("back", 0));
                db.Execute("rollback");
            }

            Assert.Contains("TextView customTitle \"2 of 2\"", Execute("wait 10", "TextView customTitle"));
        }
    }
}
