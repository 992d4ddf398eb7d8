/*
 * A tappable row with a title and one text icon on a single side, configured by one SetParams
 * call. InitView attaches a click handler to the whole view that runs clickAction, which SetParams
 * stores. The title can later be changed alone through SetTitle.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using CALMENO.DroidApp.v2.Static;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class IconButtonView : RelativeLayout
    {
        private TextView titleTV;
        private TextView iconTVLeft;
        private TextView iconTVRight;
        private Action clickAction;

        public IconButtonView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public IconButtonView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public IconButtonView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public IconButtonView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected IconButtonView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_iconbutton, this);
            titleTV = FindViewById<TextView>(Resource.Id.titleTextView);

            iconTVLeft = FindViewById<TextView>(Resource.Id.iconTVLeft);
            iconTVRight = FindViewById<TextView>(Resource.Id.iconTVRight);

            Click += (e, a) =>
            {
                if (clickAction!=null)
                {
                    clickAction();
                }
            };
        }
        /// <summary>
        /// Colors are hex strings parsed by Color.ParseColor, which throws on malformed text. The
        /// icon is drawn one unit larger than the title: a fontsize of 13 gives an icon size of 14.
        /// </summary>
        public void SetParams(string title, string icon, Action clickAction, bool textAlignmentLeft=true, string iconcolor = "#212121", string textcolor="#212121", bool textAllCaps=true, float fontsize = 13)
        {
            titleTV.Text = title;
            titleTV.TextSize= fontsize;
            // Both branches call SetAllCaps, so a reused view drops caps set by an earlier call.
            if (textAllCaps)
            {
                titleTV.SetAllCaps(true);
            }
            else
            {
                titleTV.SetAllCaps(false);
            }
            titleTV.SetTextColor(Color.ParseColor(textcolor));

            // Left-aligned text puts the icon on the right, and the other way round; the side in
            // use is shown again, as a reused view may have hidden it.
            if (textAlignmentLeft)
            {
                iconTVRight.Visibility = Android.Views.ViewStates.Visible;
                iconTVRight.Text = icon;
                iconTVRight.TextSize= fontsize+1;
                iconTVRight.SetTextColor(Color.ParseColor(iconcolor));
                iconTVLeft.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                iconTVLeft.Visibility = Android.Views.ViewStates.Visible;
                iconTVLeft.Text = icon;
                iconTVLeft.TextSize = fontsize+1;
                iconTVLeft.SetTextColor(Color.ParseColor(iconcolor));
                iconTVRight.Visibility = Android.Views.ViewStates.Gone;
            }

            // Stored last. A null clickAction makes taps do nothing.
            this.clickAction = clickAction;
        }

        /// <summary>
        /// Changes only the text. Size, caps, icon and action stay as SetParams left them.
        /// </summary>
        public void SetTitle(string title)
        {
            titleTV.Text = title;
        }

    }
}
