using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomNavigation;
using CALMENO.DroidApp.v2;
using StandIn;
using Xamarin.Essentials;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// The app started through the host against a store server of its own, and what a user does
    /// on its screens: find a view, set its text, click it, and wait for what follows.
    /// </summary>
    public partial class AppFixture : ServerFixture
    {
        /// <summary>
        /// Starts the app as its launcher does, signed in when a token is given, and waits for the
        /// main screen with its first fragment. What an earlier start left open is closed and its
        /// local cart dropped, as a sign-out would, so that the next user starts with their own.
        /// </summary>
        public MainActivity Start(string token = null, string link = null)
        {
            foreach (var dialog in Runtime.Dialogs)
                Runtime.Invoke(dialog.Dismiss);
            File.Delete(Path.Combine(Path.GetTempPath(), Preferences.Get("AppIdentity", "") + "-cart.json"));
            Environment.SetEnvironmentVariable("CALMENO_API_URL", Url);
            Preferences.Set("UserToken", token);
            var mark = Runtime.Lines.Count;
            AndroidHost.Program.Start(link);
            WaitFor(() => Runtime.CurrentActivity is MainActivity && Runtime.Lines.Skip(mark).Any(l => l.StartsWith("fragment ")));
            return (MainActivity)Runtime.CurrentActivity;
        }

        /// <summary>
        /// Waits up to ten seconds for the condition, tested on the UI thread.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !Runtime.Invoke(condition); i++)
                Thread.Sleep(50);
            Assert.True(Runtime.Invoke(condition));
        }

        /// <summary>
        /// Waits for a line the app shows that holds the text, printed after the mark.
        /// </summary>
        public static string WaitForLine(int mark, string text)
        {
            WaitFor(() => Runtime.Lines.Skip(mark).Any(l => l.Contains(text)));
            return Runtime.Lines.Skip(mark).First(l => l.Contains(text));
        }

        /// <summary>
        /// The view with the id in the newest dialog or sheet that holds one, else on the screen.
        /// </summary>
        public static T Find<T>(int id) where T : View
        {
            return Runtime.Invoke(() => (T)(Runtime.Dialogs.Reverse().Select(d => d.FindViewById(id)).FirstOrDefault(v => v != null)
                ?? Runtime.CurrentActivity.FindViewById(id)));
        }

        public static void Click(int id)
        {
            Runtime.Invoke(() => Find<View>(id).PerformClick());
        }

        /// <summary>
        /// The text of the view with the id, or of the view with the inner id inside it.
        /// </summary>
        public static string Text(int id, int inner = 0)
        {
            return Runtime.Invoke(() =>
            {
                var view = Find<View>(id);
                return ((TextView)(inner == 0 ? view : view.FindViewById(inner))).Text;
            });
        }

        /// <summary>
        /// Taps a row of the list, or the view with the id in it.
        /// </summary>
        public static void Tap(int listId, int index, int id = 0)
        {
            Runtime.Invoke(() =>
            {
                var row = Row(listId, index);
                (id == 0 ? row : row.FindViewById(id)).PerformClick();
            });
        }

        /// <summary>
        /// Types the text into the view with the id, or into the first edit box inside it (the
        /// app's own input views hold one).
        /// </summary>
        public static void Type(int id, string text)
        {
            Runtime.Invoke(() =>
            {
                var view = Find<View>(id);
                var edit = view as EditText ?? Descendants(view).OfType<EditText>().First();
                edit.Text = text;
            });
        }

        /// <summary>
        /// The text of the view with the id in each row of the list.
        /// </summary>
        public static string[] Texts(int listId, int id)
        {
            return Runtime.Invoke(() =>
            {
                var list = Find<RecyclerView>(listId);
                return Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById<TextView>(id).Text).ToArray();
            });
        }

        /// <summary>
        /// The row at the index of the list with the id.
        /// </summary>
        public static View Row(int listId, int index)
        {
            return Runtime.Invoke(() => Find<RecyclerView>(listId).GetChildAt(index));
        }

        /// <summary>
        /// Presses a button of the newest alert dialog.
        /// </summary>
        public static void Press(DialogButtonType button)
        {
            Runtime.Invoke(() => ((AlertDialog)Runtime.Dialogs.Last(d => d is AlertDialog)).GetButton((int)button).PerformClick());
        }

        /// <summary>
        /// Opens a tab of the bottom navigation, as a tap on it does.
        /// </summary>
        public static void Tab(int itemId)
        {
            Runtime.Invoke(() => Find<BottomNavigationView>(Resource.Id.navigation).SelectedItemId = itemId);
        }

        static System.Collections.Generic.IEnumerable<View> Descendants(View view)
        {
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                yield return group.GetChildAt(i);
                foreach (var inner in Descendants(group.GetChildAt(i)))
                    yield return inner;
            }
        }
    }
}
