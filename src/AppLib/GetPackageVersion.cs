using System.Threading.Tasks;

namespace AppLib
{
    public class GetPackageVersion
    {
        public GetPackageVersion(string apiUrl, int appInternalVersion, string instCode)
        {
        }

        public int ResultCode { get; private set; }

        public PackageVersion Out { get; private set; }

        public Task ExecuteAsync()
        {
            return Task.CompletedTask;
        }

        public class PackageVersion
        {
            public int version { get; set; }
            public string url { get; set; }
            public string themecssurl { get; set; }
        }
    }
}
