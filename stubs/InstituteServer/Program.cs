// Stands in for the institute's server, which can't be had here.
// Usage: dotnet run --project stubs/InstituteServer -- --data DIR [--port N]
namespace InstituteServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int at = Array.IndexOf(args, "--data");
        string data = at >= 0 && at + 1 < args.Length ? args[at + 1] : ".";
        at = Array.IndexOf(args, "--port");
        int port = at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1]) : 0;
        using var server = new Server(data, port);
        server.Start();
        Console.WriteLine($"Institute server stand-in on {server.Url}, data {Path.GetFullPath(data)}");
        Thread.Sleep(Timeout.Infinite);
    }
}
