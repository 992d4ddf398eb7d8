/*
 * Lets the user choose a pickup point from a list or by tapping a Mapbox map, keeping both in step
 * through selectedPickupId. A list tap or a map coordinate goes to SetByCoordinate, which asks the
 * store for the nearest pickup, marks it selected, rebuilds the GeoJSON markers (selected red,
 * others green), moves the camera and scrolls the list to it. The map view starts hidden and is
 * shown 300 ms after OnStart, and the fragment lifecycle calls are forwarded to the MapView. The
 * select button reports the current id through selectPickup and closes.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Extentions;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Workers;
using Com.Mapbox.Geojson;
using Java.Lang;
using GeoJson = CALMENO.DroidApp.v2.Classes.GeoJson;
using Com.Mapbox.Mapboxsdk.Annotations;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Newtonsoft.Json;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Android.Graphics.Drawables;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Color = Android.Graphics.Color;

using static Com.Mapbox.Mapboxsdk.Style.Expressions.Expression;
using static Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory;
using Feature = CALMENO.DroidApp.v2.Classes.Feature;
using Geometry = CALMENO.DroidApp.v2.Classes.Geometry;
using CALMENO.ClassLibrary.Enums;
using Button = AndroidX.AppCompat.Widget.AppCompatButton;

namespace CALMENO.DroidApp.v2.Modals
{
    class SelectPickupModal : BaseModal
    {
        View contentLayout;
        MapWorker mapWorker;
        MapView mapView;

        RecyclerView pickupsRV;
        PickupRowAdapter pickupsAdapter;

        Button selectPickupBtn;

        List<CitySelfAddress> pickups;
        Action<int> selectPickup;
        int selectedPickupId;

        /// <summary>
        /// The base gets scrollable false and showLine false, so the content uses the LinearLayout
        /// container without a divider.
        /// </summary>
        public SelectPickupModal(string title, List<CitySelfAddress> pickups, int selectedPickupId,  Action<int> selectPickup) : base("SelectPickup", title, false, false, 120)
        {
            this.pickups = pickups;
            this.selectedPickupId = selectedPickupId;
            this.selectPickup = selectPickup;
            // The worker is created before any view exists; it receives the MapView and a callback
            // in OnCreateView, and the map itself in OnViewCreated.
            mapWorker = new MapWorker();
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            contentLayout = inflater.Inflate(Resource.Layout.pickupselect_modal, Container, false);

            pickupsRV = contentLayout.FindViewById<RecyclerView>(Resource.Id.pickupsRecyclerView);
            pickupsRV.SetLayoutManager(new GridLayoutManager(Activity, 1));
            // A list tap looks up the tapped pickup's coordinate and recenters on it; First throws
            // if the id is not in pickups.
            pickupsAdapter = new PickupRowAdapter(pickups, selectedPickupId, i =>
            {
                selectedPickupId = i;
                SetByCoordinate(pickups.First(p => p.Id == i).Coordinate, true);
            });
            pickupsRV.SetAdapter(pickupsAdapter);

            mapView = contentLayout.FindViewById<MapView>(Resource.Id.pickupsmapView);
            mapView.Visibility = ViewStates.Gone;
            mapWorker.SetMapView(mapView);
            // A coordinate from the map selects the nearest pickup, but does not move the camera
            // when no pickup is found.
            mapWorker.SetAction(c =>
            {
                SetByCoordinate(c, false);
            });

            selectPickupBtn = contentLayout.FindViewById<Button>(Resource.Id.selectbutton);
            selectPickupBtn.Click += (e, a) =>
            {
                selectPickup.Invoke(selectedPickupId);
                Close();
            };

            return view;
        }

        private void MoveTableToSelected()
        {
            // Scrolls the list so the selected pickup is visible; selectedPickupId must match an
            // entry in pickups, or First throws.
            int position = pickups.IndexOf(pickups.First(p => p.Id == selectedPickupId));
            pickupsRV.GetLayoutManager().ScrollToPosition(position);
        }

        void SetByCoordinate(Coordinate coordinate, bool centerifnotfound)
        {
            // The nearest pickup comes from App.Store rather than from the local list. When one is
            // found, the selection, markers, camera (zoom 13), adapter highlight and list position
            // are updated in that order; otherwise only a call from the list recenters on the
            // coordinate, at zoom 15.
            CitySelfAddress address = App.Store.NearestPickup(coordinate);
            App.Log.LogInfo();
            if (address != null)
            {
                selectedPickupId = address.Id;
                mapWorker.SetJson(GetGeoJson());
                mapWorker.UpdateFeatures();
                mapWorker.MoveToPosition = address.Coordinate;
                mapWorker.MoveMapToSetPosition(13);
                pickupsAdapter.SetSelected(selectedPickupId);
                MoveTableToSelected();
            }
            else
            {
                if (centerifnotfound)
                {
                    mapWorker.MoveToPosition = coordinate;
                    mapWorker.MoveMapToSetPosition(15);
                }

            }
        }

        /// <summary>
        /// Builds a FeatureCollection with the selected pickup first, tagged ICON_RED, followed by
        /// all the others tagged ICON_GREEN; if no pickup matches selectedPickupId, every point is
        /// green.
        /// </summary>
        public GeoJson GetGeoJson()
        {
            GeoJson collection = new GeoJson()
            {
                type = "FeatureCollection",
                features = new List<Feature>()
            };

            collection.features.AddRange(GetPickupsGeoJsonFeatures(pickups.Where(ssa => ssa.Id == selectedPickupId), "ICON_RED"));
            collection.features.AddRange(GetPickupsGeoJsonFeatures(pickups.Where(ssa => ssa.Id != selectedPickupId), "ICON_GREEN"));

            return collection;
        }

        IEnumerable<Feature> GetPickupsGeoJsonFeatures(IEnumerable<CitySelfAddress> citySelfAddresses, string icontype)
        {
            List<Feature> features = new List<Feature>();
            foreach (CitySelfAddress address in citySelfAddresses)
            {
                // Coordinates follow GeoJSON order, longitude before latitude; reading .Value
                // throws if either one is null.
                features.Add(new Feature()
                {
                    geometry = new Geometry()
                    {
                        type = "Point",
                        coordinates = new List<double>()
                        {
                            address.Coordinate.Longitude.Value,
                            address.Coordinate.Latitude.Value
                        }
                    },
                    type = "Feature",
                    properties = new Properties()
                    {
                        icontype = icontype,
                        name = address.PickUpCompany.GetString(),
                        time = address.WorkTimeDescription,
                        MarkerColor = "#7e7e7e",
                        MarkerSize = "medium",
                        MarkerSymbol=""
                    }
                });
            }

            return features;
        }

        /// <summary>
        /// Adds the content on every resume and forwards the resume to the MapView, which Mapbox
        /// needs for each lifecycle event.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            this.AddContentView(contentLayout);
            mapView.OnResume();
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            if (mapView!=null)
            {
                // The map loads asynchronously with mapWorker as its callback, and the GeoJSON is
                // handed to the worker right away, before the map has necessarily loaded.
                mapView.GetMapAsync(mapWorker);
                mapWorker.SetJson(GetGeoJson());
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            mapView.OnStart();
            // After 300 ms on a background thread, the map is made visible on the UI thread if the
            // sheet is still attached.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    Java.Lang.Thread.Sleep(300);
                });
                Activity?.RunOnUiThread(() =>
                {
                    App.Log.LogInfo("Slleped map restore");
                    mapView.Visibility = ViewStates.Visible;
                });
            });
        }

        /// <summary>
        /// Pause, stop, destroy, low memory and state saving are all forwarded to the MapView
        /// before the base call.
        /// </summary>
        public override void OnPause()
        {
            mapView.OnPause();
            base.OnPause();
        }

        public override void OnStop()
        {
            mapView.OnStop();
            base.OnStop();
        }

        public override void OnDestroy()
        {
            mapView.OnDestroy();
            base.OnDestroy();
        }

        public override void OnLowMemory()
        {
            mapView.OnLowMemory();
            base.OnLowMemory();
        }

        public override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            mapView.OnSaveInstanceState(outState);
            base.OnSaveInstanceState(outState);
        }

    }
}
