using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace AppLib
{
    public class PhotoView : ImageView
    {
        public PhotoView(Context context) : base(context)
        {
        }

        public PhotoView(Context context, IAttributeSet attr) : base(context, attr)
        {
        }

        public PhotoView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void SetOnMatrixChangeListener(PhotoViewAttacher.IOnMatrixChangedListener listener)
        {
        }
    }

    public class PhotoViewAttacher
    {
        public interface IOnMatrixChangedListener
        {
            void OnMatrixChanged(RectF rect);
        }
    }
}
