using Android.Webkit;

namespace AppLib
{
    public class DocViewerBase : PxtDroidCore.Activity
    {
        public WebView Dv { get; set; }

        public void InitViewer()
        {
        }
    }
}
