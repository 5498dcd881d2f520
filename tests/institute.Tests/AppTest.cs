using System;
using System.IO;
using System.Threading;
using Android.Runtime;
using AndroidHost;
using institute;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace institute.Tests
{
    // Starts the app as the host starts it, on a new data folder, against a server stand-in on a free port.
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// A new folder for each test, so no test sees another's database, preferences or server
        /// files.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "institute-test-" + Guid.NewGuid().ToString("N"));
        protected readonly InstituteServer.Server Server;
        protected Device Device;
        protected DeviceConsole Console;

        static AppTest()
        {
            // The app, its services and the server stand-in share this process's thread pool; on two cores it grows too slowly.
            ThreadPool.SetMinThreads(32, 32);
        }

        protected AppTest()
        {
            Directory.CreateDirectory(ServerData);
            Server = new InstituteServer.Server(ServerData);
            Server.Start();
            // An environment variable is shared by the whole process, so two tests running at once
            // would point their apps at one server; the assembly turns off parallel runs.
            Environment.SetEnvironmentVariable("INSTITUTE_SERVER_URL", Server.Url);
        }

        protected string ServerData => Path.Combine(Root, "server");

        /// <summary>
        /// Valid only after Start, which sets Device.
        /// </summary>
        protected MainState AppState => ((MainApp)Device.App).AppState;

        protected string DeviceFiles => Path.Combine(Root, "device", "files");

        // The app's database, also before the app starts.
        protected AppLib.InstituteDal Dal => new AppLib.InstituteDal(Path.Combine(Directory.CreateDirectory(DeviceFiles).FullName, "institute.db"));

        // Writes one of the app's "general" preferences, as the device keeps them, also before the app starts.
        protected void SetPreference(string key, string value)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Root, "device", "shared_prefs")).FullName;
            File.AppendAllLines(Path.Combine(folder, "general.xml"), new[] { key + "=" + value });
        }

        protected string Start()
        {
            Device = Device.Start(new MainApp(IntPtr.Zero, JniHandleOwnership.DoNotTransfer), typeof(Home), Path.Combine(Root, "device"));
            Console = new DeviceConsole(Device);
            // Start returns once the startup message is gone, or after WaitFor's ten-second
            // default.
            Device.WaitFor(() => !Console.Screen().Contains("llMessageStartup"));
            return Console.Screen();
        }

        // A plain JPEG photo of the given size.
        protected static string WriteJpeg(string path, int width, int height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new SkiaSharp.SKBitmap(width, height))
            using (var stream = File.Create(path))
            {
                bitmap.Encode(stream, SkiaSharp.SKEncodedImageFormat.Jpeg, 80);
            }
            return path;
        }

        // Runs a console command, then waits until no dialog is up and the screen shows the text: work goes on on other threads.
        protected string Execute(string command, string until)
        {
            Console.Execute(command);
            Device.WaitFor(() => Device.Dialogs.Count == 0 && Console.Screen().Contains(until));
            return Console.Screen();
        }

        // Refreshes the messages and waits for the sync to end.
        protected void Refresh()
        {
            Console.Execute("menu message_refresh");
            Assert.True(Device.WaitFor(() => !AppState.IsMsgSyncCallInProgress));
        }

        public void Dispose()
        {
            // The device and server are shut down before the assertion, so a test that left errors
            // on the UI thread still frees its port and its threads.
            Device?.Dispose();
            Server.Dispose();
            Assert.Empty(Device?.Errors ?? new System.Collections.Generic.List<Exception>());
            try
            {
                // A file still held open keeps the folder; the next run uses a new one anyway.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
