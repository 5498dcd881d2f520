// Stands in for the AndroidX bindings (AppCompat, Fragment, ViewPager, Core, SwipeRefreshLayout, LocalBroadcastManager), which cannot run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidHost;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragmentManager;

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);

        internal override void PerformStart()
        {
            base.PerformStart();
            SupportFragmentManager.Dispatch(Fragment.Started);
        }

        internal override void PerformResume()
        {
            base.PerformResume();
            SupportFragmentManager.Dispatch(Fragment.Resumed);
        }

        internal override void PerformPause()
        {
            SupportFragmentManager.Dispatch(Fragment.Started);
            base.PerformPause();
        }

        internal override void PerformStop()
        {
            SupportFragmentManager.Dispatch(Fragment.Created);
            base.PerformStop();
        }

        internal override void PerformDestroy()
        {
            SupportFragmentManager.Dispatch(Fragment.Detached);
            base.PerformDestroy();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        internal const int Detached = 0, Created = 1, Started = 2, Resumed = 3;
        internal int State;
        internal ViewGroup Container;

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        /// <summary>
        /// A fresh Resources object on each call, not the host's; AndroidX returns the resources of
        /// the attached context and throws IllegalStateException when the fragment isn't attached.
        /// </summary>
        public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

        public View View { get; internal set; }

        public virtual void OnAttach(Context context)
        {
            if (context is Android.App.Activity activity)
            {
                OnAttach(activity);
            }
        }

        [Obsolete]
        public virtual void OnAttach(Android.App.Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        // Moves the fragment one step at a time to the state of its activity, as the fragment manager does.
        internal void MoveTo(FragmentActivity host, int target)
        {
            while (State < target)
            {
                switch (++State)
                {
                    case Created:
                        Activity = host;
                        OnAttach(host);
                        OnCreate(null);
                        View = OnCreateView(host.LayoutInflater, Container, null);
                        if (View != null)
                        {
                            Container?.AddView(View);
                        }
                        break;
                    case Started:
                        OnStart();
                        break;
                    case Resumed:
                        OnResume();
                        break;
                }
            }
            while (State > target)
            {
                switch (State--)
                {
                    case Resumed:
                        OnPause();
                        break;
                    case Started:
                        OnStop();
                        break;
                    case Created:
                        Container?.RemoveView(View);
                        OnDestroy();
                        View = null;
                        Activity = null;
                        break;
                }
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity host;
        internal readonly List<Fragment> Added = new List<Fragment>();
        int state = Fragment.Created;

        internal FragmentManager(FragmentActivity host)
        {
            this.host = host;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        internal void Add(Fragment fragment, ViewGroup container)
        {
            Added.Add(fragment);
            fragment.Container = container;
            fragment.MoveTo(host, state);
        }

        internal void Add(Fragment fragment, int containerViewId)
        {
            Add(fragment, host.FindViewById<ViewGroup>(containerViewId));
        }

        internal void Remove(Fragment fragment)
        {
            if (Added.Remove(fragment))
            {
                fragment.MoveTo(host, Fragment.Detached);
            }
        }

        internal void Replace(Fragment fragment, int containerViewId)
        {
            var container = host.FindViewById<ViewGroup>(containerViewId);
            foreach (var f in Added.Where(f => f.Container == container).ToList())
            {
                Remove(f);
            }
            Add(fragment, container);
        }

        internal void Dispatch(int newState)
        {
            state = Math.Max(newState, Fragment.Created);
            foreach (var f in Added.ToList())
            {
                f.MoveTo(host, newState);
            }
            if (newState == Fragment.Detached)
            {
                Added.Clear();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            ops.Add(() => manager.Replace(fragment, containerViewId));
            return this;
        }

        /// <summary>
        /// Runs the queued operations at once and returns 0, while AndroidX schedules the commit on
        /// the main thread and returns a negative number unless AddToBackStack was called.
        /// </summary>
        public int Commit()
        {
            ops.ForEach(op => op());
            return 0;
        }
    }

    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager manager;

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var fragment = GetItem(position);
            manager.Add(fragment, container);
            return fragment;
        }

        /// <summary>
        /// The fragment is removed and nothing of it is kept, whereas AndroidX saves the fragment's
        /// state here and gives it back when that page is made again.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            manager.Remove((Fragment)objectValue);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            return ((Fragment)objectValue).View == view;
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionNone = -2;
        public const int PositionUnchanged = -1;

        internal event Action Changed;

        public abstract int Count { get; }

        public virtual int GetItemPosition(Java.Lang.Object objectValue)
        {
            return PositionUnchanged;
        }

        public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);

        public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue);

        public abstract bool IsViewFromObject(View view, Java.Lang.Object objectValue);

        public void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }
    }

    // Pages are made for the current item and OffscreenPageLimit items on each side; only the current page is on screen.
    public class ViewPager : ViewGroup
    {
        readonly SortedDictionary<int, Java.Lang.Object> items = new SortedDictionary<int, Java.Lang.Object>();
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        PagerAdapter adapter;
        IPageTransformer transformer;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= DataSetChanged;
                }
                foreach (var item in items.ToList())
                {
                    items.Remove(item.Key);
                    adapter.DestroyItem(this, item.Key, item.Value);
                }
                adapter = value;
                adapter.Changed += DataSetChanged;
                CurrentItem = 0;
                Populate();
            }
        }

        public int OffscreenPageLimit { get; set; } = 1;

        public int CurrentItem { get; private set; }

        /// <summary>
        /// smoothScroll is ignored and the page changes at once; AndroidX animates the scroll when
        /// it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != CurrentItem;
            CurrentItem = item;
            Populate();
            if (changed)
            {
                listeners.ForEach(l => l.OnPageSelected(item));
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// reverseDrawingOrder is ignored; AndroidX uses it to draw the pages from last to first.
        /// </summary>
        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer)
        {
            this.transformer = transformer;
            Populate();
        }

        /// <summary>
        /// Touches are swallowed and none are intercepted, so swiping never changes the page,
        /// unlike AndroidX, whose ViewPager drags between pages; only SetCurrentItem moves it here.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        void DataSetChanged()
        {
            foreach (var item in items.ToList())
            {
                if (item.Key >= adapter.Count || adapter.GetItemPosition(item.Value) == PagerAdapter.PositionNone)
                {
                    items.Remove(item.Key);
                    adapter.DestroyItem(this, item.Key, item.Value);
                }
            }
            CurrentItem = Math.Max(0, Math.Min(CurrentItem, adapter.Count - 1));
            Populate();
        }

        void Populate()
        {
            foreach (var item in items.ToList())
            {
                if (Math.Abs(item.Key - CurrentItem) > OffscreenPageLimit)
                {
                    items.Remove(item.Key);
                    adapter.DestroyItem(this, item.Key, item.Value);
                }
            }
            for (int i = Math.Max(0, CurrentItem - OffscreenPageLimit); i <= Math.Min(adapter.Count - 1, CurrentItem + OffscreenPageLimit); i++)
            {
                if (!items.ContainsKey(i))
                {
                    items[i] = adapter.InstantiateItem(this, i);
                }
            }
            foreach (var item in items)
            {
                var page = PageView(item.Value);
                if (page != null)
                {
                    transformer?.TransformPage(page, item.Key - CurrentItem);
                }
            }
        }

        View PageView(Java.Lang.Object item) => Children.FirstOrDefault(c => adapter.IsViewFromObject(c, item));

        internal override IEnumerable<View> VisibleChildren => items.TryGetValue(CurrentItem, out var item) && PageView(item) is View page ? new[] { page } : Enumerable.Empty<View>();

        internal override string Describe() => adapter == null || adapter.Count == 0 ? null : "(page " + (CurrentItem + 1) + " of " + adapter.Count + ")";

        public interface IOnPageChangeListener
        {
            void OnPageSelected(int position);
        }

        public interface IPageTransformer
        {
            void TransformPage(View page, float position);
        }

        public class SimpleOnPageChangeListener : Java.Lang.Object, IOnPageChangeListener
        {
            public virtual void OnPageSelected(int position)
            {
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        internal AndroidX.AppCompat.View.ActionMode SupportActionMode;

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            toolbar.Title = Title;
            SupportActionBar = new ActionBar(toolbar);
        }

        /// <summary>
        /// A mode already shown is replaced without its OnDestroyActionMode being called; AppCompat
        /// finishes the current mode before starting a new one.
        /// </summary>
        public AndroidX.AppCompat.View.ActionMode StartSupportActionMode(AndroidX.AppCompat.View.ActionMode.ICallback callback)
        {
            var mode = new AndroidX.AppCompat.View.ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu))
            {
                return null;
            }
            callback.OnPrepareActionMode(mode, mode.Menu);
            SupportActionMode = mode;
            return mode;
        }
    }

    // The action bar of an activity whose toolbar was set with SetSupportActionBar.
    public class ActionBar : Java.Lang.Object
    {
        internal readonly AndroidX.AppCompat.Widget.Toolbar Toolbar;
        internal bool HomeAsUp;

        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        public string Subtitle
        {
            get => Toolbar.Subtitle;
            set => Toolbar.Subtitle = value;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            HomeAsUp = showHomeAsUp;
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
            Toolbar.ShowTitle = showTitle;
        }

        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
            Toolbar.ShowCustom = showCustom;
        }

        public void SetCustomView(int resId)
        {
            Toolbar.RemoveAllViews();
            LayoutInflater.From(Toolbar.Context).Inflate(resId, Toolbar, true);
        }
    }

    public class AlertDialog : Android.App.Dialog
    {
        AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// themeResId is ignored; AppCompat builds the dialog with that theme.
            /// </summary>
            public Builder(Context context, int themeResId)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetView(Android.Views.View view)
            {
                dialog.ContentView = view;
                return this;
            }

            public Builder SetTitle(string title)
            {
                dialog.DialogTitle = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.DialogMessage = message;
                return this;
            }

            /// <summary>
            /// Both button setters append to one list in call order; AppCompat keeps one positive
            /// and one negative slot, so setting a button again replaces it.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.SetCancelable(cancelable);
                return this;
            }

            /// <summary>
            /// Every call gives the same dialog object; AppCompat makes a new AlertDialog on each
            /// Create.
            /// </summary>
            public AlertDialog Create()
            {
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.View
{
    public class ActionMode : Java.Lang.Object
    {
        readonly AndroidX.AppCompat.App.AppCompatActivity activity;
        internal readonly ICallback Callback;
        internal readonly Android.Views.Menu Menu = new Android.Views.Menu();

        internal ActionMode(AndroidX.AppCompat.App.AppCompatActivity activity, ICallback callback)
        {
            this.activity = activity;
            Callback = callback;
        }

        public string Title { get; set; }

        public void Finish()
        {
            if (activity.SupportActionMode == this)
            {
                activity.SupportActionMode = null;
                Callback.OnDestroyActionMode(this);
            }
        }

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        internal bool ShowTitle = true;
        internal bool ShowCustom;

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        internal override IEnumerable<Android.Views.View> VisibleChildren => ShowCustom ? Children : Enumerable.Empty<Android.Views.View>();

        internal override string Describe() => ShowTitle ? "\"" + Title + "\"" + (string.IsNullOrEmpty(Subtitle) ? "" : " \"" + Subtitle + "\"") : null;
    }

    public class ShareActionProvider : AndroidX.Core.View.ActionProvider
    {
        public ShareActionProvider(Context context) : base(context)
        {
        }

        internal Intent ShareIntent { get; private set; }

        public void SetShareIntent(Intent shareIntent)
        {
            ShareIntent = shareIntent;
        }
    }
}

namespace AndroidX.Core.View
{
    public abstract class ActionProvider : Java.Lang.Object
    {
        protected ActionProvider(Context context)
        {
        }
    }

    public static class MenuItemCompat
    {
        public static ActionProvider GetActionProvider(IMenuItem item)
        {
            return ((Android.Views.MenuItem)item).ActionProvider;
        }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        // Maps a file under the roots of xml/file_paths to content://authority/root/rest, as the manifest's provider does.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (authority != AppResources.ProviderAuthority)
            {
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            var filesDir = context.FilesDir.AbsolutePath;
            foreach (var root in AppResources.FilePaths())
            {
                // Every root is resolved under FilesDir and the first one holding the file wins;
                // AndroidX reads the root type from file_paths (files, cache, external) and picks
                // the longest matching root.
                var rootPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(filesDir, root.Value));
                if (file.AbsolutePath.StartsWith(rootPath.TrimEnd('/') + "/", StringComparison.Ordinal))
                {
                    // Names go into the URI as they are; AndroidX encodes the root name and path,
                    // so spaces and reserved characters come out escaped there.
                    var uri = "content://" + authority + "/" + root.Key + "/" + file.AbsolutePath.Substring(rootPath.TrimEnd('/').Length + 1);
                    Device.Current.ContentFiles[uri] = file.AbsolutePath;
                    return Android.Net.Uri.Parse(uri);
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }

    public static class ContextCompat
    {
        public static int CheckSelfPermission(Context context, string permission)
        {
            return Device.Current.GrantedPermissions.Contains(permission) ? (int)Android.Content.PM.Permission.Granted : (int)Android.Content.PM.Permission.Denied;
        }

        public static void StartForegroundService(Context context, Intent intent)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                context.StartForegroundService(intent);
            }
            else
            {
                context.StartService(intent);
            }
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            /// <summary>
            /// context and channelId are ignored; AndroidX keeps the channel id for notifications
            /// posted on Android 8 and later.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            /// <summary>
            /// The icon is dropped; AndroidX sets it as the notification's small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Android.App.Notification Build()
            {
                return notification;
            }
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Device.Current.RequestPermissions(activity, permissions, requestCode);
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Refreshing { get; set; }

        /// <summary>
        /// Ignored; AndroidX applies these colours to the refresh spinner.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds)
        {
        }

        internal override string Describe() => Refreshing ? "(refreshing)" : null;
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    public class LocalBroadcastManager : Java.Lang.Object
    {
        readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public static LocalBroadcastManager GetInstance(Context context)
        {
            return Device.Current.LocalBroadcasts;
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.Key == receiver);
            }
        }

        // Delivered on the UI thread, to the receivers registered when the broadcast was sent.
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
            {
                // Only the action is matched; AndroidX runs the full IntentFilter match, checking
                // the intent's data, type and categories too.
                matching = receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList();
            }
            Device.Current.Post(() => matching.ForEach(r => r.OnReceive(Device.Current.App, intent)));
            return matching.Count > 0;
        }
    }
}
