/*
 * A tappable row with a fixed title and a separate info value. SetParams sets the title and the
 * tap action, which the whole-view click handler from InitView runs. SetValue updates the info
 * text alone and can be called any number of times without touching the action.
 */
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class InfoButtonView : RelativeLayout
    {
        private TextView titleTV;
        private TextView infoTV;
        private Action action;

        public InfoButtonView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public InfoButtonView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public InfoButtonView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public InfoButtonView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected InfoButtonView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_infobutton, this);
            
            titleTV = FindViewById<TextView>(Resource.Id.titleTextView);
            infoTV = FindViewById<TextView>(Resource.Id.infoTextView);

            // Taps before SetParams, or with a null action, do nothing.
            Click += (e, a) =>
            {
                if (action != null)
                {
                    action();
                }
            };
        }
        public void SetParams(string title, Action action)
        {
            titleTV.Text = title;            
            this.action = action;            
        }

        public void SetValue(string value)
        {
            infoTV.Text = value;
        }
    }
}
