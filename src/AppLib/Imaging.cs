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

        // Rotates the image file in place; degree is 90 (right) or 270 (left).
        public static void RotateImage(string folder, string fileName, int degree)
        {
            string path = Path.Combine(folder, fileName);
            WriteRotated(path, path, degree);
        }

        // Writes the rotated image to a new file, because other posts may share the old one, with its thumbnail,
        // and points the post at it. newLocalFileName stays empty when the image could not be read.
        public static void RotatePostImage(string messageFilesPath, string thumbnailsPath, string localFileName, int postId, int degree, ref string newLocalFileName, InstituteDal dal)
        {
            string fileName = Guid.NewGuid().ToString("N") + Path.GetExtension(localFileName);
            if (!WriteRotated(Path.Combine(messageFilesPath, localFileName), Path.Combine(messageFilesPath, fileName), degree))
            {
                return;
            }
            CreateThumbnail(Path.Combine(messageFilesPath, fileName), Path.Combine(thumbnailsPath, fileName));
            dal.Execute("update Post set LocalImageFileName = ? where ID = ?", fileName, postId);
            newLocalFileName = fileName;
        }

        static bool WriteRotated(string sourcePath, string targetPath, int degree)
        {
            using (Bitmap image = BitmapFactory.DecodeFile(sourcePath))
            {
                if (image == null)
                {
                    return false;
                }
                using (Matrix matrix = new Matrix())
                {
                    matrix.PostRotate(degree);
                    using (Bitmap rotated = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true))
                    using (FileStream stream = File.Create(targetPath))
                    {
                        bool png = Path.GetExtension(targetPath).Equals(".png", StringComparison.OrdinalIgnoreCase);
                        rotated.Compress(png ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg, 90, stream);
                    }
                }
            }
            return true;
        }
    }
}
