/*
 * A static icon-and-title pair. InitView inflates the layout and finds both text views, and
 * SetParams writes the icon glyph, its color and the title. The view has no click handling.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class IconTitleView : RelativeLayout
    {
        private TextView iconTV;
        private TextView titleTV;

        public IconTitleView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public IconTitleView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public IconTitleView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public IconTitleView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected IconTitleView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_icontitle, this);
            
            iconTV = FindViewById<TextView>(Resource.Id.iconTV);
            titleTV = FindViewById<TextView>(Resource.Id.titletV);           
        }
        public void SetParams(string title, string icon, string hexcolor = "#212121")
        {
            iconTV.Text = icon;
            // hexcolor goes through Color.ParseColor, so it must be a string that method accepts,
            // like the default. Only the icon is tinted; the title keeps its layout color.
            iconTV.SetTextColor(Color.ParseColor(hexcolor));
            titleTV.Text = title;
        }
    }
}
