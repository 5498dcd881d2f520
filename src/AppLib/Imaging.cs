using System;
using System.IO;
using Android.Graphics;

namespace AppLib
{
    public static class Imaging
    {
        const int ThumbnailSize = 200;

        // Writes a JPEG thumbnail of the image, at most ThumbnailSize pixels on its longer side.
        public static void CreateThumbnail(string imagePath, string thumbnailPath)
        {
            using (Bitmap image = BitmapFactory.DecodeFile(imagePath))
            {
                if (image == null)
                {
                    return;
                }
                float scale = Math.Min(1f, ThumbnailSize / (float)Math.Max(image.Width, image.Height));
                using (Bitmap thumbnail = Bitmap.CreateScaledBitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)), true))
                using (FileStream stream = File.Create(thumbnailPath))
                {
                    thumbnail.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
                }
            }
        }

        public static void RotateImage(string folder, string fileName, int degree)
        {
            throw new NotImplementedException();
        }

        public static void RotatePostImage(string messageFilesPath, string thumbnailsPath, string localFileName, int postId, int degree, ref string newLocalFileName, InstituteDal dal)
        {
            throw new NotImplementedException();
        }
    }
}
