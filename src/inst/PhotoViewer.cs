/*
 * Shows one locally stored photo in a swipeable, zoomable pager, with toolbar actions to open it
 * in another app, share a copy or rotate the file. PhotoViewer reads the photo's location and
 * titles from the launching intent or saved state, puts them into the Fragments list and gives the
 * pager adapter a reference to itself. Each PhotoViewerFragment finds its entry by Position,
 * registers itself there and decodes the image asynchronously. Page selection flows through
 * HwPhotoViewerOnPageChangeListener into OnPhotoChanged, which tracks CurrentPhotoIndex and menu
 * visibility. HwMatrixChangeListener compares the zoomed image bounds with the screen size taken
 * in OnResume, and turns HwPhotoViewPager swiping off while the image is larger than the screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Java.IO;
using Java.Lang;
using PxtDroidCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppLib;
using System.IO;
using Android.Graphics;
using AndroidX.Core.Content;
using Android.Runtime;

namespace institute
{
    /// <summary>
    /// Locking to portrait means the screen width and height read in OnResume do not change while
    /// the activity is shown.
    /// </summary>
    [Activity(Label = "", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PhotoViewer : PxtDroidCore.Activity, MediaScannerConnection.IOnScanCompletedListener
    {
        MainState AppState;
        /// <summary>
        /// Index into Fragments of the page on screen; OnPhotoChanged updates it and every toolbar
        /// action reads it.
        /// </summary>
        public int CurrentPhotoIndex = 0;
        /// <summary>
        /// Controls both PhotoView zooming and whether the four menu items may show.
        /// </summary>
        public bool IsZoomEnabled = true;
        /// <summary>
        /// A photo's full path is ImageRootPath, then Container, then ResFileName.
        /// </summary>
        public string ImageRootPath;
        /// <summary>
        /// Display size in pixels, refreshed on each resume and compared with the zoomed image
        /// bounds to decide whether the pager may swipe.
        /// </summary>
        public float ScreenWidth, ScreenHeight;
        public bool IsActivityStopped = false;
        PhotoPagerAdapter pageAdapter;
        public HwPhotoViewPager PhotoPager;
        IMenuItem shareMenuItem, rotateRightMenuItem, rotateLeftMenuItem, openMenuItem;
        /// <summary>
        /// Progress dialog that exists only while RotateImage runs; it is set back to null when the
        /// rotation finishes.
        /// </summary>
        StrictProgressIndicator spi;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            (Application as MainApp).ActivityPhotoViewer = this;
            AppState = (Application as MainApp).AppState;

            // Intent extras give the first values. When a saved state is present it overrides all
            // nine, so a recreated activity shows the values stored by OnSaveInstanceState.
            container = Intent.GetStringExtra("container");
            resFileName = Intent.GetStringExtra("resFileName");
            resExtension = Intent.GetStringExtra("resExtension");
            shareTitle = Intent.GetStringExtra("shareTitle");
            title1 = Intent.GetStringExtra("title1");
            title2 = Intent.GetStringExtra("title2");
            title3 = Intent.GetStringExtra("title3");
            title4 = Intent.GetStringExtra("title4");
            title5 = Intent.GetStringExtra("title5");
            if (savedInstanceState != null)
            {
                container = savedInstanceState.GetString("container");
                resFileName = savedInstanceState.GetString("resFileName");
                resExtension = savedInstanceState.GetString("resExtension");
                shareTitle = savedInstanceState.GetString("shareTitle");
                title1 = savedInstanceState.GetString("title1");
                title2 = savedInstanceState.GetString("title2");
                title3 = savedInstanceState.GetString("title3");
                title4 = savedInstanceState.GetString("title4");
                title5 = savedInstanceState.GetString("title5");
            }

            SetContentView(Resource.Layout.activity_photoviewer);

            AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            SupportActionBar.SetDisplayShowCustomEnabled(true);
            SupportActionBar.Title = title1;
            SupportActionBar.Subtitle = title2;
            ImageRootPath = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalData");
            // The adapter gets its back-reference to the viewer before it is attached to the
            // pager.
            pageAdapter = new PhotoPagerAdapter(SupportFragmentManager);
            pageAdapter.Viewer = this;

            // Fragments gets exactly one entry here, at index 0, which matches CurrentPhotoIndex's
            // initial value. IsActive starts true and ResetImage corrects it once decoding
            // succeeds or fails.
            var fragData = new PhotoFragmentData();
            fragData.Container = container;
            fragData.ResFileName = resFileName;
            fragData.ResExtension = resExtension;
            fragData.ShareTitle = shareTitle;
            fragData.Title1 = title1;
            fragData.Title2 = title2;
            fragData.Title3 = title3;
            fragData.Title4 = title4;
            fragData.Title5 = title5;
            fragData.IsActive = true;
            Fragments.Add(fragData);

            PhotoPager = FindViewById<HwPhotoViewPager>(Resource.Id.viewpager);
            PhotoPager.Adapter = pageAdapter;
            // One page on each side is kept alive, so a neighbour's fragment may load its image
            // while off screen. This is why ResetImage only updates the menu for the current page.
            PhotoPager.OffscreenPageLimit = 1;
            // Page selections are routed into OnPhotoChanged.
            PhotoPager.AddOnPageChangeListener(new HwPhotoViewerOnPageChangeListener(this));
        }
        /// <summary>
        /// Writes the same nine keys that OnCreate reads back. Container and resFileName reflect
        /// the last selected page because OnPhotoChanged updates them.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("container", container);
            outState.PutString("resFileName", resFileName);
            outState.PutString("resExtension", resExtension);
            outState.PutString("shareTitle", shareTitle);
            outState.PutString("title1", title1);
            outState.PutString("title2", title2);
            outState.PutString("title3", title3);
            outState.PutString("title4", title4);
            outState.PutString("title5", title5);
        }
        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Forces a managed collection so that released bitmaps and their Java peers can be
            // freed sooner.
            System.GC.Collect();
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            base.OnTrimMemory(level);
            System.GC.Collect();
        }

        protected override void OnStop()
        {
            base.OnStop();
            IsActivityStopped = true;
            // The collection runs on a worker thread, so stopping does not wait for it.
            Task.Run(() =>
            {
                System.GC.Collect();
            });
        }
        protected override void OnResume()
        {
            base.OnResume();
            // These are read on every resume rather than once in OnCreate, so the swipe test uses
            // the current display size.
            ScreenWidth = WindowManager.DefaultDisplay.Width;
            ScreenHeight = WindowManager.DefaultDisplay.Height;
            SupportActionBar.Title = title1;
            SupportActionBar.Subtitle = title2;
        }
        public override void OnBackPressed()
        {
            (Application as MainApp).ActivityPhotoViewer = null;
            base.OnBackPressed();
        }
        /// <summary>
        /// Rewrites the current photo's file on disk, then reloads it into the visible fragment.
        /// The rotation runs on a worker thread. A failure posts a toast back to the UI thread, but
        /// the reload still happens, so the page shows whatever the file now holds. Callers cannot
        /// await this method because it is async void.
        /// </summary>
        async void RotateImage(int degree)
        {
            spi = new StrictProgressIndicator(this);
            spi.Show("Rotating photo...");
            await Task.Run(() =>
            {
                try
                {
                    // The directory and the file name are passed separately: ImageRootPath
                    // combined with Container, then ResFileName.
                    AppLib.Imaging.RotateImage(System.IO.Path.Combine(ImageRootPath, Fragments[CurrentPhotoIndex].Container), Fragments[CurrentPhotoIndex].ResFileName, degree);
                }
                catch (System.Exception)
                {
                    RunOnUiThread(() => Toast.MakeText(this, "Photo could not be rotated.", ToastLength.Short).Show());
                }
            });
            // Fragment is null once the page's view has been destroyed; the rotated file is then
            // loaded the next time OnCreateView calls ResetImage.
            if (Fragments[CurrentPhotoIndex].Fragment != null)
            {
                await Fragments[CurrentPhotoIndex].Fragment.ResetImage();
            }
            if (spi != null)
            {
                spi.Cancel();
                spi = null;
            }
        }
        /// <summary>
        /// Every case falls through to return true, so the base implementation never receives any
        /// item, including unknown ones.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The Up arrow behaves like back: it clears the application's reference and
                // finishes.
                case Android.Resource.Id.Home:
                    (Application as MainApp).ActivityPhotoViewer = null;
                    this.Finish();
                    break;
                case Resource.Id.action_open:
                    var fname = System.IO.Path.Combine(ImageRootPath, Fragments[CurrentPhotoIndex].Container, Fragments[CurrentPhotoIndex].ResFileName);
                    // On Honeycomb and later, the file is passed as a content URI from the app's
                    // FileProvider, whose authority is the package name plus ".provider", and the
                    // receiving app is granted read permission. On older versions the file is
                    // first scanned into the media store, and OnScanCompleted opens the URI that
                    // comes back.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
                    {
                        // The Java.IO.File wrapper is disposed right after the intent is started.
                        using (var file = new Java.IO.File(fname))
                        {
                            var intent = new Intent(Intent.ActionView);
                            var photoURI = FileProvider.GetUriForFile(this, ApplicationContext.PackageName + ".provider", file);
                            intent.SetDataAndType(photoURI, "image/*");
                            intent.AddFlags(ActivityFlags.NewDocument);
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                            StartActivity(intent);
                        }
                    }
                    else
                    {
                        MediaScannerConnection.ScanFile(this, new[] { fname }, null, this);
                    }
                    break;
                case Resource.Id.action_rotateright:
                    // Rotate right passes 90 degrees. Rotate left passes 270, which is three
                    // quarter-turns in the same direction and so ends one quarter-turn the other
                    // way.
                    RotateImage(90);
                    break;
                case Resource.Id.action_rotateleft:
                    RotateImage(270);
                    break;
                case Resource.Id.action_share:
                    var file1 = System.IO.Path.Combine(ImageRootPath, Fragments[CurrentPhotoIndex].Container, Fragments[CurrentPhotoIndex].ResFileName);
                    // The copy goes into temp storage under a timestamp name: 14 digits from year
                    // to second, then "." and the extension, for example "...153045.jpg". Two
                    // shares within the same second produce the same name.
                    var file2 = System.IO.Path.Combine((Application as MainApp).AppState.TempStoragePath, DateTime.Now.ToString("yyyyMMddHHmmss") + "." + Fragments[CurrentPhotoIndex].ResExtension);
                    // The receiving app gets a URI to this copy, not to the file under
                    // ImageRootPath.
                    FileUtils.CopyFile(file1, file2, true, false, true);
                    using (var file = new Java.IO.File(file2))
                    {
                        var intent = new Intent(Intent.ActionSend);
                        intent.SetType("image/*");
                        var photoURI = FileProvider.GetUriForFile(this, ApplicationContext.PackageName + ".provider", file);
                        intent.PutExtra(Intent.ExtraStream, photoURI);
                        // The share title is used as both the body text and the subject.
                        intent.PutExtra(Intent.ExtraText, Fragments[CurrentPhotoIndex].ShareTitle);
                        intent.PutExtra(Intent.ExtraSubject, Fragments[CurrentPhotoIndex].ShareTitle);
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        StartActivity(intent);
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Holds one entry per pager page, indexed by page position. Fragments look themselves up
        /// here by Position and store themselves in the entry's Fragment field.
        /// </summary>
        public List<PhotoFragmentData> Fragments = new List<PhotoFragmentData>();
        /// <summary>
        /// Values for the photo as read from the intent or saved state. After OnCreate, only
        /// container and resFileName change.
        /// </summary>
        string container, resFileName, resExtension, shareTitle, title1, title2, title3, title4, title5;
        /// <summary>
        /// Called when a page is selected. For example, swiping to page 1 sets CurrentPhotoIndex to
        /// 1, copies that entry's container and file name for state saving, and shows or hides the
        /// menu according to whether its image decoded.
        /// </summary>
        public void OnPhotoChanged(int imgIdx)
        {
            CurrentPhotoIndex = imgIdx;
            container = Fragments[imgIdx].Container;
            resFileName = Fragments[imgIdx].ResFileName;
            SetMenuState(Fragments[imgIdx].IsActive);
            // The collection waits one second on a worker thread, so it runs after the page change
            // rather than during it.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                System.GC.Collect();
            });
        }
        /// <summary>
        /// The items are cached so that SetMenuState can toggle them later; until this method runs
        /// they are null.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_photomap, menu);
            shareMenuItem = menu.FindItem(Resource.Id.action_share);
            rotateRightMenuItem = menu.FindItem(Resource.Id.action_rotateright);
            rotateLeftMenuItem = menu.FindItem(Resource.Id.action_rotateleft);
            openMenuItem = menu.FindItem(Resource.Id.action_open);
            // With no entries, all actions stay hidden.
            if (Fragments.Count > 0)
            {
                SetMenuState(Fragments[CurrentPhotoIndex].IsActive);
            }
            else
            {
                SetMenuState(false);
            }
            return true;
        }
        /// <summary>
        /// Callback for the pre-Honeycomb open path: the media scanner returns a content URI for
        /// the scanned file, and that URI is opened in a viewer app.
        /// </summary>
        public void OnScanCompleted(string path, Android.Net.Uri uri)
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, "image/*");
            intent.AddFlags(ActivityFlags.NewDocument);
            StartActivity(intent);
        }
        /// <summary>
        /// An item shows only when flag and IsZoomEnabled are both true; for example, flag true
        /// with zoom disabled hides all four. The null checks cover calls from ResetImage or
        /// OnPhotoChanged that arrive before OnCreateOptionsMenu has cached the items.
        /// </summary>
        public void SetMenuState(bool flag)
        {
            if (shareMenuItem != null)
            {
                shareMenuItem.SetVisible(flag && IsZoomEnabled);
            }
            if (rotateRightMenuItem != null)
            {
                rotateRightMenuItem.SetVisible(flag && IsZoomEnabled);
            }
            if (rotateLeftMenuItem != null)
            {
                rotateLeftMenuItem.SetVisible(flag && IsZoomEnabled);
            }
            if (openMenuItem != null)
            {
                openMenuItem.SetVisible(flag && IsZoomEnabled);
            }
        }
    }
    /// <summary>
    /// A ViewPager whose swiping can be switched off, so that a zoomed photo can be panned by the
    /// PhotoView child without the pager turning pages.
    /// </summary>
    public class HwPhotoViewPager : ViewPager
    {
        public bool IsSwipeEnabled { get; set; }
        public HwPhotoViewPager(Android.Content.Context context) : base(context)
        {
            IsSwipeEnabled = true;
        }
        public HwPhotoViewPager(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            IsSwipeEnabled = true;
        }
        /// <summary>
        /// This constructor is used when the runtime wraps an existing Java instance. It enables
        /// swiping too, so a pager created this way starts unlocked like the others.
        /// </summary>
        public HwPhotoViewPager(IntPtr javaReference, JniHandleOwnership ownership) : base(javaReference, ownership)
        {
            IsSwipeEnabled = true;
        }

        /// <summary>
        /// With swiping off, returning false leaves the gesture unconsumed. Exceptions from the
        /// base pager are swallowed and also reported as not handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                return IsSwipeEnabled ? base.OnTouchEvent(e) : false;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returning false from the intercept lets touch events pass through to the PhotoView
        /// child.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                return IsSwipeEnabled ? base.OnInterceptTouchEvent(ev) : false;
            }
            catch (System.Exception)
            {
            }
            return false;
        }
    }
    public class HwPhotoViewerOnPageChangeListener : ViewPager.SimpleOnPageChangeListener
    {
        private readonly PhotoViewer viewer;

        public HwPhotoViewerOnPageChangeListener(PhotoViewer v)
        {
            viewer = v;
        }
        /// <summary>
        /// Forwards the new page index to the viewer, which holds all per-page state.
        /// </summary>
        public override void OnPageSelected(int position)
        {
            viewer.OnPhotoChanged(position);
        }
    }
    /// <summary>
    /// One page of the pager. It shows Fragments[Position] with its title rows, displays a progress
    /// bar until the image decodes, and falls back to a placeholder when it cannot. Position must
    /// be set before the view is created, because OnCreateView indexes Fragments with it.
    /// </summary>
    public class PhotoViewerFragment : AndroidX.Fragment.App.Fragment
    {
        View view;
        public int Position { get; set; }
        /// <summary>
        /// When this is true, OnDestroy leaves the list entry's Fragment link untouched.
        /// </summary>
        public bool Deleted { get; set; }
        public PhotoView imgView;
        ProgressBar pbImgView;
        /// <summary>
        /// Drawable shown when the file name is empty, the file is missing or the file does not
        /// decode.
        /// </summary>
        public int PlaceholderPhotoResId;
        public PhotoViewerFragment(int placeholderPhotoResId)
        {
            PlaceholderPhotoResId = placeholderPhotoResId;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragData = (Activity as PhotoViewer).Fragments[Position];
            // Registering here is how RotateImage reaches this fragment to reload the image after
            // rotating.
            fragData.Fragment = this;

            Deleted = false;
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.item_photo, container, false);

            imgView = view.FindViewById<PhotoView>(Resource.Id.imgViewer_photo);
            // The image stays hidden and the spinner stays visible until ResetImage has set either
            // a bitmap or the placeholder.
            imgView.Visibility = ViewStates.Invisible;

            pbImgView = view.FindViewById<ProgressBar>(Resource.Id.pb_imgViewer_photo);
            pbImgView.Visibility = ViewStates.Visible;

            imgView.SetOnMatrixChangeListener(new HwMatrixChangeListener(this));
            // This call is not awaited, so the view is returned while decoding continues. Passing
            // fromCreate as true skips disposing imgView.Resources on the first load.
            ResetImage(true);
            SetDetails();
            return view;
        }

        /// <summary>
        /// Clearing the back-reference makes RotateImage see null and skip this fragment. Setting
        /// imgView to null is what ResetImage checks for after its decode await.
        /// </summary>
        public override void OnDestroy()
        {
            if (!Deleted)
            {
                (Activity as PhotoViewer).Fragments[Position].Fragment = null;
            }
            base.OnDestroy();
            if (imgView != null)
            {
                imgView.Resources.Dispose();
                imgView.Dispose();
                imgView = null;
            }
            if (view != null)
            {
                view.Dispose();
                view = null;
            }
        }
        public void SetZoomable(bool flag)
        {
            if (imgView != null)
            {
                // Zoom is enabled only for a photo that decoded: IsActive false with flag true
                // still disables it.
                imgView.Enabled = (Activity as PhotoViewer).Fragments[Position].IsActive & flag;
            }
        }
        /// <summary>
        /// Title rows 3 to 5 collapse with Gone when they are empty, so they take no space. Titles
        /// 1 and 2 go to the toolbar instead.
        /// </summary>
        void SetDetails()
        {
            var fragData = (Activity as PhotoViewer).Fragments[Position];

            var tvTitle3 = view.FindViewById<TextView>(Resource.Id.details_title3);
            if (string.IsNullOrEmpty(fragData.Title3))
            {
                tvTitle3.Visibility = ViewStates.Gone;
            }
            else
            {
                tvTitle3.Text = fragData.Title3;
                tvTitle3.Visibility = ViewStates.Visible;
            }
            var tvTitle4 = view.FindViewById<TextView>(Resource.Id.details_title4);
            if (string.IsNullOrEmpty(fragData.Title4))
            {
                tvTitle4.Visibility = ViewStates.Gone;
            }
            else
            {
                tvTitle4.Text = fragData.Title4;
                tvTitle4.Visibility = ViewStates.Visible;
            }
            var tvTitle5 = view.FindViewById<TextView>(Resource.Id.details_title5);
            if (string.IsNullOrEmpty(fragData.Title5))
            {
                tvTitle5.Visibility = ViewStates.Gone;
            }
            else
            {
                tvTitle5.Text = fragData.Title5;
                tvTitle5.Visibility = ViewStates.Visible;
            }
        }
        /// <summary>
        /// Loads the photo at ImageRootPath, Container and ResFileName into the PhotoView, and
        /// records in IsActive whether a real photo is showing. An empty file name, a missing file
        /// or a null decode each show the placeholder with zoom off. A decoded bitmap turns zoom on
        /// only if the viewer's IsZoomEnabled allows it. The method always returns true, so
        /// awaiting it only waits for the load to finish.
        /// </summary>
        public async Task<bool> ResetImage(bool fromCreate = false)
        {
            var fragData = (Activity as PhotoViewer).Fragments[Position];
            if (imgView != null)
            {
                if (!fromCreate)
                {
                    imgView.Resources.Dispose();
                }
                if (!string.IsNullOrEmpty(fragData.ResFileName))
                {
                    var path = System.IO.Path.Combine((Activity as PhotoViewer).ImageRootPath, fragData.Container, fragData.ResFileName);
                    if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                    {
                        // The fragment can be destroyed while the decode is awaited, which is why
                        // imgView is checked again inside. The using block disposes the managed
                        // bitmap wrapper after it has been handed to the view.
                        using (var bitmap = await BitmapFactory.DecodeFileAsync(path))
                        {
                            if (imgView != null)
                            {
                                if (bitmap != null)
                                {
                                    fragData.IsActive = true;
                                    imgView.SetImageBitmap(bitmap);
                                    imgView.Enabled = (Activity as PhotoViewer).IsZoomEnabled;
                                }
                                else
                                {
                                    fragData.IsActive = false;
                                    imgView.SetImageResource(PlaceholderPhotoResId);
                                    imgView.Enabled = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        fragData.IsActive = false;
                        imgView.SetImageResource(PlaceholderPhotoResId);
                        imgView.Enabled = false;
                    }
                }
                else
                {
                    fragData.IsActive = false;
                    imgView.SetImageResource(PlaceholderPhotoResId);
                    imgView.Enabled = false;
                }
                // The fragment is destroyed when the viewer closes while the photo decodes.
                if (imgView == null)
                {
                    return true;
                }
                imgView.Visibility = ViewStates.Visible;
                pbImgView.Visibility = ViewStates.Gone;

                // Only the page on screen drives the menu, so an off-screen neighbour that
                // finishes loading cannot change the current page's actions.
                if ((Activity as PhotoViewer).CurrentPhotoIndex == Position)
                {
                    (Activity as PhotoViewer).SetMenuState(fragData.IsActive);
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Links the PhotoView's zoom state to the pager: swiping is allowed only while the displayed
    /// image fits on the screen.
    /// </summary>
    class HwMatrixChangeListener : AppLib.PhotoViewAttacher.IOnMatrixChangedListener
    {
        PhotoViewerFragment fragment;
        public HwMatrixChangeListener(PhotoViewerFragment frag)
        {
            fragment = frag;
        }
        public void OnMatrixChanged(RectF rect)
        {
            var viewer = fragment.Activity as PhotoViewer;
            // The image bounds may exceed the screen by up to 5 pixels and still count as fitting.
            // On a 1080×1920 screen, bounds of 1083×1400 keep swiping on, while bounds of
            // 2160×2800 turn it off. Exceeding either dimension alone is enough to disable
            // swiping.
            if ((rect.Width() <= viewer.ScreenWidth + 5) && (rect.Height() <= viewer.ScreenHeight + 5))
            {
                viewer.PhotoPager.IsSwipeEnabled = true;
            }
            else
            {
                viewer.PhotoPager.IsSwipeEnabled = false;
            }
        }
    }
}
