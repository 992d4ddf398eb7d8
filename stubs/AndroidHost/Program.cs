// Stands in for Android's part in starting the app, which can't be had here: the launcher starts
// the activity that the app marks MainLauncher with a launch intent, or with the deep link given
// as the argument, and the device runs the UI thread. What the app shows is printed by the Android
// stand-in, one line each, until the program is stopped.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args.FirstOrDefault());
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.Wait();
        }

        /// <summary>
        /// Starts the app's launcher activity, with the link as the intent's data when one is given.
        /// </summary>
        public static Activity Start(string link = null)
        {
            var launcher = typeof(CALMENO.DroidApp.v2.MainActivity).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = string.IsNullOrEmpty(link) ? new Intent() : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
            return StandIn.Runtime.Start(launcher, intent);
        }
    }
}
