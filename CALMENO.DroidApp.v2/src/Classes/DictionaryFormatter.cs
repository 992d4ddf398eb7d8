/*
 * NumberPicker formatter that looks up each picker value as a dictionary key and shows its string;
 * a value with no entry throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Classes
{
    public class DictionaryFormatter : Java.Lang.Object, NumberPicker.IFormatter
    {
        Dictionary<int, string> variants;
        public DictionaryFormatter(Dictionary<int, string> variants)
        {
            this.variants = variants;
        }
        public string Format(int value)
        {
            return variants[value];
        }
    }
}
