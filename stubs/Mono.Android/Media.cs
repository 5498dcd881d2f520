// Stands in for the Android platform (Android.Media, Android.Webkit, Cordova's SystemWebView), which cannot run here.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Util;
using AndroidHost;

namespace Android.Media
{
    public enum Stream
    {
        Music = 3,
    }

    public class AudioManager : Java.Lang.Object
    {
        /// <summary>
        /// The stream type is ignored: every stream reports the device's music volume.
        /// </summary>
        public int GetStreamVolume(Stream streamType)
        {
            return Device.Current.MusicVolume;
        }
    }

    // Plays by the clock: the position runs from Start, and Completion comes at the end of the sound (read from a WAV header).
    public class MediaPlayer : Java.Lang.Object
    {
        int duration = int.MaxValue;
        int startPosition;
        DateTime startedAt;
        System.Threading.Timer endTimer;
        int plays;

        public event EventHandler Completion;

        public bool Looping { get; set; }

        public bool IsPlaying { get; private set; }

        public int CurrentPosition => IsPlaying ? Math.Min(duration, startPosition + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds) : startPosition;

        string path;

        public void SetDataSource(string path)
        {
            this.path = path;
        }

        public void Prepare()
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                // Only a RIFF file gives a duration; any other sound keeps int.MaxValue and so
                // never completes, unlike Android, which decodes each supported format.
                if (reader.BaseStream.Length >= 44 && new string(reader.ReadChars(4)) == "RIFF")
                {
                    reader.BaseStream.Position = 28;
                    int byteRate = reader.ReadInt32();
                    reader.BaseStream.Position = 40;
                    duration = (int)(reader.ReadInt32() * 1000L / byteRate);
                }
            }
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void SeekTo(int msec)
        {
            bool playing = IsPlaying;
            Pause();
            startPosition = Math.Min(msec, duration);
            if (playing)
            {
                Start();
            }
        }

        public void Start()
        {
            startedAt = DateTime.UtcNow;
            IsPlaying = true;
            if (duration != int.MaxValue)
            {
                int play = ++plays;
                // Looping is never read, so Completion still comes at the end when Looping is set,
                // where Android would replay the sound without raising it.
                endTimer = new System.Threading.Timer(_ => Device.Current.Post(() => End(play)), null, Math.Max(0, duration - startPosition), System.Threading.Timeout.Infinite);
            }
        }

        void Pause()
        {
            startPosition = CurrentPosition;
            IsPlaying = false;
            endTimer?.Dispose();
        }

        // Only the timer of the latest Start ends the sound; the clock may be a millisecond short of the end.
        void End(int play)
        {
            if (IsPlaying && play == plays)
            {
                Pause();
                Completion?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Stop()
        {
            Pause();
        }

        public void Release()
        {
            Pause();
        }
    }

    public class MediaScannerConnection : Java.Lang.Object
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var path in paths)
            {
                // The callback runs at once, before ScanFile returns, with a file URI, where
                // Android scans in the background and reports a content URI.
                callback?.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
            }
        }

        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif",
            ["mp3"] = "audio/mpeg", ["wav"] = "audio/x-wav", ["m4a"] = "audio/mp4", ["aac"] = "audio/aac", ["amr"] = "audio/amr",
            ["mp4"] = "video/mp4", ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["zip"] = "application/zip",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public static string GetFileExtensionFromUrl(string url)
        {
            var name = url.Split('?', '#')[0];
            int slash = name.LastIndexOf('/');
            int dot = name.LastIndexOf('.');
            return dot > slash ? name.Substring(dot + 1) : "";
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            return Types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
        }
    }
}

namespace Org.Apache.Cordova.Engine
{
    public class SystemWebView : Android.Webkit.WebView
    {
        public SystemWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
