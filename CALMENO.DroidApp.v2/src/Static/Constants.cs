/*
 * Holds app-wide constants: two Mapbox token strings, an icon property key with six colour icon
 * names, and matching layer ids.
 */
namespace CALMENO.DroidApp.v2.Static
{
    public static class Constants
    {
       
        public const string MAPBOX_ACCESS_TOKEN = "YOUR_MAPBOX_ACCESS_TOKEN";
        public const string MAPBOX_SECRET_TOKEN = "YOUR_MAPBOX_SECRET_TOKEN";


        public const string ICON_PROPERTY = "icontype";
        public const string ICON_RED = "ICON_RED";
        public const string ICON_GREEN = "ICON_GREEN";
        public const string ICON_BLUE = "ICON_BLUE";
        public const string ICON_YELLOW = "ICON_YELLOW";
        public const string ICON_BLACK = "ICON_BLACK";
        public const string ICON_PURPLE = "ICON_PURPLE";

        /// <summary>
        /// Each of the six colours has both an icon name and a layer id, alongside LAYER_ID and
        /// LAYER_DESCRIPTIONS.
        /// </summary>
        public const string LAYER_ID = "LAYER_ID";
        public const string LAYER_RED = "LAYER_RED";
        public const string LAYER_GREEN = "LAYER_GREEN";
        public const string LAYER_BLUE = "LAYER_BLUE";
        public const string LAYER_YELLOW = "LAYER_YELLOW";
        public const string LAYER_BLACK = "LAYER_BLACK";
        public const string LAYER_PURPLE = "LAYER_PURPLE";
        public const string LAYER_DESCRIPTIONS = "LAYER_DESCRIPTIONS";

        /// <summary>
        /// Two distinct integer codes, so they can be told apart where both are compared.
        /// </summary>
        public const int VOICE = 10;
        public const int IMAGE = 1001;
    }
}
