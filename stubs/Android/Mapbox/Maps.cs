// Stands in for the Mapbox Maps SDK binding (Com.Mapbox.Mapboxsdk, .Maps, .Camera, .Geometry,
// .Location): a map view that draws nothing and a map that keeps its style, camera and click
// listeners.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

namespace Com.Mapbox.Mapboxsdk
{
    public partial class Mapbox : Java.Lang.Object
    {
        private static Mapbox instance;

        private Mapbox()
        {
        }

        /// <summary>Nothing is fetched from Mapbox, so the access token is not needed.</summary>
        public static Mapbox GetInstance(Context context, string accessToken)
        {
            return instance ??= new Mapbox();
        }
    }
}

namespace Com.Mapbox.Mapboxsdk.Maps
{
    public partial interface IOnMapReadyCallback
    {
        void OnMapReady(MapboxMap mapboxMap);
    }

    [Register("com.mapbox.mapboxsdk.maps.MapView")]
    public partial class MapView : FrameLayout
    {
        private MapboxMap map;

        public MapView(Context context) : base(context) { }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MapView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>Hands the view's one map to the callback later on the UI thread, as the SDK does once the map is set up.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            MapboxMap ready = map ??= new MapboxMap();
            StandIn.Runtime.Post(() => callback.OnMapReady(ready));
        }

        // Lifecycle forwarding: there is no renderer to start, pause or release.
        public void OnStart() { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnStop() { }
        public void OnDestroy() { }
        public void OnLowMemory() { }
        public void OnSaveInstanceState(Android.OS.Bundle outState) { }
    }

    public partial class MapboxMap : Java.Lang.Object
    {
        private readonly List<IOnMapClickListener> clickListeners = new List<IOnMapClickListener>();

        internal MapboxMap()
        {
            CameraPosition = new CameraPosition(new LatLng(0, 0), 0, 0);
        }

        public CameraPosition CameraPosition { get; private set; }

        /// <summary>The style whose loading has finished, or null before that.</summary>
        public Style Style { get; private set; }

        /// <summary>The style loads at once (nothing is downloaded), but is reported later on the UI thread, as on a device.</summary>
        public void SetStyle(string styleUri, Style.IOnStyleLoaded callback)
        {
            Style style = new Style(styleUri);
            StandIn.Runtime.Post(() =>
            {
                Style = style;
                callback.OnStyleLoaded(style);
            });
        }

        public void MoveCamera(ICameraUpdate update)
        {
            CameraPosition = update.GetCameraPosition(this);
        }

        /// <summary>Nothing is drawn, so the camera is at its target at once.</summary>
        public void AnimateCamera(ICameraUpdate update, int durationMs)
        {
            CameraPosition = update.GetCameraPosition(this);
        }

        public void AddOnMapClickListener(IOnMapClickListener listener)
        {
            clickListeners.Add(listener);
        }

        /// <summary>
        /// A tap on the map at the point, handed in by the host or a test: the listeners are asked
        /// in the order they were added until one consumes it. Answers whether one did.
        /// </summary>
        public bool PerformClick(LatLng point)
        {
            foreach (IOnMapClickListener listener in clickListeners.ToArray())
            {
                if (listener.OnMapClick(point))
                {
                    return true;
                }
            }
            return false;
        }

        public partial interface IOnMapClickListener
        {
            bool OnMapClick(LatLng point);
        }

        public partial interface IOnCameraMoveListener
        {
            void OnCameraMove();
        }

        public partial interface IOnCameraMoveCanceledListener
        {
            void OnCameraMoveCanceled();
        }

        public partial interface IOnCameraIdleListener
        {
            void OnCameraIdle();
        }
    }

    /// <summary>A loaded map style: its sources, layers and images, kept by id and never drawn.</summary>
    public partial class Style : Java.Lang.Object
    {
        private readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        internal Style(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }

        public IList<Source> Sources { get; } = new List<Source>();

        public IList<Layer> Layers { get; } = new List<Layer>();

        public Source GetSource(string id)
        {
            foreach (Source source in Sources)
            {
                if (source.Id == id)
                {
                    return source;
                }
            }
            return null;
        }

        public void AddSource(Source source)
        {
            Sources.Add(source);
        }

        public Layer GetLayer(string id)
        {
            foreach (Layer layer in Layers)
            {
                if (layer.Id == id)
                {
                    return layer;
                }
            }
            return null;
        }

        public void AddLayer(Layer layer)
        {
            Layers.Add(layer);
        }

        public void AddImage(string name, Bitmap image, bool sdf)
        {
            images[name] = image;
        }

        public Bitmap GetImage(string name)
        {
            return images.TryGetValue(name, out Bitmap image) ? image : null;
        }

        public partial interface IOnStyleLoaded
        {
            void OnStyleLoaded(Style style);
        }
    }
}

namespace Com.Mapbox.Mapboxsdk.Camera
{
    public partial class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, double zoom, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
        }

        public LatLng Target { get; }

        public double Zoom { get; }

        public double Tilt { get; }

        public partial class Builder : Java.Lang.Object
        {
            private LatLng target;
            private double zoom;
            private double tilt;

            public Builder Target(LatLng target)
            {
                this.target = target;
                return this;
            }

            public Builder Zoom(double zoom)
            {
                this.zoom = zoom;
                return this;
            }

            public Builder Tilt(double tilt)
            {
                this.tilt = tilt;
                return this;
            }

            public CameraPosition Build()
            {
                return new CameraPosition(target, zoom, tilt);
            }
        }
    }

    public partial interface ICameraUpdate
    {
        CameraPosition GetCameraPosition(Com.Mapbox.Mapboxsdk.Maps.MapboxMap mapboxMap);
    }

    public static partial class CameraUpdateFactory
    {
        public static ICameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new PositionUpdate(cameraPosition);
        }

        private sealed class PositionUpdate : Java.Lang.Object, ICameraUpdate
        {
            private readonly CameraPosition position;

            public PositionUpdate(CameraPosition position)
            {
                this.position = position;
            }

            public CameraPosition GetCameraPosition(Com.Mapbox.Mapboxsdk.Maps.MapboxMap mapboxMap)
            {
                return position;
            }
        }
    }
}

namespace Com.Mapbox.Mapboxsdk.Geometry
{
    public partial class LatLng : Java.Lang.Object
    {
        public LatLng()
        {
        }

        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

namespace Com.Mapbox.Mapboxsdk.Location
{
    public partial interface IOnLocationCameraTransitionListener
    {
        void OnLocationCameraTransitionFinished(int cameraMode);

        void OnLocationCameraTransitionCanceled(int cameraMode);
    }
}

namespace Com.Mapbox.Mapboxsdk.Annotations
{
    // SelectPickupModal imports this namespace but uses none of its types.
    internal static class ImportOnly { }
}
