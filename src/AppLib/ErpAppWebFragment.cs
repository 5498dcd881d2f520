using System;
using Android.Views;

namespace AppLib
{
    public class ErpAppWebFragment : AndroidX.Fragment.App.Fragment
    {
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
        public Android.App.Activity RootActivity { get; private set; }

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            RootActivity = activity;
        }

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
        }

        public void PrepareResources()
        {
        }

        public string DAEUP(string packageUrl, string themeCssUrl, Action<string, int> onProgress)
        {
            return null;
        }

        public void LoadUrl()
        {
        }

        public void SetBrowserVisibility(ViewStates state)
        {
        }
    }
}
