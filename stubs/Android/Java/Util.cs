// Stands in for Java.Util, Java.Interop and Java.Net of Mono.Android (Locale; the other two are only imported).
namespace Java.Util
{
    public partial class Locale : Java.Lang.Object
    {
        private readonly string language;

        public Locale(string language)
        {
            this.language = language;
        }

        public override string ToString()
        {
            return language;
        }
    }
}

namespace Java.Interop
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}

namespace Java.Net
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}
