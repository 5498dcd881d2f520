using Android.Webkit;

namespace AppLib
{
    // Shows the document whose URL is the Intent's "url" extra (http or a local file) in the WebView Dv.
    public class DocViewerBase : PxtDroidCore.Activity
    {
        public WebView Dv { get; set; }

        public void InitViewer()
        {
            Dv.SetWebViewClient(new WebViewClient());
            Dv.LoadUrl(Intent.GetStringExtra("url"));
        }
    }
}
