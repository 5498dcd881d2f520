using Android.App;
using Android.Content;
using Android.OS;

namespace AppLib
{
    [Service]
    public class InstMsgSyncService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
