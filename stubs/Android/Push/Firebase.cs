// Stands in for the Firebase binding (Firebase, Firebase.Messaging): apps, the messaging
// service and its messages, a registration token made once per install and topic subscriptions.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Essentials;

namespace Firebase
{
    public partial class FirebaseApp : Java.Lang.Object
    {
        private const string DefaultName = "[DEFAULT]";
        private static readonly List<FirebaseApp> apps = new List<FirebaseApp>();

        private FirebaseApp(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static IList<FirebaseApp> GetApps(Context context)
        {
            lock (apps)
            {
                return apps.ToArray();
            }
        }

        /// <summary>Makes the default app once; later calls answer the same one.</summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            lock (apps)
            {
                FirebaseApp app = apps.Find(a => a.Name == DefaultName);
                if (app == null)
                {
                    app = new FirebaseApp(DefaultName);
                    apps.Add(app);
                }
                return app;
            }
        }
    }
}

namespace Firebase.Messaging
{
    public partial class FirebaseMessaging : Java.Lang.Object
    {
        // Kept beside the app's own preferences, so the token outlives a restart like an install's.
        private const string TokenKey = "Firebase.Messaging.Token";
        private static readonly object sync = new object();

        private FirebaseMessaging()
        {
        }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The registration token: made on the first request, then the same for the install.</summary>
        public Task<string> GetToken()
        {
            lock (sync)
            {
                string token = Preferences.Get(TokenKey, null);
                if (token == null)
                {
                    token = Guid.NewGuid().ToString("N");
                    Preferences.Set(TokenKey, token);
                }
                return Task.FromResult(token);
            }
        }

        /// <summary>Accepted at once: there is no push server behind it to send topic messages.</summary>
        public Task SubscribeToTopic(string topic)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>A push as Android hands it to the app's service; a test builds one from its data.</summary>
    public partial class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public partial class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }
}
