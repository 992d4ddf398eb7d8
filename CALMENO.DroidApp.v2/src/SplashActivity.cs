/*
 * Shows the splash screen and runs the app's startup sequence before it opens the main screen.
 * OnCreate initialises Firebase. OnResume then builds the shared App services in dependency order,
 * collects push or link data into GUI.PushData, and starts AsyncLoader in the background.
 * AsyncLoader blocks on InitialSync, which fetches products, cities and the user profile in
 * parallel. If the store still reports missing data, AsyncLoader shows an alert whose button
 * reruns it; otherwise it starts MainActivity and finishes the splash.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.OS;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ExternalServices.GeoCoding;
using CALMENO.Logging;
using CALMENO.RestLibrary;
using CALMENO.StoreRepository;
using Firebase;
using Firebase.Messaging;
using Huawei.Agconnect.Config;
using Huawei.Hms.Aaid;
using Huawei.Hms.Push;
using Java.Lang;
using Xamarin.Essentials;
using Console = System.Console;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;

namespace CALMENO.DroidApp.v2
{
    /// <summary>
    /// This is the launcher activity. The filter also lets browsable VIEW intents for the declared
    /// scheme and host start it, and their URI reaches the query-parameter parsing in OnResume.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] {Intent.ActionView},
    DataScheme = "app",
    DataHost = "shop.example",
    Categories = new[] {Intent.CategoryDefault, Intent.CategoryBrowsable})]public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.loading_splash);
            
            InitEnviroment();
            Platform.Init(this, savedInstanceState);

            bool isInit = false;
            // Firebase is initialised only when no app named "[DEFAULT]" exists yet. Without GMS
            // the check is skipped, so isInit stays false and InitializeApp is still called.
            if (MessageServicesAviability.IsGmsAvailable(this))
            {
                var oldFBApps = FirebaseApp.GetApps(Android.App.Application.Context);
                foreach (var app in oldFBApps)
                {
                    if (app.Name.Equals("[DEFAULT]"))
                    {
                        isInit = true;
                    }
                }
            }
            
            if(!isInit)
            {
                FirebaseApp.InitializeApp(Android.App.Application.Context);
            }
        }
        private void InitEnviroment()
        {
            GUI.Assets = Assets;
            GUI.Display = Resources.DisplayMetrics;
            // Stores InitialSync as a delegate, so code that holds GUI can rerun the full sync
            // after the splash is gone.
            GUI.FullSync = () => InitialSync();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (SupportActionBar != null)
            {
                SupportActionBar.Hide();
            }

            if (MessageServicesAviability.IsHmsAvailable(this))
            {
                var extraData = RemoteMessageUtils.ExtractNotificationData(Intent);
            }

            var imgView = FindViewById<ImageView>(Resource.Id.imgLogo);
            var anim = AnimationUtils.LoadAnimation(this, Resource.Animation.abc_fade_in);
            imgView.StartAnimation(anim);
            
            VersionTracking.Track();
            var appIdentity = string.Empty;

            // The identity is a GUID created on first launch and kept in preferences, so later
            // launches pass the same value to Store and to the file cache.
            if (Preferences.ContainsKey("AppIdentity"))
            {
                appIdentity = Preferences.Get("AppIdentity", null);
            }
            else
            {
                appIdentity = Guid.NewGuid().ToString();
                Preferences.Set("AppIdentity", appIdentity);
            }
            
            // The logger is created first because REST, Store, Device, Geocoding and Files all
            // receive App.Log. REST must exist before Store, Device and Geocoding, which take it
            // too.
            App.Log = new Logger(System.IO.Path.GetTempPath());
            App.Log.InitLogging();
            App.Log.LogInfo("Log started");
            
            App.REST = new CALMENO.RestLibrary.RESTClient(App.Log);
            App.Store = new CALMENO.StoreRepository.Store(App.Log, App.REST, $"Android App v{Xamarin.Essentials.VersionTracking.CurrentVersion}",
                System.IO.Path.GetTempPath(), appIdentity);
            App.Device = new CALMENO.StoreRepository.Device(DeviceType.Android, App.Log, App.REST);
            
            App.Geocoding = new GeocodingSerive(App.Log, App.REST);
            
            Com.Mapbox.Mapboxsdk.Mapbox.GetInstance(this, "YOUR_MAPBOX_ACCESS_TOKEN");

            App.Files = new CacheLibrary.FileDownloadAndCache(appIdentity, System.IO.Path.GetTempPath(), App.Log);
            
            // Push extras are read only when GMS is available. NotificationType and EntityId are
            // added only when both are present, so a notification with just PushGuid yields
            // PushData without an entity.
            if (MessageServicesAviability.IsGmsAvailable(this) && Intent.HasExtra("PushGuid"))
            {
                GUI.PushData = new PushData(Intent.GetStringExtra("PushGuid"));
                
                if(Intent.HasExtra("NotificationType") && Intent.HasExtra("EntityId"))
                {
                    GUI.PushData.AddUpdateData(new Dictionary<string, string>()
                    {
                        {"NotificationType", Intent.GetStringExtra("NotificationType")},
                        {"EntityId", Intent.GetStringExtra("EntityId")}
                    });    
                }
            }

            // The link URI is parsed only when the extras gave no EntityId. A missing query
            // parameter comes back null: the PushData is still created, and the type and entity
            // are added only if both are non-empty.
            if (GUI.PushData?.EntityId == null && Intent.Data != null)
            {
                try
                {
                    GUI.PushData = new PushData(Intent.Data.GetQueryParameter("PushGuid"));

                    var notificationType = Intent.Data.GetQueryParameter("NotificationType");
                    var entityId = Intent.Data.GetQueryParameter("EntityId");
                    
                    if(!string.IsNullOrEmpty(notificationType) && !string.IsNullOrEmpty(entityId))
                    {
                        GUI.PushData.AddUpdateData(new Dictionary<string, string>()
                        {
                            {"NotificationType", notificationType},
                            {"EntityId", entityId}
                        });    
                    }
                    
                    App.Log.LogInfo("Has HMS Push data");
                    
                }
                catch (Exception e)
                {
                    // Any parsing exception is only logged, so startup continues without push
                    // data.
                    App.Log.LogWarning($"No HMS Push data parsed w message {e.Message}");
                }
            }
            
           // Fire-and-forget: OnResume returns at once and the logo animation keeps playing while
           // the sync runs on a pool thread.
           Task.Run(async () => await AsyncLoader());
        }

        public async Task AsyncLoader()
        {
            // InitialSync blocks until all sync tasks finish, so the SyncAnyNeed check below sees
            // their final state.
            await Task.Run(() => InitialSync());
            
            RunOnUiThread(() =>
            {
                // The alert's callback reruns the whole loader. A failed sync therefore repeats on
                // each button press until the data arrives, and only then does the code below run.
                if (App.Store.SyncAnyNeed)
                {
                    Alerts.ShowInfoMessage(this, "Что-то пошло не так",
                        "К сожалению, произошла ошибка при получении данных с сервера. Пожалуйста проверьте соединение с интернетом и повторите попытку.", () =>
                        {
                           Task.Run(async () => await AsyncLoader());
                            
                            
                        });
                    return;
                }

                // The main screen opens only on the success path, because the failure branch
                // returns before reaching this line. The splash then closes, so it is not resumed
                // (and the whole start rerun) when the main screen goes.
                StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
                Finish();
            });
        }

        async Task InitialCityByProfile()
        {
            // The city list must be in before a city is set, since SetCity reads the city's record.
            await App.Store.SyncCitys();
            // Three outcomes. A stored token that SyncUser accepts leaves demo mode and uses the
            // profile's city. A token for which SyncUser returns false is replaced with null and
            // falls back to demo mode. No token also means demo mode. Both demo paths call SetCity
            // with the same fixed arguments.
            if (Preferences.ContainsKey("UserToken"))
            {
                App.REST.Token = Preferences.Get("UserToken", null);
                // REST.Token is set on the line above, so this profile request carries the stored
                // token.
                if (await App.Store.SyncUser())
                {
                    
                    App.DemoMode = false;
                    await App.Store.InitialSetAndSyncSelectedCity();

                    await App.Store.SyncUserFavourites();
                    await App.Store.SyncUserMessageCounters();
                    
                    App.Log.LogInfo("city and favs synced by user profile");

                    // GMS is preferred. HMS is tried only when GMS is unavailable, so at most one
                    // push provider is registered per run.
                    if(MessageServicesAviability.IsGmsAvailable(this))
                    {
                        App.Log.LogInfo("GMS (Firebase) Available");
                        // Push registration errors are logged and swallowed, so a failed token
                        // request does not fail the sync or keep the app on the splash.
                        try
                        {
                            // The token is cached in GUI, so later syncs in the same process reuse
                            // it. It is still re-sent to the server on each profile sync.
                            if (GUI.FBDeviceToken == null)
                            {
                                var fbToken = await FirebaseMessaging.Instance.GetToken();
                                GUI.FBDeviceToken = fbToken.ToString();
                            }
                            await App.Device.UpdateToken(PNType.Fcm, GUI.FBDeviceToken);
                            await FirebaseMessaging.Instance.SubscribeToTopic("android");
                        }
                        catch (Exception e)
                        {
                            App.Log.LogError($"Error enabling GMS pushes with message {e.Message}");
                        }
                        
                    }
                    else if(MessageServicesAviability.IsHmsAvailable(this))
                    {
                        App.Log.LogInfo("HMS (Huawei) Available");
                        try
                        {
                            if (GUI.HMDeviceToken == null)
                            {
                                string appId = AGConnectServicesConfig.FromContext(this).GetString("client/app_id");
                                var instanceId = HmsInstanceId.GetInstance(this);
                                // This call is synchronous. It runs on a pool thread here because
                                // InitialSync is started through Task.Run.
                                GUI.HMDeviceToken = instanceId.GetToken(appId, "HCM");    
                            }
                            await App.Device.UpdateToken(PNType.Hms, GUI.HMDeviceToken);
                            await HmsMessaging.GetInstance(this).SubscribeAsync("hms");
                        }
                        catch (Exception e)
                        {
                            App.Log.LogError($"Error enabling HMS pushes with message  {e.Message}");
                        }
                        
                        
                    }
                   
                }
                else
                {
                
                    // Stores null in place of the token that SyncUser did not accept.
                    Preferences.Set("UserToken", null);
                
                    App.DemoMode = true;
                    await App.Store.SetCity(2, false, false);    
                }
                
                
            }
            else
            {
                App.DemoMode = true;
                await App.Store.SetCity(2, false, false);
            }
        }

        // Blocks the calling thread, so it must be called off the UI thread, as AsyncLoader and
        // the Task.Run wrappers do.
        void InitialSync()
        {
            // Products, cities and profile are fetched in parallel. Banners, city banners and
            // company info follow the profile in its task, since they are asked for its city.
            var syncTasks = new Task[]
            {
                Task.Run(async () => await App.Store.SyncProducts()),
                Task.Run(async () => await App.Store.SyncCitys()),
                Task.Run(async () =>
                {
                    await InitialCityByProfile();
                    await App.Store.SyncBanners();
                    await App.Store.GetBannersForCity(false);
                    await App.Store.SyncCompanyInfo();
                })
            };

            // The continuation is scheduled once every task has finished, faulted or not. It runs
            // separately, and InitialSync does not wait for it. Geocoding gets CityId only here,
            // after the profile task may have changed it.
            Task.Factory.ContinueWhenAll(syncTasks, completedTasks =>
            {
                App.Geocoding.SelectedCity = App.Store.CityId;
                
                if (!App.DemoMode)
                {
                    // The cart is restored only for a signed-in user, and it is not awaited before
                    // the loader moves on.
                    Task.Run(async () => await App.Store.RestoreCart());   
                }
                
                App.Log.LogInfo("sync completed");
            });

            try
            {
                // WaitAll throws an AggregateException if any task faulted. Only the first inner
                // message is logged, and the other tasks still ran to completion.
                Task.WaitAll(syncTasks);
            }
            catch (AggregateException e)
            {
                // A sync that failed (the city can't be set without the city list) leaves its
                // data missing, which SyncAnyNeed reports to the loader.
                App.Log.LogError($"Initial sync failed: {e.InnerException?.Message}");
            }
        }
    }
}
