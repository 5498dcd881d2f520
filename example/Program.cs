// The start: the institute app on the Android stand-in's device console, against the institute's server stand-in.
using System;
using System.IO;
using Android.Runtime;
using AndroidHost;

string deviceData = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "institute-device");
using var server = new InstituteServer.Server(Path.Combine(AppContext.BaseDirectory, "server-data"));
server.Start();
Environment.SetEnvironmentVariable("INSTITUTE_SERVER_URL", server.Url);
Console.WriteLine("Institute server stand-in on " + server.Url + ", device data in " + deviceData);
Console.WriteLine("commands: " + DeviceConsole.Help);

using var device = Device.Start(new institute.MainApp(IntPtr.Zero, JniHandleOwnership.DoNotTransfer), typeof(institute.Home), deviceData);
new DeviceConsole(device).Run(Console.In, Console.Out);
