/*
 * Hosts a Cordova web app inside a fragment of the Home activity. On view creation it empties a
 * temp folder in the background and starts initWebApp. initWebApp asks the server for the package
 * version, downloads and extracts the package if local resources are not ready, and then loads the
 * home page. A status, progress and retry panel stays visible until OnContentLoaded switches to
 * the web view. The overrides pass web app requests on to MainApp's AppState and to Home: wake
 * lock, activity security, close mode, notification permission, exit confirmation and opening
 * local photos. OnAttach must run before OnCreateView, because it stores the Home reference and
 * copies settings.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.App;

using AndroidX.AppCompat.App;
using Org.Apache.Cordova.Engine;

using PxtDroidCore;
using AppLib;

namespace institute
{
	public class StudentZoneFragment : ErpAppWebFragment
    {
        Home Home;

        private ProgressBar pbProcess;
        private ImageView ivError;
        private TextView tvStatus;
        private Button btnRetry;
        private LinearLayout llInfo;
        private SystemWebView webView;

        private string tempFolderPath;

        public StudentZoneFragment() : base()
        {
            // The page the base class loads as the web app's entry point.
            HomePageName = "index.html";
        }

        [Obsolete]
        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // The cast throws if the fragment is attached to any activity other than Home.
            Home = (Home)activity;
   
			// Settings are copied from the shared app state into base-class properties before the
			// view is built.
			AppInternalVersion = (RootActivity.Application as MainApp).AppState.AppInternalVersion;
			StorageUrl = (RootActivity.Application as MainApp).AppState.StorageUrl;
			VolatileStorageId = (RootActivity.Application as MainApp).AppState.VolatileStorageId;
			TempStoragePath = (RootActivity.Application as MainApp).AppState.TempStoragePath;
		}

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override void OnSetAppCloseMode(int mode)
        {
            // Mode 1 makes the app finish when paused. Every other value turns that off.
            if (mode == 1)
                (RootActivity.Application as MainApp).AppState.FinishOnPause = true;
            else
                (RootActivity.Application as MainApp).AppState.FinishOnPause = false;

        }

        public override bool OnWakeLockAcquired()
        {
            return (RootActivity.Application as MainApp).AppState.AcquireWakeLock(RootActivity);
        }

        public override void OnWakeLockReleased()
        {
            (RootActivity.Application as MainApp).AppState.ReleaseWakeLock();
        }

        public override void OnSecurityAcquired()
        {
            // The work is posted to the UI thread, so when this is called from another thread it
            // returns before security is applied.
            RootActivity.RunOnUiThread(() =>
            {
                (RootActivity.Application as MainApp).AppState.AcquireActivitySecurity(RootActivity);
            });
        }

        public override void OnSecurityReleased()
        {
            RootActivity.RunOnUiThread(() =>
            {
                (RootActivity.Application as MainApp).AppState.ReleaseActivitySecurity(RootActivity);
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            // Home's toolbar is hidden on every resume, because the web app takes the whole
            // screen.
            Home.AppToolbar.Visibility = ViewStates.Gone;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated with no parent, so it is not attached to container here.
            FragmentView = inflater.Inflate(Resource.Layout.student_zone_fragment, null);

            pbProcess = FragmentView.FindViewById<ProgressBar>(Resource.Id.pbProcess);
            pbProcess.Visibility = ViewStates.Gone;

            webView = FragmentView.FindViewById<SystemWebView>(Resource.Id.webView);

            llInfo = FragmentView.FindViewById<LinearLayout>(Resource.Id.llInfo);
            tvStatus = FragmentView.FindViewById<TextView>(Resource.Id.tvStatus);
            tvStatus.Visibility = ViewStates.Gone;

            ivError = FragmentView.FindViewById<ImageView>(Resource.Id.ivError);
            btnRetry = FragmentView.FindViewById<Button>(Resource.Id.btnRetry);
            // Retry reruns the whole sequence, including the version request to the server.
            btnRetry.Click += (e, s) => { initWebApp(); };

            // setup temporary folder for webview to store temp content
            tempFolderPath = Path.Combine(FileUtils.GetAppDataDirectoryPath(), "temp");
            if (!Directory.Exists(tempFolderPath))
                Directory.CreateDirectory(tempFolderPath);

			// Clear temporary folder
			_ = Task.Run(() =>
			{
				try
				{
					// Files are deleted first, then subdirectories recursively. The task is not
					// awaited and runs alongside initWebApp. Any exception ends the clearing
					// silently at the point where it occurred.
					DirectoryInfo di = new DirectoryInfo(tempFolderPath);
				
					foreach (FileInfo file in di.GetFiles())
						file.Delete();
					
					foreach (DirectoryInfo subDirectory in di.GetDirectories())
						subDirectory.Delete(true);
				}
				catch (Exception) { }
			});

				initWebApp();

            return FragmentView;
        }

        /// <summary>
        /// Passed to Initialize as the content-loaded callback. It can run off the UI thread, hence
        /// RunOnUiThread.
        /// </summary>
        public void OnContentLoaded()
        {
            RootActivity.RunOnUiThread(() =>
            {
                SetBrowserVisibility(ViewStates.Visible);

                llInfo.Visibility = ViewStates.Gone;
                webView.Visibility = ViewStates.Visible;
            });
        }

        public void OnFileTransferProgress(string transferId, int percentageCompleted)
        {
            RootActivity.RunOnUiThread(() =>
            {
                // Zero shows no figure. For example, 45 gives "Updating your account...45% "
                // followed by the second line.
                string info = percentageCompleted == 0 ? "" : percentageCompleted.ToString() + "%";
                tvStatus.Text = String.Format("Updating your account...{0} \nThis may take a while depending on your Internet speed.", info);
            });
        }

        /// <summary>
        /// Resets the panel to a loading state, then requests the package version. It either stops
        /// with a retry prompt, or loads the page directly when resources are already prepared.
        /// Otherwise it downloads and extracts the package and checks the resources again before
        /// loading.
        /// </summary>
        private async void initWebApp()
        {
            ivError.Visibility = ViewStates.Gone;
            pbProcess.Visibility = ViewStates.Visible;

            tvStatus.Text = "";
            tvStatus.Visibility = ViewStates.Visible;
            SetBrowserVisibility(ViewStates.Invisible);
            btnRetry.Visibility = ViewStates.Gone;
            llInfo.Visibility = ViewStates.Visible;
            webView.Visibility = ViewStates.Gone;

            GetPackageVersion api =
              new GetPackageVersion((RootActivity.Application as MainApp).AppState.ApiUrl,
              (RootActivity.Application as MainApp).AppState.AppInternalVersion,
              (RootActivity.Application as MainApp).AppState.InstCode
              );
            await api.ExecuteAsync();

            // Any status other than 200 is reported to the user as no internet.
            if (api.ResultCode != 200)
            {
                tvStatus.Text = String.Format("No internet. Check connection and retry.");
                pbProcess.Visibility = ViewStates.Invisible;
                btnRetry.Visibility = ViewStates.Visible;

                ivError.Visibility = ViewStates.Visible;

                return;
            }

            PackVersion = api.Out.version;
            ApiUrl = (RootActivity.Application as MainApp).AppState.ApiUrl;
            InstTitle = (RootActivity.Application as MainApp).AppState.InstTitle;
            InstCode = (RootActivity.Application as MainApp).AppState.InstCode;
            TrackingPageId = (RootActivity.Application as MainApp).AppState.TrackingPageId;

            // The web view must be initialized before PrepareResources, whose result is read back
            // from ResourcePrepared.
            Initialize(FragmentView, Resource.Id.webView, OnContentLoaded);
            PrepareResources();

            if (!ResourcePrepared)
            {
                tvStatus.Text = "Updating your account... \nThis may take a while depending on your Internet speed.";

                // The download and extraction run on the thread pool. Progress reaches the UI
                // through OnFileTransferProgress, and a null or empty message means success.
                var errMsg = await Task.Run(() => DownloadAndExtractUpdatePackage(api.Out.url, api.Out.themecssurl, OnFileTransferProgress));

                if (string.IsNullOrEmpty(errMsg))
                {
                    // The resources are checked again after extraction. If they are still not
                    // ready, the generic failure message and retry button are shown.
                    PrepareResources();

                    if (ResourcePrepared)
                    {
                        tvStatus.Text = "Initializing...";
                        btnRetry.Visibility = ViewStates.Gone;
                        LoadUrl();
                    }
                    else
                    {
                        tvStatus.Text = String.Format("Failed to load resources.");
                        pbProcess.Visibility = ViewStates.Invisible;
                        btnRetry.Visibility = ViewStates.Visible;
                        ivError.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    // The message returned by the download step is shown in place of a generic
                    // one.
                    tvStatus.Text = String.Format(errMsg);
                    pbProcess.Visibility = ViewStates.Invisible;
                    btnRetry.Visibility = ViewStates.Visible;
                    ivError.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                // Resources are already present, so the page loads without any download.
                tvStatus.Text = "Initializing...";
                btnRetry.Visibility = ViewStates.Gone;
                LoadUrl();
            }
        }

        public override void InitNotificationPermission(bool forcePrompt = false)
        {
            // The request is passed on only when a Home activity has been attached.
            if (Home != null)
                Home.InitNotificationPermission(forcePrompt);
        }

        public override void InitExit()
        {
            // A stored mobile number triggers an exit confirmation. The literal string "null"
            // counts as no number, and then the activity closes at once.
            string mobNo = PlatformUtils.GetStringPreference("general", "MobileNo", "");
            if (!string.IsNullOrEmpty(mobNo) && mobNo != "null")
            {
                SimpleAlertDialog prompt = new SimpleAlertDialog(RootActivity, Resource.Style.ThemeDialogAlert, -1, "Are you sure to exit session ?");
                prompt.SetPositiveButton("Exit", (e, s) =>
                {
                    RootActivity.Finish();
                });
                prompt.SetNegativeButton("Cancel", (e, s) =>
                {
                    // Cancel only drops the dialog reference and leaves the session open.
                    prompt = null;
                });

                prompt.Display(true, null);
            }
            else
            {
                RootActivity.Finish();
            }
            
        }


        public override void OpenLocalPhotoInViewer(String container, String resFileName, String extension,
            String shareTitle, String title1, String title2, String title3, String title4, String title5)
        {
            // The photo is looked for under the app data directory in
            // LocalData/container/resFileName. If that file does not exist, nothing happens.
            var filePath = System.IO.Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "LocalData", container, resFileName);
            if (System.IO.File.Exists(filePath))
            {
                Intent intent = new Intent(Home, typeof(PhotoViewer));
                intent.PutExtra("container", container);
                intent.PutExtra("resFileName", resFileName);
                intent.PutExtra("resExtension", extension);
                intent.PutExtra("shareTitle", shareTitle);
                intent.PutExtra("title1", title1);
                intent.PutExtra("title2", title2);
                intent.PutExtra("title3", title3);
                intent.PutExtra("title4", title4);
                intent.PutExtra("title5", title5);
                // ClearTop reuses an existing PhotoViewer on the back stack instead of stacking
                // another one.
                intent.AddFlags(ActivityFlags.ClearTop);

                StartActivity(intent);
            }

        }
    }
}
