/*
 * Shows a product picked as a gift, with its name, a thumbnail and a button that calls back to
 * remove or change it. InitView wires the button to removeaction once. SetParams fills the fields
 * and replaces the callback, so the button does nothing until SetParams has run.
 */
using Android.Runtime;
using Android.Views;
using Android.Util;
using Android.Widget;
using System;
using CALMENO.DroidApp.v2.Static;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Views
{
    class GiftView : RelativeLayout
    {
        private TextView giftTitle;
        private ImageView productImage;
        private TextView productTitle;
        private TextView changebtn;
        private System.Action removeaction;

        public GiftView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public GiftView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public GiftView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public GiftView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected GiftView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_gift, this);
            giftTitle = FindViewById<TextView>(Resource.Id.giftTitle);
            productImage = FindViewById<ImageView>(Resource.Id.productImage);
            productTitle = FindViewById<TextView>(Resource.Id.productTitle);
            changebtn = FindViewById<TextView>(Resource.Id.changebutton);

            changebtn.Click += (e, a) =>
            {
                if (removeaction != null)
                {
                    removeaction();
                }
            };

        }
        public void SetParams(CALMENO.ClassLibrary.Product product, System.Action removeaction, string title = null, string icon = null)
        {
            productTitle.Text = product.Name;
            this.removeaction = removeaction;
            // title and icon are written only when non-empty. Otherwise the layout text, or text
            // from an earlier call on the same view, stays.
            if (!string.IsNullOrEmpty(title))
            {
                giftTitle.Text = title;
            }
            if (!string.IsNullOrEmpty(icon))
            {
                changebtn.Text = icon;
            }
            // The thumbnail URL comes from App.Store.ProductThumbUrl for the product's Page and is
            // loaded by GUI.SetAsyncBitmap on a thread-pool task. The task is discarded, so
            // SetParams returns before the image appears and load failures are not observed here.
            var _= Task.Run(async () => await GUI.SetAsyncBitmap(productImage, App.Store.ProductThumbUrl(product.Page), true));
        }
    }
}
