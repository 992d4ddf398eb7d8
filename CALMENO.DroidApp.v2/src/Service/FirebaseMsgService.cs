/*
 * Turns incoming Firebase data messages into Android notifications that open the splash activity,
 * carrying routing fields from the payload as intent extras. OnMessageReceived passes only
 * non-empty data payloads to SendNotification, so messages with no data post nothing here.
 * OnNewToken keeps the latest registration token in GUI.FBDeviceToken for other code to read.
 * SendNotification is internal and static so the HMS broadcast receiver can post notifications the
 * same way.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Runtime;
using Android.Media;
using Android.Net;
using AndroidX.Core.App;
using Firebase.Messaging;
using System.Collections.Generic;
using System.Linq;
using Android.Hardware.Lights;
using CALMENO.DroidApp.v2.Static;
using System;

namespace CALMENO.DroidApp.v2.Service
{
    [Service(Exported =false,Name ="com.example.shopapp.FirebaseMsgService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMsgService : FirebaseMessagingService
    {
        const string TAG = "FirebaseMessagingService";
        // Used both for the channel created below and by the builder; the two must match for the
        // notification to land in that channel.
        const string CHANNEL_ID = "cc_notification";
        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data != null && message.Data.Any())
            {
                SendNotification(this, message.Data);
            }
        }
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            // Each refresh overwrites the stored token, which is held only in this static
            // property.
            GUI.FBDeviceToken = token;
            Android.Util.Log.Debug(TAG, "New tokenn: " + token);
        }
        // The payload must hold "header" and "text": both are read through the indexer, so a
        // missing key throws KeyNotFoundException and nothing is posted. Keys other than the three
        // routing ones are not passed on to the activity.
        internal static void SendNotification(Context context, IDictionary<string, string> data)
        {
            Intent intent = new Intent(Android.App.Application.Context, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            if (data.Keys.Any() && data.Keys.Contains("PushGuid"))
            {
                intent.PutExtra("PushGuid", data["PushGuid"]);
            }
            if (data.Keys.Any() && data.Keys.Contains("NotificationType"))
            {
                intent.PutExtra("NotificationType", data["NotificationType"]);
            }
            if (data.Keys.Any() && data.Keys.Contains("EntityId"))
            {
                intent.PutExtra("EntityId", data["EntityId"]);
            }
            // Request code 0 with ClearTop means every notification targets the same pending
            // intent slot, so UpdateCurrent puts this message's extras in it; Immutable is required
            // for newer Android targets.
            var pendingIntent = PendingIntent.GetActivity(context,
                0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // Created on every call; Android does not change the importance of a channel whose id
            // is already registered.
            NotificationChannel notificationChannel = new NotificationChannel(CHANNEL_ID, "Shop notifications", NotificationImportance.Max);

            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(notificationChannel);

            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var notificationBuilder = new NotificationCompat.Builder(context, CHANNEL_ID)
                .SetSmallIcon(Resource.Mipmap.ic_launcher_round)
                .SetContentTitle(data["header"])
                .SetSound(defaultSoundUri)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true);

            // An 80-character text shows its first 50 characters plus "..." when collapsed and the
            // full text when expanded; a text of exactly 50 characters is shown unchanged.
            if(data["text"].Length>50)
            {
                notificationBuilder.SetStyle(new NotificationCompat.BigTextStyle().BigText(data["text"])).SetContentText(data["text"].Substring(0,50)+"...");
            }
            else
            { 
                notificationBuilder.SetContentText(data["text"]);
            }
            // With the fixed id 0, each new notification replaces the one still shown instead of
            // stacking beside it.
            notificationManager.Notify(0, notificationBuilder.Build());
        }

    }
}
