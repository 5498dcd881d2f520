// Stands in for the Android platform (Android.Webkit's WebView, Android.App.DownloadManager), which cannot run here.
// The WebView fetches its URL for real (http or file) and shows the page's title and links; no script runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using AndroidHost;

namespace Android.Webkit
{
    public class WebView : Android.Views.ViewGroup
    {
        internal static readonly HttpClient Http = new HttpClient();
        internal const string UserAgent = "Mozilla/5.0 (Linux; Android 14; wv)";
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        WebViewClient client;
        WebChromeClient chromeClient;
        IDownloadListener downloadListener;
        Page page;
        int loads;

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            chromeClient = client;
        }

        public void SetDownloadListener(IDownloadListener listener)
        {
            downloadListener = listener;
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            interfaces[interfaceName] = obj;
        }

        /// <summary>
        /// Does nothing in this stub, which keeps no back/forward list; Android's WebView clears
        /// that list.
        /// </summary>
        public void ClearHistory()
        {
        }

        public void LoadUrl(string url)
        {
            int load = ++loads;
            Device.Current.Post(() => chromeClient?.OnProgressChanged(this, 10));
            Fetch(url).ContinueWith(t => Device.Current.Post(() =>
            {
                if (load == loads)
                {
                    Show(url, t.Result);
                }
            }));
        }

        // The user taps a link of the page: the app's client may take it, otherwise the view loads it.
        internal void FollowLink(string link)
        {
            string url = Url == null ? link : new System.Uri(new System.Uri(Url), link).ToString();
            if (client?.ShouldOverrideUrlLoading(this, url) != true)
            {
                LoadUrl(url);
            }
        }

        // The page's script calls a method of a JavaScript interface that the app added.
        internal string CallJavascriptInterface(string name, string method, string[] args)
        {
            if (!interfaces.TryGetValue(name, out var target))
            {
                throw new InvalidOperationException("no JavaScript interface " + name);
            }
            var m = target.GetType().GetMethods().FirstOrDefault(x => x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
                && x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method) ?? throw new InvalidOperationException("no method " + name + "." + method);
            var values = m.GetParameters().Select((p, i) => i < args.Length ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            return m.Invoke(target, values)?.ToString();
        }

        static async Task<Page> Fetch(string url)
        {
            bool isFile = url.StartsWith("file:", StringComparison.Ordinal);
            try
            {
                var uri = new System.Uri(url);
                if (isFile)
                {
                    return new Page { Type = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(url)), Body = await File.ReadAllBytesAsync(uri.LocalPath) };
                }
                if (!Device.Current.Online)
                {
                    return new Page { Error = "net::ERR_INTERNET_DISCONNECTED", Code = ClientError.Connect };
                }
                using (var response = await Http.GetAsync(uri))
                {
                    return new Page
                    {
                        Status = (int)response.StatusCode,
                        Type = response.Content.Headers.ContentType?.MediaType,
                        Disposition = response.Content.Headers.ContentDisposition?.ToString(),
                        Body = await response.Content.ReadAsByteArrayAsync(),
                    };
                }
            }
            catch (Exception e)
            {
                return new Page { Error = (e.InnerException ?? e).Message, Code = isFile ? ClientError.FileNotFound : ClientError.Connect };
            }
        }

        // A page that the view cannot show is a download, when the app listens for downloads.
        void Show(string url, Page loaded)
        {
            bool shown = loaded.Error != null || loaded.Type == null || loaded.Type.StartsWith("text/") || loaded.Type.StartsWith("image/");
            if (!shown && downloadListener != null)
            {
                downloadListener.OnDownloadStart(url, UserAgent, loaded.Disposition, loaded.Type, loaded.Body.Length);
                chromeClient?.OnProgressChanged(this, 100);
                return;
            }
            Url = url;
            page = loaded;
            if (loaded.Error != null)
            {
                client?.OnReceivedError(this, loaded.Code, loaded.Error, url);
            }
            chromeClient?.OnProgressChanged(this, 100);
            client?.OnPageFinished(this, url);
        }

        internal override string Describe()
        {
            if (page == null)
            {
                return null;
            }
            if (page.Error != null || page.Status >= 400 || page.Type != "text/html")
            {
                return Url + " (" + (page.Error ?? (page.Status >= 400 ? "HTTP " + page.Status : page.Type + ", " + page.Body.Length + " bytes")) + ")";
            }
            string html = Encoding.UTF8.GetString(page.Body);
            var links = Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
            return Url + " \"" + Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value + "\"" + (links.Count > 0 ? " links: " + string.Join(" ", links) : "");
        }

        class Page
        {
            public int Status;
            public string Type;
            public string Disposition;
            public byte[] Body;
            public string Error;
            public ClientError Code;
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// Stored but never read in this stub. Android runs page scripts, and so reaches added
        /// JavaScript interfaces, only when this is true.
        /// </summary>
        public bool JavaScriptEnabled { get; set; }

        /// <summary>
        /// Stored but never read here: Fetch reads file: URLs either way, whereas Android's WebView
        /// refuses file: URLs when this is false.
        /// </summary>
        public bool AllowFileAccess { get; set; }
    }

    public enum ClientError
    {
        Connect = -6,
        FileNotFound = -14,
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.App
{
    /// <summary>
    /// Only one value is defined in this stub. Android's DownloadManager.Request also takes
    /// Visible, Hidden and VisibleNotifyOnlyCompletion.
    /// </summary>
    public enum DownloadVisibility
    {
        VisibleNotifyCompleted = 1,
    }

    // Downloads into the device's shared storage ({device}/sdcard); a completed download can show a notification.
    public class DownloadManager : Java.Lang.Object
    {
        static long lastId;

        public long Enqueue(Request request)
        {
            long id = Interlocked.Increment(ref lastId);
            string path = Path.Combine(Device.Current.DataPath, "sdcard", request.DirType, request.SubPath);
            Task.Run(async () =>
            {
                string result;
                try
                {
                    byte[] bytes = await Android.Webkit.WebView.Http.GetByteArrayAsync(request.Uri.ToString());
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, bytes);
                    result = "Download complete";
                }
                catch (HttpRequestException)
                {
                    result = "Download unsuccessful";
                }
                if (request.Visibility == DownloadVisibility.VisibleNotifyCompleted)
                {
                    Device.Current.Post(() => Device.Current.Notifications[-(int)id] = request.Title + ": " + request.SubPath + " (" + result + ")");
                }
            });
            return id;
        }

        public class Request : Java.Lang.Object
        {
            internal readonly Android.Net.Uri Uri;
            internal string Title, DirType, SubPath;
            internal DownloadVisibility Visibility;

            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Request SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                DirType = dirType;
                SubPath = subPath;
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                Visibility = visibility;
                return this;
            }
        }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }
}
