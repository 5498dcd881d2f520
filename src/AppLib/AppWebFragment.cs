/*
 * Wraps a WebView that shows the school's site. Initialize must run once the fragment's view
 * exists and before LoadUrl, ClearHistory or SetBrowserVisibility, because all of them use the
 * browser it finds. SiteWebViewClient asks the fragment's IsSiteUrl whether a link stays in the
 * WebView, and passes page-finished and error events to the caller's callbacks.
 * SiteWebChromeClient passes on load progress. OnDownloadStart runs because the fragment is the
 * download listener, and it uses the RootActivity stored by OnAttach both to queue the download
 * and to open DocViewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;

namespace AppLib
{
    // Shows the school's site in a WebView. Links outside the site go to another app; a download is saved to
    // Downloads and shown in DocViewer.
    public class AppWebFragment : AndroidX.Fragment.App.Fragment, IDownloadListener
    {
        /// <summary>
        /// Null until Initialize runs, and every browser method below dereferences it.
        /// </summary>
        WebView browser;

        public string AppUrl { get; set; }
        public string AppWwwUrl { get; set; }
        public string AppSecUrl { get; set; }
        public string AppDefDownloadFileName { get; set; }
        public string AppFileDownloadTitle { get; set; }
        /// <summary>
        /// Extra prefixes, besides the three site URLs, that keep a link inside the WebView; null
        /// counts as none.
        /// </summary>
        public List<string> WhiteListedUrls { get; set; }
        public View FragmentView { get; set; }
        public Android.App.Activity RootActivity { get; private set; }

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // OnDownloadStart needs this activity for the DownloadManager service and for the
            // DocViewer intent.
            RootActivity = activity;
        }

        public void Initialize(View root, int webViewId, Action<int> onProgress, Action<string> onInternetError, Action onContentLoaded, Action<string> onPageFinished)
        {
            browser = root.FindViewById<WebView>(webViewId);
            browser.Settings.JavaScriptEnabled = true;
            browser.SetWebViewClient(new SiteWebViewClient(this, onInternetError, onContentLoaded, onPageFinished));
            browser.SetWebChromeClient(new SiteWebChromeClient(onProgress));
            // Routes every download the page starts to OnDownloadStart below.
            browser.SetDownloadListener(this);
        }

        public void LoadUrl(string url)
        {
            browser.LoadUrl(url);
        }

        public void ClearHistory()
        {
            browser.ClearHistory();
        }

        public void SetBrowserVisibility(ViewStates state)
        {
            browser.Visibility = state;
        }

        bool IsSiteUrl(string url)
        {
            return new[] { AppUrl, AppWwwUrl, AppSecUrl }.Concat(WhiteListedUrls ?? new List<string>())
                .Any(siteUrl => !string.IsNullOrEmpty(siteUrl) && url.StartsWith(siteUrl, StringComparison.Ordinal));
        }

        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            // Takes the last segment of the unescaped path: ".../files/Time%20Table.pdf" gives
            // "Time Table.pdf". A name with no extension, or an empty name from a path ending in a
            // slash, falls back to AppDefDownloadFileName.
            string fileName = Path.GetFileName(Uri.UnescapeDataString(new Uri(url).AbsolutePath));
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName = AppDefDownloadFileName;

            // The system DownloadManager fetches the file into the public Downloads folder and
            // notifies when it finishes; this method does not wait for it.
            DownloadManager.Request request = new DownloadManager.Request(Android.Net.Uri.Parse(url));
            request.SetTitle(AppFileDownloadTitle);
            request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);
            request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
            ((DownloadManager)RootActivity.GetSystemService(Context.DownloadService)).Enqueue(request);

            // DocViewer is given the remote URL, not the path of the file being saved.
            Intent intent = new Intent(RootActivity, typeof(institute.DocViewer));
            intent.PutExtra("url", url);
            StartActivity(intent);
        }

        class SiteWebViewClient : WebViewClient
        {
            readonly AppWebFragment fragment;
            readonly Action<string> onInternetError;
            readonly Action onContentLoaded;
            readonly Action<string> onPageFinished;

            public SiteWebViewClient(AppWebFragment fragment, Action<string> onInternetError, Action onContentLoaded, Action<string> onPageFinished)
            {
                this.fragment = fragment;
                this.onInternetError = onInternetError;
                this.onContentLoaded = onContentLoaded;
                this.onPageFinished = onPageFinished;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                // Returning false lets the WebView load site pages itself. Any other URL goes to
                // whichever app handles ActionView, and the WebView stays on the current page.
                if (fragment.IsSiteUrl(url))
                    return false;

                fragment.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
                return true;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                // For each finished page, onContentLoaded runs first and then onPageFinished with
                // the page's URL.
                onContentLoaded?.Invoke();
                onPageFinished?.Invoke(url);
            }

            public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
            {
                // Only the failing URL reaches the caller; the error code and description are not
                // passed on.
                onInternetError?.Invoke(failingUrl);
            }
        }

        class SiteWebChromeClient : WebChromeClient
        {
            readonly Action<int> onProgress;

            public SiteWebChromeClient(Action<int> onProgress)
            {
                this.onProgress = onProgress;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                // newProgress is the WebView's load percentage, from 0 to 100.
                onProgress?.Invoke(newProgress);
            }
        }
    }
}
