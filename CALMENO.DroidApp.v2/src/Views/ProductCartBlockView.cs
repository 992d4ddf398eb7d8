/*
 * Product purchase block: inflates its layout, then SetParams fills in the price, a struck-out old
 * price when discounted, the stock indicator, the stock text and the add-to-cart button. All four
 * constructors run the same InitView, and the button handler reads the stored action at click
 * time, so each SetParams call with stock replaces what a click does.
 */
using System;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Views
{
    internal class ProductCartBlockView : RelativeLayout
    {
        private TextView resutPriceTV;
        private ObliqueStrikedTextView mainPriceTV;
        private SignalView signalView;
        private TextView stockstringTV;
        private AppCompatButton addToCartButton;
        /// <summary>
        /// Null until the first SetParams call with instock true; clicks do nothing before that.
        /// </summary>
        private Action addToCartAction;

        public ProductCartBlockView(Context context) : base(context)
        {
            InitView();
        }

        public ProductCartBlockView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public ProductCartBlockView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public ProductCartBlockView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        private void InitView()
        {
            // Passing this as root attaches the layout's children to this view, so the lookups
            // below search them; an id missing from the layout leaves its field null.
            Inflate(Context, Resource.Layout.ProductCartBlockLayout, this);
            resutPriceTV = FindViewById<TextView>(Resource.Id.resutpriceTV);
            mainPriceTV = FindViewById<ObliqueStrikedTextView>(Resource.Id.mainPriceTV);
            signalView = FindViewById<SignalView>(Resource.Id.signalView);
            stockstringTV = FindViewById<TextView>(Resource.Id.stockstringTV);
            addToCartButton = FindViewById<AppCompatButton>(Resource.Id.addToCartButton);
            addToCartButton.Click += (e, a) =>
            { 
                if(addToCartAction!=null)
                {
                    addToCartAction.Invoke();
                }
            };
        }

        /// <summary>
        /// When instock is false the previous action is kept and the indicator and button are
        /// hidden; a later call with instock true shows them again.
        /// </summary>
        public void SetParams(int resultPrice, int mainPrice, int qiantityRatio, string stockstring, Action addToCartAction,bool instock)
        {
            if (instock)
            {
                this.addToCartAction = addToCartAction;
                // The indicator repaints with the new level, with 1 to 5 drawing bars and other
                // values drawing nothing.
                signalView.SetRatio(qiantityRatio);
                signalView.Visibility = ViewStates.Visible;
                addToCartButton.Visibility = ViewStates.Visible;
            }
            else
            { 
                signalView.Visibility = ViewStates.Gone;
                addToCartButton.Visibility = ViewStates.Gone;
            }
            // Prices get a ruble sign suffix: 1200 becomes "1200 ₽".
            resutPriceTV.Text = string.Format("{0} ₽", resultPrice);
            // Discount case: a result of 900 with main 1200 shows "1200 ₽" in the struck-out view
            // and the result in red; a result equal to or above the main price hides the old price
            // and uses dark text.
            if (resultPrice < mainPrice)
            {
                mainPriceTV.Visibility = ViewStates.Visible;
                mainPriceTV.Text = string.Format("{0} ₽", mainPrice);
                resutPriceTV.SetTextColor(Color.ParseColor("#ED1C24"));
            }
            else
            {
                mainPriceTV.Visibility = ViewStates.Gone;
                resutPriceTV.SetTextColor(Color.ParseColor("#212121"));
            }

            stockstringTV.Text = stockstring;
        }
    }
}
