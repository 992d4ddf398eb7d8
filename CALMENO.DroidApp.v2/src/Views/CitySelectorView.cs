/*
 * Shows a city name from the view_citychooser layout and turns a tap anywhere on the view into a
 * call to a callback that callers set with SetAction. Beyond the displayed text, the view keeps no
 * city state of its own.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Tabs;
using Java.Lang;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class CitySelectorView : RelativeLayout
    {
        TextView cityTV;

        /// <summary>
        /// Null until SetAction is called, so taps before that do nothing. A later SetAction
        /// replaces the earlier callback.
        /// </summary>
        System.Action action;

        public CitySelectorView(Context context) : base(context)
        {
            InitView();
        }

        public CitySelectorView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public CitySelectorView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public CitySelectorView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected CitySelectorView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        void InitView()
        {
            // Inflating into this attaches the layout as children, which the following
            // FindViewById needs in order to find the text view.
            Inflate(Context, Resource.Layout.view_citychooser, this);
            cityTV = FindViewById<TextView>(Resource.Id.city_chooser_city_text);

            Click += (object e, EventArgs a) =>
            {
                if (action != null)
                {
                    action();
                }
            };
        }

        /// <summary>
        /// Only changes the label; choosing a city is left to the callback.
        /// </summary>
        public void SetCityText(string city)
        {
            cityTV.Text = city;
        }

        public void SetAction(System.Action action)
        {
            this.action = action;
        }
    }
}
