// Stands in for the Mapbox Maps SDK style binding (Com.Mapbox.Mapboxsdk.Style.Layers, .Sources,
// .Expressions) and for Com.Mapbox.Geojson: layers, sources and expressions that keep what they
// are given and draw nothing.
using System.Collections.Generic;
using System.Text.Json;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Style.Expressions;

namespace Com.Mapbox.Mapboxsdk.Style.Layers
{
    /// <summary>One style property by its Mapbox name, such as "icon-image".</summary>
    public partial class PropertyValue : Java.Lang.Object
    {
        public PropertyValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public abstract partial class Layer : Java.Lang.Object
    {
        private readonly Dictionary<string, PropertyValue> propertyValues = new Dictionary<string, PropertyValue>();

        protected Layer(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public float MinZoom { get; set; }

        /// <summary>The properties set so far, the last value of each name.</summary>
        public IReadOnlyDictionary<string, PropertyValue> PropertyValues => propertyValues;

        public void SetProperties(params PropertyValue[] properties)
        {
            foreach (PropertyValue property in properties)
            {
                propertyValues[property.Name] = property;
            }
        }
    }

    public partial class SymbolLayer : Layer
    {
        public SymbolLayer(string id, string sourceId) : base(id)
        {
            SourceId = sourceId;
        }

        public string SourceId { get; }

        public Expression Filter { get; set; }
    }

    public static partial class PropertyFactory
    {
        public static PropertyValue TextColor(int value) => new PropertyValue("text-color", value);

        public static PropertyValue TextSize(Java.Lang.Float value) => new PropertyValue("text-size", value);

        public static PropertyValue Visibility(string value) => new PropertyValue("visibility", value);

        public static PropertyValue IconImage(string value) => new PropertyValue("icon-image", value);

        public static PropertyValue IconAllowOverlap(Java.Lang.Boolean value) => new PropertyValue("icon-allow-overlap", value);

        public static PropertyValue IconAnchor(string value) => new PropertyValue("icon-anchor", value);

        public static PropertyValue IconIgnorePlacement(Java.Lang.Boolean value) => new PropertyValue("icon-ignore-placement", value);
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Expressions
{
    /// <summary>Kept as its Mapbox JSON text, which ToString gives as the SDK's does.</summary>
    public partial class Expression : Java.Lang.Object
    {
        private readonly string json;

        private Expression(string json)
        {
            this.json = json;
        }

        public static Expression Eq(Expression compareOne, Expression compareTwo) => new Expression($"[\"==\", {compareOne}, {compareTwo}]");

        public static Expression Get(string key) => new Expression($"[\"get\", {JsonSerializer.Serialize(key)}]");

        public static Expression Literal(string value) => new Expression(JsonSerializer.Serialize(value));

        public override string ToString() => json;
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Sources
{
    public abstract partial class Source : Java.Lang.Object
    {
        protected Source(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public partial class GeoJsonSource : Source
    {
        public GeoJsonSource(string id, FeatureCollection features) : base(id)
        {
            FeatureCollection = features;
        }

        /// <summary>The features the source holds now.</summary>
        public FeatureCollection FeatureCollection { get; private set; }

        public void SetGeoJson(string json)
        {
            FeatureCollection = FeatureCollection.FromJson(json);
        }
    }

    /// <summary>The app builds clustering options but never hands them to a source, so nothing is kept.</summary>
    public partial class GeoJsonOptions : Java.Lang.Object
    {
        public GeoJsonOptions WithCluster(bool cluster) => this;

        public GeoJsonOptions WithClusterMaxZoom(int clusterMaxZoom) => this;

        public GeoJsonOptions WithClusterRadius(int clusterRadius) => this;
    }
}

namespace Com.Mapbox.Geojson
{
    // Geometry, GeoJson and Properties are left out on purpose: MapWorker uses those names from
    // the app's own Classes namespace while importing this one.
    public partial class FeatureCollection : Java.Lang.Object
    {
        private readonly string json;

        private FeatureCollection(string json)
        {
            this.json = json;
        }

        /// <summary>Malformed JSON throws, as the SDK's parser does.</summary>
        public static FeatureCollection FromJson(string json)
        {
            using (JsonDocument.Parse(json))
            {
            }
            return new FeatureCollection(json);
        }

        public string ToJson() => json;
    }
}
