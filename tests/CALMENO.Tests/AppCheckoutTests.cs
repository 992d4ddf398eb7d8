using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2;
using CALMENO.DroidApp.v2.Static;
using CALMENO.StoreServer;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Slider;
using StandIn;
using Xamarin.Essentials;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// The buying side of the app driven through its screens: the cart, promo codes, bonuses,
    /// checkout with its delivery, address, pickup point and slot, and the order.
    /// </summary>
    [Collection("Store server")]
    public class AppCheckoutTests : IClassFixture<AppFixture>
    {
        readonly AppFixture _app;
        static long _phone = 79001110000;

        public AppCheckoutTests(AppFixture app)
        {
            _app = app;
        }

        DeliveryCity City2
        {
            get { return _app.State.Cities.First(c => c.Id == 2); }
        }

        /// <summary>
        /// A new customer of city 2 with a 5% discount and the products in their saved cart.
        /// </summary>
        Account User(params int[] cart)
        {
            var user = _app.State.AddUser(++_phone, null, null, "Пётр Иванов", "petr@mail.example");
            user.CityId = 2;
            user.Discount = new DiscountStatus { DiscountPercent = 5, StatusName = "Серебряный" };
            user.Cart = cart.Select(id => new IdQuantity { Id = id, Quantity = 1 }).ToList();
            return user;
        }

        /// <summary>
        /// Gives the user an address of city 2 at the point.
        /// </summary>
        void Address(Account user, string street, double latitude, double longitude)
        {
            _app.State.AddAddress(user, new UserAddress { cityId = 2, streetaddress = street, coordinate = new Coordinate { Latitude = latitude, Longitude = longitude } });
        }

        /// <summary>
        /// The app started anew, signed in as the user, with nothing left of an earlier run.
        /// </summary>
        void Start(Account user)
        {
            foreach (var dialog in Runtime.Dialogs)
                Runtime.Invoke(dialog.Dismiss);
            // The device keeps one cart file, which would carry an earlier user's cart over.
            File.Delete(Path.Combine(Path.GetTempPath(), Preferences.Get("AppIdentity", "") + "-cart.json"));
            _app.Start(_app.State.NewToken(user));
        }

        Account SignedIn(params int[] cart)
        {
            var user = User(cart);
            Start(user);
            return user;
        }

        /// <summary>
        /// The cart tab, once the cart (restored from the server) has its rows.
        /// </summary>
        static void OpenCart(int rows)
        {
            AppFixture.WaitFor(() => App.Store.Cart.Rows.Count == rows);
            AppFixture.Tab(Resource.Id.navigation_cart);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.cart_itemsRV)?.ChildCount == rows);
        }

        /// <summary>
        /// The checkout of the cart with the delivery of the row picked (0 courier, 1 pickup).
        /// </summary>
        static void Checkout(Account user, int delivery)
        {
            OpenCart(user.Cart.Count);
            AppFixture.Click(Resource.Id.cart_checkoutview);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.deliveryrv)?.ChildCount > 0);
            Tap(Resource.Id.deliveryrv, delivery);
        }

        static void Tap(int listId, int index, int id = 0)
        {
            Runtime.Invoke(() => (id == 0 ? AppFixture.Row(listId, index) : AppFixture.Row(listId, index).FindViewById<View>(id)).PerformClick());
        }

        static string Text(int id, int inside = 0)
        {
            return Runtime.Invoke(() => (inside == 0 ? AppFixture.Find<TextView>(id) : AppFixture.Find<View>(inside).FindViewById<TextView>(id)).Text);
        }

        /// <summary>
        /// Types into one of the app's input-and-send views and sends it.
        /// </summary>
        static void Send(int id, string text)
        {
            AppFixture.Type(id, text);
            Runtime.Invoke(() => AppFixture.Find<View>(id).FindViewById<View>(Resource.Id.sendButton).PerformClick());
        }

        /// <summary>
        /// Waits for the please-wait overlay shown after the mark to go.
        /// </summary>
        static void Idle(int mark)
        {
            AppFixture.WaitFor(() => Runtime.Lines.Skip(mark).Contains("dialog"));
            AppFixture.WaitFor(() => Runtime.Dialogs.All(d => d.FindViewById(Resource.Id.dialog_pleasewait_message) == null));
        }

        static int Badge()
        {
            return Runtime.Invoke(() => AppFixture.Find<BottomNavigationView>(Resource.Id.navigation).GetOrCreateBadge(Resource.Id.navigation_cart).Number);
        }

        sealed class MapCatcher : Java.Lang.Object, IOnMapReadyCallback
        {
            public MapboxMap Map;

            public void OnMapReady(MapboxMap map)
            {
                Map = map;
            }
        }

        /// <summary>
        /// A tap on the map with the id, in the newest sheet that shows one.
        /// </summary>
        static void TapMap(int mapId, double latitude, double longitude)
        {
            var catcher = new MapCatcher();
            Runtime.Invoke(() => AppFixture.Find<MapView>(mapId).GetMapAsync(catcher));
            AppFixture.WaitFor(() => catcher.Map != null);
            Runtime.Invoke(() => catcher.Map.PerformClick(new LatLng(latitude, longitude)));
        }

        [Fact]
        public void CartFollowsAddsAndRemovesAndIsKeptOnTheServer()
        {
            var user = SignedIn();
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.newsRV)?.ChildCount > 1);
            var name = Runtime.Invoke(() => AppFixture.Row(Resource.Id.newsRV, 0).FindViewById<TextView>(Resource.Id.prod_name_tv).Text);
            var first = _app.State.Products.First(p => p.Name == name);
            Tap(Resource.Id.newsRV, 0, Resource.Id.addCartButton);
            Tap(Resource.Id.newsRV, 1, Resource.Id.prod_name_tv);
            AppFixture.WaitFor(() => AppFixture.Find<View>(Resource.Id.addToCartButton) != null);
            AppFixture.Click(Resource.Id.addToCartButton);
            OpenCart(2);
            Tap(Resource.Id.cart_itemsRV, 0, Resource.Id.plusCartButton);
            Tap(Resource.Id.cart_itemsRV, 1, Resource.Id.minusCartButton);

            AppFixture.WaitFor(() => user.Cart.Count == 1 && user.Cart[0].Id == first.Id && user.Cart[0].Quantity == 2);
            Assert.Equal(1, AppFixture.Find<RecyclerView>(Resource.Id.cart_itemsRV).ChildCount);
            Assert.Equal("2 ТОВАРОВ", Text(Resource.Id.cart_catalog_counter));
            Assert.Equal($"{2 * first.MainPrice}₽", Text(Resource.Id.cart_fullsum));
            Assert.Equal($"- {2 * (first.MainPrice - first.MainPrice * 95 / 100)}₽", Text(Resource.Id.cart_discountsum));
            Assert.Equal(2, Badge());

            Start(user);
            OpenCart(1);
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.cart_clearallbtn);
            AppFixture.WaitForLine(mark, "Удалить все?");
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitFor(() => user.Cart.Count == 0 && Text(Resource.Id.blankstateviewtitle) == "В корзине пока ничего нет");
            Assert.Equal(0, Badge());
        }
    }
}
