/*
 * Shows the school's website in a web fragment and switches between the browser and an offline
 * panel. The Online flag drives SwitchMode: given a link it loads that link; otherwise it
 * alternates between loading AppUrl and showing the error panel. Browser callbacks registered in
 * OnCreateView reveal the page once loading passes 50%. When the load reaches 100% after an
 * internet error, they call SwitchMode, which flips to the error panel. OnPageFinish clears
 * history on the home URLs and follows a targetLink passed in the launching intent once.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;

using AppLib;
using WebViewZoomed = Org.Apache.Cordova.Engine.SystemWebView;

namespace institute
{
	public class TheSchoolFragment : AppWebFragment
    {
        Home Home;

        TextView tvStatus;
        ImageView ivError;
        Button btnRetry;
        LinearLayout llInfo;

        ProgressBar pbIndicator;

        /// <summary>
        /// IsSplashGone becomes true the first time progress passes 50 without an error. WebError
        /// marks an internet error reported while online and is cleared when progress reaches 100.
        /// </summary>
        bool IsSplashGone;
        bool Online;
        bool WebError;

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            Home = (Home)activity;

			// URLs and download settings are copied from the shared app state before the view is
			// created.
			AppUrl = (Home.Application as MainApp).AppState.AppUrl;
			AppWwwUrl = (Home.Application as MainApp).AppState.AppWwwUrl;
			AppSecUrl = (Home.Application as MainApp).AppState.AppSecUrl;
			AppDefDownloadFileName = (Home.Application as MainApp).AppState.AppDefDownloadFileName;
			AppFileDownloadTitle = (Home.Application as MainApp).AppState.AppFileDownloadTitle;
			WhiteListedUrls = (Home.Application as MainApp).AppState.WhiteListedUrls;
            
		}

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Home's toolbar is hidden on every resume so the page fills the screen.
            Home.AppToolbar.Visibility = ViewStates.Gone;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            FragmentView = inflater.Inflate(Resource.Layout.the_school_fragment, null);

            ivError = FragmentView.FindViewById<ImageView>(Resource.Id.ivError);
            ivError.Visibility = ViewStates.Gone;

            tvStatus = FragmentView.FindViewById<TextView>(Resource.Id.tvStatus);
            tvStatus.Text = "";

            btnRetry = FragmentView.FindViewById<Button>(Resource.Id.btnRetry);
            btnRetry.Click += BtnRetry_Click;

            llInfo = FragmentView.FindViewById<LinearLayout>(Resource.Id.llInfo);

            pbIndicator = FragmentView.FindViewById<ProgressBar>(Resource.Id.pbIndicator);
            pbIndicator.ProgressDrawable = Resources.GetDrawable(Resource.Drawable.progress_horizontal_color);
            // Max is 100 so that browser progress percentages can be assigned directly.
            pbIndicator.Max = 100;

            // Registers the progress, internet error and page finish callbacks. The fourth
            // argument is passed as null.
            Initialize(FragmentView, Resource.Id.browser, OnPageProgressChanged, OnInternetError, null, OnPageFinish);
            // Online starts false, so this first call goes online and loads AppUrl.
            SwitchMode();

            return FragmentView;
        }

        private void BtnRetry_Click(object sender, EventArgs e)
        {
            SwitchMode();
        }

        /// <summary>
        /// Trace: starting offline, a call sets Online and loads AppUrl. If an error then arrives,
        /// the 100% progress call finds Online true, marks the fragment offline and shows the error
        /// panel. Retry then finds Online false and reloads AppUrl. A non-empty gotoLink always
        /// loads that link and marks the fragment online.
        /// </summary>
        public void SwitchMode(String gotoLink = "")
        {
            ivError.Visibility = ViewStates.Gone;
            tvStatus.Visibility = ViewStates.Gone;
            btnRetry.Visibility = ViewStates.Gone;

            if (!string.IsNullOrEmpty(gotoLink))
            {
                Online = true;
                LoadUrl(gotoLink);
            }
            else if (Online)
            {
                Online = false;

                tvStatus.Text = String.Format("No internet. Check connection and retry.");
                tvStatus.Visibility = ViewStates.Visible;
                btnRetry.Visibility = ViewStates.Visible;

                ivError.Visibility = ViewStates.Visible;
            }
            else
            {
                Online = true;
                LoadUrl(AppUrl);
            }
        }

        public void OnContentLoaded()
        {
            RootActivity.RunOnUiThread(() =>
            {
                SetBrowserVisibility(ViewStates.Visible);

                llInfo.Visibility = ViewStates.Gone;
            });
        }

        public void ShowPageLoadingIndicator()
        {
            RootActivity.RunOnUiThread(() =>
            {
                pbIndicator.Visibility = ViewStates.Visible;
            });
        }

        public void HidePageLoadingIndicator()
        {
            RootActivity.RunOnUiThread(() =>
            {
                pbIndicator.Visibility = ViewStates.Gone;
            });
        }

        public void OnPageFinish(String url)
        {
            // Only the app, www or local home URLs count as the home page.
            if (url == AppUrl || url == AppWwwUrl || url == (RootActivity.Application as MainApp).AppState.LocalUrl)
            {
                // Clears the browser's history each time a home page finishes loading.
                ClearHistory();

                var targetLink = RootActivity.Intent.GetStringExtra("targetLink");
                if (!string.IsNullOrEmpty(targetLink))
                {
                    // Only http and https links are loaded. Any other value is ignored but still
                    // consumed below.
                    if (targetLink.StartsWith("http://", StringComparison.Ordinal) ||
                        targetLink.StartsWith("https://", StringComparison.Ordinal))
                    {
                        LoadUrl(targetLink);
                    }

                    // The extra is overwritten with an empty string, so later home page loads do
                    // not open the link again.
                    RootActivity.Intent.PutExtra("targetLink", "");
                }

            }
        }
        public void OnInternetError(String url)
        {
            // Errors are recorded only while online, so errors during the offline state are
            // ignored.
            if (Online)
            {
                WebError = true;
                SetBrowserVisibility(ViewStates.Invisible);
            }
        }

        public void OnPageProgressChanged(int progress)
        {
            RootActivity.RunOnUiThread(() =>
            {
				// The first branch lifts the splash once. The second shows the browser again after
				// recovery, as long as the fragment is online and has no error.
				if (!WebError && !IsSplashGone && progress > 50)
				{
					IsSplashGone = true;
					SetBrowserVisibility(ViewStates.Visible);
				}
				else if (!WebError && Online && IsSplashGone && progress > 50)
				{
					SetBrowserVisibility(ViewStates.Visible);
				}

				if (progress == 100)
                {
                    pbIndicator.Progress = progress;
                    
                    // An error seen during this load flips SwitchMode to the error panel, because
                    // Online is still true. WebError is then cleared for the next attempt.
                    if (WebError)
                    {
                        SwitchMode();
                        WebError = false;
                    }
                    
                    pbIndicator.Visibility = ViewStates.Gone;
                }
                else
                {
                    pbIndicator.Progress = progress;
                    pbIndicator.Visibility = ViewStates.Visible;
                }
            });
        }

    }
}
