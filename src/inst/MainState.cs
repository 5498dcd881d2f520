/*
 * The constructor prepares storage before reading settings, so a missing or malformed
 * settings.json throws only after the folders and database exist. URL settings are paths appended
 * to one server address, which the INSTITUTE_SERVER_URL environment variable overrides. The wake
 * lock and the secure window flag are paired acquire and release calls: at most one lock is held
 * however often it is acquired, while the flag is set on whichever activity is passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.OS;
using Android.Views;
using AppLib;

namespace institute
{
    // App-wide state: the folders and database under the app's data folder, and the institute's settings from Assets/settings.json.
    public class MainState : ApplicationState
    {
        /// <summary>
        /// Null when no lock is held; acquire and release keep it that way.
        /// </summary>
        PowerManager.WakeLock wakeLock;

        public bool FinishOnPause { get; set; }

        public string AppUrl { get; set; }
        public string AppWwwUrl { get; set; }
        public string AppSecUrl { get; set; }
        public string LocalUrl { get; set; }
        public string AppDefDownloadFileName { get; set; }
        public string AppFileDownloadTitle { get; set; }
        public List<string> WhiteListedUrls { get; set; }

        public int AppInternalVersion { get; set; }
        public string StorageUrl { get; set; }
        public string VolatileStorageId { get; set; }
        public string TrackingPageId { get; set; }

        public MainState(Context context)
        {
            // FilesDir is the app's private internal storage, the same folder
            // FileUtils.GetAppDataDirectoryPath returns.
            string dataPath = context.FilesDir.AbsolutePath;
            MessageFilesPath = Path.Combine(dataPath, "messages");
            ThumbnailImagesPath = Path.Combine(dataPath, "thumbnails");
            TempStoragePath = Path.Combine(dataPath, "temp");
            // CreateDirectory does nothing when a folder already exists, so later starts keep
            // existing contents.
            Directory.CreateDirectory(MessageFilesPath);
            Directory.CreateDirectory(ThumbnailImagesPath);
            Directory.CreateDirectory(TempStoragePath);
            Directory.CreateDirectory(Path.Combine(dataPath, "LocalData"));
            Dal = new InstituteDal(Path.Combine(dataPath, "institute.db"));

            // JsonDocument holds pooled memory, hence the using; every value is read before it is
            // disposed.
            using (var stream = context.Assets.Open("settings.json"))
            using (var settings = JsonDocument.Parse(stream))
            {
                var s = settings.RootElement;
                // The server's address can be pointed elsewhere, for example at a server stand-in on a free port.
                string serverUrl = System.Environment.GetEnvironmentVariable("INSTITUTE_SERVER_URL") ?? s.GetProperty("ServerUrl").GetString();
                // Only trailing slashes of the server address are trimmed, so each setting should
                // begin with one: a server value ending in '/' and a path '/app/' join as the
                // server plus '/app/' with a single slash.
                Func<string, string> url = name => serverUrl.TrimEnd('/') + s.GetProperty(name).GetString();

                // GetProperty throws when a key is absent, so each key read here must be present
                // in settings.json.
                InstCode = s.GetProperty("InstCode").GetString();
                InstTitle = s.GetProperty("InstTitle").GetString();
                AppInternalVersion = s.GetProperty("AppInternalVersion").GetInt32();
                AppUrl = url("AppUrl");
                AppWwwUrl = url("AppWwwUrl");
                AppSecUrl = url("AppSecUrl");
                // LocalUrl and the ids below are taken as they are, without the server address.
                LocalUrl = s.GetProperty("LocalUrl").GetString();
                AppDefDownloadFileName = s.GetProperty("AppDefDownloadFileName").GetString();
                AppFileDownloadTitle = s.GetProperty("AppFileDownloadTitle").GetString();
                // Each whitelist entry is a path joined to the same server address, so the list
                // follows the override too.
                WhiteListedUrls = s.GetProperty("WhiteListedUrls").EnumerateArray().Select(u => serverUrl.TrimEnd('/') + u.GetString()).ToList();
                ApiUrl = url("ApiUrl");
                StorageUrl = url("StorageUrl");
                VolatileStorageId = s.GetProperty("VolatileStorageId").GetString();
                TrackingPageId = s.GetProperty("TrackingPageId").GetString();
            }
        }

        public bool AcquireWakeLock(Android.App.Activity activity)
        {
            if (wakeLock == null)
            {
                // The activity only serves to reach the PowerManager; while a lock exists, later
                // calls reuse it and still return true.
                wakeLock = PowerManager.FromContext(activity).NewWakeLock(WakeLockFlags.ScreenDim, "institute");
                wakeLock.Acquire();
            }
            return true;
        }

        public void ReleaseWakeLock()
        {
            if (wakeLock != null)
            {
                // One Release matches the single Acquire; the null check turns extra releases into
                // no-ops.
                wakeLock.Release();
                wakeLock.Dispose();
                wakeLock = null;
            }
        }

        public void AcquireActivitySecurity(Android.App.Activity activity)
        {
            // The secure flag blocks screenshots and keeps the window's content out of the
            // recent-apps preview.
            activity.Window.AddFlags(WindowManagerFlags.Secure);
        }

        public void ReleaseActivitySecurity(Android.App.Activity activity)
        {
            // Clears the flag on this activity only; other activities that set it keep it.
            activity.Window.ClearFlags(WindowManagerFlags.Secure);
        }
    }
}
