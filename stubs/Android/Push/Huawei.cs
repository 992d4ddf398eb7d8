// Stands in for the Huawei HMS bindings (Huawei.Agconnect.Config, Huawei.Hms.Api, .Aaid, .Push):
// the device has no HMS Core, so the availability check answers "missing" and HMS calls fail, unless
// StandIn.Runtime.Hms makes it a Huawei one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Essentials;

namespace Huawei.Agconnect.Config
{
    /// <summary>Opens the config file only when a value is read.</summary>
    public abstract partial class LazyInputStream : Java.Lang.Object
    {
        private readonly Context context;

        protected LazyInputStream(Context context)
        {
            this.context = context;
        }

        public abstract Stream Get(Context context);

        internal Stream Open()
        {
            return Get(context);
        }
    }

    public partial class AGConnectServicesConfig : Java.Lang.Object
    {
        private static readonly AGConnectServicesConfig instance = new AGConnectServicesConfig();
        private LazyInputStream overlay;

        private AGConnectServicesConfig()
        {
        }

        public static AGConnectServicesConfig FromContext(Context context)
        {
            return instance;
        }

        public void OverlayWith(LazyInputStream input)
        {
            overlay = input;
        }

        /// <summary>The value at a slash-separated path such as "client/app_id" in the overlaid JSON, or null.</summary>
        public string GetString(string path)
        {
            using Stream stream = overlay?.Open();
            if (stream == null)
            {
                return null;
            }
            using JsonDocument document = JsonDocument.Parse(stream);
            JsonElement element = document.RootElement;
            foreach (string name in path.Split('/'))
            {
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
                {
                    return null;
                }
            }
            return element.ToString();
        }
    }
}

namespace Huawei.Hms.Api
{
    // ConnectionResult is not defined here: the app compares with Android.Gms.Common's while
    // importing both namespaces.
    public partial class HuaweiApiAvailability : Java.Lang.Object
    {
        /// <summary>HMS's code for "HMS Core is not installed".</summary>
        private const int ServiceMissing = 1;

        private HuaweiApiAvailability()
        {
        }

        public static HuaweiApiAvailability Instance { get; } = new HuaweiApiAvailability();

        public int IsHuaweiMobileServicesAvailable(Context context)
        {
            return StandIn.Runtime.Hms ? 0 : ServiceMissing;
        }
    }
}

namespace Huawei.Hms.Aaid
{
    public partial class HmsInstanceId : Java.Lang.Object
    {
        // Kept beside the app's own preferences, so the token outlives a restart like an install's.
        private const string TokenKey = "Huawei.Hms.Token";

        private HmsInstanceId()
        {
        }

        public static HmsInstanceId GetInstance(Context context)
        {
            return new HmsInstanceId();
        }

        /// <summary>The token made once per install; fails without HMS Core or without the app's id.</summary>
        public string GetToken(string appId, string scope)
        {
            if (!StandIn.Runtime.Hms || string.IsNullOrEmpty(appId))
            {
                throw new InvalidOperationException(StandIn.Runtime.Hms ? "arguments invalid: no app id" : Huawei.Hms.Push.HmsMessaging.NoHmsMessage);
            }
            string token = Preferences.Get(TokenKey, null) ?? Guid.NewGuid().ToString("N");
            Preferences.Set(TokenKey, token);
            return token;
        }
    }
}

namespace Huawei.Hms.Push
{
    public partial class HmsMessaging : Java.Lang.Object
    {
        internal const string NoHmsMessage = "HMS Core is not installed on this device";

        private HmsMessaging()
        {
        }

        public static HmsMessaging GetInstance(Context context)
        {
            return new HmsMessaging();
        }

        /// <summary>Accepted at once with HMS Core (no push server is behind it); fails without.</summary>
        public Task SubscribeAsync(string topic)
        {
            return StandIn.Runtime.Hms ? Task.CompletedTask : Task.FromException(new InvalidOperationException(NoHmsMessage));
        }
    }

    /// <summary>A push as HMS hands it to the app's service: its data is one JSON string.</summary>
    public partial class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public partial class HmsMessageService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public static partial class RemoteMessageUtils
    {
        /// <summary>The data of the push whose notification opened the app: the intent's string extras.</summary>
        public static IDictionary<string, string> ExtractNotificationData(Intent intent)
        {
            return intent.StringExtras();
        }
    }
}

namespace Android.Content
{
    public partial class Intent
    {
        internal IDictionary<string, string> StringExtras()
        {
            return extras.Where(e => e.Value is string).ToDictionary(e => e.Key, e => (string)e.Value);
        }
    }
}
