using System;
using Android.App;
using Android.Content;
using Android.Net;

namespace AppLib
{
    // App-wide values kept in the "general" preferences.
    public static class Global
    {
        static ISharedPreferences Preferences => Application.Context.GetSharedPreferences("general", FileCreationMode.Private);

        public static int GetUnreadMesageCount()
        {
            return Preferences.GetInt("UnreadMessageCount", 0);
        }

        public static void ResetUnreadMessageCount()
        {
            Preferences.Edit().PutInt("UnreadMessageCount", 0).Commit();
        }

        public static void IncreaseUnreadMessageCount(int count)
        {
            Preferences.Edit().PutInt("UnreadMessageCount", GetUnreadMesageCount() + count).Commit();
        }

        // 0: no connection; otherwise the connection's type + 1.
        public static int GetInternetConnectionType()
        {
            var connectivity = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            NetworkInfo info = connectivity.ActiveNetworkInfo;
            return info == null || !info.IsConnected ? 0 : (int)info.Type + 1;
        }

        // A post was written while offline and has not been sent yet.
        public static bool GetSyncPending()
        {
            return Preferences.GetBoolean("SyncPending", false);
        }

        public static void SetSyncPending(bool pending)
        {
            Preferences.Edit().PutBoolean("SyncPending", pending).Commit();
        }

        // Posts newer than this date, set by the institute, are not deleted. A year of 2000 or less means no limit.
        public static DateTime GetMsgDeleteDt()
        {
            return new DateTime(Preferences.GetLong("MsgDeleteDt", 0), DateTimeKind.Utc);
        }

        public static void SetMsgDeleteDt(DateTime deleteDt)
        {
            Preferences.Edit().PutLong("MsgDeleteDt", deleteDt.Ticks).Commit();
        }
    }
}
