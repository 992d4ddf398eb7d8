// Stands in for AndroidX.Core (App, Content, Content.Resources, Provider, View, Widget): notification
// builders and compat helpers; the rest are imported only.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public partial class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        /// <summary>The device's setting of notifications for the app: on, until a test turns it off as a user would.</summary>
        public static bool Enabled { get; set; } = true;

        public bool AreNotificationsEnabled()
        {
            return Enabled;
        }
    }

    public partial class NotificationCompat : Java.Lang.Object
    {
        public partial class Builder : Java.Lang.Object
        {
            private string title;
            private string text;
            private Style style;
            private PendingIntent contentIntent;

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                contentIntent = intent;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder SetStyle(Style style)
            {
                this.style = style;
                return this;
            }

            /// <summary>The notification with its title, its text (the big text when a style gives one) and its tap.</summary>
            public Notification Build()
            {
                return new Notification(title, (style as BigTextStyle)?.Text ?? text, contentIntent);
            }
        }

        public abstract partial class Style : Java.Lang.Object
        {
        }

        public partial class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static partial class ResourcesCompat
    {
        public static Typeface GetFont(Context context, int id)
        {
            return new Typeface();
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}

namespace AndroidX.Core.Provider
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}

namespace AndroidX.Core.View
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}

namespace AndroidX.Core.Widget
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}
