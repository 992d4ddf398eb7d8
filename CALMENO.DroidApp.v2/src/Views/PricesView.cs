/*
 * Shows an item's price in whole units with a currency ending. When a discount applies, it also
 * shows the higher original price. SetParams chooses between the two layouts by comparing the
 * prices.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    public class PricesView : RelativeLayout
    {
        private TextView resutPriceTV;
        private TextView mainPriceTV;
        private RelativeLayout mainPriceContainer;

        public PricesView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public PricesView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public PricesView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public PricesView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected PricesView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_prices, this);
            resutPriceTV = FindViewById<TextView>(Resource.Id.resultPrice);
            mainPriceTV = FindViewById<TextView>(Resource.Id.mainPrice);
            mainPriceContainer = FindViewById<RelativeLayout>(Resource.Id.mainPriceContainer);
        }
        /// <summary>
        /// Example: SetParams(900, 1000) shows "900 ₽" in the highlight color and "1000 ₽" in the
        /// now visible original-price container. SetParams(1000, 1000) or (1100, 1000) hides the
        /// container and uses the dark default color. Both branches set the color, so a reused view
        /// does not keep the old one.
        /// </summary>
        public void SetParams(int resultPrice, int mainPrice, string ending = "₽")
        {
            resutPriceTV.Text = $"{resultPrice} {ending}";

            if (resultPrice < mainPrice)
            {
                mainPriceContainer.Visibility = Android.Views.ViewStates.Visible;
                mainPriceTV.Text = $"{ mainPrice} {ending}";
                resutPriceTV.SetTextColor(Color.ParseColor("#ED1C24"));
            }
            else
            {
                mainPriceContainer.Visibility = Android.Views.ViewStates.Gone;
                resutPriceTV.SetTextColor(Color.ParseColor("#212121"));
            }
        }
    }
}
