/*
 * Starts the Android app through AppFixture against the store server and checks the screens it
 * shows, the static App state and the server's State. Loading runs in the background, so each test
 * waits on AppFixture.WaitFor before it asserts. The last test instead points the app at an
 * address with no server and checks the retry dialog.
 */
using System.Linq;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2;
using CALMENO.DroidApp.v2.Static;
using StandIn;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// The app's start: the initial sync against the server, then the catalog tab.
    /// </summary>
    [Collection("Store server")]
    public class StartTests : IClassFixture<AppFixture>
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void StartOpensTheCatalogOfCity2()
        {
            _app.Start();

            // Waits until the categories list shows its 6 items.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.categorysRV)?.ChildCount == 6);
            // Without a token, the app runs in demo mode on city 2.
            Assert.True(App.DemoMode);
            Assert.Equal(2, App.Store.CityId);
            Assert.Equal(3, AppFixture.Find<RecyclerView>(Resource.Id.bannersRV).ChildCount);
            Assert.Equal(App.Store.GetNewProducts().Count, AppFixture.Find<RecyclerView>(Resource.Id.newsRV).ChildCount);
        }

        [Fact]
        public void SignedInStartRestoresTheUsersCartAndSendsThePushToken()
        {
            // .Result blocks because the tests are synchronous.
            var token = _app.SignIn("ivan", "cake456").Result;
            var ivan = _app.State.Users.First(u => u.Login == "ivan");
            // Setting ivan's city to 1 on the server lets the test tell a restored city from the
            // default 2.
            ivan.CityId = 1;

            _app.Start(token);

            AppFixture.WaitFor(() => App.Store.CartIemsCount > 0);
            Assert.False(App.DemoMode);
            // The item count equals the total quantity of ivan's saved cart on the server.
            Assert.Equal(ivan.Cart.Sum(r => r.Quantity), App.Store.CartIemsCount);
            // The push token arrives as a device on ivan's server record.
            AppFixture.WaitFor(() => ivan.Devices.Any());
            Assert.Equal(ivan.CityId, App.Store.CityId);
            // The catalog shows the banners of the user's city, not the default one's.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.bannersRV)?.ChildCount == _app.State.Banners[1].Count);
        }

        [Fact]
        public void StartWithoutTheServerAsksToRetry()
        {
            var mark = Runtime.Lines.Count;
            // Loopback port 9 is an address where the test expects no store server.
            System.Environment.SetEnvironmentVariable("CALMENO_API_URL", "http://127.0.0.1:9/");
            AndroidHost.Program.Start();

            // WaitForLine only looks at console lines after mark, so each wait needs a fresh mark.
            AppFixture.WaitForLine(mark, "Что-то пошло не так");
            mark = Runtime.Lines.Count;
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitForLine(mark, "Что-то пошло не так");
            // Retrying without a server shows the same error again, and the app stays on the
            // splash screen.
            Assert.IsType<SplashActivity>(Runtime.CurrentActivity);
        }
    }
}
