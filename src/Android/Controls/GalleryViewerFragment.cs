/*
 * Shows one gallery photo in a zoomable view. It decodes the image file asynchronously and falls
 * back to a placeholder when there is no usable image. Each instance reads and updates the hosting
 * GalleryViewer's Fragments entry at index Position: it registers itself there, reads the file
 * name and posting time, and writes back IsActive. When this page is the current one, it also
 * refreshes the viewer's menu. A matrix listener turns pager swiping off while the zoomed image is
 * larger than the screen. Position must be set before the view is created, because every lookup
 * indexes Fragments with it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Widget;

using AndroidX.Fragment.App;
using ExplorerLib;
using AppLib;

namespace institute
{
	// Instances of this class are fragments representing a single
	// object in our collection.
	public class GalleryViewerFragment : Fragment
    {
        View view;
        public PhotoView imgView;
        ProgressBar pbImgView;
        public int PlaceholderPhotoResId;

        public int Position { get; set; }

        /// <summary>
        /// OnDestroy clears this fragment's slot in the shared Fragments list only while this is
        /// false. OnCreateView resets it to false on every creation.
        /// </summary>
        public bool Deleted { get; set; }

        public GalleryViewerFragment(int placeholderPhotoResId)
        {
            PlaceholderPhotoResId = placeholderPhotoResId;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            (Activity as GalleryViewer).Fragments[Position].Fragment = this;
            Deleted = false;

            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.gallery_viewer_fragment, container, false);

            imgView = view.FindViewById<PhotoView>(Resource.Id.imgView);
            // The image stays hidden and the spinner stays shown until ResetImage swaps them after
            // loading.
            imgView.Visibility = ViewStates.Invisible;

            pbImgView = view.FindViewById<ProgressBar>(Resource.Id.pbImgView);
            pbImgView.Visibility = ViewStates.Visible;

            imgView.SetOnMatrixChangeListener(new MatrixChangeListener(this));

            // This call is not awaited, so the view is returned while the file is still decoding.
            // fromCreate is true so that ResetImage skips disposing the view's Resources on the
            // first load.
            ResetImage(true);

            SetDetails();

            return view;
        }

        public override void OnDestroy()
        {
            // The slot is released only while the fragment is still registered, so the shared
            // entry is not touched once Deleted is set.
            if (!Deleted)
            {
                (Activity as GalleryViewer).Fragments[Position].Fragment = null;
            }

            base.OnDestroy();

            // Native view wrappers are released after the base teardown. imgView is set to null so
            // that a ResetImage still awaiting its decode can see that the fragment is gone.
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
            // Zoom stays off on inactive pages (placeholders or failed decodes) whatever flag is
            // passed.
            if (imgView != null)
                imgView.Enabled = (Activity as GalleryViewer).Fragments[Position].IsActive && flag;
        }

        void SetDetails()
        {
            var fragData = (Activity as GalleryViewer).Fragments[Position];
            var tvDate = view.FindViewById<TextView>(Resource.Id.tvDate);
            // The time is shown in local time as day, abbreviated month and 24-hour time.
            tvDate.Text = fragData.PostedAt.ToLocalTime().ToString("dd-MMM HH:mm");
        }

		/// <summary>
		/// Picks one of three outcomes: the placeholder (empty file name or missing file), the
		/// decoded bitmap, or the placeholder again if decoding returns null. It returns true on
		/// every path, including when imgView is already null.
		/// </summary>
		public async Task<bool> ResetImage(bool fromCreate = false)
		{
            var fragData = (Activity as GalleryViewer).Fragments[Position];
            
            if (imgView != null)
            {
                // On a reload, the previous Resources of the view are disposed before a new image
                // is set.
                if (!fromCreate)
                    imgView.Resources.Dispose();

                if (string.IsNullOrEmpty(fragData.LocalFileName))
                {
                    fragData.IsActive = false;
                    imgView.SetImageResource(PlaceholderPhotoResId);
                    imgView.Enabled = false;
                }
                else
                {
                    string path = System.IO.Path.Combine((Activity as GalleryViewer).ImageRootPath, fragData.LocalFileName);

                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        // The fragment can be destroyed during this await, which is why imgView is
                        // checked again before it is used.
                        Bitmap bmp = await BitmapFactory.DecodeFileAsync(path);

                        try
                        {
                            if (imgView != null)
                            {
                                if (bmp != null)
                                {
                                    fragData.IsActive = true;
                                    imgView.SetImageBitmap(bmp);
                                    imgView.Enabled = (Activity as GalleryViewer).IsZoomEnabled;
                                }
                                else
                                {
                                    fragData.IsActive = false;
                                    imgView.SetImageResource(PlaceholderPhotoResId);
                                    imgView.Enabled = false;
                                }
                            }
                        }
                        finally
                        {
                            bmp?.Dispose();
                        }

                    }
                    else
                    {
                        fragData.IsActive = false;
                        imgView.SetImageResource(PlaceholderPhotoResId);
                        imgView.Enabled = false;
                    }

                }

                // The fragment is destroyed when the viewer closes while the photo decodes.
                if (imgView == null)
                    return true;

                imgView.Visibility = ViewStates.Visible;
                pbImgView.Visibility = ViewStates.Gone;

                // Only the page currently shown drives the viewer's menu state, so pages loading
                // in the background do not change it.
                if ((Activity as GalleryViewer).CurrentPhotoIndex == Position)
                    (Activity as GalleryViewer).SetMenuState(fragData.IsActive);

            }

            return true;
        }

    }

    class MatrixChangeListener : Java.Lang.Object, PhotoViewAttacher.IOnMatrixChangedListener
    {
        GalleryViewerFragment fragment;

        public MatrixChangeListener(GalleryViewerFragment frag)
        {
            fragment = frag;
        }

        public void OnMatrixChanged(RectF rect)
        {
            GalleryViewer viewer = fragment.Activity as GalleryViewer;

            // The 5-pixel margin absorbs rounding. With a screen width of 1080, a rect 1084 wide
            // still allows swiping, while 1090 blocks it so that horizontal drags pan the zoomed
            // image instead of changing the page.
            if (rect.Width() <= viewer.ScreenWidth + 5 && rect.Height() <= viewer.ScreenHeight + 5)
                viewer.PhotoPager.IsSwipeEnabled = true;
            else
                viewer.PhotoPager.IsSwipeEnabled = false;
        }
    }

}
