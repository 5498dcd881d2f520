/*
 * Hosts one of three fragments in a single container and keeps a reference only to the messages
 * fragment, which is null while another one is shown. Everything about messages goes through that
 * reference: the local broadcasts received between OnStart and OnStop, the refresh and delete-all
 * menu items, and the back key. The new-message menu items start their own activities whatever
 * fragment is shown. Public helpers clear the app's notifications and request the notification
 * permission.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.LocalBroadcastManager.Content;
using AppLib;

namespace institute
{
    // The main screen: the toolbar, one of MessageFragment, StudentZoneFragment and TheSchoolFragment, and the row that switches them.
    [Activity(Label = "institute", MainLauncher = true, Theme = "@style/AppTheme")]
    public class Home : PxtDroidCore.Activity
    {
        public AndroidX.AppCompat.Widget.Toolbar AppToolbar;
        public IMenu MessageOptionMenu;

        MainState AppState;
        MessageFragment messageFragment;
        AppServiceBroadcastReceiver bcReceiver;
        bool notificationPermissionAsked;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // MainApp builds AppState in its own OnCreate, which Android runs before any activity
            // is created, so it is set here.
            AppState = (Application as MainApp).AppState;

            SetContentView(Resource.Layout.home);
            AppToolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(AppToolbar);

            // Each tap builds a new fragment, so the one it replaces keeps none of its state.
            FindViewById<Button>(Resource.Id.btnMessages).Click += (s, e) => ShowFragment(new MessageFragment());
            FindViewById<Button>(Resource.Id.btnStudentZone).Click += (s, e) => ShowFragment(new StudentZoneFragment());
            FindViewById<Button>(Resource.Id.btnTheSchool).Click += (s, e) => ShowFragment(new TheSchoolFragment());

            // A link to open, for example from a notification, is opened by The School.
            if (string.IsNullOrEmpty(Intent.GetStringExtra("targetLink")))
            {
                ShowFragment(new MessageFragment());
            }
            else
            {
                ShowFragment(new TheSchoolFragment());
            }
        }

        void ShowFragment(AndroidX.Fragment.App.Fragment fragment)
        {
            // Non-null only while the messages fragment is shown; events, menu items and the back
            // key all branch on this.
            messageFragment = fragment as MessageFragment;
            // The transaction is not added to the back stack, so back never returns to the
            // replaced fragment.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, fragment).Commit();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Registered in OnStart and removed in OnStop, so events arrive only while the screen
            // is visible; a broadcast sent while stopped is missed, not queued.
            bcReceiver = new AppServiceBroadcastReceiver(OnEventReceived, this);
            IntentFilter filter = new IntentFilter();
            filter.AddAction("NewPostReceived");
            filter.AddAction("PostDeleted");
            filter.AddAction("PostProgress");
            filter.AddAction("MsgSyncFinished");
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(bcReceiver, filter);
        }

        protected override void OnStop()
        {
            base.OnStop();
            LocalBroadcastManager.GetInstance(this).UnregisterReceiver(bcReceiver);
            // Cleared so the next OnStart registers a fresh receiver.
            bcReceiver = null;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // When the shared state asks for it, leaving this screen ends the activity instead of
            // keeping it in the back stack.
            if (AppState.FinishOnPause)
            {
                Finish();
            }
        }

        bool OnEventReceived(string api, int code, Intent intent = null)
        {
            // With another fragment shown the event has nowhere to go and is dropped; the result
            // is true in every case.
            if (messageFragment == null)
            {
                return true;
            }

            switch (api)
            {
                case "NewPostReceived":
                case "PostDeleted":
                    messageFragment.OnMessageUpdated();
                    break;
                case "PostProgress":
                    // Here code carries the progress and the key extra names the post; the intent
                    // must be non-null for this action, or GetStringExtra throws.
                    messageFragment.UpdatePostProgress(intent.GetStringExtra("key"), code);
                    break;
                case "MsgSyncFinished":
                    // A finished sync turns the refresh indicator off and then reloads the
                    // messages.
                    messageFragment.SetRefreshIndicator(false);
                    messageFragment.OnMessageUpdated();
                    break;
            }
            return true;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.home_menu, menu);
            // Kept in a public field so the inflated menu's items can be reached later.
            MessageOptionMenu = menu;
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.message_refresh:
                    // Refresh and delete-all do something only while messages are shown; otherwise
                    // ?. turns them into no-ops.
                    messageFragment?.InitMessageSync(true);
                    break;
                case Resource.Id.message_new_text:
                    StartActivity(new Intent(this, typeof(TextMessage)));
                    break;
                case Resource.Id.message_new_photo:
                    StartActivity(new Intent(this, typeof(GalleryPhotoMessage)));
                    break;
                case Resource.Id.message_new_file:
                    StartActivity(new Intent(this, typeof(FileMessage)));
                    break;
                case Resource.Id.message_delete_all:
                    messageFragment?.InitDeleteAllPosts();
                    break;
            }
            // Every item, including ids not listed above, is reported as handled.
            return true;
        }

        public override void OnBackPressed()
        {
            // Back from Student Zone or The School returns to messages; only from messages does it
            // leave the activity.
            if (messageFragment == null)
            {
                ShowFragment(new MessageFragment());
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public void ResetNotificationCount()
        {
            ((NotificationManager)GetSystemService(NotificationService)).CancelAll();
        }

        public void InitNotificationPermission(bool forcePrompt)
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) == (int)Permission.Granted)
            {
                return;
            }

            // Without forcePrompt the prompt appears at most once per activity instance, since the
            // flag is an instance field and resets when the activity is recreated.
            if (forcePrompt || !notificationPermissionAsked)
            {
                notificationPermissionAsked = true;
                // Request code 1 identifies this request in the permission result.
                ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.PostNotifications }, 1);
            }
        }
    }
}
