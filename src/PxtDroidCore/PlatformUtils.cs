/*
 * Thin wrappers over Android services: a private SharedPreferences lookup, the data folder from
 * FileUtils, and opening a local file in another app through a view intent.
 */
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;

namespace PxtDroidCore
{
    public static class PlatformUtils
    {
        public static string GetStringPreference(string prefsName, string key, string defValue)
        {
            return Android.App.Application.Context.GetSharedPreferences(prefsName, FileCreationMode.Private).GetString(key, defValue);
        }

        public static string GetAppDataDirectoryPath()
        {
            return FileUtils.GetAppDataDirectoryPath();
        }

        // Hands the file to another app through the FileProvider, with the MIME type of its extension.
        public static void OpenFileInOtherApp(Context context, string filePath)
        {
            string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(filePath));
            using (Java.IO.File file = new Java.IO.File(filePath))
            {
                Intent intent = new Intent(Intent.ActionView);
                // The authority is the package name plus .provider and must match the declared
                // FileProvider; GetUriForFile throws if the file lies outside its configured
                // paths.
                intent.SetDataAndType(FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", file), string.IsNullOrEmpty(mimeType) ? "*/*" : mimeType);
                // Without this grant the receiving app cannot read the content URI.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.AddFlags(ActivityFlags.NewDocument);
                context.StartActivity(intent);
            }
        }
    }
}
