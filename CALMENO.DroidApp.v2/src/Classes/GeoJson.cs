/*
 * Root GeoJSON object: a type string and its feature list.
 */
using System.Collections.Generic;

namespace CALMENO.DroidApp.v2.Classes
{
    public class GeoJson
    {
        public string type { get; set; }

        public List<Feature> features { get; set; }
    }
}
