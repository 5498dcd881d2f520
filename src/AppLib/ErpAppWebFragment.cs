/*
 * Hosts the institute's web app in a Cordova SystemWebView and keeps its local package current.
 * Initialize wires up the web view, PrepareResources checks that the package for PackVersion is on
 * disk, DownloadAndExtractUpdatePackage fetches it, and LoadUrl opens its home page. PackagePath
 * needs RootActivity, so these calls need the fragment attached first. Calls from the page's
 * script reach ErpAppInterface, which forwards each one to a virtual hook that a subclass
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.Views;
using Android.Webkit;
using Java.Interop;
using Org.Apache.Cordova.Engine;

namespace AppLib
{
    // Runs the institute's web app, a package of local pages kept in LocalData/package/{version}, in a Cordova
    // web view. The web app calls back through the "ErpApp" JavaScript interface.
    public class ErpAppWebFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Null until Initialize runs, and LoadUrl uses it without a check, so Initialize must come
        /// first.
        /// </summary>
        SystemWebView webView;

        public string HomePageName { get; set; }
        public int AppInternalVersion { get; set; }
        public string StorageUrl { get; set; }
        public string VolatileStorageId { get; set; }
        public string TempStoragePath { get; set; }
        public int PackVersion { get; set; }
        public string ApiUrl { get; set; }
        public string InstTitle { get; set; }
        public string InstCode { get; set; }
        public string TrackingPageId { get; set; }
        public bool ResourcePrepared { get; private set; }
        public View FragmentView { get; set; }
        /// <summary>
        /// Set in OnAttach. PackagePath and the script calls that are moved to the UI thread depend
        /// on it.
        /// </summary>
        public Android.App.Activity RootActivity { get; private set; }

        string PackagePath
        {
            // Each package version has its own folder. For example, PackVersion 12 gives
            // {FilesDir}/LocalData/package/12, so raising PackVersion points at a fresh folder and
            // the old one stays on disk.
            get { return Path.Combine(RootActivity.FilesDir.AbsolutePath, "LocalData", "package", PackVersion.ToString()); }
        }

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            RootActivity = activity;
        }

        /// <summary>
        /// The hooks below do nothing unless a subclass overrides them, and the script's calls
        /// still succeed.
        /// </summary>
        public virtual void OnSetAppCloseMode(int mode)
        {
        }

        public virtual bool OnWakeLockAcquired()
        {
            return false;
        }

        public virtual void OnWakeLockReleased()
        {
        }

        public virtual void OnSecurityAcquired()
        {
        }

        public virtual void OnSecurityReleased()
        {
        }

        public virtual void InitNotificationPermission(bool forcePrompt = false)
        {
        }

        public virtual void InitExit()
        {
        }

        public virtual void OpenLocalPhotoInViewer(string container, string resFileName, string extension, string shareTitle, string title1, string title2, string title3, string title4, string title5)
        {
        }

        public void Initialize(View root, int webViewId, Action onContentLoaded)
        {
            // The web view comes from the caller's layout, so root must already be inflated with a
            // SystemWebView under webViewId.
            webView = root.FindViewById<SystemWebView>(webViewId);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.AllowFileAccess = true;
            // onContentLoaded runs after every page that finishes loading, not only the first.
            webView.SetWebViewClient(new PackageWebViewClient(onContentLoaded));
            webView.AddJavascriptInterface(new ErpAppInterface(this), "ErpApp");
        }

        // The package of PackVersion is in place with its theme.
        public void PrepareResources()
        {
            ResourcePrepared = File.Exists(Path.Combine(PackagePath, HomePageName)) && File.Exists(Path.Combine(PackagePath, "theme.css"));
        }

        // Downloads and unpacks the package, then its theme css, reporting the package's download in percent.
        // Returns an error message, or null when done.
        public string DownloadAndExtractUpdatePackage(string packageUrl, string themeCssUrl, Action<string, int> onProgress)
        {
            try
            {
                // Each request blocks the calling thread until it completes, so call this off the
                // UI thread. The HttpClient is the one the sync service shares.
                HttpClient client = InstMsgSyncService.Http;
                using (MemoryStream package = new MemoryStream())
                {
                    // ResponseHeadersRead returns once the headers are in, so the body can go
                    // through CopyAsync and report progress.
                    using (HttpResponseMessage response = client.GetAsync(packageUrl, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
                    using (Stream input = response.EnsureSuccessStatusCode().Content.ReadAsStream())
                    {
                        // With no Content-Length, length is 0 and only 0% is reported. The whole
                        // package is buffered in memory before it is unpacked.
                        FileSyncService.CopyAsync(input, package, response.Content.Headers.ContentLength ?? 0, percent => onProgress(packageUrl, percent), CancellationToken.None).GetAwaiter().GetResult();
                    }

                    // With overwrite set, files left by an earlier extraction into the same
                    // version folder are replaced.
                    using (ZipArchive zip = new ZipArchive(package))
                        zip.ExtractToDirectory(PackagePath, true);

                    // Fetched only after the package is unpacked. If this fails the package files
                    // stay, and PrepareResources still reports false without a theme.css.
                    File.WriteAllBytes(Path.Combine(PackagePath, "theme.css"), client.GetByteArrayAsync(themeCssUrl).GetAwaiter().GetResult());
                }
                return null;
            }
            catch (Exception e)
            {
                // Any failure, whether HTTP status, network or zip, ends here, and the caller gets
                // the message instead of an exception.
                return "Update failed. " + e.Message;
            }
        }

        // Opens the package's home page with the app's settings as query parameters.
        public void LoadUrl()
        {
            var settings = new Dictionary<string, string>
            {
                ["apiUrl"] = ApiUrl,
                ["instCode"] = InstCode,
                ["instTitle"] = InstTitle,
                ["trackingPageId"] = TrackingPageId,
                ["storageUrl"] = StorageUrl,
                ["volatileStorageId"] = VolatileStorageId,
                ["appVersion"] = AppInternalVersion.ToString(),
                ["packVersion"] = PackVersion.ToString(),
            };
            // Each value is escaped and a null one is sent empty. For example, InstTitle "A & B"
            // becomes instTitle=A%20%26%20B.
            string query = string.Join("&", settings.Select(s => s.Key + "=" + Uri.EscapeDataString(s.Value ?? "")));
            webView.LoadUrl(new Uri(Path.Combine(PackagePath, HomePageName)).AbsoluteUri + "?" + query);
        }

        // The web view is known once Initialize has run.
        public void SetBrowserVisibility(ViewStates state)
        {
            if (webView != null)
                webView.Visibility = state;
        }

        class PackageWebViewClient : WebViewClient
        {
            readonly Action onContentLoaded;

            public PackageWebViewClient(Action onContentLoaded)
            {
                this.onContentLoaded = onContentLoaded;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                onContentLoaded?.Invoke();
            }
        }

        // Called by the web app's script, on the JavaScript bridge's thread.
        class ErpAppInterface : Java.Lang.Object
        {
            readonly ErpAppWebFragment fragment;

            public ErpAppInterface(ErpAppWebFragment fragment)
            {
                this.fragment = fragment;
            }

            [JavascriptInterface]
            [Export("setAppCloseMode")]
            public void SetAppCloseMode(int mode)
            {
                // Methods without RunOnUiThread run on the JavaScript bridge's thread, so an
                // override of their hooks must switch threads itself before touching views.
                fragment.OnSetAppCloseMode(mode);
            }

            [JavascriptInterface]
            [Export("acquireWakeLock")]
            public bool AcquireWakeLock()
            {
                return fragment.OnWakeLockAcquired();
            }

            [JavascriptInterface]
            [Export("releaseWakeLock")]
            public void ReleaseWakeLock()
            {
                fragment.OnWakeLockReleased();
            }

            [JavascriptInterface]
            [Export("acquireSecurity")]
            public void AcquireSecurity()
            {
                fragment.OnSecurityAcquired();
            }

            [JavascriptInterface]
            [Export("releaseSecurity")]
            public void ReleaseSecurity()
            {
                fragment.OnSecurityReleased();
            }

            [JavascriptInterface]
            [Export("initNotificationPermission")]
            public void InitNotificationPermission(bool forcePrompt)
            {
                // Posted to the UI thread, so the script's call returns before the hook runs.
                fragment.RootActivity.RunOnUiThread(() => fragment.InitNotificationPermission(forcePrompt));
            }

            [JavascriptInterface]
            [Export("exit")]
            public void Exit()
            {
                fragment.RootActivity.RunOnUiThread(() => fragment.InitExit());
            }

            [JavascriptInterface]
            [Export("openLocalPhotoInViewer")]
            public void OpenLocalPhotoInViewer(string container, string resFileName, string extension, string shareTitle, string title1, string title2, string title3, string title4, string title5)
            {
                fragment.OpenLocalPhotoInViewer(container, resFileName, extension, shareTitle, title1, title2, title3, title4, title5);
            }
        }
    }
}
