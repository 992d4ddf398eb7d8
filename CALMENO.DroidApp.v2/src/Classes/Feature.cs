/*
 * JSON model for one GeoJSON feature: a Feature has a type, a Properties and a Geometry.
 * Newtonsoft JsonProperty maps the hyphenated marker keys to C# names. Geometry coordinates follow
 * GeoJSON order, longitude before latitude.
 */
using System.Collections.Generic;

namespace CALMENO.DroidApp.v2.Classes
{
    public class Properties
    {
        public string name { get; set; }
        public string time { get; set; }
        public string icontype { get; set; }
        [Newtonsoft.Json.JsonProperty("marker-color")]
        public string MarkerColor { get; set; }
        [Newtonsoft.Json.JsonProperty("marker-size")]
        public string MarkerSize { get; set; }
        [Newtonsoft.Json.JsonProperty("marker-symbol")]
        public string MarkerSymbol { get; set; }
    }

    public class Geometry
    {
        public string type { get; set; }
        public List<double> coordinates { get; set; }
    }

    public class Feature
    {
        public string type { get; set; }
        public Properties properties { get; set; }
        public Geometry geometry { get; set; }
    }

    
}
