// Stands in for the institute's server, which can't be had here.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace InstituteServer;

/// <summary>HTTP on 127.0.0.1 over a data folder: packages, posts, post files, the delete limit date and the school's site.</summary>
public class Server : IDisposable
{
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
    readonly string root;
    readonly HttpListener listener = new HttpListener();
    readonly object postLock = new object();

    public Server(string dataFolder, int port = 0)
    {
        root = Path.GetFullPath(dataFolder);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Url + "/");
    }

    public string Url { get; }

    public void Start()
    {
        listener.Start();
        new Thread(Listen) { IsBackground = true, Name = "InstituteServer" }.Start();
    }

    public void Dispose()
    {
        listener.Close();
    }

    void Listen()
    {
        while (listener.IsListening)
        {
            try
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
            catch (Exception)
            {
                // The listener was closed, or one request failed to arrive.
            }
        }
    }

    void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            Route(context.Request, response);
            response.Close();
        }
        catch (Exception e)
        {
            try
            {
                response.StatusCode = e is JsonException ? 400 : 500;
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }
    }

    void Route(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
        string method = request.HttpMethod;
        string inst = request.QueryString["inst"];
        string fileKey = path.StartsWith("/api/files/") ? path.Substring("/api/files/".Length) : null;
        response.StatusCode = 200;
        if (method == "GET" && path == "/api/packageversion" && IsName(inst))
        {
            PackageVersion(inst, response);
        }
        else if (method == "GET" && path == "/api/posts" && IsName(inst))
        {
            long.TryParse(request.QueryString["after"], out long after);
            WriteJson(response, ReadPosts(inst).Where(p => long.Parse(p.Key) > after).ToList());
        }
        else if (method == "GET" && path == "/api/msgdeletedt" && IsName(inst))
        {
            string file = Path.Combine(root, "msgdeletedt", inst + ".txt");
            WriteJson(response, File.Exists(file) ? DateTime.Parse(File.ReadAllText(file), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) : null);
        }
        else if (method == "POST" && path == "/api/posts" && IsName(inst))
        {
            WriteJson(response, AddPost(inst, request));
        }
        else if (method == "PUT" && IsName(fileKey))
        {
            Directory.CreateDirectory(Path.Combine(root, "files"));
            using (var output = File.Create(Path.Combine(root, "files", fileKey)))
            {
                request.InputStream.CopyTo(output);
                WriteJson(response, new { length = output.Length });
            }
        }
        else if (method == "GET" && IsName(fileKey))
        {
            SendFile(response, Path.Combine(root, "files", fileKey), "application/octet-stream");
        }
        else if (method == "GET" && path.StartsWith("/packages/") && path.EndsWith(".zip")
            && Directory.Exists(SafePath(path.Substring(1, path.Length - 5)) ?? ""))
        {
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(SafePath(path.Substring(1, path.Length - 5)), zip);
            response.ContentType = "application/zip";
            response.ContentLength64 = zip.Length;
            response.OutputStream.Write(zip.GetBuffer(), 0, (int)zip.Length);
        }
        else if (method == "GET" && (path.StartsWith("/packages/") || path.StartsWith("/site")))
        {
            string relative = path == "/site" || path.EndsWith("/") ? path.Substring(1).TrimEnd('/') + "/index.html" : path.Substring(1);
            string file = relative.StartsWith("packages/") || relative.StartsWith("site/") ? SafePath(relative) : null;
            SendFile(response, file, ContentType(file));
        }
        else
        {
            response.StatusCode = 404;
        }
    }

    void PackageVersion(string inst, HttpListenerResponse response)
    {
        string folder = Path.Combine(root, "packages", inst);
        int version = Directory.Exists(folder)
            ? Directory.GetDirectories(folder).Select(Path.GetFileName).Where(n => n.All(char.IsAsciiDigit))
                .Select(n => int.TryParse(n, out int v) ? v : 0).DefaultIfEmpty(0).Max()
            : 0;
        if (version == 0)
        {
            response.StatusCode = 404;
            return;
        }
        string baseUrl = $"{Url}/packages/{inst}/{version}";
        WriteJson(response, new { version, url = baseUrl + ".zip", themecssurl = baseUrl + "/theme.css" });
    }

    List<Post> ReadPosts(string inst)
    {
        string folder = Path.Combine(root, "posts", inst);
        var posts = new List<Post>();
        lock (postLock)
        {
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : [])
            {
                string key = Path.GetFileNameWithoutExtension(file);
                var post = long.TryParse(key, out _) ? JsonSerializer.Deserialize<Post>(File.ReadAllText(file), Json) : null;
                if (post != null)
                {
                    post.Key = key;
                    posts.Add(post);
                }
            }
        }
        return posts.OrderBy(p => long.Parse(p.Key)).ToList();
    }

    Post AddPost(string inst, HttpListenerRequest request)
    {
        var body = JsonNode.Parse(request.InputStream) as JsonObject ?? throw new JsonException("Not a JSON object");
        body.Remove("key");
        body.Remove("postedAt");
        var post = body.Deserialize<Post>(Json);
        string folder = Path.Combine(root, "posts", inst);
        lock (postLock)
        {
            Directory.CreateDirectory(folder);
            long last = Directory.GetFiles(folder, "*.json")
                .Select(f => long.TryParse(Path.GetFileNameWithoutExtension(f), out long k) ? k : 0)
                .DefaultIfEmpty(0).Max();
            post.Key = (last + 1).ToString();
            post.PostedAt = DateTime.UtcNow;
            File.WriteAllText(Path.Combine(folder, post.Key + ".json"), JsonSerializer.Serialize(post, Json));
        }
        return post;
    }

    static void SendFile(HttpListenerResponse response, string file, string contentType)
    {
        if (file == null || !File.Exists(file))
        {
            response.StatusCode = 404;
            return;
        }
        using var input = File.OpenRead(file);
        response.ContentType = contentType;
        response.ContentLength64 = input.Length;
        input.CopyTo(response.OutputStream, 64 * 1024);
    }

    static void WriteJson(HttpListenerResponse response, object value)
    {
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(value, Json);
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }

    /// <summary>The full path of a path relative to the data folder, or null if it would leave it.</summary>
    string SafePath(string relative)
    {
        string full = Path.GetFullPath(Path.Combine(root, relative));
        bool inside = full.StartsWith(root + Path.DirectorySeparatorChar);
        return inside && !relative.Split('/', '\\').Contains("..") ? full : null;
    }

    static bool IsName(string name)
    {
        return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(['/', '\\']) < 0;
    }

    static string ContentType(string file)
    {
        return Path.GetExtension(file ?? "").ToLowerInvariant() switch
        {
            ".html" or ".htm" => "text/html; charset=utf-8",
            ".css" => "text/css; charset=utf-8",
            ".js" => "text/javascript; charset=utf-8",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".pdf" => "application/pdf",
            ".txt" => "text/plain; charset=utf-8",
            _ => "application/octet-stream",
        };
    }
}
