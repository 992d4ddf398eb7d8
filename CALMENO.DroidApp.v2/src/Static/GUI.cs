/*
 * Keeps shared UI state as statics (current activity, display metrics, wait overlay, push tokens
 * and push data, app-wide callbacks) and offers helpers built on it: pixel and dp conversion,
 * image loading, favourite icons, rating strings, country flags, wait-overlay wrappers and
 * keyboard hiding. Display must be assigned before any size property or conversion is read, and
 * Activity and PWModal before the helpers that touch views, since each reads them without a null
 * check. The nested Sprites class maps colour names to cells of a sprite grid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Static;
using CALMENO.DroidApp.v2.Modals;
using AndroidX.Fragment.App;

namespace CALMENO.DroidApp.v2.Static
{
    internal static class GUI
    {
        /// <summary>
        /// Public delegate fields assigned by other code; they stay null until then.
        /// </summary>
        public static Action UpdateBadge;
        public static Action PopallControllers;
        public static Action FullSync;
        public static AssetManager Assets { get; set; }
        /// <summary>
        /// Write-only from outside; other code reads the screen through the size properties and
        /// conversions below.
        /// </summary>
        public static DisplayMetrics Display { private get; set; }
        public static MainActivity Activity { get; set; }
        public static PleaseWaitModal PWModal { get; set; }

        public static int HeightPx
        {
            get
            {
                return Display.HeightPixels;
            }
        }
        public static int WidthPx
        {
            get
            {
                return Display.WidthPixels;
            }
        }
        public static int HeightDp
        {
            get
            {
               return ConvertPixelsToDp(Display.HeightPixels);
            }
        }
        public static int WidthDp
        {
            get
            {
                return ConvertPixelsToDp(Display.WidthPixels);
            }
        }

        /// <summary>
        /// Set from inside the assembly; FBDeviceToken is updated by the Firebase service whenever
        /// a new token arrives.
        /// </summary>
        public static string FBDeviceToken { get; internal set; }
        public static string HMDeviceToken { get; internal set; }
        public static PushData PushData { get; internal set; }

        /// <summary>
        /// Truncates toward zero: 1000 px at density 2.75 gives 363.6, returned as 363.
        /// </summary>
        public static int ConvertPixelsToDp(float pixelValue)
        {
            return (int)(pixelValue / Display.Density);
        }
        /// <summary>
        /// Adding 0.5 before the cast rounds positive values to the nearest pixel: 3 dp at density
        /// 2.75 is 8.25, becomes 8.75 and returns 8; 4 dp gives 11.5 and returns 11.
        /// </summary>
        public static int ConvertDpToPixels(float dpValue)
        {
            return (int)(dpValue * (Display.Density) + 0.5f);
        }

        /// <summary>
        /// Measures with a throwaway TextView at its default text size, so the result is the pixel
        /// width of the text's ink bounds in the given typeface, which can differ from the width
        /// the text takes inside a view with another text size.
        /// </summary>
        public static int calculateWidth(string text, Context context, Typeface tf)
        {

            Rect bounds = new Rect();
            TextView textView = new TextView(context);
            textView.Typeface = tf;
           
            textView.Paint.GetTextBounds(text, 0, text.Length, bounds);
            return bounds.Width();

        }
        /// <summary>
        /// Decoding runs on the calling thread; only setting the bitmap is posted to the UI thread,
        /// as views must be touched there. A check given as stillBound runs there too, and false
        /// drops the bitmap, e.g. for a list row rebound to another item meanwhile.
        /// </summary>
        internal static async Task SetAsyncBitmap(ImageView imageView, string url, bool cache =true, Func<bool> stillBound = null)
        {
            byte[] result = await App.Files.GetImageFileBytes(url,cache);
            // DecodeByteArray yields null when the bytes are not a decodable image, and that null
            // then leaves the view showing no image.
            Bitmap bitmap = BitmapFactory.DecodeByteArray(result, 0, result.Length);

            Activity.RunOnUiThread(()=> {
                if (stillBound == null || stillBound())
                    imageView.SetImageBitmap(bitmap);
            });
        }

        /// <summary>
        /// Decodes the file synchronously and sets it at once, so it must be called on the UI
        /// thread.
        /// </summary>
        internal static void SetBitmapLocal(ImageView imageView, String path)
        {
            Bitmap bitmap = BitmapFactory.DecodeFile(path);
            imageView.SetImageBitmap(bitmap);
        }

        internal static void SetFavIcon(ImageView imageView, bool isFavourite)
        {
            if (isFavourite)
            {
                imageView.SetImageDrawable(Activity.Resources.GetDrawable(Resource.Mipmap.Fav_Selected_Icon));
            }
            else
            {
                imageView.SetImageDrawable(Activity.Resources.GetDrawable(Resource.Mipmap.Fav_UnSelected_Icon));
            }
        }
        internal static void SetFavIcon(ImageButton imageBtn, bool isFavourite)
        {
            if (isFavourite)
            {
                imageBtn.SetImageDrawable(Activity.Resources.GetDrawable(Resource.Mipmap.Fav_Selected_Icon));
            }
            else
            {
                imageBtn.SetImageDrawable(Activity.Resources.GetDrawable(Resource.Mipmap.Fav_UnSelected_Icon));
            }
        }

        /// <summary>
        /// Builds a five-character string: codepoint U+F005 for each position up to Ratio and
        /// U+F006 for the rest, so 3 gives three of the first followed by two of the second; 0 or
        /// less gives five U+F006 and 5 or more gives five U+F005.
        /// </summary>
        public static string GetRatoString(int Ratio)
        {
            int i = 1;
            string result=string.Empty;

            for (; i <= 5; i++)
            {
                if (Ratio >= i)
                {
                    result = result + '\uf005';
                }
                else
                {
                    result = result + '\uf006';
                }
            }
            return result;
             
        }

        /// <summary>
        /// Maps the country name at that index to a flag image in the CountyIcons asset folder;
        /// names without a case return null, and the asset stream is closed once decoded.
        /// </summary>
        public static Bitmap? GetCountryFlagBitmap(int country)
        {
            Bitmap? bitmap=null;
            string resourcename=null;
            switch (ProductStaticDefinitions.Country[country])
            {
                case "Россия":
                    resourcename = "ruicon.png";
                    break;
                case "Бельгия":
                    resourcename = "belgyicon.png";
                    break;
                case "Италия":
                    resourcename = "italyicon.png";
                    break;
                case "Испания":
                    resourcename = "spainicon.png";
                    break;
                case "Франция":
                    resourcename = "franceicon.png";
                    break;
                case "США":
                    resourcename = "usaicon.png";
                    break;
                case "Беларусь":
                    resourcename = "belarusicon.png";
                    break;
                case "Германия":
                    resourcename = "germanicon.png";
                    break;
                case "Мексика":
                    resourcename = "mexicon.png";
                    break;
                case "Польша":
                    resourcename = "polandicon.png";
                    break;
                case "Литва":
                    resourcename = "lithuaniaicon.png";
                    break;
                case "Нидерланды":
                    resourcename = "nethericon.png";
                    break;
            }
            if(resourcename!=null)
            {
                using var stream = Assets.Open("CountyIcons/"+resourcename);
                bitmap= BitmapFactory.DecodeStream(stream);
            }
            return bitmap;
        }
        
        /// <summary>
        /// Order: the before-action and showing the overlay go to the UI thread, the work runs on
        /// the thread pool, then the after-action and hiding the overlay go to the UI thread.
        /// RunOnUiThread only queues when called off the UI thread, so the returned task can
        /// complete before the after-action has run.
        /// </summary>
        public static async Task OperationPWAction(Action guibeforeaction , Action backgroundaction,Action guiafteraction)
        {
            Activity.RunOnUiThread(() =>
            {
                if (guibeforeaction != null)
                    guibeforeaction.Invoke();
                PWModal.Show();
            });
            // The synchronous work runs on the thread pool so the UI thread stays free to draw the
            // overlay. If it throws, the overlay is still hidden and the error goes to the caller.
            try
            {
                await Task.Run(() =>
                {
                    backgroundaction.Invoke();
                });
            }
            catch
            {
                Activity.RunOnUiThread(() => PWModal.Hide());
                throw;
            }
            Activity.RunOnUiThread(() =>
            {
                if(guiafteraction !=null)
                    guiafteraction.Invoke();
                PWModal.Hide();
            });
        }
        /// <summary>
        /// Same overlay sequence, but the async delegate is invoked on the caller's thread without
        /// Task.Run: any code before its first await runs there and blocks the UI if the caller is
        /// on it. On failure the overlay is hidden, the after-action is skipped and the exception
        /// is rethrown.
        /// </summary>
        public static async Task OperationPWFunc(Action guibeforeaction, Func<Task> backgroundaction, Action guiafteraction)
        {
            Activity.RunOnUiThread(() =>
            {
                if (guibeforeaction != null)
                    guibeforeaction.Invoke();
                PWModal.Show();
            });
            try
            {
                await backgroundaction.Invoke();
            }
            catch
            {
                Activity.RunOnUiThread(() => PWModal.Hide());
                throw;
            }
            
            Activity.RunOnUiThread(() =>
            {
                if (guiafteraction != null)
                    guiafteraction.Invoke();
                PWModal.Hide();
            });
        }

        /// <summary>
        /// Uses the focused view's window; with nothing focused it falls back to a new view created
        /// only so the overload has a view to take the token from.
        /// </summary>
        public static void HideKeyboard()
        {
            View view = Activity.CurrentFocus;
            if (view == null)
            {
                view = new View(Activity);
            }
            HideKeyboard(view);
        }
        public static void HideKeyboard(View view)
        {
            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }
        /// <summary>
        /// Each colour names a cell in a grid of three columns and two rows, given as column and
        /// row multipliers; an unknown colour throws KeyNotFoundException.
        /// </summary>
        public static class Sprites
        {
            private static Dictionary<string, SpriteGeometry> _Sprites;
            static Sprites()
            {
                _Sprites = new Dictionary<string, SpriteGeometry>();
                _Sprites.Add("red", new SpriteGeometry { XMultiplier = 0, YMultiplier = 0 });
                _Sprites.Add("green", new SpriteGeometry { XMultiplier = 1, YMultiplier = 0 });
                _Sprites.Add("blue", new SpriteGeometry { XMultiplier = 2, YMultiplier = 0 });
                _Sprites.Add("yellow", new SpriteGeometry { XMultiplier = 0, YMultiplier = 1 });
                _Sprites.Add("black", new SpriteGeometry { XMultiplier = 1, YMultiplier = 1 });
                _Sprites.Add("purple", new SpriteGeometry { XMultiplier = 2, YMultiplier = 1 });
            }
            public static SpriteGeometry Geometry(string color)
            {
                return _Sprites[color];
            }
        }
    }
}
