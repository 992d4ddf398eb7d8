// Stands in for the Google Play services binding (Android.Gms.Common, Android.Gms.Extensions):
// the device has Play services, so the availability check answers Success, unless StandIn.Runtime.Hms
// makes it a Huawei one.
using Android.Content;

namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public partial class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>Success, or SERVICE_MISSING (1) on a device with HMS in their place.</summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            return StandIn.Runtime.Hms ? 1 : ConnectionResult.Success;
        }

        /// <summary>Missing, outdated, disabled or invalid services are the ones a user can fix.</summary>
        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode is 1 or 2 or 3 or 9;
        }

        public string GetErrorString(int errorCode)
        {
            return errorCode == ConnectionResult.Success ? "SUCCESS" : $"UNKNOWN_ERROR_CODE({errorCode})";
        }
    }
}

namespace Android.Gms.Extensions
{
    // The app imports this namespace to await Play services tasks; the stand-in's calls answer
    // System.Threading.Tasks.Task already, so it needs no type the app can see.
    internal static class ImportOnly { }
}
