/*
 * Init opens a picker limited to images. OnActivityResult copies the picked image to a temp file
 * and previews it in a dialog. Only Send posts it, as Type 2; Cancel, or a cancelled picker,
 * finishes the activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace AppLib
{
    // Asks another app for a photo, shows it in a prompt and sends it as an image post.
    public class GalleryPhotoMessageBase : PxtDroidCore.Activity
    {
        const int PickImageRequest = 1;

        /// <summary>
        /// The prompt's layout and the ImageView id inside it; both must be set before a picker
        /// result arrives.
        /// </summary>
        public int ImagePostPromptResId { get; set; }
        public int ImgPromptResId { get; set; }

        public void Init()
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("image/*");
            StartActivityForResult(intent, PickImageRequest);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode != Result.Ok)
            {
                Finish();
                return;
            }

            // The same temp copy is decoded for the preview and then sent, so the preview shows
            // the file that is posted.
            string photoPath = NewPost.CopyToTemp(this, data.Data);

            View promptView = LayoutInflater.Inflate(ImagePostPromptResId, null);
            promptView.FindViewById<ImageView>(ImgPromptResId).SetImageBitmap(BitmapFactory.DecodeFile(photoPath));

            // Because the dialog is not cancelable, it can only close through Send or Cancel.
            new AndroidX.AppCompat.App.AlertDialog.Builder(this)
                .SetView(promptView)
                .SetPositiveButton("Send", (s, e) => NewPost.Send(this, new Post { Type = 2 }, photoPath))
                .SetNegativeButton("Cancel", (s, e) => Finish())
                .SetCancelable(false)
                .Create()
                .Show();
        }
    }
}
