// Stands in for AndroidX.CardView.Widget: the card container (a frame whose colour is kept, not drawn).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace AndroidX.CardView.Widget
{
    [Register("androidx.cardview.widget.CardView")]
    public partial class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected CardView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SetCardBackgroundColor(int color)
        {
        }
    }
}
