// Stands in for Android.Util of Mono.Android: attribute sets, the screen metrics and the log.
namespace Android.Util
{
    /// <summary>The XML attributes of an inflated element.</summary>
    public partial interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeValue(string namespaceURI, string name);
    }

    /// <summary>The stand-in device's screen: 1080 x 2280 px at density 2.75.</summary>
    public partial class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 2280;

        public float Density { get; set; } = 2.75f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    /// <summary>Logcat: kept out of the console, which shows what the app shows.</summary>
    public static partial class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}
