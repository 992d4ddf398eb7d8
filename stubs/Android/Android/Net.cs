// Stands in for Android.Net.Uri of Mono.Android: a parsed URI string with its scheme, host, path and query.
using System;
using System.Linq;

namespace Android.Net
{
    public partial class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        /// <summary>The part between "//" and the next "/", "?" or "#".</summary>
        public string Host
        {
            get
            {
                var start = text.IndexOf("//", StringComparison.Ordinal);
                if (start < 0)
                {
                    return null;
                }
                var rest = text.Substring(start + 2);
                var end = rest.IndexOfAny(new[] { '/', '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public string Path
        {
            get
            {
                var rest = Host == null ? text.Substring(text.IndexOf(':') + 1) : text.Substring(text.IndexOf("//", StringComparison.Ordinal) + 2 + Host.Length);
                var end = rest.IndexOfAny(new[] { '?', '#' });
                return System.Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
            }
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + ssp + (fragment == null ? string.Empty : "#" + fragment));
        }

        /// <summary>The decoded value of the first name=value pair of the query, or null.</summary>
        public string GetQueryParameter(string key)
        {
            var query = text.Contains('?') ? text.Substring(text.IndexOf('?') + 1).Split('#')[0] : string.Empty;
            var pair = query.Split('&').Select(p => p.Split(new[] { '=' }, 2)).FirstOrDefault(p => System.Uri.UnescapeDataString(p[0]) == key);
            // A '+' in the value stays '+' here, while Android's getQueryParameter decodes it as a
            // space.
            return pair == null ? null : System.Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : string.Empty);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
