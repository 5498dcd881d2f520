using System;
using Android.Content;

namespace AppLib
{
    // Hands the app's local broadcasts to an activity on its UI thread: the action, the "code" extra and the intent.
    public class AppServiceBroadcastReceiver : BroadcastReceiver
    {
        readonly Func<string, int, Intent, bool> callback;
        readonly Android.App.Activity owner;

        public AppServiceBroadcastReceiver(Func<string, int, Intent, bool> callback, Android.App.Activity owner)
        {
            this.callback = callback;
            this.owner = owner;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            owner.RunOnUiThread(() => callback(intent.Action, intent.GetIntExtra("code", 0), intent));
        }
    }
}
