// Stands in for Android.OS of Mono.Android: the Bundle (passed and stored only) and the window token type.
namespace Android.OS
{
    public partial class Bundle : Java.Lang.Object
    {
    }

    public partial interface IBinder
    {
    }
}
