using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CALMENO.ClassLibrary.Api;
using CALMENO.RestLibrary;
using CALMENO.StoreRepository;
using CALMENO.StoreServer;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// The tests against the store server run one at a time after the others, because the REST
    /// client takes its address from a variable of the process that the other tests set too.
    /// </summary>
    [CollectionDefinition("Store server", DisableParallelization = true)]
    public class StoreServerCollection
    {
    }

    /// <summary>
    /// A store server of one test class, with a fresh state from seed.json on a free loopback
    /// port, and the app's parts pointed at it.
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        WebApplication _app;
        string _dir;

        public ServerState State { get; private set; }

        public string Url
        {
            get { return _app.Urls.First(); }
        }

        public async Task InitializeAsync()
        {
            (_app, State) = await Program.StartAsync("http://127.0.0.1:0");
            _dir = Directory.CreateTempSubdirectory("calmeno-tests-").FullName;
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
            Directory.Delete(_dir, true);
        }

        public RESTClient Client(string token = null)
        {
            Environment.SetEnvironmentVariable("CALMENO_API_URL", Url);
            return new RESTClient(Parts.Log) { Token = token };
        }

        public Store Store(RESTClient client)
        {
            return new Store(Parts.Log, client, "tests", _dir, Guid.NewGuid().ToString());
        }

        public async Task<string> SignIn(string login, string password)
        {
            var answer = await Store(Client()).Profile.RequestTokenByLogin(login, password);
            return JsonConvert.DeserializeObject<TokenResponse>(answer.ResponseData).Token;
        }

        /// <summary>
        /// The code comes from the server's state, where its console line comes from.
        /// </summary>
        public async Task<string> SignInBySms(long phone)
        {
            var profile = Store(Client()).Profile;
            await profile.RequestSMSPassword(phone);
            var answer = await profile.RequestTokenBySMS(phone, State.SmsCodes[phone]);
            return JsonConvert.DeserializeObject<TokenResponse>(answer.ResponseData).Token;
        }

        /// <summary>
        /// The app's start: catalogue and cities, then with a token the user, their city and
        /// favourites; without one city 2, as in demo mode.
        /// </summary>
        public async Task<Store> Open(string token = null)
        {
            var store = Store(Client(token));
            await Task.WhenAll(store.SyncProducts(), store.SyncCitys());
            if (token != null && await store.SyncUser())
            {
                await store.InitialSetAndSyncSelectedCity();
                await store.SyncUserFavourites();
            }
            else
                await store.SetCity(2, false, false);
            return store;
        }

        /// <summary>
        /// Waits up to five seconds for what the store sends without waiting (the saved cart).
        /// </summary>
        public static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                await Task.Delay(50);
            Assert.True(done());
        }
    }
}
