/*
 * Shows and hides one non-cancelable "please wait" dialog with a rotating icon over the given
 * activity. The pwshown flag makes Show do nothing while the dialog is up and makes Hide do
 * nothing when no dialog is shown, so repeated calls never stack dialogs.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Modals
{
    public class PleaseWaitModal
    {
        private readonly MainActivity act;
        private AlertDialog alert = null;
        private bool pwshown;

        public PleaseWaitModal(MainActivity act)
        {
            this.act = act;
            pwshown = false;
        }

        public void Show()
        {
            if (!pwshown)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(act);

                View view = act.LayoutInflater.Inflate(Resource.Layout.dialog_pleasewait, null);
                View cardview = view.FindViewById<View>(Resource.Id.dialog_pleasewait_message);
                ImageView loadingicon = view.FindViewById<ImageView>(Resource.Id.dialog_pleasewait_icon);

                var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(act,Resource.Animation.rotation);           

                builder.SetTitle(string.Empty);
                builder.SetView(view);
                alert = builder.Create();

                // Neither the back button nor a touch outside dismisses it; only Hide does.
                alert.SetCancelable(false);
                alert.SetCanceledOnTouchOutside(false);

                alert.Show();
                pwshown = true;

                // The width is set after Show: the card is the screen width in dp minus 40 dp,
                // converted to pixels. For example, a 360 dp screen gives a 320 dp card.
                cardview.LayoutParameters.Width = GUI.ConvertDpToPixels(GUI.WidthDp - 40);
                alert.Window.SetBackgroundDrawableResource(Resource.Drawable.modalBacground);

                loadingicon.StartAnimation(animation);
            }
        }

        public void Hide()
        {
            if (pwshown)
            {
                // The flag is cleared before Dismiss, so a later Show builds a fresh dialog.
                pwshown = false;
                alert.Dismiss();
            }
        }

    }
}
