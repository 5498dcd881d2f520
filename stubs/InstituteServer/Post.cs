// Stands in for the institute's server, which can't be had here.
namespace InstituteServer;

/// <summary>A post as the server keeps it, one JSON file a post.</summary>
public class Post
{
    public string Key { get; set; }
    public int Type { get; set; }
    public string Txt { get; set; }
    public DateTime PostedAt { get; set; }
    public string PostedBy { get; set; }
    public string PostedByUser { get; set; }
    public string ResName { get; set; }
    public string FileExtension { get; set; }
    public long FileSize { get; set; }
    public int AudioDurationInMs { get; set; }
    public bool IsTakenBack { get; set; }
}
