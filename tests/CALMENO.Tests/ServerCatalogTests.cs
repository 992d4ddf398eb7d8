/*
 * Runs a guest's catalogue, city, search, product page, delivery selection and geocoding calls
 * against the store server from ServerFixture. Most tests open a Store with _server.Open() and no
 * token. The first instead runs the start-up syncs by hand: products and cities, then the selected
 * city, then banners and company info, and checks the state left behind. Delivery tests add items
 * by product id and read which deliveries, hints, costs and pickup points the store derives from
 * the cart. One test changes the server's pickup costs in State for a single Open and puts them
 * back right after.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALMENO.CacheLibrary;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ExternalServices.GeoCoding;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// Catalogue, delivery and geocoding jobs of a user not signed in, against the store server.
    /// </summary>
    [Collection("Store server")]
    public class ServerCatalogTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture.
        /// </summary>
        readonly ServerFixture _server;

        public ServerCatalogTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task InitialSyncBringsCatalogCityBannersAndCompany()
        {
            var client = _server.Client();
            var store = _server.Store(client);
            // Products and cities sync in parallel; the selected city is set only once both are
            // done, and banners and company info follow in parallel.
            await Task.WhenAll(store.SyncProducts(), store.SyncCitys());
            await store.InitialSetAndSyncSelectedCity();
            await Task.WhenAll(store.SyncBanners(), store.SyncCompanyInfo());

            Assert.False(store.SyncAnyNeed);
            // The user never chose a city, yet Новоречинск is selected for the guest.
            Assert.True(store.CityIsNotSet);
            Assert.Equal("Новоречинск", store.SelectedCity.Name);
            // Cities come back as 2 then 1, not sorted by id.
            Assert.Equal(new[] { 2, 1 }, store.AvailableCitys.Select(c => c.Id));
            // Category order comes from GetOrdersCategories, not from the ids.
            Assert.Equal(new[] { 3, 1, 2, 5, 6, 4 }, store.Catalog.GetOrdersCategories().Select(c => c.Id));
            Assert.Equal(new[] { "PAST-001", "CAKE-003" }, store.GetProductsByCategory(3).Select(p => p.SKU));
            Assert.DoesNotContain(store.GetProductsByCategory(5), p => p.SKU == "CAKE-002");
            // The first banner links to a category and the second to a product, each resolved from
            // its URI.
            Assert.Equal("torty", store.Catalog.GetCategoryByUrl(store.Banners[0].uri).URI);
            Assert.Equal("CAKE-001", store.Catalog.GetProductByUrl(store.Banners[1].uri).SKU);
            // The third banner's URI ends in a Guid file name, which names the HTML message to
            // fetch.
            var page = await new StoreRepository.Device(DeviceType.Android, Parts.Log, client).GetHtmlMessage(Guid.Parse(Path.GetFileNameWithoutExtension(store.Banners[2].uri)));
            Assert.Equal("Новое весеннее меню", page.Title);
            Assert.Equal("Кондитерская «Пример»", store.CompanyInfo.Name);
            var image = await new FileDownloadAndCache("tests", Path.GetTempPath(), Parts.Log).GetImageFileBytes(store.Banners[0].imageRediz, false);
            // The first four bytes are the PNG signature, so the banner image arrived as a PNG
            // file.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
        }

        [Fact]
        public async Task SearchMatchesEveryWordOfTheNameInStock()
        {
            var store = await _server.Open();

            // Lowercase "торт" finds names with "Торт", so search ignores case.
            Assert.Equal(new[] { "CAKE-001", "CAKE-002", "GIFT-001" }, (await store.SearchProducts("торт")).Select(p => p.SKU));
            Assert.Equal(new[] { "CAKE-002" }, (await store.SearchProducts("Торт прага")).Select(p => p.SKU));
            Assert.Equal(new[] { "CAKE-003" }, (await store.SearchProducts("чизкейк")).Select(p => p.SKU));
            Assert.Empty(await store.SearchProducts("картошка"));
            // "картошка" returns an empty list but "пицца" returns null, two outcomes a caller
            // must both handle.
            Assert.Null(await store.SearchProducts("пицца"));
            // Results are filtered for the city, so another city asks again.
            await store.SetCity(1, false, false);
            // CAKE-003 is not offered in city 1, so the new search there finds nothing.
            Assert.Empty(await store.SearchProducts("чизкейк"));
        }

        [Fact]
        public async Task ProductPageShowsDescriptionImagesAndApprovedReviews()
        {
            var store = await _server.Open(await _server.SignIn("anna", "sweet123"));

            Assert.Contains("Медовые коржи", (await store.GetDescription("CAKE-001")).Description);
            Assert.Equal(new[] { "https://content.shop.example/DesertImg/tort-medovik-2.jpg", "https://content.shop.example/DesertImg/tort-medovik-3.jpg" },
                await store.GetProductImages("CAKE-001"));
            // Only approved reviews come back, Олег before Мария.
            Assert.Equal(new[] { "Олег", "Мария" }, (await store.GetReviews("CAKE-001")).Select(r => r.Author));
            // A new review waits for the moderator.
            Assert.True(await store.SendNewReview(new MobileProductComment { ProductId = 1, Comment = "Как у бабушки", Ratio = 5 }));
            // Still two reviews after sending, as the new one is not approved yet.
            Assert.Equal(2, (await store.GetReviews("CAKE-001")).Count);
        }

        [Fact]
        public async Task CartSumAndGoodsDecideTheDeliveriesOffered()
        {
            var store = await _server.Open();
            int[] Ids(System.Collections.Generic.List<CityDelivery> deliveries) => deliveries.Select(d => d.Id).ToArray();

            // Product 5 alone reaches only delivery 22; 21 and 23 need a larger sum.
            store.AddToCartById(5, 1, false);
            Assert.Equal(new[] { 22 }, Ids(store.IncludedDeliverys));
            Assert.Equal(new[] { 21, 23 }, Ids(store.NADeliverys));
            Assert.Contains("Для доставки «Курьером» не хватает 10₽", store.DeliveryHints);
            Assert.False(store.DeliveryDatesAvailable);
            // Adding product 1 passes every minimum, so all three deliveries are offered.
            store.AddToCartById(1, 1, false);
            Assert.Equal(new[] { 21, 22, 23 }, Ids(store.IncludedDeliverys));
            Assert.Empty(store.NADeliverys);
            // A guest has no address for the courier to take a zone from.
            store.SelectedDeliveryId = 21;
            Assert.Null(store.SelectedDeliveryZone);
            // Прага may not go by express in city 2.
            store.AddToCartById(2, 1, false);
            Assert.Equal(new[] { 21, 22 }, Ids(store.IncludedDeliverys));
            Assert.Equal(new[] { 23 }, Ids(store.NADeliverys));

            // A shop whose pickup costs 50₽, and only from 500₽.
            var pickup = _server.State.Cities.First(c => c.Id == 2).DeliveryCitys.First(d => d.SelfDelivery);
            // The original costs are kept so they can be put back after the next Open.
            var costs = pickup.Costs;
            pickup.Costs = new System.Collections.Generic.List<DeliveryCost> { new DeliveryCost { Sum = 500, Cost = 50, Text = "Самовывоз" } };
            // The changed costs are taken in when this Store opens; they are restored at once so
            // later tests see the server as before.
            var paid = await _server.Open();
            pickup.Costs = costs;
            paid.AddToCartById(6, 1, false);
            // Product 6 alone reaches no delivery's minimum, pickup included, so nothing is
            // offered.
            Assert.Empty(paid.DeliverySelectionStrings);
            paid.AddToCartById(4, 1, false);
            // With product 4 added, delivery at 349₽ and pickup at 50₽ are offered.
            Assert.Equal(new[] { "Доставка 349₽", "Самовывоз 50₽" }, paid.DeliverySelectionStrings.Select(s => s.Name));
            paid.SelectedDeliveryId = 22;
            Assert.Equal(50, paid.DeliveryCost);
            // Express is still 860₽ short, and its hint is the only one left.
            Assert.Equal(new[] { "Для доставки «Экспресс за 2 часа» не хватает 860₽" }, paid.DeliveryHints);
        }

        [Fact]
        public async Task NearestPickupIsOneWithinAKilometre()
        {
            var store = await _server.Open();
            store.AddToCartById(1, 1, false);
            store.SelectedDeliveryId = 22;

            // Pickup 302 lies near the first point and 301 near the second; the third point is far
            // out of town with no pickup within a kilometre.
            Assert.Equal(302, store.NearestPickup(new Coordinate { Latitude = 56.0415, Longitude = 38.0835 }).Id);
            Assert.Equal(301, store.NearestPickup(new Coordinate { Latitude = 56.05, Longitude = 38.105 }).Id);
            Assert.Null(store.NearestPickup(new Coordinate { Latitude = 56.2, Longitude = 38.4 }));
            // Another item keeps the pickup chosen, and a cleared choice can switch to it again.
            store.AddToCartById(4, 1, false);
            Assert.Equal(new[] { 301, 302 }, store.AvailableSelfAddresses.Select(a => a.Id));
            // ResetSelections clears the choice; ChangeDeliveryToPickup then reports the switch
            // and selects 301, the first available.
            store.ResetSelections();
            Assert.True(store.ChangeDeliveryToPickup);
            Assert.Equal(301, store.SelectedSelfAddressId);
        }

        [Fact]
        public async Task GeocodingSuggestsCityStreetsAndReversesAPoint()
        {
            // Before SelectedCity is set, hints come back for Новоречинск.
            var geocoding = new GeocodingSerive(Parts.Log, _server.Client());

            var hints = await geocoding.Hints("садовая");
            // Hints match part of the street name regardless of case; suggestion puts the city
            // name in front.
            Assert.Equal(new[] { "ул. Садовая, 12", "ул. Садовая, 25" }, hints.Select(h => h.streetaddress));
            Assert.Equal("Новоречинск, ул. Садовая, 12", hints[0].suggestion);
            // "строителей 7" narrows the hints to house 7, and house 9 gives none.
            Assert.Equal(new[] { "пр. Строителей, 7" }, (await geocoding.Hints("строителей 7")).Select(h => h.streetaddress));
            Assert.Empty(await geocoding.Hints("строителей 9"));
            // Switching to city 1 changes which Садовая addresses come back.
            geocoding.SelectedCity = 1;
            Assert.Equal(new[] { "ул. Садовая, 5" }, (await geocoding.Hints("Садовая")).Select(h => h.streetaddress));
            Assert.Equal("ул. Лесная, 3", (await geocoding.AddressByCoordinate(new Coordinate { Latitude = 56.1004, Longitude = 38.2003 })).streetaddress);
            // A point with no known address gives null.
            Assert.Null(await geocoding.AddressByCoordinate(new Coordinate { Latitude = 57, Longitude = 39 }));
        }
    }
}
