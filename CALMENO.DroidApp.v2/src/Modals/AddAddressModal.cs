/*
 * Shows a modal where the user picks an address in one of three ways: typing with geocoding hints,
 * tapping the map, or using the device's last known location. The finished UserAddress is then
 * handed to the caller's action. Typing clears the coordinate and sets manualchange. A chosen
 * hint, a map tap reported by MapWorker, or the location lookup started in OnResume each fill the
 * street text, suggestion and coordinate and clear manualchange. Submit turns down hand-typed text
 * and coordinates with a zero component, showing a warning instead. Geocoding replies come in off
 * the UI thread, so view changes are posted with RunOnUiThread, and the fragment's lifecycle calls
 * are passed on to the MapView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using CALMENO.Logging;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Xamarin.Essentials;
using static AndroidX.RecyclerView.Widget.RecyclerView;

namespace CALMENO.DroidApp.v2.Modals
{
    class AddAddressModal : BaseModal
    {
        View contentLayout;

        FormInputView streetform;
        RecyclerView hintsRV;
        FormInputView flatform;

        /// <summary>
        /// Receives map taps through the action set in OnCreateView, and becomes the map-ready
        /// callback in OnViewCreated.
        /// </summary>
        Workers.MapWorker mapWorker;

        MapView mapView;

        /// <summary>
        /// True once the user edits the street text by hand; reset when a hint, a map tap or the
        /// device location fills the address, so typing after that blocks submission again.
        /// </summary>
        Boolean manualchange;

        /// <summary>
        /// Invoked once with the finished address, just before the modal closes.
        /// </summary>
        Action<UserAddress> addaddressaction;
        /// <summary>
        /// Geocoder suggestion for the last chosen hint or reverse-geocoded point; it becomes
        /// streetaddress when the text was not typed by hand.
        /// </summary>
        String addresssuggestion;
        /// <summary>
        /// Null after any edit of the street text; only a chosen hint or a reverse-geocoded point
        /// sets it.
        /// </summary>
        Coordinate coordinate;
        
        public AddAddressModal(String title, Action<UserAddress> addaddressaction) : base("AddAddreess", title, false, false, 120) {
            this.addaddressaction = addaddressaction;
            // Created here so it exists before OnCreateView gives it the MapView and the tap
            // action.
            this.mapWorker = new Workers.MapWorker();
        }        

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);            
        }

        /// <summary>
        /// Builds the content layout but does not attach it; OnResume adds it through
        /// AddContentView.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {            
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            this.contentLayout = inflater.Inflate(Resource.Layout.addaddressmodal, Container, false);

            this.streetform = this.contentLayout.FindViewById<FormInputView>(Resource.Id.streetinput);
            this.streetform.SetParams("Улица, дом", "Введите адрес", 0, 3, 100);
            this.hintsRV = this.contentLayout.FindViewById<RecyclerView>(Resource.Id.hintsRV);
            this.hintsRV.SetLayoutManager(new LinearLayoutManager(Activity));
            this.flatform = this.contentLayout.FindViewById<FormInputView>(Resource.Id.flatinput);
            this.flatform.SetParams("Квартира / офис", "Номер квартиры или офиса", 0, 0, 50);

            this.mapView = contentLayout.FindViewById<MapView>(Resource.Id.mapview);
            this.mapWorker.SetMapView(mapView);
            // Map taps are reverse-geocoded on the thread pool; SetByCoordinate posts its own UI
            // changes back to the UI thread.
            this.mapWorker.SetAction((Coordinate c) => {
                Task.Run(async () => { await this.SetByCoordinate(c); });
            });

            AppCompatButton submitbutton = this.contentLayout.FindViewById<AppCompatButton>(Resource.Id.submitbutton);
            submitbutton.Click += (e, a) => {
                // Built before validation; streetaddress is the selected city name plus the typed
                // text when manualchange is set, otherwise the geocoder suggestion.
                UserAddress address = new UserAddress() {
                    streetaddress = this.manualchange ? App.Store.SelectedCity.Name + ", " + this.streetform.Value : this.addresssuggestion,
                    suggestion = this.addresssuggestion,
                    cityId = App.Store.SelectedCityId,
                    coordinate = this.coordinate,
                    flatoroffice = this.flatform.Value
                };

                // Rejected when the text was typed, no coordinate was set, or either component is
                // exactly 0; for example, a hint at latitude 0 with a valid longitude still fails.
                if (this.manualchange || this.coordinate == null || (this.coordinate.Latitude == 0 || this.coordinate.Longitude == 0)) {
                    Alerts.ShowInfoMessage(GUI.Activity, "Внимание", "Вы добавляете адрес введенный вручную или мы не смогли определить координаты адреса,\nмы не можем добавить такой адрес.\nВыбирайте пожалуйста адрес из подсказок или по карте");
                    return;
                }
                addaddressaction.Invoke(address);
                this.Close();
            };

            // Each keystroke clears the coordinate and marks the text manual, so a previously
            // chosen address stops counting once the text is touched.
            this.streetform.InputChanged = async (i) => {
                this.coordinate = null;
                this.manualchange = true;
                // Under 3 characters no request is sent, the suggestion is dropped and the hint
                // list is hidden.
                if (i.Length >= 3) {
                    // Replies can arrive out of order, so a reply for text that has changed since
                    // is dropped.
                    List<HintAddress> hints = await App.Geocoding.Hints(i);
                    if (i.Trim() != this.streetform.Value) return;
                    if (hints != null && hints.Any()) {
                        Activity.RunOnUiThread(() => {
                            this.hintsRV.Visibility = ViewStates.Visible;
                            // Tapping a hint fills text, suggestion and coordinate, hides the list
                            // and centres the map on the point at zoom 13.
                            HintRowAdapter hintsAdapter = new HintRowAdapter(hints, (h) => {
                                this.manualchange = false;
                                this.streetform.Value = h.streetaddress;
                                this.addresssuggestion = h.suggestion;
                                this.coordinate = h.coordinate;
                                this.hintsRV.Visibility = ViewStates.Gone;
                                this.mapWorker.MoveToPosition = this.coordinate;
                                this.mapWorker.CenterMapAndSetFeature(coordinate, 13);
                            });
                            hintsRV.SetAdapter(hintsAdapter);
                            // Raised so the list draws over the views below it.
                            hintsRV.BringToFront();
                        });
                    }
                    else {
                        this.hintsRV.Visibility = ViewStates.Gone;
                    }
                }
                else {
                    this.addresssuggestion = null;
                    this.hintsRV.Visibility = ViewStates.Gone;
                }
            };
            return view;
        }

        /// <summary>
        /// Reverse-geocodes a point chosen by a map tap or by the device location. A reply with no
        /// street text is ignored, leaving the earlier address and coordinate as they were.
        /// </summary>
        async Task SetByCoordinate(Coordinate coordinate) {
            HintAddress addressbygps = await App.Geocoding.AddressByCoordinate(coordinate);
            if (addressbygps != null && !String.IsNullOrEmpty(addressbygps.streetaddress)) {
                Activity.RunOnUiThread(() => {
                    this.streetform.Value = addressbygps.streetaddress;
                    this.manualchange = false;
                    this.coordinate = coordinate;
                    this.addresssuggestion = addressbygps.suggestion;
                    this.mapWorker.MoveToPosition = coordinate;
                    this.mapWorker.CenterMapAndSetFeature(coordinate, 13);
                });
            }
        }

        /// <summary>
        /// Only checks the location permission and does not request it. If it is granted, the last
        /// known location is reverse-geocoded; otherwise a dialog offers the app's settings page.
        /// Every exception is swallowed, so the result is Unknown when the check itself threw.
        /// </summary>
        async Task<PermissionStatus> ResolveStatusAndSetMapToUserPosition() {
            PermissionStatus status = PermissionStatus.Unknown;
            try {
                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status == PermissionStatus.Granted) {
                    Location location = await Geolocation.GetLastKnownLocationAsync();
                    // No last known fix means nothing is filled in and the user must choose by
                    // hint or map.
                    if (location != null) {
                        App.Log.LogInfo($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                        Coordinate coordinate = new Coordinate() {
                            Latitude = location.Latitude,
                            Longitude = location.Longitude
                        };
                        await this.SetByCoordinate(coordinate);
                    }
                }
                else
                {
                    // This method runs inside Task.Run, so the dialog must be built on the UI
                    // thread.
                    Activity.RunOnUiThread(() =>
                {
                    Alerts.ShowDialogMessage(GUI.Activity,
                              "Разрешение отсутствует",
                              "Отсутствует разрешение на определение Вашего местоположения. Для автоматического определения адреса - разрешите доступ к местоположению в настройках приложения.",
                              "Настройки",
                              () =>
                              {
                                  // Opens this package's application details screen; NewTask is
                                  // needed because the activity is started from the application
                                  // context, not from an activity.
                                  Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                                  intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                                  Android.App.Application.Context.StartActivity(intent);
                              },
                              "Закрыть",
                              null);
                });
                }
            } catch (FeatureNotSupportedException) {
            } catch (FeatureNotEnabledException) {
            } catch (PermissionException) {
            } catch (Exception) {
            }
            return status;
        }

        /// <summary>
        /// Attaches the content and starts the location lookup on every resume, without waiting for
        /// the result.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            this.mapView.OnResume();
            this.AddContentView(this.contentLayout);
            Task.Run(async () => { PermissionStatus result = await this.ResolveStatusAndSetMapToUserPosition(); });                        
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (mapView != null)
            {
                // mapWorker receives the map once it is ready.
                mapView.GetMapAsync(mapWorker);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            this.mapView.OnStart();
        }

        public override void OnPause()
        {
            base.OnPause();
            this.mapView.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();
            this.mapView.OnStop();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            this.mapView.OnDestroy();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            this.mapView.OnLowMemory();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            this.mapView.OnSaveInstanceState(outState);
        }
    }
}
