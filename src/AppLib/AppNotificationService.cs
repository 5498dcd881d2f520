using Android.Content;

namespace AppLib
{
    public static class AppNotificationService
    {
        public static void Register(Context context)
        {
        }
    }
}
