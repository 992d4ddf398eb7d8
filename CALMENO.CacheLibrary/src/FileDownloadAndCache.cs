using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CALMENO.Logging;

namespace CALMENO.CacheLibrary
{
    /// <summary>
    /// Downloads files (product, category, banner and review images) and keeps them on disk in a
    /// folder of this install under the given directory. With the environment variable
    /// CALMENO_API_URL set, a file is fetched from that server under the same path. A failed
    /// download gives an empty array, never null, because the image callers decode the result
    /// without a check.
    /// </summary>
    public class FileDownloadAndCache
    {
        const string ServerVariable = "CALMENO_API_URL";

        static readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };

        string CacheFolder { get; set; }
        Logger Log { get; set; }

        public FileDownloadAndCache(string identity, string cacheDirectory, Logger log)
        {
            CacheFolder = Path.Combine(cacheDirectory, identity + "-files");
            Log = log;
        }

        /// <summary>
        /// With cache set, a file already on disk is read from there and a downloaded one is
        /// stored; without it the file is always downloaded and nothing is stored. The other two
        /// flags are taken as the full-size image viewer passes them.
        /// </summary>
        public async Task<byte[]> GetImageFileBytes(string url, bool cache = true, bool fullSize = false, bool reserved = false)
        {
            try
            {
                var file = Path.Combine(CacheFolder, FileName(url));
                if (cache && File.Exists(file))
                    return await File.ReadAllBytesAsync(file);
                var bytes = await _http.GetByteArrayAsync(SourceAddress(url));
                if (cache)
                {
                    Directory.CreateDirectory(CacheFolder);
                    await File.WriteAllBytesAsync(file, bytes);
                }
                return bytes;
            }
            catch (Exception ex)
            {
                Log.LogError($"Cant get file {url}", ex.Message);
                return new byte[0];
            }
        }

        static string SourceAddress(string url)
        {
            var server = Environment.GetEnvironmentVariable(ServerVariable);
            if (string.IsNullOrEmpty(server))
                return url;
            var uri = new Uri(url);
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        static string FileName(string url)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))) + Path.GetExtension(new Uri(url).AbsolutePath);
            }
        }
    }
}
