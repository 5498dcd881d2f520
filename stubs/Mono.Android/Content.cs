// Stands in for the Android platform (Android.Content, Android.OS, Android.Net), which cannot run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string DownloadService = "download";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => Device.Current.App;

        public virtual string PackageName => AppResources.PackageName;

        public virtual Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

        public virtual Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager();

        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.Current.FilesPath);

        public virtual ContentResolver ContentResolver => new ContentResolver();

        public virtual void StartActivity(Intent intent)
        {
            Device.Current.StartActivity(intent, null, -1);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Device.Current.StartService(service);
        }

        public virtual ComponentName StartForegroundService(Intent service)
        {
            return Device.Current.StartService(service, true);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Device.Current.SendSystemBroadcast(intent);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return Device.Current.GetSystemService(name);
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(Device.Current.DataPath, "shared_prefs", name + ".xml"));
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }
    }

    public class ContextWrapper : Context
    {
    }

    // Opens file:// URIs and the content:// URIs that the FileProvider gave out.
    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            // Only file URIs and the content URIs listed in Device ContentFiles open here. An
            // unlisted content URI throws KeyNotFoundException from the dictionary. Android
            // instead asks the content provider, and throws FileNotFoundException when the URI
            // cannot be opened.
            return File.OpenRead(uri.Scheme == "file" ? uri.Path : Device.Current.ContentFiles[uri.ToString()]);
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type cls)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        GrantReadUriPermission = 0x1,
        NewDocument = 0x80000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionPackageReplaced = "android.intent.action.PACKAGE_REPLACED";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        internal System.Type Component { get; set; }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => Extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString()
        {
            var parts = new List<string> { Action ?? Component?.Name };
            if (Type != null)
            {
                parts.Add("type=" + Type);
            }
            if (Data != null)
            {
                parts.Add("data=" + Data);
            }
            parts.AddRange(Extras.Select(e => e.Key + "=" + e.Value));
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public int Priority { get; set; }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }

        public class MalformedMimeTypeException : Exception
        {
        }
    }

    public enum IntentFilterPriority
    {
        HighPriority = 1000,
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>
        /// This stub ignores all three arguments. On Android, they set the result code, data and
        /// extras that an ordered broadcast passes on to the next receiver.
        /// </summary>
        public void SetResult(Android.App.Result code, string data, Android.OS.Bundle extras)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public string Text
        {
            get => Device.Current.Clipboard;
            set => Device.Current.Clipboard = value;
        }
    }

    public enum TrimMemory
    {
        Complete = 80,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        bool Commit();
    }

    // Preferences kept as one "key=value" line each in a file under the data folder.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object FileLock = new object();
        readonly string path;
        readonly Dictionary<string, string> edits = new Dictionary<string, string>();

        public SharedPreferences(string path)
        {
            this.path = path;
        }

        Dictionary<string, string> Read()
        {
            lock (FileLock)
            {
                return File.Exists(path)
                    ? File.ReadAllLines(path).Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1))
                    : new Dictionary<string, string>();
            }
        }

        string Get(string key) => Read().TryGetValue(key, out var v) ? v : null;

        public string GetString(string key, string defValue) => Get(key) ?? defValue;

        /// <summary>
        /// Values are stored as text, so a key written with another type either parses or falls
        /// back to defValue. Android instead throws ClassCastException for a key of a different
        /// type. GetLong and GetBoolean below behave the same way.
        /// </summary>
        public int GetInt(string key, int defValue) => int.TryParse(Get(key), out var v) ? v : defValue;

        public long GetLong(string key, long defValue) => long.TryParse(Get(key), out var v) ? v : defValue;

        public bool GetBoolean(string key, bool defValue) => bool.TryParse(Get(key), out var v) ? v : defValue;

        public ISharedPreferencesEditor Edit() => new SharedPreferences(path);

        ISharedPreferencesEditor Put(string key, object value)
        {
            edits[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

        public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

        public bool Commit()
        {
            lock (FileLock)
            {
                var all = Read();
                foreach (var e in edits)
                {
                    all[e.Key] = e.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, all.Select(e => e.Key + "=" + e.Value));
            }
            // Always reports true here, and a failed write throws from File.WriteAllLines instead.
            // Android's commit returns false when it cannot write.
            return true;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Graphics.Color GetColor(int id)
        {
            return Android.Graphics.Color.ParseColor(AppResources.Value("color", id));
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            return new Android.Graphics.Drawables.Drawable(id);
        }

        public string GetString(int id)
        {
            return AppResources.Value("string", id);
        }

        public string[] GetStringArray(int id)
        {
            return AppResources.Array(id);
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ForegroundService
    {
        TypeDataSync = 1,
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public string Scheme => ToString().Split(':')[0];

        public string Path => System.Uri.UnescapeDataString(new System.Uri(ToString()).AbsolutePath);

        // Decoded as Android decodes it: each segment on its own, so an encoded '/' stays in its segment; null when there is none.
        public string LastPathSegment => new System.Uri(ToString()).AbsolutePath.Split('/').LastOrDefault(s => s.Length > 0) is string last ? System.Uri.UnescapeDataString(last) : null;

        class StringUri : Uri
        {
            readonly string value;

            public StringUri(string value)
            {
                this.value = value;
            }

            public override string ToString() => value;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Whether a network exists depends only on Device Online. Any network present reports
        /// itself as connected Wifi, unlike Android, which describes the actual active network.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => Device.Current.Online ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;

        public ConnectivityType Type => ConnectivityType.Wifi;
    }

    public enum ConnectivityType
    {
        Wifi = 1,
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public void PutInt(string key, int value) => values[key] = value;

        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        O = 26,
        UpsideDownCake = 34,
    }

    public class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at 34 in this stub, so every version check takes the newest branch. Android
            /// reports the API level of the device it is running on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public interface IBinder
    {
    }

    public enum WakeLockFlags
    {
        ScreenDim = 6,
    }

    public class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Android.Content.Context context) => new PowerManager();

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public class WakeLock : Java.Lang.Object
        {
            readonly string tag;

            internal WakeLock(string tag)
            {
                this.tag = tag;
            }

            public bool IsHeld { get; private set; }

            /// <summary>
            /// A second Acquire while the lock is held does nothing, so a single Release frees it.
            /// Android wake locks count each acquire by default and need as many releases.
            /// </summary>
            public void Acquire()
            {
                if (!IsHeld)
                {
                    IsHeld = true;
                    Device.Current.WakeLocks.Add(tag);
                }
            }

            public void Release()
            {
                if (IsHeld)
                {
                    IsHeld = false;
                    Device.Current.WakeLocks.Remove(tag);
                }
            }
        }
    }
}
