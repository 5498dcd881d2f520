/*
 * Helpers for the app's private storage: finding its data folder, and copying or moving one file
 * there.
 */
using System.IO;

namespace PxtDroidCore
{
    public static class FileUtils
    {
        // The app's private data folder, which holds LocalData/ and temp/.
        public static string GetAppDataDirectoryPath()
        {
            return Android.App.Application.Context.FilesDir.AbsolutePath;
        }

        public static void CopyFile(string sourcePath, string destinationPath, bool overwrite, bool deleteSource, bool createFolder)
        {
            if (createFolder)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
            }
            // File.Copy throws if the destination exists and overwrite is false, so in that case
            // the source is never deleted.
            File.Copy(sourcePath, destinationPath, overwrite);
            if (deleteSource)
            {
                File.Delete(sourcePath);
            }
        }
    }
}
