/*
 * Builds the app's two styled alert dialogs from the shared messagealert layout: an information
 * message with a single OK button, and a dialog with a positive and an optional negative button.
 * Both fill in the header and text, call Show, and only then set the content width, the card
 * background and the red bold 16 dp button text. The buttons can be fetched with GetButton only
 * once the dialog has been shown.
 */
using AndroidX.AppCompat.App;
using CALMENO.DroidApp.v2.Static;
using System;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Content.Resources;
using Com.Mapbox.Mapboxsdk.Maps;
using Android.Util;

namespace CALMENO.DroidApp.v2.Modals
{
    public static class Alerts
    {
        /// <summary>
        /// The optional action runs on OK. When one is given, the dialog cannot be cancelled, so it
        /// can only be closed through that button.
        /// </summary>
        public static void ShowInfoMessage(AppCompatActivity act, string Header, string Text, Action action = null)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(act);            
            Android.Views.View view = act.LayoutInflater.Inflate(Resource.Layout.messagealert, null);
            Android.Views.View _dialogView = view.FindViewById<Android.Views.View>(Resource.Id.dialogview);
            TextView dialogHeader = view.FindViewById<TextView>(Resource.Id.textheader);
            dialogHeader.Text = Header;
            EditText dialogText = view.FindViewById<EditText>(Resource.Id.textval);
            dialogText.Text = Text;
            builder.SetTitle(string.Empty);
            builder.SetView(view);
            builder.SetPositiveButton("OK", (e, a) =>
            {
                if (action != null)
                    action();
            });
            
            var dialog = builder.Create();
            if (action != null)
                dialog.SetCancelable(false);
            dialog.Show();

            // The width is the screen width in dp minus 40 dp, converted to pixels.
            _dialogView.LayoutParameters.Width = CALMENO.DroidApp.v2.Static.GUI.ConvertDpToPixels(CALMENO.DroidApp.v2.Static.GUI.WidthDp - 40);
            dialog.Window.SetBackgroundDrawableResource(Resource.Drawable.card);
            Button button = dialog.GetButton((int)DialogButtonType.Positive);
            Color c = Color.ParseColor("#ED1C24");
            var f = ResourcesCompat.GetFont(act, Resource.Font.roboto_bold);
            button.SetTextColor(c);
            button.SetTextSize(ComplexUnitType.Dip, 16);
            button.SetTypeface(f, TypefaceStyle.Bold);
        }

        /// <summary>
        /// PositiveAct is required because it is invoked directly. The negative button is added
        /// only when its label is non-empty. The cancelable flag controls both the back key and
        /// taps outside the dialog.
        /// </summary>
        public static void ShowDialogMessage(MainActivity act, string Header, string Text, string Positive, Action PositiveAct, string Negative = null, Action NegativeAct = null, bool cancelable = true) {
            AlertDialog.Builder builder = new AlertDialog.Builder(act);
            Android.Views.View view = act.LayoutInflater.Inflate(Resource.Layout.messagealert, null);

            Android.Views.View _dialogView = view.FindViewById<Android.Views.View>(Resource.Id.dialogview);
            TextView dialogHeader = view.FindViewById<TextView>(Resource.Id.textheader);
            dialogHeader.Text = Header;

            EditText dialogText = view.FindViewById<EditText>(Resource.Id.textval);
            dialogText.Text = Text;

            dialogText.Text = Text;
            builder.SetTitle(string.Empty);
            builder.SetView(view);

            builder.SetPositiveButton(Positive, (e, a) => {
                PositiveAct();
            });
            if (!String.IsNullOrEmpty(Negative)) {
                if (NegativeAct != null) {
                    builder.SetNegativeButton(Negative, (e, a) => {
                        NegativeAct();
                    });
                }
                else {
                    // With no action given, the negative button simply dismisses the dialog.
                    builder.SetNegativeButton(Negative, (e, a) => {                        
                    });
                }
            }

            var dialog = builder.Create();
            dialog.SetCancelable(cancelable);
            dialog.SetCanceledOnTouchOutside(cancelable);
            
            dialog.Show();
            
            _dialogView.LayoutParameters.Width = CALMENO.DroidApp.v2.Static.GUI.ConvertDpToPixels(CALMENO.DroidApp.v2.Static.GUI.WidthDp - 40);
            dialog.Window.SetBackgroundDrawableResource(Resource.Drawable.card);
            Color c = Color.ParseColor("#ED1C24");
            var f = ResourcesCompat.GetFont(act, Resource.Font.roboto_bold);
            Button p = dialog.GetButton((int)DialogButtonType.Positive);
            p.SetTextColor(c);
            p.SetTextSize(ComplexUnitType.Dip, 16);
            p.SetTypeface(f, TypefaceStyle.Bold);
            // Uses the same test as the check that added the button, so a negative button is
            // restyled only when it exists.
            if (Negative != null && Negative != string.Empty) {
                Button n = dialog.GetButton((int)DialogButtonType.Negative);
                n.SetTextColor(c);
                n.SetTextSize(ComplexUnitType.Dip, 16);
                n.SetTypeface(f, TypefaceStyle.Bold);
            }
        }
    }
}
