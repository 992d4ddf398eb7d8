/*
 * Reports whether Huawei Mobile Services or Google Play services can be used on the device. Both
 * checks return false for a null context or any exception, and true only for an exact success
 * result, so states such as a required update count as unavailable.
 */
using Firebase.Messaging;
using Java.Lang;
using Android.Gms.Common;
using Huawei.Hms.Api;
using Huawei.Hms.Aaid;
using Android.Content;
using Android.OS;

namespace CALMENO.DroidApp.v2.Static
{
    public static class MessageServicesAviability
    {
        public static bool IsHmsAvailable(Context context)
        {
            try
            {
                bool result = false;
                if (context != null)
                {
                    int ret = HuaweiApiAvailability.Instance.IsHuaweiMobileServicesAvailable(context);
                    // The Huawei result is compared with the Google Play services Success
                    // constant.
                    result = ret == ConnectionResult.Success;
                }
                return result;
            }
            catch
            {
                return false;
            }
        }
        public static bool IsGmsAvailable( Context context)
        {
            try
            {
                bool result = false;
                if (context != null)
                {
                    int ret = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
                    result = ret == ConnectionResult.Success;
                }

                return result;
            }
            catch
            {
                return false;
            }
            
        }

    }
}
