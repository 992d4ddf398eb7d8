// Stands in for the Android part of Xamarin.Essentials that the app calls: platform hooks, app
// info and version, the main thread, permissions (always granted) and geolocation (no fix).
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        /// <summary>Essentials keeps the activity for its Android calls; the stand-ins here need none.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>Permissions are granted without a request, so no result is awaited.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static partial class AppInfo
    {
        public static string PackageName => Application.Context.PackageName;

        /// <summary>The versionName of the app's manifest, which the app's build copies beside it; null without one.</summary>
        public static string VersionString
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
                return File.Exists(path)
                    ? (string)XDocument.Load(path).Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"))
                    : null;
            }
        }
    }

    public static partial class VersionTracking
    {
        /// <summary>The version history is not kept: the app reads only the current version.</summary>
        public static void Track()
        {
        }

        public static string CurrentVersion => AppInfo.VersionString;
    }

    public static partial class MainThread
    {
        /// <summary>Runs the function on the UI thread (at once when already there) and answers its result.</summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (StandIn.Runtime.IsUiThread)
            {
                return funcTask();
            }
            var completion = new TaskCompletionSource<T>();
            StandIn.Runtime.Post(async () =>
            {
                try
                {
                    completion.SetResult(await funcTask());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Granted
    }

    /// <summary>The user grants every permission the app asks for.</summary>
    public static partial class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public abstract partial class BasePermission
        {
        }

        public partial class LocationWhenInUse : BasePermission
        {
        }
    }

    public enum GeolocationAccuracy
    {
        Medium
    }

    public partial class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public partial class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }
    }

    public static partial class Geolocation
    {
        /// <summary>The device has no location fix yet, so the answer is null.</summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult<Location>(null);
        }
    }

    public partial class FeatureNotSupportedException : NotSupportedException
    {
    }

    public partial class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public partial class PermissionException : UnauthorizedAccessException
    {
    }
}
