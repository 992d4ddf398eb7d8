/*
 * NumberPicker formatter that shows the array entry at each picker value's index; a value outside
 * the array throws.
 */
using System;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Classes
{
    public class DateTimeFormatter : Java.Lang.Object, NumberPicker.IFormatter
    {
        string[] Variants;
        public DateTimeFormatter(string[] variants)
        {
            Variants = variants;
        }
        public string Format(int value)
        {
            return Variants[value];
        }
    }
}
