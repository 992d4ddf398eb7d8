/*
 * Drives a Mapbox map. It receives the map and style callbacks, builds marker icons and symbol
 * layers, shows one GeoJSON feature collection through the source named ADDRESS, and reports map
 * taps as Coordinate values to a single callback. OnMapReady sets the style with this object as
 * listener, so OnStyleLoaded runs next and sets styleLoaded. Until then, SetByCoordinate, SetJson
 * and MoveToPosition only store data in geoJson and moveposition, and OnStyleLoaded pushes the
 * stored features and runs any pending camera move. After that, UpdateFeatures and
 * MoveMapToSetPosition apply changes at once.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Static;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Location;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Feature = CALMENO.DroidApp.v2.Classes.Feature;


namespace CALMENO.DroidApp.v2.Workers
{
    public class MapWorker : Java.Lang.Object, IOnMapReadyCallback, Style.IOnStyleLoaded, IOnLocationCameraTransitionListener, 
        MapboxMap.IOnMapClickListener, MapboxMap.IOnCameraMoveListener, MapboxMap.IOnCameraMoveCanceledListener,
        MapboxMap.IOnCameraIdleListener
    {
        MapboxMap map;
        MapView mapView;
        GeoJsonOptions geoJsonOptions;
        public bool MoveToUser { set { movetouserposition = value; } }
        GeoJson geoJson;
        Style style;
        /// <summary>
        /// Set at the end of OnStyleLoaded. While it is false, UpdateFeatures and
        /// MoveMapToSetPosition do nothing.
        /// </summary>
        bool styleLoaded;
        /// <summary>
        /// Holds the pending camera target, with null meaning no move is waiting.
        /// MoveMapToSetPosition clears it after starting the animation, so each stored position is
        /// flown to at most once.
        /// </summary>
        LatLng moveposition;
        bool movetouserposition;
        DateTime automovestart;
        public MapWorker()
        {
            movetouserposition = true;
            geoJsonOptions = new GeoJsonOptions();
            geoJsonOptions.WithCluster(true);
            geoJsonOptions.WithClusterMaxZoom(11);
            geoJsonOptions.WithClusterRadius(27);
            // Starts as an empty collection so OnStyleLoaded can read features.Count without a
            // null check.
            geoJson = new GeoJson() { type = "FeatureCollection", features = new() };
        }

        public void SetMapView(MapView view)
        {
            mapView = view;
        }

        /// <summary>
        /// Receives the tapped point from OnMapClick and the camera target from
        /// OnLocationCameraTransitionFinished. Only one callback is kept, and each SetAction
        /// replaces the previous one.
        /// </summary>
        Action<Coordinate> mapMoveOrClickAction;
        public void SetAction(Action<Coordinate> action)
        {
            mapMoveOrClickAction = action;
        }

        public Coordinate MoveToPosition
        {
            set
            {
                // Converts the value to a LatLng at once, and the casts throw if Latitude or
                // Longitude is null. Setting this does not move the camera; MoveMapToSetPosition
                // does.
                moveposition = new() { Latitude = (double)value.Latitude, Longitude = (double)value.Longitude };
            }
        }

        /// <summary>
        /// If the style is not loaded yet, the position stays stored and OnStyleLoaded moves to it
        /// later, but at the default zoom of 13 rather than any zoom passed here.
        /// </summary>
        public void MoveMapToSetPosition(int zoom = 13)
        {
            if (styleLoaded && moveposition != null)
            {
                automovestart = DateTime.Now;
                CameraPosition position = new CameraPosition.Builder()
                    .Target(moveposition)
                    .Zoom(zoom)
                    .Tilt(30)
                    .Build();
                // Animates over 700 milliseconds, with target, zoom and a 30 degree tilt set
                // together in one camera position.
                map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(position), 700);
                moveposition = null;
            }
        }

        /// <summary>
        /// Replaces all features with one point but does not redraw; UpdateFeatures or
        /// CenterMapAndSetFeature pushes it to the map.
        /// </summary>
        public void SetByCoordinate(Coordinate coordinate)
        {
            geoJson = new GeoJson() { type = "FeatureCollection", features = new() };
            // GeoJSON orders a point as longitude then latitude, hence the order of the list. The
            // icontype ICON_RED is what the red symbol layer's filter matches.
            geoJson.features.Add(new Feature()
            {
                type = "Feature",
                geometry = new Geometry
                {
                    type = "Point",
                    coordinates = new List<double>() { coordinate.Longitude.Value, coordinate.Latitude.Value }
                },
                properties = new Properties()
                {
                    icontype = "ICON_RED",
                    name = "Адрес доставки",
                    MarkerColor = "#7e7e7e",
                    MarkerSize = "medium",
                    MarkerSymbol = ""
                }
            });
        }

        /// <summary>
        /// Replaces the whole collection and redraws at once if the style is ready.
        /// </summary>
        internal void SetJson(GeoJson json)
        {
            geoJson = json;
            UpdateFeatures();
        }

        public void UpdateFeatures()
        {
            // Returns silently before the style loads; OnStyleLoaded calls this later if geoJson
            // has features.
            if (styleLoaded)
            {
                try
                {
                    // The first call creates and adds the ADDRESS source, and later calls only
                    // replace its data, so the symbol layers bound to that source stay attached to
                    // it.
                    if (style.GetSource("ADDRESS") is not null)
                    {
                        GeoJsonSource geoJsonSource = style.GetSource("ADDRESS") as GeoJsonSource;
                        geoJsonSource.SetGeoJson(JsonConvert.SerializeObject(geoJson));
                    }
                    else
                    {
                        GeoJsonSource geoJsonSource = new GeoJsonSource("ADDRESS",
                            FeatureCollection.FromJson(JsonConvert.SerializeObject(geoJson)));
                        style.AddSource(geoJsonSource);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown.
                    App.Log.LogError(nameof(MapWorker), $"Cant update json w ex {ex.Message}");
                }
            }
        }

        /// <summary>
        /// The feature is stored and pushed before the camera target is set and flown to. If the
        /// style is not loaded yet, both steps wait for it.
        /// </summary>
        public void CenterMapAndSetFeature(Coordinate coordinate, int zoom = 13)
        {
            SetByCoordinate(coordinate);
            UpdateFeatures();
            MoveToPosition = coordinate;
            MoveMapToSetPosition(zoom);
        }

        public void OnLocationCameraTransitionCanceled(int cameraMode)
        {
            App.Log.LogInfo(nameof(MapWorker), "Camera transition canceled");
        }

        public void OnLocationCameraTransitionFinished(int cameraMode)
        {
            // Reads the camera target when a location camera transition ends and reports it
            // through the same callback as taps.
            Coordinate coordinate = new()
            {
                Latitude = map.CameraPosition.Target.Latitude,
                Longitude = map.CameraPosition.Target.Longitude
            };

            if (mapMoveOrClickAction != null)
            {
                mapMoveOrClickAction(coordinate);
            }

            App.Log.LogInfo(nameof(MapWorker), "Camera transition finished");
        }

        public bool OnMapClick(LatLng point)
        {
            Coordinate coordinate = new()
            {
                Latitude = point.Latitude,
                Longitude = point.Longitude
            };

            if (mapMoveOrClickAction != null)
            {
                mapMoveOrClickAction(coordinate);
            }

           App.Log.LogInfo(nameof(MapWorker), $"Map clicked {point.Latitude} {point.Longitude}");
           // Returning true marks the click as handled by this listener.
           return true;
        }

        public void OnMapReady(MapboxMap mapboxMap)
        {
            map = mapboxMap;

            // Passing this as the callback makes OnStyleLoaded run once the style is ready.
            map.SetStyle("mapbox://styles/mapbox/outdoors-v11", this);
            // Centres the initial view on the selected city at zoom 10 without animation. The
            // casts throw if that city's coordinate has a null part.
            CameraPosition position = new CameraPosition.Builder()
                .Target(new LatLng((double)App.Store.SelectedCity.Coordinate.Latitude, (double)App.Store.SelectedCity.Coordinate.Longitude))
                .Zoom(10)
                .Build();
            map.MoveCamera(CameraUpdateFactory.NewCameraPosition(position));
            map.AddOnMapClickListener(this);
        }       

        public void OnStyleLoaded(Style loadedStyle)
        {
           style = loadedStyle;

            
            // If the style has a building-number-label layer, its labels are shown from zoom 8 in
            // black at size 16. Otherwise this step is skipped.
            Layer labelLayer = style.GetLayer("building-number-label");
            if (labelLayer != null) 
            {
                labelLayer.MinZoom = 8F;
                labelLayer.SetProperties(PropertyFactory.TextColor((int)Color.Black),
                    PropertyFactory.TextSize((Java.Lang.Float)16f), PropertyFactory.Visibility("visible"));
            }

            // Draws the marker sheet into a 237 by 101 bitmap and splits it into a grid 3 cells
            // wide and 2 high, so w = 237 / 3 = 79 and h = 101 / 2 = 50.5, truncated to 50 in the
            // crops. For example, a colour with multipliers 1 and 1 is cropped from (79, 50) with
            // size 79 by 50.
            Bitmap origin = ConvertDrawableToBitmap(GUI.Activity.GetDrawable(Resource.Drawable.blue_markers_clear), 237, 101);
            float h = origin.Height / 2.0f;
            float w = origin.Width / 3.0f;
            
            var geometry = GUI.Sprites.Geometry("red");
            Bitmap red = Bitmap.CreateBitmap(origin, (int)(geometry.XMultiplier*w), (int)(geometry.YMultiplier*h), (int)w, (int)h);
            
            geometry = GUI.Sprites.Geometry("green");
            Bitmap green = Bitmap.CreateBitmap(origin, (int)(geometry.XMultiplier * w), (int)(geometry.YMultiplier * h), (int)w, (int)h);
            
            geometry = GUI.Sprites.Geometry("blue");
            Bitmap blue = Bitmap.CreateBitmap(origin, (int)(geometry.XMultiplier * w), (int)(geometry.YMultiplier * h), (int)w, (int)h);

            geometry = GUI.Sprites.Geometry("yellow");
            Bitmap yellow = Bitmap.CreateBitmap(origin, (int)(geometry.XMultiplier * w), (int)(geometry.YMultiplier * h), (int)w, (int)h);
            
            geometry = GUI.Sprites.Geometry("black");
            Bitmap black = Bitmap.CreateBitmap(origin, (int)(geometry.XMultiplier * w), (int)(geometry.YMultiplier * h), (int)w, (int)h);
            
            geometry = GUI.Sprites.Geometry("purple");
            Bitmap purple = Bitmap.CreateBitmap(origin, (int)(geometry.XMultiplier * w), (int)(geometry.YMultiplier * h), (int)w, (int)h);

            // These image names must match both the icontype values in the features and the
            // IconImage of each layer below.
            style.AddImage("ICON_RED", red, false);
            style.AddImage("ICON_GREEN", green, false);
            style.AddImage("ICON_BLUE", blue, false);
            style.AddImage("ICON_YELLOW", yellow, false);
            style.AddImage("ICON_BLACK", black, false);
            style.AddImage("ICON_PURPLE", purple, false);

            // Each layer draws only features whose icontype property equals its image name, so one
            // ADDRESS source feeds six icon layers. Icons are anchored at their bottom edge and
            // drawn even when they overlap.
            SymbolLayer layer = new SymbolLayer("ICON_RED", "ADDRESS");
            layer.SetProperties(
                PropertyFactory.IconImage("ICON_RED"),
                PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)true),
                PropertyFactory.IconAnchor("bottom"),
                PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)true));
            layer.Filter = Expression.Eq(
                Expression.Get("icontype"),
                Expression.Literal("ICON_RED"));
            style.AddLayer(layer);

            SymbolLayer layerGreen = new SymbolLayer("LAYER_GREEN", "ADDRESS");
            layerGreen.SetProperties(
                PropertyFactory.IconImage("ICON_GREEN"),
                PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)true),
                PropertyFactory.IconAnchor("bottom"),
                PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)true));

            layerGreen.Filter = Expression.Eq(
                Expression.Get("icontype"),
                Expression.Literal("ICON_GREEN"));
            style.AddLayer(layerGreen);

            SymbolLayer layerBlue = new SymbolLayer("LAYER_BLUE", "ADDRESS");
            layerBlue.SetProperties(
                PropertyFactory.IconImage("ICON_BLUE"),
                PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)true),
                PropertyFactory.IconAnchor("bottom"),
                PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)true));

            layerBlue.Filter = Expression.Eq(
                Expression.Get("icontype"),
                Expression.Literal("ICON_BLUE"));
            style.AddLayer(layerBlue);

            SymbolLayer layerYellow = new SymbolLayer("LAYER_YELLOW", "ADDRESS");
            layerYellow.SetProperties(
                PropertyFactory.IconImage("ICON_YELLOW"),
                PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)true),
                PropertyFactory.IconAnchor("bottom"),
                PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)true));

            layerYellow.Filter = Expression.Eq(
                Expression.Get("icontype"),
                Expression.Literal("ICON_YELLOW"));
            style.AddLayer(layerYellow);

            SymbolLayer layerBlack = new SymbolLayer("LAYER_BLACK", "ADDRESS");
            layerBlack.SetProperties(
                PropertyFactory.IconImage("ICON_BLACK"),
                PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)true),
                PropertyFactory.IconAnchor("bottom"),
                PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)true));

            layerBlack.Filter = Expression.Eq(
                Expression.Get("icontype"),
                Expression.Literal("ICON_BLACK"));
            style.AddLayer(layerBlack);

            SymbolLayer layerPurple = new SymbolLayer("LAYER_PURPLE", "ADDRESS");
            layerPurple.SetProperties(
                PropertyFactory.IconImage("ICON_PURPLE"),
                PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)true),
                PropertyFactory.IconAnchor("bottom"),
                PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)true));

            layerPurple.Filter = Expression.Eq(
                Expression.Get("icontype"),
                Expression.Literal("ICON_PURPLE"));
            style.AddLayer(layerPurple);

            // Set only after the images and layers exist, so the pending features and the pending
            // move below find them in place.
            styleLoaded = true;
            if (geoJson.features.Count > 0)
            {
                UpdateFeatures();
            }
            // Flies to any position stored earlier, and does nothing if none is stored.
            MoveMapToSetPosition();

        }

        /// <summary>
        /// These three camera handlers only write log entries.
        /// </summary>
        public void OnCameraMove()
        {
            App.Log.LogInfo(nameof(MapWorker), "Camera moving");
        }

        public void OnCameraMoveCanceled()
        {
            App.Log.LogInfo(nameof(MapWorker), "Camera transition cancelled");
        }

        public void OnCameraIdle()
        {
            App.Log.LogInfo(nameof(MapWorker), "Camera stops moving");
        }

        /// <summary>
        /// Returns null for a null drawable. A width or height of 0 falls back to the drawable's
        /// intrinsic size.
        /// </summary>
        internal Android.Graphics.Bitmap ConvertDrawableToBitmap(Drawable drawable, int width = 0, int heigt = 0)
        {
            if (drawable is null)
                return null;

            var constState = drawable.GetConstantState();
            var drawableCopy = constState.NewDrawable().Mutate();

            width = width == 0 ? drawableCopy.IntrinsicWidth : width;
            heigt = heigt == 0 ? drawableCopy.IntrinsicHeight : heigt;

            Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap(
                width,
                heigt,
                Android.Graphics.Bitmap.Config.Argb8888);

            Android.Graphics.Canvas canvas = new(bitmap);
            // Bounds that match the canvas scale the drawable to fill the whole bitmap. This is
            // how the sheet gets the 237 by 101 size that the cell maths in OnStyleLoaded assumes.
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);

            return bitmap;
        }
    }
}
