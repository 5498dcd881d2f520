/*
 * Tests that drive the app through text console commands on a simulated device and a local server.
 * Each test first writes the pages, documents or web package into ServerData, then starts the app.
 * It issues commands through Run and asserts on the rendered screen text, saved files,
 * notifications, toasts, wake locks, window flags and app state. Files must be written before
 * Start or before the tap that fetches them, because the app reads them from the server at that
 * moment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Views;
using Xunit;

namespace institute.Tests
{
    // The School (the site in a web view), DocViewer, and the Student Zone (a downloaded web app and its JavaScript interface).
    public class WebTests : AppTest
    {
        // Runs a console command, then waits until the screen shows the text: pages and packages load on other threads.
        string Run(string command, string until = "")
        {
            // Commands and screens are plain text, so every assertion below matches substrings of
            // this dump.
            string screen = Console.Execute(command, 500);
            // Polls up to 50 more times at 200 ms, about ten seconds. It returns the last screen
            // even if the text never appeared, so the caller's assertion reports the failure. With
            // the default empty until, Contains("") is true and the first screen is returned at
            // once.
            for (int i = 0; i < 50 && !screen.Contains(until); i++)
            {
                Thread.Sleep(200);
                screen = Console.Screen();
            }
            return screen;
        }

        void WriteServerFile(string path, string text)
        {
            // Creates missing parent folders so nested paths such as site/docs/... or
            // packages/demo/1/... can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(ServerData, path)));
            File.WriteAllText(Path.Combine(ServerData, path), text);
        }

        void WriteSite()
        {
            WriteServerFile("site/index.html", "<html><head><title>Demo</title></head><body><a href=\"notices.html\">Notices</a></body></html>");
            WriteServerFile("site/notices.html", "<html><head><title>Notices</title></head><body></body></html>");
            // The space in the name is requested as %20 later. "%PDF-1.1" is 8 bytes, which
            // matches the size the DocViewer screen reports.
            WriteServerFile("site/docs/exam plan.pdf", "%PDF-1.1");
            // Has no extension, so the download test expects it saved under the default name
            // document.pdf.
            WriteServerFile("site/docs/notice", "%PDF-1.1");
        }

        void WritePackage(bool withTheme = true)
        {
            // This folder is fetched as /packages/demo/1.zip, and its files appear under
            // LocalData/package/1 on the device.
            WriteServerFile("packages/demo/1/index.html", "<html><head><title>Student Zone</title></head></html>");
            // Without theme.css a request for it returns 404, which the failed-download test
            // relies on.
            if (withTheme)
            {
                WriteServerFile("packages/demo/1/theme.css", "body { color: #222; }");
            }
        }

        string StartStudentZone()
        {
            WritePackage();
            Start();
            return Run("tap btnStudentZone", "SystemWebView");
        }

        [Fact]
        public void TheSchoolLoadsTheSiteAndRetriesAFailedLoad()
        {
            WriteSite();
            Start();
            // Going offline before the tap makes the first load fail with the retry status instead
            // of a WebView.
            Device.Online = false;

            string screen = Run("tap btnTheSchool", "No internet");
            Assert.Contains("TextView tvStatus \"No internet. Check connection and retry.\"", screen);
            Assert.DoesNotContain("WebView browser", screen);

            Device.Online = true;
            screen = Run("tap btnRetry", "WebView browser");
            // After a successful retry the status text and the progress indicator are removed from
            // the screen.
            Assert.Contains("WebView browser " + Server.Url + "/site/ \"Demo\" links: notices.html", screen);
            Assert.DoesNotContain("tvStatus", screen);
            Assert.DoesNotContain("pbIndicator", screen);
        }

        [Fact]
        public void TheSchoolFollowsSiteLinksAndSendsOtherLinksToAnotherApp()
        {
            WriteSite();
            Start();
            Run("tap btnTheSchool", "WebView browser");

            // The typed relative link resolves against /site/ and stays inside the browser.
            Assert.Contains("WebView browser " + Server.Url + "/site/notices.html \"Notices\"", Run("type browser notices.html", "Notices"));

            // No wait text is given, because an outside link only sends a VIEW intent and the
            // browser keeps showing notices.html.
            string screen = Run("type browser https://www.example.org/");
            Assert.Contains("[intent to another app] android.intent.action.VIEW data=https://www.example.org/", screen);
            Assert.Contains("/site/notices.html \"Notices\"", screen);
        }

        [Fact]
        public void TheSchoolSavesDownloadsUnderTheirOwnOrTheDefaultNameAndOpensThemInDocViewer()
        {
            WriteSite();
            Start();
            Run("tap btnTheSchool", "WebView browser");

            // Waits for "bytes)", the end of the DocViewer line. The %20 comes back as a space in
            // the shown path.
            string screen = Run("type browser docs/exam%20plan.pdf", "bytes)");
            Assert.Contains("== DocViewer ==", screen);
            Assert.Contains("WebView webView " + Server.Url + "/site/docs/exam plan.pdf (application/pdf, 8 bytes)", screen);
            // back returns to the browser so the second download starts from the site.
            Run("back");
            Run("type browser docs/notice");

            string downloads = Path.Combine(Root, "device", "sdcard", "Download");
            // Downloads finish on other threads, so the check is polled through WaitFor.
            Assert.True(Device.WaitFor(() => File.Exists(Path.Combine(downloads, "exam plan.pdf")) && File.Exists(Path.Combine(downloads, "document.pdf"))));
            // One "School document: " notification is expected for each of the two downloads.
            Assert.True(Device.WaitFor(() => Device.Notifications.Values.Count(n => n.StartsWith("School document: ")) == 2));
        }

        [Fact]
        public void HomeWithATargetLinkLoadsItInTheSchool()
        {
            WriteSite();
            Start();

            string screen = Run("start Home targetLink=" + Server.Url + "/site/notices.html", "Notices");

            Assert.Contains("WebView browser " + Server.Url + "/site/notices.html \"Notices\"", screen);

            // A secure link is loaded too; the server stand-in speaks no TLS, so it fails.
            string secure = Server.Url.Replace("http:", "https:") + "/site/notices.html";
            // The load is expected to fail and show "No internet", yet the next check shows the
            // secure link still reached the browser.
            Run("start Home targetLink=" + secure, "No internet");
            // The view is read inside Device.Run because WebView state belongs to the UI thread.
            Assert.Equal(secure, Device.Run(() => Device.TopActivity.FindViewById<Android.Webkit.WebView>(Resource.Id.browser).Url));
        }

        [Fact]
        public void DocViewerShowsTheDocumentOfItsIntent()
        {
            WriteServerFile("site/rules.txt", "Be kind.");
            Start();

            // Opens DocViewer directly with a url extra. "Be kind." is 8 bytes and is served as
            // text/plain.
            string screen = Run("start DocViewer url=" + Server.Url + "/site/rules.txt", "bytes)");

            Assert.Contains("WebView webView " + Server.Url + "/site/rules.txt (text/plain, 8 bytes)", screen);
            Assert.Contains("Document is loading...", Device.Toasts);
        }

        [Fact]
        public void StudentZoneDownloadsThePackageOnceAndOpensItWithTheSettings()
        {
            string package = Path.Combine(DeviceFiles, "LocalData", "package", "1");

            string screen = StartStudentZone();
            // The local index page receives its settings as query parameters such as apiUrl,
            // instCode and instTitle.
            Assert.Contains("SystemWebView webView file://" + package + "/index.html?apiUrl=", screen);
            Assert.Contains("&instCode=demo&instTitle=Demo%20Institute&", screen);
            Assert.Contains("\"Student Zone\"", screen);
            Assert.True(File.Exists(Path.Combine(package, "theme.css")));

            // The version on the device is used as it is.
            WriteServerFile("packages/demo/1/index.html", "<html><head><title>Changed</title></head></html>");
            Run("tap btnMessages");
            Assert.Contains("\"Student Zone\"", Run("tap btnStudentZone", "SystemWebView"));
        }

        [Fact]
        public void StudentZoneReportsTheDownloadInPercent()
        {
            WritePackage();
            // 400000 random bytes barely compress, which keeps the archive large enough for
            // several progress reports.
            File.WriteAllBytes(Path.Combine(ServerData, "packages/demo/1/data.bin"), System.Security.Cryptography.RandomNumberGenerator.GetBytes(400000));
            Start();
            // PackVersion 1 matches the package folder. OnAttach on the UI thread gives the
            // fragment its context before the download.
            var fragment = new AppLib.ErpAppWebFragment { PackVersion = 1, HomePageName = "index.html" };
            Device.Run(() => fragment.OnAttach((Context)Device.TopActivity));
            var progress = new List<int>();

            // Called synchronously from the test thread. A null result means success, and any
            // other value is the error text.
            string error = fragment.DownloadAndExtractUpdatePackage(Server.Url + "/packages/demo/1.zip", Server.Url + "/packages/demo/1/theme.css", (id, percent) => progress.Add(percent));

            Assert.Null(error);
            Assert.True(progress.Count > 1);
            // Sorting and removing duplicates leaves the list unchanged, so percentages strictly
            // increase with no repeats.
            Assert.Equal(progress.OrderBy(p => p).Distinct(), progress);
            Assert.Equal(100, progress.Last());
            Assert.True(File.Exists(Path.Combine(DeviceFiles, "LocalData", "package", "1", "data.bin")));
        }

        [Fact]
        public void StudentZoneShowsAFailedDownloadAndNoInternetWithRetry()
        {
            WritePackage(withTheme: false);
            Start();

            string screen = Run("tap btnStudentZone", "Update failed");
            Assert.Contains("TextView tvStatus \"Update failed. Response status code does not indicate success: 404 (Not Found).\"", screen);
            Assert.Contains("Button btnRetry", screen);

            // With the server gone the connection itself fails, which shows "No internet" rather
            // than "Update failed".
            Server.Dispose();
            screen = Run("tap btnRetry", "No internet");
            Assert.Contains("TextView tvStatus \"No internet. Check connection and retry.\"", screen);
            Assert.Contains("Button btnRetry", screen);
        }

        [Fact]
        public void WebAppSetsCloseModeWakeLockAndScreenSecurity()
        {
            StartStudentZone();

            // Mode 1 sets AppState.FinishOnPause and mode 0 clears it.
            Run("js ErpApp.setAppCloseMode 1");
            Assert.True(AppState.FinishOnPause);
            Run("js ErpApp.setAppCloseMode 0");
            Assert.False(AppState.FinishOnPause);

            // The JavaScript call returns True and holds one wake lock tagged "institute" until it
            // is released.
            Assert.StartsWith("js: True", Run("js ErpApp.acquireWakeLock"));
            Assert.Equal(new[] { "institute" }, Device.WakeLocks);
            Run("js ErpApp.releaseWakeLock");
            Assert.Empty(Device.WakeLocks);

            Run("js ErpApp.acquireSecurity");
            // Equality means Secure is the only window flag set, and releasing clears the flags to
            // zero.
            Assert.Equal(WindowManagerFlags.Secure, Device.TopActivity.Window.Flags);
            Run("js ErpApp.releaseSecurity");
            Assert.Equal(0, (int)Device.TopActivity.Window.Flags);
        }

        [Fact]
        public void WebAppAsksForNotificationsAndOpensOnlyExistingLocalPhotos()
        {
            StartStudentZone();

            Assert.Contains("[dialog] Allow institute to use POST_NOTIFICATIONS?", Run("js ErpApp.initNotificationPermission true"));
            // Dismisses the permission dialog so the later calls run on Home.
            Run("button Don't allow");

            // The file does not exist, so no viewer opens and Home stays on top.
            Run("js ErpApp.openLocalPhotoInViewer photos missing.jpg jpg");
            Assert.IsType<Home>(Device.TopActivity);

            // The photo is looked up by folder, name and extension under LocalData.
            WriteJpeg(Path.Combine(DeviceFiles, "LocalData", "photos", "a.jpg"), 4, 4);
            Run("js ErpApp.openLocalPhotoInViewer photos a.jpg jpg Share Title");
            Assert.IsType<PhotoViewer>(Device.TopActivity);
        }

        [Fact]
        public void WebAppExitAsksWhenSignedInElseCloses()
        {
            StartStudentZone();
            var preferences = Device.App.GetSharedPreferences("general", FileCreationMode.Private);
            // A non-empty MobileNo in the "general" preferences counts as signed in.
            preferences.Edit().PutString("MobileNo", "9000000000").Commit();

            // When signed in, exit only asks for confirmation, and Home stays on top until a
            // button is chosen.
            Assert.Contains("[dialog] Are you sure to exit session ?  buttons: Exit | Cancel", Run("js ErpApp.exit"));
            Assert.IsType<Home>(Device.TopActivity);
            Run("button Cancel");

            preferences.Edit().PutString("MobileNo", "").Commit();
            // With an empty MobileNo, exit closes the activity without asking.
            Assert.StartsWith("== (no activity) ==", Run("js ErpApp.exit"));
        }
    }
}
