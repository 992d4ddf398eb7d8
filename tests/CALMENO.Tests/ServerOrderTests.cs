/*
 * Runs the store's cart, promo code, certificate, delivery and order calls against the real store
 * server of ServerFixture, checking both what the Store reports and what the server's State holds.
 * Each test opens its own Store through the fixture and signs in as a user from the server's seed.
 * One fixture, and so one server, serves the whole class, so changes such as anna's saved cart or
 * new order numbers stay for the tests that follow. The last test points the process-wide API
 * address at a second, bare server for one call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using CALMENO.RestLibrary;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// Cart, promo code, certificate and order jobs against the store server.
    /// </summary>
    [Collection("Store server")]
    public class ServerOrderTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture _server;

        public ServerOrderTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task CartIsSavedAndRestoredOnAnotherDevice()
        {
            var token = await _server.SignIn("anna", "sweet123");
            var store = await _server.Open(token);
            store.AddToCartById(1, 2, false);
            store.AddToCartById(4, 1);
            var anna = _server.State.Users.Single(u => u.Login == "anna");
            // Adding to the cart does not wait for the server, so the test polls anna's cart on
            // the server until both rows are there.
            await ServerFixture.Until(() => anna.Cart.Count == 2);

            // A second Open with the same token acts as another device: a new Store with its own
            // fresh identifier in the same temporary folder.
            var again = await _server.Open(token);
            // This device's file names a product that left the catalogue before one still sold.
            File.WriteAllText(again.cartfilejson, JsonConvert.SerializeObject(new CartJson { UpdatedDate = DateTime.Now, CartRows =
                { new CartRowJson { SKU = "GONE-001", Quantity = 1 }, new CartRowJson { SKU = "PAST-002", Quantity = 3 } } }));
            await again.RestoreCart();
            // The server's rows 1×2 and 4×1 come back, the PAST-002 row comes back as product 5
            // with its quantity 3, and GONE-001 is dropped; ordering by id makes the row order
            // irrelevant.
            Assert.Equal(new[] { (1, 2), (4, 1), (5, 3) }, again.Cart.Rows.Select(r => (r.Product.Id, r.Quantity)).OrderBy(r => r.Item1));
        }

        [Fact]
        public async Task PromocodeAndCertificateAreCheckedByTheServer()
        {
            var store = await _server.Open(await _server.SignIn("anna", "sweet123"));
            store.AddToCartById(1, 1, false);

            await store.SetPromocode("nope");
            await store.SetPromocode("ivan15");
            // Neither "nope" nor "ivan15" is accepted for anna, so no code is set after both.
            Assert.Null(store.PromocodeString);
            await store.SetPromocode("sweet");
            // The accepted code is kept in upper case.
            Assert.Equal("SWEET", store.PromocodeString);
            Assert.Equal(1701, store.CartResultSum);
            // This code also selects a gift product.
            Assert.Equal("GIFT-001", store.SelectedGiftProduct.SKU);
            await store.SyncUserDiscounts();
            // The profile's codes are sorted so the check does not depend on the server's order.
            Assert.Equal(new[] { "ANNA10", "SWEET" }, store.Profile.UserPromocodes.Select(p => p.Promo).OrderBy(p => p));

            await store.SetCertificate("CERT-0000-0000");
            Assert.Null(store.CertificateString);
            await store.SetCertificate("CERT-2024-0001-7788");
            // The stored certificate keeps only its first four and last four characters, with
            // eight asterisks between them.
            Assert.Equal("CERT********7788", store.CertificateString);
            // With the certificate, the total falls from 1701 to 701, i.e. by 1000.
            Assert.Equal(701, store.CartAllResultSum);
        }

        [Fact]
        public async Task CheckoutCreatesAnUnpaidOrderAndEmptiesTheSavedCart()
        {
            var store = await _server.Open(await _server.SignIn("anna", "sweet123"));
            store.AddToCartById(3, 1);
            var anna = _server.State.Users.Single(u => u.Login == "anna");
            // Waits until the server's copy of the cart is exactly product 3.
            await ServerFixture.Until(() => anna.Cart.Count == 1 && anna.Cart[0].Id == 3);
            await store.Profile.SyncAddresses();
            await store.SyncUserDiscounts();

            Assert.Contains(store.AvailableDeliverys, d => d.Id == 21);
            store.SelectedDeliveryId = 21;
            // Choosing delivery 21 also sets its zone, 201.
            Assert.Equal(201, store.SelectedDeliveryZone.Id);
            var day = store.AvailableDatesIntervals.Last();
            // Takes the last offered day and its first interval; SetDateInterval returns true when
            // it accepts them.
            Assert.True(store.SetDateInterval(day.Date, day.Intervals.First()));
            store.SelectedPaymentId = (int)PaymentType.Online;
            Assert.Equal(DeliveryAvailability.Available, await store.CheckDeliveryAvailability());
            var id = await store.MakeOldFormatOrder();

            // The new number is above 100002, the seeded order the other tests read.
            Assert.True(id > 100002);
            Assert.EndsWith($"/pay/{id}", store.OrderResponse.PayLink);
            // After checkout the server's saved cart is empty.
            Assert.Empty(await store.Cart.GetSavedCart());
            await store.SyncUserOrders();
            var order = store.UserLastOrders.Single(o => o.Id == id);
            Assert.Equal(OrderStatus.NeedPayment, order.status);
            Assert.Equal(new[] { "CAKE-003" }, order.SKUs);
            Assert.Equal(1, order.ItemCount);
            // A regular order of the same cart gets its answer too.
            await store.MakeOrder();
            // The next order gets the next number, id + 1.
            Assert.Equal(id + 1, store.OrderResponse.Id);
        }

        [Fact]
        public async Task AvailabilityCheckRefusesWhatTheCityDoesNotOffer()
        {
            // Calls the Delivery repository directly, without a Store, using a client aimed at the
            // fixture's server.
            var delivery = new StoreRepository.Delivery(_server.Client(), Parts.Log);
            var tomorrow = DateTime.Today.AddDays(1);
            Task<DeliveryAvailability> Check(int deliveryId, int zoneId, DateTime date, int intervalId) => delivery.CheckDeliveryAvailability(
                new DeliveryRequest { CityId = 2, DeliveryId = deliveryId, ZoneId = zoneId, Date = date, IntervalId = intervalId });

            // Delivery 22, zone 302, tomorrow and interval 11 are accepted; each following check
            // changes one of them and gets the refusal for that field.
            Assert.Equal(DeliveryAvailability.Available, await Check(22, 302, tomorrow, 11));
            Assert.Equal(DeliveryAvailability.DeliveryNotAvailable, await Check(99, 302, tomorrow, 11));
            // Zone 201 is the zone of delivery 21, not 22.
            Assert.Equal(DeliveryAvailability.ZoneNotAvailable, await Check(22, 201, tomorrow, 11));
            Assert.Equal(DeliveryAvailability.DateNotAvailable, await Check(22, 302, DateTime.Today.AddDays(-1), 11));
            Assert.Equal(DeliveryAvailability.IntervalNotAvailable, await Check(22, 302, tomorrow, 1));
        }

        [Fact]
        public async Task OrderHistoryListsTheUsersOrders()
        {
            var store = await _server.Open(await _server.SignIn("anna", "sweet123"));
            await store.SyncUserOrders();

            var order = store.UserLastOrders.Single(o => o.Id == 100001);
            Assert.Equal(OrderStatus.Complete, order.status);
            Assert.Equal(2, order.ItemCount);
            var details = await store.GetOrderDetails(100001);
            Assert.Equal(3591, details.allsum);
            Assert.Equal(PaymentStatus.NOT_PAYED, details.Paylinks.PaymentStatus);
            // Order 100002 belongs to ivan, as the next test shows, so anna gets null for it.
            Assert.Null(await store.GetOrderDetails(100002));
        }

        [Fact]
        public async Task OrderDetailsAndCancelGiveThePointsBack()
        {
            var store = await _server.Open(await _server.SignIn("ivan", "cake456"));

            var details = await store.GetOrderDetails(100002);
            Assert.Equal(OrderStatus.NeedPayment, details.status);
            Assert.False(details.payed);
            Assert.Equal(PaymentStatus.PENDING, details.Paylinks.PaymentStatus);
            Assert.Equal("Макарон, 12 шт.", details.orderItems.Single().Name);
            Assert.False(await store.CancelOrder(100001));
            Assert.True(await store.CancelOrder(100002));
            // A second cancel of the same order is refused.
            Assert.False(await store.CancelOrder(100002));
            Assert.Equal(OrderStatus.Canceled, (await store.GetOrderDetails(100002)).status);
            await store.SyncUserDiscounts();
            // After the cancel, ivan's bonus balance on the server is 300.
            Assert.Equal(300, store.Profile.UserBonus);

            // A server that gives the order but answers nothing on its payment.
            var bare = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            // Only the details route exists here, and it answers with an OrderDetails that holds
            // nothing but the id.
            bare.MapGet("/orders/details/{id:int}", (int id) => JsonConvert.SerializeObject(new OrderDetails { Id = id }));
            await bare.StartAsync();
            // The variable must be set before the RESTClient is created; the fixture's Client()
            // sets it back for later tests.
            Environment.SetEnvironmentVariable("CALMENO_API_URL", bare.Urls.First());
            var unpaid = await _server.Store(new RESTClient(Parts.Log)).GetOrderDetails(100002);
            await bare.DisposeAsync();
            Assert.Equal(100002, unpaid.Id);
            // GetOrderDetails still returns the details, with Paylinks left null.
            Assert.Null(unpaid.Paylinks);
        }
    }
}
