using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace AppLib
{
    // An ImageView for photos whose Enabled switches zoom on and off. Nothing zooms it here yet, so its image stays
    // fitted into the view, and the attacher reports that rect when the image changes and when zoom is switched.
    public class PhotoView : ImageView
    {
        PhotoViewAttacher attacher;

        public PhotoView(Context context) : base(context)
        {
            attacher = new PhotoViewAttacher(this);
        }

        public PhotoView(Context context, IAttributeSet attr) : base(context, attr)
        {
            attacher = new PhotoViewAttacher(this);
        }

        public PhotoView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            attacher = new PhotoViewAttacher(this);
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                attacher?.Update();
            }
        }

        public override void SetImageBitmap(Bitmap bm)
        {
            base.SetImageBitmap(bm);
            attacher?.Update();
        }

        public override void SetImageResource(int resId)
        {
            base.SetImageResource(resId);
            attacher?.Update();
        }

        public void SetOnMatrixChangeListener(PhotoViewAttacher.IOnMatrixChangedListener listener)
        {
            attacher.SetOnMatrixChangeListener(listener);
        }
    }

    // Keeps the image of an ImageView fitted into the view and tells the listener where it is drawn.
    public class PhotoViewAttacher
    {
        readonly ImageView imageView;
        IOnMatrixChangedListener matrixChangeListener;

        public PhotoViewAttacher(ImageView imageView)
        {
            this.imageView = imageView;
        }

        public void SetOnMatrixChangeListener(IOnMatrixChangedListener listener)
        {
            matrixChangeListener = listener;
        }

        // Fits the image into the view, centred, and reports the rect it is drawn in.
        public void Update()
        {
            Drawable d = imageView.Drawable;
            if (matrixChangeListener == null || d == null || d.IntrinsicWidth <= 0 || d.IntrinsicHeight <= 0)
            {
                return;
            }
            float scale = Math.Min(imageView.Width / (float)d.IntrinsicWidth, imageView.Height / (float)d.IntrinsicHeight);
            float width = d.IntrinsicWidth * scale;
            float height = d.IntrinsicHeight * scale;
            float left = (imageView.Width - width) / 2;
            float top = (imageView.Height - height) / 2;
            matrixChangeListener.OnMatrixChanged(new RectF(left, top, left + width, top + height));
        }

        public interface IOnMatrixChangedListener
        {
            void OnMatrixChanged(RectF rect);
        }
    }
}
