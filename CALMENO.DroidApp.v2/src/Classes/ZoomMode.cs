/*
 * Byte-backed enum of three gesture states: none, zoom and drag, numbered 0 to 2.
 */
using Android.Content;
using Android.Views;
using Color = Android.Graphics.Color;
using Matrix = Android.Graphics.Matrix;

namespace CALMENO.DroidApp.v2.Classes {
    public enum ZoomMode : byte {
        NONE = 0,
        ZOOM = 1,
        DRAG = 2
    }
}
