using System;
using System.Collections.Generic;
using Android.Views;

namespace AppLib
{
    public class AppWebFragment : AndroidX.Fragment.App.Fragment
    {
        public string AppUrl { get; set; }
        public string AppWwwUrl { get; set; }
        public string AppSecUrl { get; set; }
        public string AppDefDownloadFileName { get; set; }
        public string AppFileDownloadTitle { get; set; }
        public List<string> WhiteListedUrls { get; set; }
        public View FragmentView { get; set; }
        public Android.App.Activity RootActivity { get; private set; }

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            RootActivity = activity;
        }

        public void Initialize(View root, int webViewId, Action<int> onProgress, Action<string> onInternetError, Action onContentLoaded, Action<string> onPageFinished)
        {
        }

        public void LoadUrl(string url)
        {
        }

        public void ClearHistory()
        {
        }

        public void SetBrowserVisibility(ViewStates state)
        {
        }
    }
}
