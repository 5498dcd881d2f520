/*
 * Provides the app's Android screens: a boot and package-update receiver, thin dialog and document
 * activities over shared base classes, and a swipeable photo gallery. GalleryViewer opens on the
 * single post named in its intent, then loads every matching image post from the database on a
 * background task and swaps that list in on the UI thread. GalleryPagerAdapter sizes and builds
 * pages from the viewer's Fragments list, and the page-change listener routes each selection to
 * OnPhotoChanged, which keeps the current index, title and menu in step. Local "PostDeleted"
 * broadcasts remove entries and renumber the remaining fragments.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.LocalBroadcastManager.Content;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Media;
using Android.Widget;
using Android.Views;
using Android.Webkit;
using Android.Views.Animations;
using Android.Runtime;
using Java.IO;
using PxtDroidCore;
using AppLib;

namespace institute
{
	/// <summary>
	/// Exported receiver for device boot and package replacement; it only calls
	/// AppNotificationService.Register with the given context.
	/// </summary>
	[BroadcastReceiver(Enabled = true, Exported = true)]
	[IntentFilter(new string[] { Intent.ActionBootCompleted, Intent.ActionPackageReplaced, Intent.ActionMyPackageReplaced })]
	public class BootCompleted : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			string action = intent.Action;

			// The action is checked again so that any other action that reaches this receiver does
			// nothing.
			if (action == Intent.ActionBootCompleted || action == Intent.ActionMyPackageReplaced || action == Intent.ActionPackageReplaced)
			{
				AppNotificationService.Register(context);
				// Sets an OK result with no data or extras, which only has an effect when the
				// broadcast is ordered.
				SetResult(Result.Ok, null, null);
			}
		}
	}

	[Activity (Label = "File Message", Theme = "@style/Theme.CustomDialog")]			
	public class FileMessage : FileMessageBase 
	{
		/// <summary>
		/// All setup lives in the base class; Init is called only after base.OnCreate has run.
		/// </summary>
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			Init ();
		}
	}
		
	/// <summary>
	/// Pager adapter whose page count is read live from the viewer's Fragments list, so Viewer must
	/// be assigned before the pager first asks for Count.
	/// </summary>
	public class GalleryPagerAdapter : FragmentStatePagerAdapter
	{
		public GalleryViewer Viewer { get; set; }

		public override int Count 
		{
			get { return this.Viewer.Fragments.Count; }
		}

		public GalleryPagerAdapter (AndroidX.Fragment.App.FragmentManager fm) : base (fm)
		{
		}

		/// <summary>
		/// Each call builds a new fragment with the placeholder drawable and its page index; the
		/// fragment itself does not receive the post data here.
		/// </summary>
		public override AndroidX.Fragment.App.Fragment GetItem (int position)
		{
			GalleryViewerFragment f = new GalleryViewerFragment (Resource.Drawable.image_picture_photo);
			f.Position = position;
			return f ;
		}

		/// <summary>
		/// Returning PositionNone makes the ViewPager drop and recreate every page on
		/// NotifyDataSetChanged, which is what lets a replaced or shortened Fragments list show up.
		/// </summary>
		public override int GetItemPosition (Java.Lang.Object objectValue)
		{
			return PositionNone;
		}
	}

	[Activity (Label = "Gallery Photo Message", Theme = "@style/Theme.CustomDialog")]			
	public class GalleryPhotoMessage : GalleryPhotoMessageBase 
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Both resource ids are set before Init so they are in place when Init runs.
			ImagePostPromptResId = Resource.Layout.gallery_photo_prompt;
			ImgPromptResId = Resource.Id.imgPrompt;
			Init ();
		}
	}

	/// <summary>
	/// Per-page record in GalleryViewer.Fragments; Fragment is null until a page fragment is
	/// attached to it.
	/// </summary>
	public class GalleryFragmentData
	{
		public int PostId { get; set; }
		public string LocalFileName { get; set; }
		public bool IsActive { get; set; }
		public DateTime PostedAt { get; set; }
		public string PostedBy { get; set; }
		public string PostedByUser { get; set; }
		public GalleryViewerFragment Fragment { get; set; }
	}

	[Activity (Label = "", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
	public class GalleryViewer : PxtDroidCore.Activity, MediaScannerConnection.IOnScanCompletedListener {
		MainState AppState;
		AppServiceBroadcastReceiver bcReceiver;
		TextView tvTitle;
		ProgressBar pbTitle;
		GalleryPagerAdapter pageAdapter;
		public GalleryViewPager PhotoPager;
		IMenuItem shareMenuItem;
		IMenuItem rotateRightMenuItem;
		IMenuItem rotateLeftMenuItem;
		IMenuItem openMenuItem;
		/// <summary>
		/// Replaced as a whole on the UI thread once the background load finishes; entries are also
		/// removed in place on deletion.
		/// </summary>
		public List<GalleryFragmentData> Fragments = new List<GalleryFragmentData>();
		StrictProgressIndicator spi = null;

		/// <summary>
		/// postId and localFileName follow the current photo and are what OnSaveInstanceState
		/// stores.
		/// </summary>
		int postId;
		string localFileName;
		public int CurrentPhotoIndex = 0;
		public string ImageRootPath;
		public float ScreenWidth;
		public float ScreenHeight;
		/// <summary>
		/// Stays false until the full list is loaded; SetMenuState hides every action while it is
		/// false.
		/// </summary>
		public bool IsZoomEnabled = false;
		/// <summary>
		/// Read by the background load so it does not touch the UI after OnStop.
		/// </summary>
		public bool IsActivityStopped = false;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			(this.Application as MainApp).ActivityGalleryViewer = this;
			AppState = (Application as MainApp).AppState;

			SetContentView (Resource.Layout.gallery_viewer_layout);
			AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar> (Resource.Id.photoViewerToolbar);
			SetSupportActionBar (toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetDisplayShowTitleEnabled (true);
			SupportActionBar.SetDisplayShowCustomEnabled (true);
			SupportActionBar.SetCustomView (Resource.Layout.list_dialog_title);
			tvTitle = FindViewById<TextView> (Resource.Id.customTitle);
			tvTitle.Visibility = ViewStates.Gone;
			pbTitle = FindViewById<ProgressBar> (Resource.Id.customTitleProgressBar);
			pbTitle.Visibility = ViewStates.Visible;

			//获取实例时候传过来的值
			postId = this.Intent.GetIntExtra ("postId", -1);
			localFileName = this.Intent.GetStringExtra("localFileName");

			// Saved state wins over the intent, so a recreated activity returns to the photo that
			// was last shown.
			if (savedInstanceState != null) {
				postId = savedInstanceState.GetInt ("postId");
				localFileName = savedInstanceState.GetString ("localFileName");
			}

			ImageRootPath = AppState.MessageFilesPath;
			pageAdapter = new GalleryPagerAdapter (this.SupportFragmentManager);
			pageAdapter.Viewer = this;
			// A single seed entry lets the pager show the requested photo at once while the full
			// list is still loading.
			var fragment = new GalleryFragmentData {
				PostId = postId,
				LocalFileName = localFileName,
			};
			Fragments.Add (fragment);

			PhotoPager = FindViewById<GalleryViewPager> (Resource.Id.photoPager);
			PhotoPager.Adapter = pageAdapter;
			PhotoPager.OffscreenPageLimit = 1;
			PhotoPager.AddOnPageChangeListener (new GalleryViewerOnPageChangeListener (this));

			// Builds the full list off the UI thread in ascending ID order; newIndex is the
			// position of the opening post, e.g. IDs 5, 9, 12 with postId 9 give newIndex 1 and
			// the title "2 of 3". If the post is absent, newIndex stays 0.
			Task.Run (() =>
				{
					//Load all post images
					var localFilePosts = AppState.Dal.QueryRecords<PostGalleryDetail>("select ID, LocalImageFileName, PostedAt, PostedBy, PostedByUser from Post where Type = 2 and State = ? and IsDeleted = 0 order by ID ASC", -2);
					var allFragments = new List<GalleryFragmentData>();
					int newIndex = 0;
					for (int i = 0; i < localFilePosts.Count; i++) 
					{
						var data = new GalleryFragmentData {
							PostId = localFilePosts[i].ID,
							LocalFileName = localFilePosts[i].LocalImageFileName,
							PostedAt = localFilePosts[i].PostedAt,
							PostedBy = localFilePosts[i].PostedBy,
							PostedByUser = localFilePosts[i].PostedByUser,
						};
						allFragments.Add (data);
						if (localFilePosts [i].ID == postId) {
							newIndex = i;
						}
					}

					// The stopped check runs on the background thread before the UI work is
					// queued.
					if (!IsActivityStopped) {
						RunOnUiThread (() =>
						{
							Fragments = allFragments;
							CurrentPhotoIndex = newIndex;
							pageAdapter.NotifyDataSetChanged ();
							IsZoomEnabled = true;
							// The pager already sits on index 0, so a jump is only needed for
							// other positions.
							if (CurrentPhotoIndex != 0)
							{
								PhotoPager.SetCurrentItem (CurrentPhotoIndex, false);
							}
							// Pages created while the list was loading had zoom off; they are
							// switched on here.
							for (int j = 0; j < Fragments.Count; j++)
							{
								if (Fragments [j].Fragment != null)
								{
									Fragments [j].Fragment.SetZoomable (true);
								}
							}
							// Called directly because the page listener does not fire when the
							// index stays 0.
							OnPhotoChanged (CurrentPhotoIndex);
							pbTitle.Visibility = ViewStates.Gone;
							tvTitle.Visibility = ViewStates.Visible;
							PhotoPager.SetPageTransformer (true, new DepthPageTransformer ());
						});
					}
				});
		}

		/// <summary>
		/// Stores the two values that OnCreate reads back from savedInstanceState.
		/// </summary>
		protected override void OnSaveInstanceState (Bundle outState)
		{
			outState.PutInt ("postId", postId);
			outState.PutString ("localFileName", localFileName);
		}

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
			GC.Collect();
		}

		public override void OnTrimMemory (TrimMemory level)
		{
			base.OnTrimMemory (level);
			GC.Collect();
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			IsActivityStopped = false;

			// A new receiver is created and registered on each start and unregistered in OnStop,
			// so the two calls stay paired.
			bcReceiver = new AppServiceBroadcastReceiver (OnEventReceived, this);

			try {
				IntentFilter filter = new IntentFilter ();
				filter.Priority = (int)IntentFilterPriority.HighPriority;
				filter.AddAction ("NewPostReceived");
				filter.AddAction ("PostDeleted");
				LocalBroadcastManager.GetInstance (this).RegisterReceiver (bcReceiver, filter);
			} catch (IntentFilter.MalformedMimeTypeException e) {
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			IsActivityStopped = true;
			LocalBroadcastManager.GetInstance (this).UnregisterReceiver (bcReceiver);
			bcReceiver = null;
			Task.Run(() => { GC.Collect(); });
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			// Screen size in pixels is read again on each resume so it follows orientation
			// changes.
			var metrics = this.WindowManager.DefaultDisplay;
			ScreenWidth = metrics.Width;
			ScreenHeight = metrics.Height;
		}

		/// <summary>
		/// Handles "PostDeleted" by reading the post ID from the "key" string extra; other events
		/// and IDs of 0 or less are ignored, and true is always returned.
		/// </summary>
		bool OnEventReceived(string api, int code, Intent intent = null)
		{
			if (api == "PostDeleted")
			{
				int postId = 0;
				if (!string.IsNullOrEmpty(intent.GetStringExtra("key"))) {
					postId = int.Parse (intent.GetStringExtra("key"));
				}

				if (postId > 0)
				{
					int match = -1;

					// Search all the fragments by postId, because a file can be shared 
					// by multiple posts.

					if (Fragments[CurrentPhotoIndex].PostId == postId)
					{
						match = CurrentPhotoIndex;
					}
					else
					{
						for (int i = 0; i < Fragments.Count; i++) 
						{
							if (Fragments [i].PostId == postId) 
							{
								match = i;
								break;
							}
						}
					}

					// Later pages shift down by one and the removed fragment is flagged Deleted.
					// If the list empties, the activity finishes. Otherwise the index is clamped,
					// e.g. 4 photos with the last one current and deleted leave 3, and
					// CurrentPhotoIndex goes from 3 to 2.
					if (match >= 0) 
					{
						for (int i = match + 1; i < Fragments.Count; i++) 
						{
							if (Fragments [i].Fragment != null) 
							{
								Fragments[i].Fragment.Position = i - 1;
							}
						}

						Fragments [match].Fragment?.Deleted = true;
						Fragments.RemoveAt (match);
						pageAdapter.NotifyDataSetChanged ();

						if (Fragments.Count == 0) {
							Finish ();
						} else {
							if (CurrentPhotoIndex >= Fragments.Count) {
								CurrentPhotoIndex = Fragments.Count - 1;
							}
							PhotoPager.SetCurrentItem (CurrentPhotoIndex, false);
							OnPhotoChanged (CurrentPhotoIndex);
						}						
					}
				}
			}

			return true;
		}

		public override void OnBackPressed ()
		{
			(this.Application as MainApp).ActivityGalleryViewer = null;
			base.OnBackPressed ();
		}

		/// <summary>
		/// Shows a blocking progress indicator and rotates the current image on a worker thread. If
		/// a new file name comes back, it is stored on the entry. The page is then reloaded through
		/// ResetImage(false) before the indicator is closed. A failure only shows a toast.
		/// </summary>
		async void RotateImage(int degree)
		{
			spi = new StrictProgressIndicator (this);
			spi.Show ("Rotating photo...");

			await Task.Run (() => {
				try {
					string localImageFile = string.Empty;
					Imaging.RotatePostImage(AppState.MessageFilesPath, AppState.ThumbnailImagesPath, Fragments[CurrentPhotoIndex].LocalFileName, Fragments[CurrentPhotoIndex].PostId, degree, ref localImageFile, AppState.Dal);
					if (!string.IsNullOrEmpty(localImageFile))
					{
						Fragments[CurrentPhotoIndex].LocalFileName = localImageFile;
					}
				} catch (Exception ex) {
					RunOnUiThread (() => Toast.MakeText (this, "Photo could not be rotated.", ToastLength.Short).Show ());
				}
			});

			if (Fragments [CurrentPhotoIndex].Fragment != null) 
			{
				await Fragments [CurrentPhotoIndex].Fragment.ResetImage (false);
			}	

			if (spi != null) 
			{
				spi.Cancel ();
				spi = null;
			}
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			int id = item.ItemId;
			switch (id) 
			{
			// Clears the application's reference to this viewer before finishing, as OnBackPressed
			// does.
			case Android.Resource.Id.Home:
				(this.Application as MainApp).ActivityGalleryViewer = null;
				Finish ();
				break;
			case Resource.Id.menuOpen:
				// Resolves the file under ImageRootPath. On Honeycomb and later it opens a
				// FileProvider URI under the authority package name + ".provider" with read
				// permission granted. Otherwise the file is scanned first, and OnScanCompleted
				// opens the result.
				string localFile = Path.Combine (ImageRootPath, Fragments [CurrentPhotoIndex].LocalFileName);
				if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
				{
					using (Java.IO.File file = new Java.IO.File (localFile))
					{
						Intent intent = new Intent (Intent.ActionView);
						var uri = FileProvider.GetUriForFile (this, ApplicationContext.PackageName + ".provider", file);
						intent.SetDataAndType (uri, "image/*");
						intent.AddFlags (Android.Content.ActivityFlags.NewDocument);
						intent.AddFlags (Android.Content.ActivityFlags.GrantReadUriPermission);
						StartActivity (intent);
					}
				}
				else
				{
					MediaScannerConnection.ScanFile (this, new String[] { localFile }, null, this);
				}
				break;

			case Resource.Id.menuRotateRight:
				// Right rotation is 90 degrees and left is 270, so both turn in the same direction
				// and left is three quarter turns.
				RotateImage (90);
				break;

			case Resource.Id.menuRotateLeft:
				RotateImage (270);
				break;

			// Shares the current image through the same FileProvider authority with read
			// permission granted to the receiving app.
			case Resource.Id.menuShare:
				string localImageFile = Path.Combine (ImageRootPath, Fragments [CurrentPhotoIndex].LocalFileName);
				using (Java.IO.File imageFile = new Java.IO.File (localImageFile))
				{
					Intent sendIntent = new Intent(Intent.ActionSend);
					sendIntent.SetType ("image/*");
					var imageUri = FileProvider.GetUriForFile (this, ApplicationContext.PackageName + ".provider", imageFile);
					sendIntent.PutExtra (Intent.ExtraStream, imageUri);
					sendIntent.AddFlags (Android.Content.ActivityFlags.GrantReadUriPermission);
					StartActivity (sendIntent);
				}
				break;
			}
			return true;
		}

		/// <summary>
		/// Central point for page changes: it updates the index, the saved post fields, the "n of
		/// total" title and menu visibility, then runs a delayed garbage collection on a worker
		/// thread.
		/// </summary>
		public void OnPhotoChanged(int imgIdx)
		{
			CurrentPhotoIndex = imgIdx;
			postId = Fragments[imgIdx].PostId;
			localFileName = Fragments[imgIdx].LocalFileName;
			tvTitle.Text = (imgIdx + 1).ToString () + " of " + Fragments.Count.ToString ();
			SetMenuState (Fragments [imgIdx].IsActive);
			Task.Run (() => {
				System.Threading.Thread.Sleep(1000);
				GC.Collect();
			});
		}
			
		/// <summary>
		/// Keeps the menu items so SetMenuState can toggle them later; with no photos loaded, all
		/// actions are hidden.
		/// </summary>
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.gallery_view, menu);
			shareMenuItem = menu.FindItem(Resource.Id.menuShare);
			rotateRightMenuItem = menu.FindItem (Resource.Id.menuRotateRight);
			rotateLeftMenuItem = menu.FindItem (Resource.Id.menuRotateLeft);
			openMenuItem = menu.FindItem (Resource.Id.menuOpen);
			if (Fragments.Count > 0) {
				SetMenuState (Fragments [CurrentPhotoIndex].IsActive);
			} else {
				SetMenuState (false);
			}
			return true;
		}

		/// <summary>
		/// Reached only through the pre-Honeycomb scan path; it opens the scanned media URI in a
		/// viewer.
		/// </summary>
		public void OnScanCompleted (string path, Android.Net.Uri uri)
		{
			Intent intent = new Intent (Intent.ActionView);
			intent.SetDataAndType (uri, "image/*");
			intent.AddFlags (Android.Content.ActivityFlags.NewDocument);
			StartActivity (intent);
		}

		/// <summary>
		/// Each action is visible only when the photo is active and the full list has loaded; the
		/// null checks cover calls made before the menu is created.
		/// </summary>
		public void SetMenuState(bool flag)
		{
			if (shareMenuItem != null) {
				shareMenuItem.SetVisible (flag && IsZoomEnabled);
			}
			if (rotateRightMenuItem != null) {
				rotateRightMenuItem.SetVisible (flag && IsZoomEnabled);
			}
			if (rotateLeftMenuItem != null) {
				rotateLeftMenuItem.SetVisible (flag && IsZoomEnabled);
			}
			if (openMenuItem != null) {
				openMenuItem.SetVisible (flag && IsZoomEnabled);
			}
		}

		/// <summary>
		/// Hands the postIds string unchanged to InstAppMsgService as a "DeleteLocalPosts" command.
		/// </summary>
		public void DeletePosts(Context context, string postIds)
		{
			var intent = new Intent(context, typeof(InstAppMsgService));
			intent.PutExtra ("cmd", "DeleteLocalPosts");
			intent.PutExtra ("postIds", postIds);
			StartService (intent);
		}
	}

	/// <summary>
	/// ViewPager whose swiping can be switched off; every constructor enables it.
	/// </summary>
	public class GalleryViewPager : ViewPager
	{
		public bool IsSwipeEnabled { get; set; }

		public GalleryViewPager(Context context) : base(context) 
		{
			IsSwipeEnabled = true;
		}

		public GalleryViewPager(Context context, Android.Util.IAttributeSet attrs): base(context, attrs) 
		{
			IsSwipeEnabled = true;
		}

		public GalleryViewPager(IntPtr javaReference, JniHandleOwnership ownership) : base(javaReference, ownership) 
		{
			IsSwipeEnabled = true;
		}

		/// <summary>
		/// When swiping is disabled, or the base handler throws, the event is reported as unhandled
		/// so the pager does not move.
		/// </summary>
		public override bool OnTouchEvent (MotionEvent e)
	   {
		   try
		   {
			   if (this.IsSwipeEnabled)
			   {
				   return base.OnTouchEvent(e);
			   }
		   }
		   catch(Exception ex)
		   {
		   }

		   return false;
	   }

		public override bool OnInterceptTouchEvent (MotionEvent ev)
	   {
		   try
		   {
			   if (this.IsSwipeEnabled)
			   {
				   return base.OnInterceptTouchEvent(ev);
			   }
		   }
		   catch(Exception ex)
		   {
		   }

		   return false;
	   }
	}

	/// <summary>
	/// Forwards each newly selected page index to the viewer's OnPhotoChanged.
	/// </summary>
	public class GalleryViewerOnPageChangeListener : ViewPager.SimpleOnPageChangeListener
	{
		readonly GalleryViewer viewer;

		public GalleryViewerOnPageChangeListener(GalleryViewer v)
		{
			viewer = v;
		}

		public override void OnPageSelected (int position)
		{
			viewer.OnPhotoChanged (position);
		}
	}

	/// <summary>
	/// Depth effect: pages leaving to the left slide normally, while the page on the right fades
	/// and shrinks in place. At position 0.5, alpha is 0.5, TranslationX is -0.5 × width and scale
	/// is 0.75 + 0.25 × 0.5 = 0.875.
	/// </summary>
	public class DepthPageTransformer : Java.Lang.Object, ViewPager.IPageTransformer
	{
		const float MIN_SCALE = 0.75f;

		public void TransformPage (Android.Views.View page, float position)
		{
			int pageWidth = page.Width;

			if (position < -1) 
			{ // [-Infinity,-1)
			  // This page is way off-screen to the left.
				page.Alpha = 0;

			} 
			else if (position <= 0) 
			{ // [-1,0]
			  // Use the default slide transition when moving to the left page
				page.Alpha = 1;
				page.TranslationX = 0;
				page.ScaleX = 1;
				page.ScaleY = 1;

			} 
			else if (position <= 1) 
			{ // (0,1]
			  // Fade the page out.
				page.Alpha = 1 - position;

				// Counteract the default slide transition
				page.TranslationX = pageWidth * -position;

				// Scale the page down (between MIN_SCALE and 1)
				float scaleFactor = MIN_SCALE + (1 - MIN_SCALE) * (1 - Math.Abs (position));
				page.ScaleX = scaleFactor;
				page.ScaleY = scaleFactor;

			} 
			else 
			{ // (1,+Infinity]
			  // This page is way off-screen to the right.
				page.Alpha = 0;
			}
		}
	}

	/// <summary>
	/// Declared config changes keep the activity alive through rotation and resize, so the loaded
	/// document is not reloaded.
	/// </summary>
	[Activity (Label = "DocumentViewer", Theme = "@style/AppTheme.NoActionBar", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class DocViewer : DocViewerBase
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.doc_viewer_layout);
			// Dv must be assigned before InitViewer, which works with the web view through it.
			Dv = FindViewById<WebView> (Resource.Id.webView);
			InitViewer ();
			Toast.MakeText (this, "Document is loading...", ToastLength.Long).Show ();
		}
	}

	/// <summary>
	/// Same pattern as GalleryPagerAdapter, sized from PhotoViewer.Fragments; PositionNone forces
	/// pages to rebuild on each data change.
	/// </summary>
	public class PhotoPagerAdapter : FragmentStatePagerAdapter
	{
		public PhotoViewer Viewer { get; set; }

		public override int Count 
		{
			get { return this.Viewer.Fragments.Count; }
		}

		public PhotoPagerAdapter (AndroidX.Fragment.App.FragmentManager fm) : base (fm)
		{
		}

		public override AndroidX.Fragment.App.Fragment GetItem (int position)
		{
			PhotoViewerFragment f = new PhotoViewerFragment (Resource.Drawable.image_picture_photo);
			f.Position = position;
			return f ;
		}

		public override int GetItemPosition (Java.Lang.Object objectValue)
		{
			return PositionNone;
		}
	}

	/// <summary>
	/// Per-page record for PhotoViewer; Fragment holds the page fragment once one is attached.
	/// </summary>
	public class PhotoFragmentData
	{
		public string Container { get; set; }
		public string ResFileName { get; set; }
		public string ResExtension { get; set; }
		public string ShareTitle { get; set; }
		public string Title1 { get; set; }
		public string Title2 { get; set; }
		public string Title3 { get; set; }
		public string Title4 { get; set; }
		public string Title5 { get; set; }
		public bool IsActive { get; set; }
		public PhotoViewerFragment Fragment { get; set; }
	}
}
