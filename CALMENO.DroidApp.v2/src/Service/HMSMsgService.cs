using Android.App;
using Android.Content;
using Android.Net;
using AndroidX.Core.App;
using Huawei.Hms.Push;

namespace CALMENO.DroidApp.v2.Service
{
    [Android.App.Service(Exported = false, Name = "com.example.shopapp.HMSMsgService")]
    [IntentFilter(new[] { "com.huawei.push.action.MESSAGING_EVENT" })]
    public class HMSMessaging : HmsMessageService
    {
        // Must match the receiver's intent filter action below.
        static readonly string HMS_ACTION = "com.example.shopapp.hmsaction";

        // Relays the data as a broadcast to this app alone instead of posting a notification itself.
        public override void OnMessageReceived(RemoteMessage message)
        {
            Intent intent = new Intent(HMS_ACTION);
            intent.SetPackage(PackageName);
            intent.PutExtra("msg", message.Data);
            SendBroadcast(intent);
        }
    }
    [BroadcastReceiver(Enabled =true,Exported =false)]
    [IntentFilter(new[] {"com.example.shopapp.hmsaction"})]
    public class MyBroadcastReceiver : BroadcastReceiver
    {
        // The relayed data (HMS gives it as JSON) shows the same notification as a Firebase push.
        public override void OnReceive(Context context, Intent intent)
        {
            FirebaseMsgService.SendNotification(context, Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(intent.GetStringExtra("msg")));
        }
    }
}
