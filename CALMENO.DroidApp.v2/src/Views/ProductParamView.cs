/*
 * Two-label row showing a parameter's title and value; every constructor inflates the same layout
 * and looks up both labels, and SetParam simply replaces their text. If the layout lacks either
 * id, that field stays null and SetParam throws NullReferenceException.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Views
{
    internal class ProductParamView : RelativeLayout
    {
        private TextView? paramtitleTV;
        private TextView? paramvalueTV;


        public ProductParamView(Context context) : base(context)
        {
            InitView();
        }

        public ProductParamView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public ProductParamView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public ProductParamView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.ProductParamLayout, this);
            paramtitleTV = FindViewById<TextView>(Resource.Id.paramtitleTV);
            paramvalueTV = FindViewById<TextView>(Resource.Id.paramvalueTV);
        }

        /// <summary>
        /// A null string leaves the matching label empty.
        /// </summary>
        public void SetParam(string title,string value)
        {
            paramtitleTV.Text = title;
            paramvalueTV.Text = value;
        }
    }
}
