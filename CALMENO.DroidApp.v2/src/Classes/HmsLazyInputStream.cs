/*
 * Gives the AGConnect config reader a stream over agconnect-services.json from the app's assets.
 * If opening fails, it logs the exception only when App.Log is set, and returns null instead of
 * throwing.
 */
using System;
using System.IO;
using Android.Content;
using CALMENO.DroidApp.v2.Static;
using Huawei.Agconnect.Config;

namespace CALMENO.DroidApp.v2.Classes
{
    public class HmsLazyInputStream : LazyInputStream
    {
        public HmsLazyInputStream(Context context) : base(context)
        {

        }

        public override Stream Get(Context context)
        {
            try
            {
                return context.Assets.Open("agconnect-services.json");
            }
            catch (Exception e)
            {
                if (App.Log != null)
                {
                    App.Log.LogInfo(e.ToString(),"Can't open agconnect file");
                }
                
                return null;
            }
        }
    }
}
