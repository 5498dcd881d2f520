/*
 * The Application subclass that builds the shared MainState once at process start and holds the
 * current gallery and photo viewer activities for other screens to reach.
 */
using System;
using Android.App;
using Android.Runtime;

namespace institute
{
    [Application]
    public class MainApp : Application
    {
        public MainState AppState { get; private set; }

        public GalleryViewer ActivityGalleryViewer { get; set; }

        public PhotoViewer ActivityPhotoViewer { get; set; }

        /// <summary>
        /// Lets the Android runtime create this class around its Java peer.
        /// </summary>
        public MainApp(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            AppState = new MainState(this);
        }
    }
}
