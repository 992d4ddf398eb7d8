/*
 * Holds the app-wide service instances and flags as static properties, assigned elsewhere and null
 * until then, plus callback and result slots for voice input and image selection.
 */
using CALMENO.CacheLibrary;
using CALMENO.ExternalServices.GeoCoding;
using CALMENO.Logging;
using CALMENO.RestLibrary;
using CALMENO.StoreRepository;
using System;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Static
{
    public static class App
    {
        public static bool DemoMode { get; set; }
        public static Logger Log { get; set; }
        public static RESTClient REST { get; set; }
        public static Store Store { get; set; }
        public static GeocodingSerive Geocoding { get; set; }
        public static FileDownloadAndCache Files { get; set; }
        public static Device Device { get; set; }
        /// <summary>
        /// Optionally clears the store's selections first, then awaits the store's city change, and
        /// only afterwards points geocoding at the same city; if the store call throws, geocoding
        /// keeps its old city.
        /// </summary>
        public static async Task SetCity(int cityid, bool withResetDelivery=false)
        {
            if(withResetDelivery)
            {
                Store.ResetSelections();
            }
            await Store.SetCity(cityid,false, !DemoMode);
            Geocoding.SelectedCity = cityid;
        }
        public static Action VoceToTextCompleteAction { get; set; }
        public static string VoiceToTextLastResult { get; set; }
        public static Action ImageSelectionCompleteAction { get; set; }
        public static string ImageSelectionLastResult { get; set; }
    }
}
