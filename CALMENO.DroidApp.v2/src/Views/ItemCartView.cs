/*
 * Shows the cart control for one item in one of three states: a single buy button, a
 * minus/count/plus group, or a disabled out-of-stock button. SetActions stores the add and remove
 * callbacks that the three button handlers call, and SetCount or SetNotInStock switch which
 * controls are visible. The notavailable flag is set by SetNotInStock, cleared by SetCount, and
 * blocks only the buy button. InitView ends with SetCount(0), so a fresh view shows the buy state.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using CALMENO.DroidApp.v2.Static;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    public class ItemCartView : RelativeLayout
    {
        private AppCompatButton addCartButton;
        private AppCompatButton minusCartButton;
        private AppCompatButton plusCartButton;
        private Action addToCart;
        private Action removeFromCart;
        private TextView itemCount;
        private bool notavailable;

        public ItemCartView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public ItemCartView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public ItemCartView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public ItemCartView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected ItemCartView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_itemcart, this);
            addCartButton = FindViewById<AppCompatButton>(Resource.Id.addCartButton);
            // Runs addToCart only when an action is set and the item is not marked out of stock.
            addCartButton.Click += (e, a) =>
            {
                if (addToCart != null)
                {
                    if (!notavailable)
                    {
                        addToCart();
                    }
                }
            };
            minusCartButton = FindViewById<AppCompatButton>(Resource.Id.minusCartButton);
            minusCartButton.Click += (e, a) =>
            {
                if (removeFromCart != null)
                {
                    removeFromCart();
                }
            };

            plusCartButton = FindViewById<AppCompatButton>(Resource.Id.plusCartButton);

            // Unlike the buy button, plus ignores notavailable. It is hidden in the out-of-stock
            // state instead.
            plusCartButton.Click += (e, a) =>
            {
                if (addToCart != null)
                {
                    addToCart();
                }
            };

            itemCount = FindViewById<TextView>(Resource.Id.itemCount);
            SetCount(0);
        }

        public void SetActions(Action addToCart, Action removeFromCart)
        {
            this.addToCart = addToCart;
            this.removeFromCart = removeFromCart;
        }

        /// <summary>
        /// Any call clears the out-of-stock mark. A positive counter, or any counter with
        /// ignorezero, shows the group: SetCount(3) shows "3 шт.", and SetCount(0, true) shows "0
        /// шт." instead of the buy button. Otherwise the buy button is restored to its clickable
        /// look.
        /// </summary>
        public void SetCount(int counter, bool ignorezero = false)
        {
            notavailable = false;

            // The non-short-circuit | on two bools gives the same result as ||.
            if (counter > 0 | ignorezero)
            {
                itemCount.Visibility = plusCartButton.Visibility = minusCartButton.Visibility = Android.Views.ViewStates.Visible;
                addCartButton.Visibility = Android.Views.ViewStates.Gone;

                itemCount.Text = $"{counter} шт.";
            }
            else
            {
                addCartButton.Clickable = true;

                addCartButton.SetBackgroundResource(Resource.Drawable.backgroundround_button_red);
                addCartButton.SetText(Resource.String.buy);
                // A one-state ColorStateList: the enabled state gets the chosen color.
                addCartButton.SetTextColor(new ColorStateList(
                    new int[][]{
                        new int[]{ Android.Resource.Attribute.StateEnabled},
                    },
                    new int[]{GUI.Activity.GetColor(Resource.Color.textWhite), }
                    ));

                itemCount.Visibility = plusCartButton.Visibility = minusCartButton.Visibility = Android.Views.ViewStates.Gone;
                addCartButton.Visibility = Android.Views.ViewStates.Visible;
            }
        }

        /// <summary>
        /// Greys the buy button, makes it not clickable and hides the count group. It leaves the
        /// buy button's visibility as it was, so the button shows only if it was already visible,
        /// as after SetCount(0). A later SetCount undoes all of this.
        /// </summary>
        public void SetNotInStock()
        {
            notavailable = true;

            addCartButton.Clickable = false;

            addCartButton.SetBackgroundResource(Resource.Drawable.backgroundround_button_gray);
            addCartButton.SetText(Resource.String.notinstock);
            addCartButton.SetTextColor(new ColorStateList(
                new int[][]{
                        new int[]{ Android.Resource.Attribute.StateEnabled},
                    },
                new int[]{GUI.Activity.GetColor(Resource.Color.textGray)}
                ));

            itemCount.Visibility = plusCartButton.Visibility = minusCartButton.Visibility = Android.Views.ViewStates.Gone;
            
        }
    }
}
