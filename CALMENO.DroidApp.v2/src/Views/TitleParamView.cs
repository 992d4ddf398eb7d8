/*
 * Row of a title and a value label that runs an optional action when the whole view is clicked.
 * Every constructor, including the handle-based one used when the runtime wraps an existing Java
 * object, inflates the layout through InitView. SetParams replaces title, value, value colour and
 * action together, while SetValue changes only the value text.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Views
{
    internal class TitleParamView : LinearLayout
    {
        TextView titleTV;
        TextView valueTV;
        Action clickAction;
        public TitleParamView(Context context) : base(context)
        {
            InitView();
        }

        public TitleParamView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public TitleParamView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public TitleParamView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected TitleParamView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.TitleParamLayout, this);
            titleTV = FindViewById<TextView>(Resource.Id.titleTV);
            valueTV = FindViewById<TextView>(Resource.Id.valueTV);
            // The handler reads the field at click time, so the action from the latest SetParams
            // call runs, and nothing runs when that call passed null.
            Click += (e, a) =>
            {
                if(clickAction!=null)
                {
                    clickAction.Invoke();
                }
            };
            
        }

        public void SetParams(string title,string value,Action action = null,string valuecolor= "#212121")
        {
            titleTV.Text = title;
            valueTV.Text = value;
            // Color.ParseColor throws on a string it cannot parse, such as a hex value without the
            // leading #.
            valueTV.SetTextColor(Color.ParseColor(valuecolor));
            clickAction = action;
        }
        
        public void SetValue(string value)
        {
            valueTV.Text=value;
        }
    }
}
