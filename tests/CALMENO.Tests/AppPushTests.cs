/*
 * Drives the Android app through its fixture and checks that push tokens reach the store server's
 * user state and that pushes and deep links open the right screens. Each test starts the app with
 * a sign-in token, then acts as Firebase, Huawei or a link would. It then polls with
 * AppFixture.WaitFor or WaitForLine until the expected device, opened-push id or logged line shows
 * up. Before acting, tests record Runtime.Lines.Count as a mark and pass it to WaitForLine or, in
 * the last test, to Skip, so only lines logged afterwards are looked at. The class sits in the
 * "Store server" collection, so xUnit runs it one test at a time alongside the other classes of
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Service;
using Firebase.Messaging;
using StandIn;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// Pushes and deep links: the token sent at start, a message handed to the app's services as
    /// Android hands it, and the app started by a notification's tap or a link.
    /// </summary>
    [Collection("Store server")]
    public class AppPushTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// Shared by every test of the class through IClassFixture, so server state such as anna's
        /// devices and opened pushes carries over from one test to the next.
        /// </summary>
        readonly AppFixture _app;

        public AppPushTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Expression-bodied, so every read runs a new sign-in rather than returning a cached
        /// token.
        /// </summary>
        string Anna => SignIn("anna", "sweet123");

        /// <summary>
        /// Blocks on the fixture's task with .Result, so a failed sign-in surfaces in the test as
        /// an AggregateException.
        /// </summary>
        string SignIn(string login, string password) => _app.SignIn(login, password).Result;

        /// <summary>
        /// Reads the server state directly; First throws if no user has that login.
        /// </summary>
        List<ClassLibrary.Device> Devices(string login) => _app.State.Users.First(u => u.Login == login).Devices;

        /// <summary>
        /// Push ids the server recorded as opened for anna; the tap and link tests poll this list
        /// until their id appears.
        /// </summary>
        List<string> OpenedPushes => _app.State.Users.First(u => u.Login == "anna").OpenedPushes;

        [Fact]
        public async Task StartSendsTheFirebaseTokenAndANewOneIsKept()
        {
            var token = Anna;
            _app.Start(token);
            // The app should register the same token it reads from FirebaseMessaging, so the test
            // fetches it to compare against the server's devices.
            var fcm = await FirebaseMessaging.Instance.GetToken();
            AppFixture.WaitFor(() => Devices("anna").Any(d => d.DeviceToken == fcm && d.PNType == PNType.Fcm));

            // A token handed to OnNewToken on a new service instance must be kept and sent by the
            // next Start, which shows it outlives that instance.
            new FirebaseMsgService().OnNewToken("fcm-renewed");
            _app.Start(token);
            AppFixture.WaitFor(() => Devices("anna").Any(d => d.DeviceToken == "fcm-renewed" && d.PNType == PNType.Fcm));
        }

        [Fact]
        public void OnAnHmsDeviceStartSendsTheHmsToken()
        {
            // Runtime.Hms is static and shared by every test, so the finally block sets it back
            // even when the wait times out.
            Runtime.Hms = true;
            try
            {
                _app.Start(SignIn("ivan", "cake456"));
                // Only checks that some non-empty token of type Hms arrived for ivan, not its
                // value.
                AppFixture.WaitFor(() => Devices("ivan").Any(d => d.PNType == PNType.Hms && !string.IsNullOrEmpty(d.DeviceToken)));
            }
            finally
            {
                Runtime.Hms = false;
            }
        }

        [Fact]
        public void AFirebasePushShowsANotificationWhoseTapOpensItsProduct()
        {
            _app.Start(Anna);
            // Mark taken after Start, so lines logged during start-up are not matched below.
            var mark = Runtime.Lines.Count;
            // A push with a notification payload alone comes with empty data and is ignored; an
            // untapped notification's target is replaced by the next push's.
            new FirebaseMsgService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string>()));
            new FirebaseMsgService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string>
            {
                ["header"] = "Новые торты", ["text"] = "Загляните в раздел", ["NotificationType"] = "1", ["EntityId"] = "2"
            }));
            new FirebaseMsgService().OnMessageReceived(new RemoteMessage(new Dictionary<string, string>
            {
                ["header"] = "Медовик снова в продаже", ["text"] = "Ваш любимый торт вернулся",
                ["PushGuid"] = "a1000000-0000-4000-8000-000000000004", ["NotificationType"] = "0", ["EntityId"] = "1"
            }));
            // Waits for the third push's notification; the tap below relies on the last entry of
            // Runtime.Notifications being this one.
            AppFixture.WaitForLine(mark, "notification: Медовик снова в продаже | Ваш любимый торт вернулся");

            // Sending the notification's ContentIntent plays the user's tap; it should open
            // product 1, named by EntityId, and report the PushGuid as opened.
            Runtime.Notifications.Last().ContentIntent.Send();
            AppFixture.WaitForLine(mark, "fragment ProductFragment");
            AppFixture.WaitFor(() => OpenedPushes.Contains("a1000000-0000-4000-8000-000000000004"));
            // The name field of the product screen shows product 1's name from the server
            // catalogue.
            Assert.Equal("Торт «Медовик»", AppFixture.Find<Android.Widget.EditText>(DroidApp.v2.Resource.Id.productNameTV).Text);
        }

        [Fact]
        public void AnHmsPushShowsTheSameNotification()
        {
            var mark = Runtime.Lines.Count;
            // The HMS message carries its fields as one JSON string instead of a dictionary, yet
            // the expected notification line has the same header | text form as for Firebase.
            new HMSMessaging().OnMessageReceived(new Huawei.Hms.Push.RemoteMessage(
                "{\"header\":\"Заказ готов\",\"text\":\"Заберите заказ\",\"PushGuid\":\"p1\",\"NotificationType\":\"3\",\"EntityId\":\"0\"}"));
            AppFixture.WaitForLine(mark, "notification: Заказ готов | Заберите заказ");
        }

        [Theory]
        [InlineData("Category", "2", "fragment CategoryFragment")]
        [InlineData("User", "0", "fragment ProfileFragment")]
        [InlineData("Cart", "0", "fragment CartFragment")]
        [InlineData("Massage", "1", "dialog: Промокод для вас | Скидка 10% на торты по промокоду SWEET")]
        [InlineData("HTMLMessage", "6f1c2a9e-3b4d-4e5f-8a7b-9c0d1e2f3a4b", "sheet HtmlContentModal: Новое весеннее меню")]
        public void ALinkReportsTheOpeningAndOpensWhatItNames(string type, string id, string shown)
        {
            // A new Guid per case keeps the OpenedPushes check from matching an id reported by an
            // earlier case or test.
            var push = Guid.NewGuid().ToString();
            var mark = Runtime.Lines.Count;
            // The link carries PushGuid, NotificationType and EntityId as query parameters; here
            // NotificationType is a name such as Category, where the pushes above used numbers.
            _app.Start(Anna, $"app://shop.example?PushGuid={push}&NotificationType={type}&EntityId={id}");
            AppFixture.WaitForLine(mark, shown);
            AppFixture.WaitFor(() => OpenedPushes.Contains(push));
        }

        [Fact]
        public void ALinkToAnUnknownProductIsIgnored()
        {
            var mark = Runtime.Lines.Count;
            // Product 999 is not in the catalogue: the opening is still reported, and Skip(mark)
            // then confirms no product screen was logged after this start.
            _app.Start(Anna, "app://shop.example?PushGuid=unknown-product&NotificationType=Product&EntityId=999");
            AppFixture.WaitFor(() => OpenedPushes.Contains("unknown-product"));
            Assert.DoesNotContain("fragment ProductFragment", Runtime.Lines.Skip(mark));
        }
    }
}
