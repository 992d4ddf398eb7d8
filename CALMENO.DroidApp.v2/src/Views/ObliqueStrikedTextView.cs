/*
 * A TextView that draws one diagonal line over its text as a strike-through. Init builds the Paint
 * once per instance with a fixed color and a stroke of 1 dp converted to pixels. OnDraw draws the
 * line after the base text.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Views
{
    class ObliqueStrikedTextView : TextView
    {
        Paint paint;
        public ObliqueStrikedTextView(Context context) : base(context)
        {
            Init(context);
        }

        public ObliqueStrikedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public ObliqueStrikedTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context);
        }

        public ObliqueStrikedTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context);
        }

        private void Init(Context context)
        {
            var color = Color.ParseColor("#ED1C24");
            paint = new Paint();
            paint.SetARGB(color.A, color.R, color.G, color.B);
            paint.StrokeWidth = GUI.ConvertDpToPixels(1);
        }
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Runs from near the bottom-left corner (1, Height-2) to near the top-right (Width-2,
            // 1). The base draw goes first so the line sits on top of the text.
            canvas.DrawLine(1, Height - 2, Width - 2 , 1 , paint);
        }
    }
}
