/*
 * Init opens the system picker for any file type. The answer arrives in OnActivityResult, which
 * finishes the activity when nothing was picked. Otherwise it copies the picked content to a temp
 * file and sends it through NewPost.Send as a Type 3 post.
 */
using Android.App;
using Android.Content;

namespace AppLib
{
    // Asks another app for a file and sends it as a file post.
    public class FileMessageBase : PxtDroidCore.Activity
    {
        const int PickFileRequest = 1;

        public void Init()
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            StartActivityForResult(intent, PickFileRequest);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode != Result.Ok)
            {
                Finish();
                return;
            }

            NewPost.Send(this, new Post { Type = 3 }, NewPost.CopyToTemp(this, data.Data));
        }
    }
}
