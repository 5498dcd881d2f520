// Stands in for the Android platform (Android.App), which cannot run here.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public static Context Context => Device.Current.App;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextThemeWrapper
    {
        internal View ContentView;
        internal Menu OptionsMenu;
        internal bool Stopped;
        Window window;

        public Intent Intent { get; set; }

        public Application Application => Device.Current.App;

        public string Title { get; set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public IWindowManager WindowManager => new WindowManagerImpl();

        public Window Window => window ??= new Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory([Android.Runtime.GeneratedEnum] TrimMemory level)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(layoutResID, null);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            Device.Current.RunOnUiThread(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Device.Current.StartActivity(intent, this, requestCode);
        }

        public void Finish()
        {
            Device.Current.Post(() => Device.Current.FinishActivity(this));
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal virtual void PerformStart() => OnStart();

        internal void PerformRestart() => OnRestart();

        internal virtual void PerformResume() => OnResume();

        internal virtual void PerformPause() => OnPause();

        internal virtual void PerformStop() => OnStop();

        internal virtual void PerformDestroy() => OnDestroy();

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay => new Display();
        }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.NotSticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StopSelf()
        {
            Device.Current.StopService(this);
        }

        /// <summary>
        /// Only marks the service as foreground on the device. The id and notification are ignored,
        /// so nothing reaches Device notifications. Android instead shows the given notification
        /// for as long as the service stays in the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            Device.Current.SetForeground(this, true);
        }

        /// <summary>
        /// The flags are ignored in this stub. On Android, Remove also takes away the foreground
        /// notification.
        /// </summary>
        public void StopForeground(StopForegroundFlags flags)
        {
            Device.Current.SetForeground(this, false);
        }
    }

    [Flags]
    public enum StopForegroundFlags
    {
        Remove = 1,
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }

        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    // A dialog is a window over the activity; the device console shows it and its buttons.
    public class Dialog : Java.Lang.Object
    {
        internal string DialogTitle;
        internal string DialogMessage;
        internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();
        internal bool IsCancelable = true;
        internal View ContentView;

        public Dialog(Context context)
        {
        }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public bool IsShowing { get; private set; }

        public void SetCancelable(bool flag)
        {
            IsCancelable = flag;
        }

        public virtual void SetMessage(string message)
        {
            DialogMessage = message;
        }

        public void Show()
        {
            IsShowing = true;
            Device.Current.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Device.Current.Dialogs.Remove(this);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            if (IsShowing)
            {
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
            Dismiss();
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CancelAll()
        {
            Device.Current.Notifications.Clear();
        }

        /// <summary>
        /// The body is empty here, so Notify works without any channel having been created. On
        /// Android 8 and later, a notification posted to a channel that was never created is not
        /// shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        // Shown in the status bar, that is in Device.Notifications, from the UI thread.
        public void Notify(int id, Notification notification)
        {
            Device.Current.Post(() => Device.Current.Notifications[id] = notification.Title + ": " + notification.Text);
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public override void SetMessage(string message)
        {
            DialogMessage = message;
        }
    }
}

namespace Android.Content
{
    public class ContextThemeWrapper : ContextWrapper
    {
    }
}
