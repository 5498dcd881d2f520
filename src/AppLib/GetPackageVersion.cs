/*
 * The request URL is fixed when the object is built. ExecuteAsync sends it through the shared
 * InstMsgSyncService.Http client and sets ResultCode, and sets Out only on a success status.
 * Callers read both after awaiting it.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace AppLib
{
    // Asks the server for the institute's current package version: GET {apiUrl}/packageversion?inst=&appver=.
    public class GetPackageVersion
    {
        readonly string url;

        public GetPackageVersion(string apiUrl, int appInternalVersion, string instCode)
        {
            url = apiUrl + "/packageversion?inst=" + Uri.EscapeDataString(instCode) + "&appver=" + appInternalVersion;
        }

        // The HTTP status; 0 when the server could not be reached or its answer read.
        public int ResultCode { get; private set; }

        public PackageVersion Out { get; private set; }

        public async Task ExecuteAsync()
        {
            try
            {
                using (HttpResponseMessage response = await InstMsgSyncService.Http.GetAsync(url))
                {
                    // On a non-success status Out keeps its previous value; only ResultCode
                    // changes.
                    if (response.IsSuccessStatusCode)
                        Out = JsonSerializer.Deserialize<PackageVersion>(await response.Content.ReadAsStringAsync());
                    ResultCode = (int)response.StatusCode;
                }
            }
            catch (Exception)
            {
                ResultCode = 0;
            }
        }

        public class PackageVersion
        {
            /// <summary>
            /// The lower-case names match the JSON keys, because System.Text.Json compares property
            /// names case-sensitively by default.
            /// </summary>
            public int version { get; set; }
            public string url { get; set; }
            public string themecssurl { get; set; }
        }
    }
}
