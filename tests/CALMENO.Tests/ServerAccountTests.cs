/*
 * Runs the client's sign-in, profile, address, favourite, message and device calls against the
 * store server from ServerFixture, and checks both the answers and the server's State. Tests sign
 * in through the fixture to get a token, open a Store with it through _server.Open, and act. They
 * then often open a second Store on the same token to see that the change was kept on the server
 * and not only in memory. Sign-in calls return a response whose HttpStatusCode is compared, while
 * most other calls return true or false. The class fixture keeps one server for all tests, so
 * messages, addresses and SMS codes persist from test to test.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using Newtonsoft.Json;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// Sign-in, profile, addresses, favourites, messages and push jobs against the store server.
    /// </summary>
    [Collection("Store server")]
    public class ServerAccountTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture.
        /// </summary>
        readonly ServerFixture _server;

        public ServerAccountTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task SignInByPasswordChecksLoginAndPassword()
        {
            // A store whose client carries no token, so only the sign-in requests are of use here.
            var profile = _server.Store(_server.Client()).Profile;
            // An unknown login gives 404 and a wrong password 401, so the two failures can be told
            // apart.
            Assert.Equal(HttpStatusCode.NotFound, (await profile.RequestTokenByLogin("nobody", "sweet123")).HttpStatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await profile.RequestTokenByLogin("anna", "wrong")).HttpStatusCode);

            var store = await _server.Open(await _server.SignIn("anna", "sweet123"));
            Assert.Equal("Анна Петрова", store.Profile.UserName);
            Assert.Equal("+79000000001", store.Profile.UserPhone);
            // After opening with anna's token her city counts as set.
            Assert.False(store.CityIsNotSet);
            // An unknown token drops the app into demo mode.
            Assert.False(await _server.Store(_server.Client("unknown")).SyncUser());
        }

        [Fact]
        public async Task SignInBySmsTakesOnlyTheCodeSentAndRegistersANewPhone()
        {
            const long phone = 79001112233;
            var profile = _server.Store(_server.Client()).Profile;
            Assert.Equal(HttpStatusCode.OK, (await profile.RequestSMSPassword(phone)).HttpStatusCode);
            // The code is read from the server's State, where it is kept by phone number.
            var code = _server.State.SmsCodes[phone];

            // Chooses a wrong code that differs from the real one whichever six-digit value was
            // sent.
            Assert.Equal(HttpStatusCode.Unauthorized, (await profile.RequestTokenBySMS(phone, code == "000000" ? "111111" : "000000")).HttpStatusCode);
            var answer = await profile.RequestTokenBySMS(phone, code);
            Assert.Equal(HttpStatusCode.OK, answer.HttpStatusCode);
            // The OK answer's body is a TokenResponse JSON whose Token opens a store for the new
            // phone.
            var store = await _server.Open(JsonConvert.DeserializeObject<TokenResponse>(answer.ResponseData).Token);
            Assert.Equal("+79001112233", store.Profile.UserPhone);
            // Using the same code a second time gives 401, so a code works only once.
            Assert.Equal(HttpStatusCode.Unauthorized, (await profile.RequestTokenBySMS(phone, code)).HttpStatusCode);
        }

        [Fact]
        public async Task FavouritesToggleOnTheServer()
        {
            var token = await _server.SignIn("anna", "sweet123");
            var store = await _server.Open(token);
            // anna starts with CAKE-001 as her only favourite in the server data.
            Assert.Equal(new[] { "CAKE-001" }, store.UserFavourites.Select(p => p.SKU));

            // AddRemoveFavourite toggles: PAST-001 is added and CAKE-001, already a favourite, is
            // removed.
            await store.AddRemoveFavourite("PAST-001");
            await store.AddRemoveFavourite("CAKE-001");
            Assert.True(store.ProductInFavourite("PAST-001"));
            Assert.False(store.ProductInFavourite("CAKE-001"));
            // A second Store on the same token shows the server kept both toggles.
            Assert.Equal(new[] { "PAST-001" }, (await _server.Open(token)).UserFavourites.Select(p => p.SKU));
        }

        [Fact]
        public async Task AddressIsAddedWithANewIdAndRemoved()
        {
            var token = await _server.SignIn("ivan", "cake456");
            var store = await _server.Open(token);
            // Loads ivan's server addresses into AvailableAddresses before the new one is added.
            await store.Profile.SyncAddresses();

            var id = await store.Profile.AddAddress(new UserAddress
            {
                cityId = 2, streetaddress = "Новоречинск, ул. Речная, 18", suggestion = "Новоречинск, ул. Речная, 18", flatoroffice = "4",
                coordinate = new Coordinate { Latitude = 56.03, Longitude = 38.13 }
            });
            // The server hands out an id above 3 for the new address.
            Assert.True(id > 3);
            store.SelectedDeliveryAddressId = id;
            // addressstring joins the street address and the flat with ", кв./офис ".
            Assert.Equal("Новоречинск, ул. Речная, 18, кв./офис 4", store.SelectedAddress.addressstring);
            var again = await _server.Open(token);
            await again.Profile.SyncAddresses();
            // Read back from the server, the new address keeps its id and text, and its
            // cityaddress is null.
            Assert.Contains(again.AvailableAddresses, a => a.Id == id && a.addressstring == "Новоречинск, ул. Речная, 18, кв./офис 4" && a.cityaddress == null);

            Assert.True(await again.Profile.RemoveAddress(id));
            Assert.False(await again.Profile.RemoveAddressFromServer(1));
            await store.Profile.SyncAddresses();
            // After the removal only address 3 is left for ivan.
            Assert.Equal(new[] { 3 }, store.AvailableAddresses.Select(a => a.Id));
            // The selected address is gone, so the one shown in its place is the one removed.
            Assert.True(await store.Profile.RemoveSelectedAddress());
            // With its only address removed, AvailableAddresses becomes null rather than an empty
            // list.
            Assert.Null(store.AvailableAddresses);
        }

        [Fact]
        public async Task ProfileIsUpdatedAndDeleted()
        {
            // A phone used by no other test in this file, so deleting this profile touches neither
            // anna nor ivan.
            var token = await _server.SignInBySms(79005550011);
            var store = await _server.Open(token);
            store.Profile.UserName = "Ольга";
            store.Profile.UserEmail = "olga@mail.example";
            store.Profile.UserBirthDay = new DateTime(1995, 4, 1);
            // UpdateUser sends the changed fields; the second Store below reads them back from the
            // server.
            Assert.True(await store.Profile.UpdateUser());

            var again = await _server.Open(token);
            Assert.Equal("Ольга", again.Profile.UserName);
            Assert.Equal("olga@mail.example", again.Profile.UserEmail);
            Assert.Equal(new DateTime(1995, 4, 1), again.Profile.UserBirthDay);
            Assert.True(await again.Profile.DeleteUserProfile());
            // After deletion the token no longer syncs a user.
            Assert.False(await again.SyncUser());
        }

        [Fact]
        public async Task MessagesAreMarkedRead()
        {
            var store = await _server.Open(await _server.SignIn("anna", "sweet123"));
            await store.SyncUserMessageCounters();
            await store.SyncUserMessages();
            // anna has four messages, each of a different type.
            Assert.Equal(4, store.Profile.MessageCounters.TotalMessages);
            Assert.Equal(4, store.UserMessages.Select(m => m.Type).Distinct().Count());
            var unread = store.Profile.MessageCounters.UnreadMessages;

            // Marking one unread message lowers the unread count by one at once, without a new
            // counter sync.
            Assert.True(await store.MessageRead(store.UserMessages.First(m => !m.Read).Id));
            Assert.Equal(unread - 1, store.Profile.MessageCounters.UnreadMessages);
            Assert.True(await store.RequestMessagesRead());
            Assert.Equal(0, store.Profile.MessageCounters.UnreadMessages);
            // A fresh sync shows the read flags were saved on the server.
            await store.SyncUserMessages();
            Assert.All(store.UserMessages, m => Assert.True(m.Read));
        }

        [Fact]
        public async Task PushTokenIsRegisteredAndAnOpenedPushReadsItsMessage()
        {
            var token = await _server.SignIn("ivan", "cake456");
            // The device is bound to ivan through the token of its client, so UpdateToken
            // registers the push token on his user.
            var device = new StoreRepository.Device(DeviceType.Android, Parts.Log, _server.Client(token));
            Assert.True(await device.UpdateToken(PNType.Fcm, "fcm-token-1"));
            Assert.Contains(_server.State.Users.Single(u => u.Login == "ivan").Devices, d => d.DeviceToken == "fcm-token-1" && d.PNType == PNType.Fcm);
            // The same call from a client without a token is refused.
            Assert.False(await new StoreRepository.Device(DeviceType.Android, Parts.Log, _server.Client()).UpdateToken(PNType.Fcm, "fcm-token-2"));

            var store = await _server.Open(token);
            await store.SyncUserMessageCounters();
            // ivan has one unread message, which the opened push below marks read.
            Assert.Equal(1, store.Profile.MessageCounters.UnreadMessages);
            // Reporting the push id as opened reads its message, so the unread count drops to 0.
            Assert.True(await device.SendOpenedPush("b2000000-0000-4000-8000-000000000001"));
            await store.SyncUserMessageCounters();
            Assert.Equal(0, store.Profile.MessageCounters.UnreadMessages);
            // Message 1 carries the promo code SWEET as its CopyData.
            Assert.Equal("SWEET", (await device.GetMessage(1)).CopyData);
        }
    }
}
