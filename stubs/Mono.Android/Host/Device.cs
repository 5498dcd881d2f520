// Stands in for an Android device, which cannot run here: one UI thread, the activity stack, services, broadcasts and the data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;

namespace AndroidHost
{
    public class Device : IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread uiThread;
        readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        readonly HashSet<Service> foregroundServices = new HashSet<Service>();
        int startId;
        long lastWork = Environment.TickCount64;
        int running;

        Device(Application app, string dataPath)
        {
            App = app;
            DataPath = Path.GetFullPath(dataPath);
            Directory.CreateDirectory(FilesPath);
            uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            uiThread.Start();
        }

        public static Device Current { get; private set; }

        public Application App { get; }

        public string DataPath { get; }

        public string FilesPath => Path.Combine(DataPath, "files");

        // The activity stack; the last one is on screen.
        public List<Activity> Activities { get; } = new List<Activity>();

        public Activity TopActivity => Activities.LastOrDefault();

        // Intents handed to other apps (view, send, pick), in order.
        public List<Intent> SentIntents { get; } = new List<Intent>();

        public List<string> Toasts { get; } = new List<string>();

        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        // Content URIs given out by the FileProvider, with the files they stand for.
        public Dictionary<string, string> ContentFiles { get; } = new Dictionary<string, string>();

        // Notifications shown in the status bar, by id.
        public Dictionary<int, string> Notifications { get; } = new Dictionary<int, string>();

        public List<string> WakeLocks { get; } = new List<string>();

        public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        public List<Exception> Errors { get; } = new List<Exception>();

        // Intents of the services started, in order.
        public List<Intent> StartedServices { get; } = new List<Intent>();

        public string Clipboard { get; set; }

        public int MusicVolume { get; set; } = 7;

        public bool Online { get; set; } = true;

        internal AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager LocalBroadcasts { get; } = new AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager();

        internal KeyValuePair<Activity, int>? PendingResult;

        // Starts the app as the launcher does: the Application first, then its launcher activity.
        public static Device Start(Application app, Type launcher, string dataPath)
        {
            var device = new Device(app, dataPath);
            Current = device;
            device.Run(() =>
            {
                app.OnCreate();
                device.StartActivity(new Intent(app, launcher), null, -1);
            });
            return device;
        }

        public void Dispose()
        {
            queue.CompleteAdding();
            uiThread.Join(5000);
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (Errors)
                    {
                        Errors.Add(e);
                    }
                    Console.Error.WriteLine("[crash] " + e);
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Interlocked.Exchange(ref running, 0);
            }
        }

        public bool IsUiThread => Thread.CurrentThread == uiThread;

        public void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
            {
                try
                {
                    queue.Add(action);
                }
                catch (InvalidOperationException)
                {
                    // The device was switched off.
                }
            }
        }

        public void RunOnUiThread(Action action)
        {
            if (IsUiThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        // Runs on the UI thread and waits for it; an exception comes back to the caller.
        public void Run(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new TargetInvocationException(error);
            }
        }

        public T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        // Waits until the UI thread has had nothing to do for quietMillis.
        public void Settle(int quietMillis = 300, int maxMillis = 10000)
        {
            var end = Environment.TickCount64 + maxMillis;
            while (Environment.TickCount64 < end && (queue.Count > 0 || running == 1 || Environment.TickCount64 - Interlocked.Read(ref lastWork) < quietMillis))
            {
                Thread.Sleep(10);
            }
        }

        // Waits until the condition, checked on the UI thread, holds.
        public bool WaitFor(Func<bool> condition, int timeoutMillis = 10000)
        {
            var end = Environment.TickCount64 + timeoutMillis;
            while (Environment.TickCount64 < end)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>
        /// An intent with no Component opens no other app here; unlike Android, it is only recorded
        /// in SentIntents, and the asking activity gets a result only when a caller invokes
        /// AnswerPendingResult.
        /// </summary>
        internal void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            Post(() =>
            {
                if (intent.Component == null)
                {
                    SentIntents.Add(intent);
                    if (caller != null && requestCode >= 0)
                    {
                        PendingResult = new KeyValuePair<Activity, int>(caller, requestCode);
                    }
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                var attribute = intent.Component.GetCustomAttribute<ActivityAttribute>();
                activity.Title = attribute?.Label ?? intent.Component.Name;
                TopActivity?.PerformPause();
                var below = Activities.Where(a => !a.Stopped).ToList();
                Activities.Add(activity);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                var menu = new Menu();
                activity.OptionsMenu = activity.OnCreateOptionsMenu(menu) ? menu : null;
                // An activity with a dialog theme leaves the ones below it visible: they are paused, not stopped.
                if (attribute?.Theme?.Contains("Dialog") != true)
                {
                    below.ForEach(Stop);
                }
            });
        }

        static void Stop(Activity activity)
        {
            activity.PerformStop();
            activity.Stopped = true;
        }

        internal void FinishActivity(Activity activity)
        {
            int index = Activities.IndexOf(activity);
            if (index < 0)
            {
                return;
            }
            bool top = activity == TopActivity;
            if (top)
            {
                activity.PerformPause();
            }
            if (!activity.Stopped)
            {
                activity.PerformStop();
            }
            activity.PerformDestroy();
            Activities.RemoveAt(index);
            if (top && TopActivity != null)
            {
                if (TopActivity.Stopped)
                {
                    TopActivity.PerformRestart();
                    TopActivity.PerformStart();
                    TopActivity.Stopped = false;
                }
                TopActivity.PerformResume();
            }
        }

        // Another app (a picker, a camera) answers an activity that asked for a result.
        public void AnswerPendingResult(Result resultCode, Intent data)
        {
            Run(() =>
            {
                var pending = PendingResult ?? throw new InvalidOperationException("Nothing waits for a result.");
                PendingResult = null;
                pending.Key.PerformActivityResult(pending.Value, resultCode, data);
            });
        }

        public void Back()
        {
            Run(() =>
            {
                var dialog = Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    if (dialog.IsCancelable)
                    {
                        dialog.Cancel();
                    }
                }
                else if (TopActivity is AndroidX.AppCompat.App.AppCompatActivity compat && compat.SupportActionMode != null)
                {
                    compat.SupportActionMode.Finish();
                }
                else
                {
                    TopActivity?.OnBackPressed();
                }
            });
        }

        // Android 8 and later start a service that is not a foreground one only while the app is in the foreground:
        // an activity of it on screen, or a foreground service of it running.
        internal ComponentName StartService(Intent intent, bool foreground = false)
        {
            if (!foreground && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O && !Activities.ToArray().Any(a => !a.Stopped))
            {
                lock (foregroundServices)
                {
                    if (foregroundServices.Count == 0)
                    {
                        // Android reports this refusal as Java's IllegalStateException, but this
                        // stub throws InvalidOperationException.
                        throw new InvalidOperationException("Not allowed to start service " + intent + ": app is in background");
                    }
                }
            }
            Post(() =>
            {
                StartedServices.Add(intent);
                if (!services.TryGetValue(intent.Component, out var service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    services[intent.Component] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, StartCommandFlags.None, ++startId);
            });
            return new ComponentName(App, intent.Component);
        }

        internal void SetForeground(Service service, bool foreground)
        {
            lock (foregroundServices)
            {
                if (foreground)
                {
                    foregroundServices.Add(service);
                }
                else
                {
                    foregroundServices.Remove(service);
                }
            }
        }

        internal void StopService(Service service)
        {
            Post(() =>
            {
                if (services.Remove(service.GetType()))
                {
                    service.OnDestroy();
                }
            });
        }

        // A system broadcast reaches the receivers that the app declares with [BroadcastReceiver] and [IntentFilter].
        public void SendSystemBroadcast(Intent intent)
        {
            // Only receivers declared with attributes get the broadcast here; unlike Android,
            // receivers registered at run time get nothing.
            var receivers = App.GetType().Assembly.GetTypes()
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null)
                .Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers)
            {
                Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(App, intent));
            }
        }

        internal Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.AudioService:
                    return new Android.Media.AudioManager();
                case Context.ClipboardService:
                    return new ClipboardManager();
                case Context.ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case Context.DownloadService:
                    return new DownloadManager();
                case Context.InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case Context.NotificationService:
                    return new NotificationManager();
                // Any other name gives null in this stub, while Android returns a manager for its
                // other system services too, such as the window and location services.
                default:
                    return null;
            }
        }

        internal void ShowToast(string text)
        {
            lock (Toasts)
            {
                Toasts.Add(text);
            }
        }

        // The system's permission prompt, answered with a dialog button.
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                var prompt = new Dialog(activity);
                prompt.DialogTitle = "Allow " + AppResources.Label + " to use " + string.Join(", ", permissions.Select(p => p.Split('.').Last())) + "?";
                prompt.SetCancelable(false);
                // Unlike Android, which reports the user's answer to the activity's
                // OnRequestPermissionsResult, neither button here calls the activity; "Allow" only
                // adds the permissions to GrantedPermissions.
                prompt.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("Allow", (s, e) => GrantedPermissions.UnionWith(permissions)));
                prompt.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("Don't allow", null));
                prompt.Show();
            });
        }

        internal bool IsOnScreen(View root)
        {
            return TopActivity?.ContentView == root;
        }

        class UiContext : SynchronizationContext
        {
            readonly Device device;

            public UiContext(Device device)
            {
                this.device = device;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                device.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                device.Run(() => d(state));
            }
        }
    }
}
