using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CALMENO.ClassLibrary.Api;
using CALMENO.Logging;

namespace CALMENO.RestLibrary
{
    /// <summary>
    /// Calls the shop's API. The base address comes from the environment variable
    /// CALMENO_API_URL, else the shop's own host. Paths are joined with or without their leading
    /// slash. Once Token is set it goes with every request, since several calls that need the
    /// user pass no flags. A call never throws and never returns null: a failure that has no
    /// HTTP answer comes back with status 0 and no data.
    /// </summary>
    public class RESTClient
    {
        internal const string BaseAddressVariable = "CALMENO_API_URL";
        const string DefaultBaseAddress = "https://api.shop.example/";

        static readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };

        string BaseAddress { get; set; }
        Logger Log { get; set; }

        public string Token { get; set; }

        public RESTClient(Logger log)
        {
            Log = log;
            BaseAddress = Environment.GetEnvironmentVariable(BaseAddressVariable);
            if (string.IsNullOrEmpty(BaseAddress))
                BaseAddress = DefaultBaseAddress;
        }

        /// <summary>
        /// The flags are taken as the callers pass them; the token is sent whenever it is set.
        /// </summary>
        public Task<RESTResponse> Get(string url, bool authorized = true, bool catalogue = false, bool device = false)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, Address(url)));
        }

        public Task<RESTResponse> Post(string url, string json, bool authorized = true, bool catalogue = false, bool device = false, bool reserved = false)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, Address(url))
            {
                Content = new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json")
            });
        }

        string Address(string url)
        {
            return BaseAddress.TrimEnd('/') + "/" + url.TrimStart('/');
        }

        async Task<RESTResponse> Send(HttpRequestMessage request)
        {
            try
            {
                if (!string.IsNullOrEmpty(Token))
                    request.Headers.TryAddWithoutValidation("Token", Token);
                using (var response = await _http.SendAsync(request))
                {
                    return new RESTResponse()
                    {
                        HttpStatusCode = response.StatusCode,
                        ResponseData = await response.Content.ReadAsStringAsync()
                    };
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"{request.Method} {request.RequestUri} failed", ex.Message);
                return new RESTResponse() { HttpStatusCode = 0 };
            }
            finally
            {
                request.Dispose();
            }
        }
    }
}
