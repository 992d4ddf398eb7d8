/*
 * Drives the app's cart and checkout screens with the AppFixture helpers and checks what they show
 * against the server-side state in _app.State, which the app reads and writes through the store
 * server. Each test builds a fresh account in city 2 with a 5% personal discount and a saved cart,
 * starts the app with a token for it, and then goes from the cart, once the cart is restored from
 * the server, into checkout, where it picks a delivery row. Most assertions take the count of
 * Runtime.Lines before an action as a mark and then wait for a line printed after it, so that
 * older dialogs and sheets do not match. Being in the "Store server" collection keeps these tests
 * from running in parallel with the others that share that server, which matters because a test
 * may change shared server data and restore it afterwards.
 */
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
using static CALMENO.Tests.AppFixture;

namespace CALMENO.Tests
{
    /// <summary>
    /// The buying side of the app driven through its screens: the cart, promo codes, bonuses,
    /// checkout with its delivery, address, pickup point and slot, and the order.
    /// </summary>
    [Collection("Store server")]
    public class AppCheckoutTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// One fixture instance is shared by every test of the class; it holds the server state and
        /// the app's Url.
        /// </summary>
        readonly AppFixture _app;
        /// <summary>
        /// Static because xUnit builds a new instance of the class for each test; each User call
        /// increments it first, so the first account gets 79001110001 and no two accounts share a
        /// phone.
        /// </summary>
        static long _phone = 79001110000;

        public AppCheckoutTests(AppFixture app)
        {
            _app = app;
        }

        DeliveryCity City2
        {
            // Looked up in the server state on each use; First throws if the state has no city
            // with Id 2.
            get { return _app.State.Cities.First(c => c.Id == 2); }
        }

        /// <summary>
        /// A new customer of city 2 with a 5% discount and the products in their saved cart.
        /// </summary>
        Account User(params int[] cart)
        {
            // The pre-increment makes each call use a phone number that no earlier call has used.
            var user = _app.State.AddUser(++_phone, null, null, "Пётр Иванов", "petr@mail.example");
            user.CityId = 2;
            // This 5% is the personal discount that the totals asserted in the cart tests are
            // worked out from.
            user.Discount = new DiscountStatus { DiscountPercent = 5, StatusName = "Серебряный" };
            // Each id becomes one piece, so an id given twice yields two separate entries and not
            // a quantity of 2.
            user.Cart = cart.Select(id => new IdQuantity { Id = id, Quantity = 1 }).ToList();
            return user;
        }

        /// <summary>
        /// Gives the user an address of city 2 at the point, with the city in front as the app sends it.
        /// </summary>
        void Address(Account user, string street, double latitude, double longitude)
        {
            // The street is stored with the city name in front, and the checkout tests compare the
            // full string, which lets them see that the city is not shown twice.
            _app.State.AddAddress(user, new UserAddress { cityId = 2, streetaddress = "Новоречинск, " + street, coordinate = new Coordinate { Latitude = latitude, Longitude = longitude } });
        }

        void Start(Account user)
        {
            // Start closes any open dialogs and deletes the local cart file before it signs in
            // with this token, so the app reads the cart saved on the server.
            _app.Start(_app.State.NewToken(user));
        }

        Account SignedIn(params int[] cart)
        {
            // The cart is set on the server before the app starts, so the app restores it at
            // sign-in.
            var user = User(cart);
            Start(user);
            return user;
        }

        /// <summary>
        /// The cart tab, once the cart (restored from the server) has its rows.
        /// </summary>
        static void OpenCart(int rows)
        {
            // Waits for the store's cart model before it opens the tab, so the list is checked
            // only after the restored rows exist; ChildCount counts the rows laid out on screen,
            // so this only holds while all rows fit.
            AppFixture.WaitFor(() => App.Store.Cart.Rows.Count == rows);
            AppFixture.Tab(Resource.Id.navigation_cart);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.cart_itemsRV)?.ChildCount == rows);
        }

        /// <summary>
        /// The checkout of the cart with the delivery of the row picked (0 courier, 1 pickup).
        /// </summary>
        static void Checkout(Account user, int delivery)
        {
            // Takes the saved cart's entry count as the row count, which holds while each product
            // id appears once.
            OpenCart(user.Cart.Count);
            AppFixture.Click(Resource.Id.cart_checkoutview);
            // The delivery list fills after the checkout screen opens, so the tap waits until
            // there is at least one row.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.deliveryrv)?.ChildCount > 0);
            Tap(Resource.Id.deliveryrv, delivery);
        }

        /// <summary>
        /// Types into one of the app's input-and-send views and sends it.
        /// </summary>
        static void Send(int id, string text)
        {
            AppFixture.Type(id, text);
            // The click runs through Runtime.Invoke on the UI thread, and the send button is
            // looked up inside the given input view, not on the whole screen.
            Runtime.Invoke(() => AppFixture.Find<View>(id).FindViewById<View>(Resource.Id.sendButton).PerformClick());
        }

        /// <summary>
        /// Waits for the please-wait overlay shown after the mark to go.
        /// </summary>
        static void Idle(int mark)
        {
            // Waiting first for a "dialog" line after the mark makes sure the overlay has
            // appeared; without it, the second wait could pass before the overlay opens.
            AppFixture.WaitFor(() => Runtime.Lines.Skip(mark).Contains("dialog"));
            AppFixture.WaitFor(() => Runtime.Dialogs.All(d => d.FindViewById(Resource.Id.dialog_pleasewait_message) == null));
        }

        static int Badge()
        {
            // Reads the number on the cart tab's badge, which counts pieces, not rows.
            return Runtime.Invoke(() => AppFixture.Find<BottomNavigationView>(Resource.Id.navigation).GetOrCreateBadge(Resource.Id.navigation_cart).Number);
        }

        /// <summary>
        /// Catches the map handed back by GetMapAsync; it derives from Java.Lang.Object because a
        /// .NET class needs that base to implement a Java interface.
        /// </summary>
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
            // Runs once the callback has stored the map, and clicks at the coordinate on the UI
            // thread.
            Runtime.Invoke(() => catcher.Map.PerformClick(new LatLng(latitude, longitude)));
        }

        [Fact]
        public void CartFollowsAddsAndRemovesAndIsKeptOnTheServer()
        {
            var user = SignedIn();
            // Two rows are needed because row 0 is added from its button and row 1 from its
            // product card.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.newsRV)?.ChildCount > 1);
            var name = Runtime.Invoke(() => AppFixture.Row(Resource.Id.newsRV, 0).FindViewById<TextView>(Resource.Id.prod_name_tv).Text);
            // Finds the product by the name shown in row 0, so later prices refer to the product
            // that was actually added.
            var first = _app.State.Products.First(p => p.Name == name);
            Tap(Resource.Id.newsRV, 0, Resource.Id.addCartButton);
            Tap(Resource.Id.newsRV, 1, Resource.Id.prod_name_tv);
            AppFixture.WaitFor(() => AppFixture.Find<View>(Resource.Id.addToCartButton) != null);
            AppFixture.Click(Resource.Id.addToCartButton);
            OpenCart(2);
            // Plus on the first row raises it to 2 pieces, and minus on the second row's single
            // piece removes that row.
            Tap(Resource.Id.cart_itemsRV, 0, Resource.Id.plusCartButton);
            Tap(Resource.Id.cart_itemsRV, 1, Resource.Id.minusCartButton);

            // Checks the cart saved on the server, not only the screen: one entry of the first
            // product with quantity 2.
            AppFixture.WaitFor(() => user.Cart.Count == 1 && user.Cart[0].Id == first.Id && user.Cart[0].Quantity == 2);
            Assert.Equal(1, AppFixture.Find<RecyclerView>(Resource.Id.cart_itemsRV).ChildCount);
            // The counter counts pieces: one row of 2 gives "2 ТОВАРОВ".
            Assert.Equal("2 ТОВАРОВ", Text(Resource.Id.cart_catalog_counter));
            Assert.Equal($"{2 * first.MainPrice}₽", Text(Resource.Id.cart_fullsum));
            // The personal 5% off each piece, in whole roubles.
            Assert.Equal($"- {2 * (first.MainPrice - first.MainPrice * 95 / 100)}₽", Text(Resource.Id.cart_discountsum));
            // The badge shows the 2 pieces as well.
            Assert.Equal(2, Badge());

            // A stale catalogue is fetched again when the cart opens, and the cart waits for it.
            Start(user);
            AppFixture.WaitFor(() => App.Store.Cart.Rows.Count == 1);
            // A minimal sync time marks the catalogue as stale, so opening the cart fetches it
            // again.
            App.Store.Catalog.ProductSyncTime = System.DateTime.MinValue;
            var mark = Runtime.Lines.Count;
            // The server is held so the fetch cannot finish while the cart waits; release lets it
            // go on.
            var release = _app.HoldServer();
            AppFixture.Tab(Resource.Id.navigation_cart);
            // The overlay line shows that the cart is waiting. The pause below keeps the server
            // held for a while before release.
            AppFixture.WaitForLine(mark, "dialog");
            System.Threading.Thread.Sleep(300);
            release();
            OpenCart(1);
            // No error message may appear while the catalogue fetch is delayed.
            Assert.DoesNotContain(Runtime.Lines.Skip(mark), l => l.Contains("Ошибка"));
            // The quantity of 2 outlasts the restart because it comes back from the server.
            Assert.Equal("2 ТОВАРОВ", Text(Resource.Id.cart_catalog_counter));
            mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.cart_clearallbtn);
            AppFixture.WaitForLine(mark, "Удалить все?");
            // The clear-all action asks first; only the positive answer empties the cart on both
            // sides.
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitFor(() => user.Cart.Count == 0 && Text(Resource.Id.blankstateviewtitle) == "В корзине пока ничего нет");
            Assert.Equal(0, Badge());
        }

        [Fact]
        public void RemovingTheLastItemEmptiesTheSavedCart()
        {
            var user = SignedIn(3);
            OpenCart(1);
            // Minus on a single piece removes the last row, so both the blank state and the server
            // cart must end up empty.
            Tap(Resource.Id.cart_itemsRV, 0, Resource.Id.minusCartButton);

            AppFixture.WaitFor(() => Text(Resource.Id.blankstateviewtitle) == "В корзине пока ничего нет");
            AppFixture.WaitFor(() => user.Cart.Count == 0);
        }

        [Fact]
        public void CartAsksGuestsToSignInAndKeepsCertificatesApart()
        {
            var mark = Runtime.Lines.Count;
            // Started with no token, so the app runs as a guest.
            _app.Start();
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.newsRV)?.ChildCount > 0);
            Tap(Resource.Id.newsRV, 0, Resource.Id.addCartButton);
            AppFixture.WaitForLine(mark, "Для добавления товаров в корзину необходимо войти в систему");
            // Accepting the sign-in prompt opens the AuthModal sheet, and nothing goes into the
            // cart.
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitForLine(mark, "sheet AuthModal");
            Assert.True(App.Store.CartEmpty);

            var user = SignedIn(3);
            OpenCart(1);
            AppFixture.Tab(Resource.Id.navigation_catalog);
            // The index of the certificate category in the app's own category list is used as its
            // row index in the category list.
            var certificates = App.Store.Catalog.GetOrdersCategories().FindIndex(c => c.ForCert);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.categorysRV)?.ChildCount > certificates);
            Tap(Resource.Id.categorysRV, certificates);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.itemsRV)?.ChildCount > 0);
            mark = Runtime.Lines.Count;
            Tap(Resource.Id.itemsRV, 0, Resource.Id.addCartButton);
            AppFixture.WaitForLine(mark, "Цифровые товары приобретаются только отдельно");
            // Adding a certificate to a cart that already holds a product is refused, so only
            // product 3 remains.
            Assert.Equal(new[] { 3 }, App.Store.Cart.Rows.Select(r => r.Product.Id));
        }

        [Fact]
        public void PromoCodeAndCertificateChangeTheTotals()
        {
            var user = SignedIn(3);
            var promo = _app.State.Promocodes.First(p => p.Promo == "SWEET");
            var certificate = _app.State.Certificates[0];
            OpenCart(1);
            // Typed in lower case; the cart shows the code as "SWEET".
            Send(Resource.Id.cart_promocode_cert_view, "sweet");
            AppFixture.WaitFor(() => Text(Resource.Id.cart_cart_promocodetext) == "SWEET");
            Assert.Equal("10%", Text(Resource.Id.cart_promocode_valuetext));
            // 2490₽ less the code's 10%, which beats the personal 5%.
            Assert.Equal("2241₽", Text(Resource.Id.cart_resultsum));
            // The code's first gift starts with its first SKU.
            Assert.Equal(_app.State.ProductBySku(promo.Gifts[0].SKUs[0]).Name, Text(Resource.Id.cart_gift_view, Resource.Id.productTitle));
            Runtime.Invoke(() => AppFixture.Find<View>(Resource.Id.cart_gift_view).FindViewById<View>(Resource.Id.changebutton).PerformClick());
            // The gift chooser lists one row per SKU of the first gift; picking row 1 and applying
            // swaps in the second SKU.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.cc_modal_gifts_rv)?.ChildCount == promo.Gifts[0].SKUs.Count);
            Tap(Resource.Id.cc_modal_gifts_rv, 1);
            AppFixture.Click(Resource.Id.cc_modal_gifts_btn_apply);
            Assert.Equal(_app.State.ProductBySku(promo.Gifts[0].SKUs[1]).Name, Text(Resource.Id.cart_gift_view, Resource.Id.productTitle));

            Send(Resource.Id.cart_promocode_cert_view, certificate.UId);
            // The cart shows only the certificate code's first four and last four characters.
            AppFixture.WaitFor(() => Text(Resource.Id.cart_cert_text) == "CERT********7788");
            Assert.Equal($"{certificate.Value}₽", Text(Resource.Id.cart_cert_valuetext));
            // The certificate is taken off after the promo: 2241₽ less its value.
            Assert.Equal($"{2241 - certificate.Value}₽", Text(Resource.Id.cart_resultsum));

            var mark = Runtime.Lines.Count;
            Send(Resource.Id.cart_promocode_cert_view, "NOPE");
            // An unknown code is sent, and after the wait overlay closes the promo and the total
            // are still unchanged.
            Idle(mark);
            Assert.Equal("SWEET", Text(Resource.Id.cart_cart_promocodetext));
            Assert.Equal($"{2241 - certificate.Value}₽", Text(Resource.Id.cart_resultsum));
        }

        [Fact]
        public void BonusesAreDebitedUpToTheMaximumAndBuyAGift()
        {
            var user = User(1, 3);
            // 300 points, fewer than the 500 the second gift costs.
            user.Bonus = 300;
            Start(user);
            OpenCart(2);
            // The points the cart may take: 5% of 1795₽ (made here) and 3% of 2365₽ (imported),
            // the prices less the personal 5%, which is the discount of 220₽.
            AppFixture.WaitFor(() => Text(Resource.Id.cart_bonus_input, Resource.Id.infotextView) == "из 159");
            Send(Resource.Id.cart_bonus_input, "50");
            // 220₽ of personal discount plus 50 points gives 270₽.
            Assert.Equal("- 270₽", Text(Resource.Id.cart_discountsum));
            // The two prices after the personal 5% come to 1795 + 2365 = 4160₽, and 4160 - 50 =
            // 4110₽.
            Assert.Equal("4110₽", Text(Resource.Id.cart_resultsum));
            // More than the maximum is asked for, so the input is cut down to 159.
            Send(Resource.Id.cart_bonus_input, "1000");
            Assert.Equal("159", Text(Resource.Id.cart_bonus_input, Resource.Id.inputEditText));
            // 220₽ plus the 159 points gives 379₽.
            Assert.Equal("- 379₽", Text(Resource.Id.cart_discountsum));
            // Setting the slider directly changes the points debited to 30: 220 + 30 = 250₽.
            Runtime.Invoke(() => AppFixture.Find<Slider>(Resource.Id.cart_bonus_slider).Value = 30);
            Assert.Equal("- 250₽", Text(Resource.Id.cart_discountsum));

            AppFixture.Click(Resource.Id.cart_bonusgift_btn);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.cc_modal_gifts_rv)?.ChildCount == 2);
            // The gifts for points, cheapest first: truffles for 300 and macarons for 500, above
            // the 300 points the user has.
            Tap(Resource.Id.cc_modal_gifts_rv, 1);
            // The 500-point gift cannot be applied with 300 points, so the button that offers
            // gifts stays visible.
            AppFixture.Click(Resource.Id.cc_modal_gifts_btn_apply);
            Assert.Equal(ViewStates.Visible, AppFixture.Find<View>(Resource.Id.cart_bonusgift_btn).Visibility);
            AppFixture.Click(Resource.Id.cart_bonusgift_btn);
            Tap(Resource.Id.cc_modal_gifts_rv, 0);
            AppFixture.Click(Resource.Id.cc_modal_gifts_btn_apply);
            Assert.Equal("Трюфели ручной работы", Text(Resource.Id.bonun_gift_view, Resource.Id.productTitle));
            // The gift takes all the points, so none are debited.
            Assert.Equal("- 220₽", Text(Resource.Id.cart_discountsum));
            // The change button on the chosen gift drops it, which brings back the gift button and
            // the 159-point maximum.
            Runtime.Invoke(() => AppFixture.Find<View>(Resource.Id.bonun_gift_view).FindViewById<View>(Resource.Id.changebutton).PerformClick());
            Assert.Equal(ViewStates.Visible, AppFixture.Find<View>(Resource.Id.cart_bonusgift_btn).Visibility);
            Assert.Equal("из 159", Text(Resource.Id.cart_bonus_input, Resource.Id.infotextView));
        }

        [Fact]
        public void CheckoutOffersTheDeliveriesTheSumIncludes()
        {
            var user = SignedIn(3);
            Checkout(user, 0);
            // The three delivery rows appear in the same order as the city's deliveries; this
            // assumes the city has exactly three.
            Assert.Equal(City2.DeliveryCitys.Select(d => d.Name),
                Enumerable.Range(0, 3).Select(i => Runtime.Invoke(() => AppFixture.Row(Resource.Id.deliveryrv, i).FindViewById<TextView>(Resource.Id.shop_radiotitle).Text)));

            // In city 1 the one delivery, by courier, needs 1500₽.
            user = User(4);
            user.CityId = 1;
            Start(user);
            OpenCart(1);
            AppFixture.Click(Resource.Id.cart_checkoutview);
            // With only one delivery and a cart below its minimum, checkout shows a blank state
            // instead of a list.
            AppFixture.WaitFor(() => AppFixture.Find<TextView>(Resource.Id.blankstateviewtitle)?.Text == "Нет доступных способов доставки");
            Assert.StartsWith("Сумма в корзине не достаточна", Text(Resource.Id.blankstateviewtext));
        }

        [Fact]
        public void CourierAddressIsChosenOrAddedAndSetsTheZone()
        {
            // Without a default zone, an address outside the zones can't be served.
            var courier = City2.DeliveryCitys.First(d => d.Id == 21);
            // The finally block puts zone 202 back even when an assertion fails, so later tests
            // see the default zone again.
            courier.DefaultDeliveryZoneId = 0;
            try
            {
                var user = User(3);
                Address(user, "ул. Лесная, 3", 56.1, 38.2);
                Address(user, "ул. Садовая, 12", 56.05, 38.1);
                Start(user);
                Checkout(user, 0);
                // The address used last comes first.
                Assert.Equal("Новоречинск, ул. Садовая, 12", Text(Resource.Id.selectedAddress));
                // The two saved addresses fall in different zones, so choosing the other address
                // changes the price from 199₽ to 349₽.
                Assert.Equal("199₽", Text(Resource.Id.deliveryPayment));
                AppFixture.Click(Resource.Id.selectaddress);
                AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.selectaddressaddress_RV)?.ChildCount == 2);
                Tap(Resource.Id.selectaddressaddress_RV, 0);
                AppFixture.Click(Resource.Id.selectadrfinalbtn);
                Assert.Equal("Новоречинск, ул. Лесная, 3", Text(Resource.Id.selectedAddress));
                Assert.Equal("349₽", Text(Resource.Id.deliveryPayment));

                AppFixture.Click(Resource.Id.selectaddress);
                AppFixture.Click(Resource.Id.selectadresdesaveaddress);
                // Typed in lower case, this matches one hint, which fills in the full street and
                // house number.
                AppFixture.Type(Resource.Id.streetinput, "речная");
                AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.hintsRV)?.ChildCount == 1);
                Tap(Resource.Id.hintsRV, 0);
                Assert.Equal("ул. Речная, 18", Text(Resource.Id.streetinput, Resource.Id.EditText));
                // A point tapped on the map after typing is taken as the address.
                AppFixture.Type(Resource.Id.streetinput, "ул. Полевая");
                // A point tapped on the map after the text is typed sets the house number shown.
                TapMap(Resource.Id.mapview, 56.2001, 38.4001);
                AppFixture.WaitFor(() => Text(Resource.Id.streetinput, Resource.Id.EditText) == "ул. Полевая, 40");
                AppFixture.Click(Resource.Id.submitbutton);
                AppFixture.WaitFor(() => Text(Resource.Id.deliveryPayment) == "Невозможно доставить на выбранный адрес");
                // The new address is saved on the server with the tapped coordinate, as the last
                // address of the account.
                Assert.Equal(56.2001, user.Addresses.Last().coordinate.Latitude);
                Assert.Equal("Новоречинск, ул. Полевая, 40", user.Addresses.Last().streetaddress);
                // After a restart the new address shows its city once.
                Start(user);
                Checkout(user, 0);
                Assert.Equal("Новоречинск, ул. Полевая, 40", Text(Resource.Id.selectedAddress));
            }
            finally
            {
                courier.DefaultDeliveryZoneId = 202;
            }
        }

        [Fact]
        public void PickupPointIsPickedOnTheMap()
        {
            var user = SignedIn(3);
            var points = City2.DeliveryCitys.First(d => d.SelfDelivery).CitySelfAddresses;
            Checkout(user, 1);
            // The first pickup point is chosen before the user picks one.
            Assert.Equal(points[0].AddressString, Text(Resource.Id.selectedAddress));
            AppFixture.Click(Resource.Id.selectaddress);
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.pickupsRecyclerView)?.ChildCount == points.Count);
            // The tap lands 0.001° of latitude away from the second point, not on it, and still
            // selects that point.
            TapMap(Resource.Id.pickupsmapView, points[1].Coordinate.Latitude.Value + 0.001, points[1].Coordinate.Longitude.Value);
            AppFixture.Click(Resource.Id.selectbutton);
            Assert.Equal(points[1].AddressString, Text(Resource.Id.selectedAddress));
            // Pickup is shown as free.
            Assert.Equal("Бесплатно", Text(Resource.Id.deliveryPayment));
        }

        [Fact]
        public void DateAndIntervalComeFromTheRuleAndAreKept()
        {
            var user = User(3);
            Address(user, "ул. Садовая, 12", 56.05, 38.1);
            Start(user);
            Checkout(user, 0);
            // The dates the rule of delivery 21 gives for zone 201, the zone of the saved address.
            var dates = City2.DeliveryCitys.First(d => d.Id == 21).GetDeliveryDates(201);
            AppFixture.Click(Resource.Id.datetimeButton);
            var datepicker = AppFixture.Find<NumberPicker>(Resource.Id.cc_modal_datepicker);
            var intervalpicker = AppFixture.Find<NumberPicker>(Resource.Id.cc_modal_intervalpicker);
            // The picker's values run from 0, so MaxValue + 1 is the number of dates.
            Assert.Equal(dates.Count, datepicker.MaxValue + 1);
            Runtime.Invoke(() => datepicker.ScrollToValue(1));
            Assert.Equal(3, intervalpicker.MaxValue + 1);
            // The third of the three intervals is 17:00-21:00.
            Runtime.Invoke(() => intervalpicker.ScrollToValue(2));
            AppFixture.Click(Resource.Id.cc_modal_datetimepicker_btn_apply);

            // The date is written in Russian as day.month.year and weekday, followed by three
            // spaces and the interval.
            Assert.Equal($"{dates[1].ToString("dd.MM.yy, ddd", CultureInfo.GetCultureInfo("ru-ru"))}   17:00-21:00", Text(Resource.Id.datetime));
            // The zone's 199₽ and the evening interval's 100₽.
            Assert.Equal("299₽", Text(Resource.Id.deliveryPayment));
            AppFixture.Click(Resource.Id.datetimeButton);
            // Opening the picker again shows the date and interval chosen before.
            Assert.Equal(1, AppFixture.Find<NumberPicker>(Resource.Id.cc_modal_datepicker).Value);
            Assert.Equal(2, AppFixture.Find<NumberPicker>(Resource.Id.cc_modal_intervalpicker).Value);
        }

        [Fact]
        public void OrderIsCreatedOnTheServerAndTheCartEmpties()
        {
            var user = User(3);
            // With this name, the first send stops at a request to check the name.
            user.Name = "Ян";
            Address(user, "ул. Садовая, 12", 56.05, 38.1);
            Start(user);
            Checkout(user, 0);
            var mark = Runtime.Lines.Count;
            AppFixture.Type(Resource.Id.commentOrderInput, "Позвонить за час");
            // The third payment row of courier delivery is sent as payment id 1.
            Tap(Resource.Id.paymentsrv, 2);
            AppFixture.Click(Resource.Id.sendorderButton);
            AppFixture.WaitForLine(mark, "проверьте заполнение Вашего имени");
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.Click(Resource.Id.open_change_contacts);
            AppFixture.Type(Resource.Id.cc_modal_changecontacts_name, "Яна Белова");
            AppFixture.Click(Resource.Id.cc_modal_changecontacts_btn_save);
            AppFixture.WaitFor(() => Text(Resource.Id.name) == "Яна Белова");
            AppFixture.Click(Resource.Id.sendorderButton);

            AppFixture.WaitFor(() => user.Orders.Count == 1);
            var order = user.Orders[0].Order;
            // Zone 201 comes from the address on Садовая.
            Assert.Equal(("Яна Белова", "Позвонить за час", 1, 201), (order.clientName, order.comment, order.paymentid, order.ZoneId));
            Assert.Equal("Новоречинск, ул. Садовая, 12", order.address);
            Assert.Contains(order.orderItems, i => i.SKU == "CAKE-003" && i.Quantity == 1);
            // The name changed in the contacts dialog is saved to the account on the server as
            // well.
            Assert.Equal("Яна Белова", user.Name);
            AppFixture.WaitForLine(mark, "Номер вашего заказа " + user.Orders[0].Id);
            // After the order, the cart is empty in the app, on the badge and on the server.
            Assert.True(App.Store.CartEmpty);
            Assert.Equal(0, Badge());
            Assert.Empty(user.Cart);
        }

        [Fact]
        public void OrderCompleteOffersThePayLinkAndTheOrderStaysUnpaid()
        {
            var user = SignedIn(3);
            Checkout(user, 1);
            var mark = Runtime.Lines.Count;
            // Online, the second payment of pickup.
            Tap(Resource.Id.paymentsrv, 1);
            AppFixture.Click(Resource.Id.sendorderButton);
            AppFixture.WaitForLine(mark, "sheet OrderCompleteModal");
            // The link in the order-complete sheet asks for confirmation before it opens the
            // payment page.
            AppFixture.Click(Resource.Id.cc_modal_ordercomplete_linkmar);
            AppFixture.WaitForLine(mark, "Перейти на страницу платежной системы");
            AppFixture.Press(DialogButtonType.Positive);

            var id = user.Orders.Single().Id;
            // The page opens through an ACTION_VIEW intent at the server's /pay/ path followed by
            // the order id.
            AppFixture.WaitForLine(mark, $"intent {Intent.ActionView} {_app.Url}/pay/{id}");
            Assert.Contains($"Номер вашего заказа {id}", Runtime.Lines.Skip(mark).First(l => l.StartsWith("sheet OrderCompleteModal")));
            // Opening the link does not change the order, so it is still waiting for payment.
            Assert.Equal(OrderStatus.NeedPayment, user.Orders[0].Status);
        }

        [Fact]
        public void OrderWaitsForTheConsentBox()
        {
            var user = SignedIn(3);
            Checkout(user, 1);
            var mark = Runtime.Lines.Count;
            // One click on the consent box changes it, and the send is then refused.
            AppFixture.Click(Resource.Id.acceptPolicy);
            AppFixture.Click(Resource.Id.sendorderButton);
            AppFixture.WaitForLine(mark, "Вы не согласились с условиями магазина");
            Assert.Empty(user.Orders);
            // No order is created, and the cart stays as it was.
            Assert.False(App.Store.CartEmpty);
        }
    }
}
