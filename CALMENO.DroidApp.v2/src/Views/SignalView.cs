/*
 * Draws a five-bar signal-style level indicator for a ratio from 1 to 5. SetRatio stores the level
 * and invalidates the view; the next OnDraw keeps the canvas and DrawSignal paints the bars on it.
 * The first ratio bars are coloured by level and the rest grey, while 0 (the initial value) or any
 * value outside 1 to 5 draws nothing. DrawRatio only forwards to SetRatio.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Views
{
    internal class SignalView : View
    {
        /// <summary>
        /// Current level; it is 0 until SetRatio is called, which draws no bars.
        /// </summary>
        int ratio;
        Canvas canvas;
        public SignalView(Context context) : base(context)
        {

        }
        public SignalView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SignalView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SignalView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The canvas is only valid during this draw pass, so a new ratio asks for a new pass
            // instead of drawing on it later.
            this.canvas = canvas;
            DrawSignal();
        }

        private void DrawSignal()
        {
            // Null only before the first draw pass; DrawSignal is reached only from OnDraw, which
            // sets the field just before.
            if (canvas != null)
            {
                // A new Paint is made on every pass; the 4 dp stroke goes through GUI, so
                // GUI.Display must be set by then, giving for example 11 px at density 2.75.
                Paint paint = new Paint();
                paint.StrokeWidth = GUI.ConvertDpToPixels(4);

                // Integer division sets the steps: in a 60 by 50 px view, bars stand at x 0, 12,
                // 24, 36 and 48 and rise 10, 20, 30, 40 and the full 50 px from the bottom edge.
                // With a height of 52 the step stays 10, so only the last bar, drawn to the top,
                // grows.
                var bHeightBase = Height / 5;
                var bWidthBase = Width / 5;
                var grey = Color.ParseColor("#C9C9C9");
                // Colours by level: 1 is red with one lit bar, 2 and 3 yellow with two and three
                // lit bars, 4 green with four, and 5 green with all five; each case switches the
                // paint to grey for the remaining bars.
                switch (ratio)
                {
                    case 1:
                        var red = Color.ParseColor("#ED1C24");
                        paint.SetARGB(red.A, red.R, red.G, red.B);
                        canvas.DrawLine(0, Height, 0, Height - bHeightBase, paint);
                        paint.SetARGB(grey.A, grey.R, grey.G, grey.B);
                        canvas.DrawLine(bWidthBase, Height, bWidthBase, Height - (bHeightBase * 2), paint);
                        canvas.DrawLine(bWidthBase * 2, Height, bWidthBase * 2, Height - (bHeightBase * 3), paint);
                        canvas.DrawLine(bWidthBase * 3, Height, bWidthBase * 3, Height - (bHeightBase * 4), paint);
                        canvas.DrawLine(bWidthBase * 4, Height, bWidthBase * 4, 0, paint);
                        break;
                    case 2:
                        var yellow = Color.ParseColor("#FFE27A");
                        paint.SetARGB(yellow.A, yellow.R, yellow.G, yellow.B);
                        canvas.DrawLine(0, Height, 0, Height - bHeightBase, paint);
                        canvas.DrawLine(bWidthBase, Height, bWidthBase, Height - (bHeightBase * 2), paint);
                        paint.SetARGB(grey.A, grey.R, grey.G, grey.B);
                        canvas.DrawLine(bWidthBase * 2, Height, bWidthBase * 2, Height - (bHeightBase * 3), paint);
                        canvas.DrawLine(bWidthBase * 3, Height, bWidthBase * 3, Height - (bHeightBase * 4), paint);
                        canvas.DrawLine(bWidthBase * 4, Height, bWidthBase * 4, 0, paint);
                        break;
                    case 3:
                        var yellow2 = Color.ParseColor("#FFE27A");
                        paint.SetARGB(yellow2.A, yellow2.R, yellow2.G, yellow2.B);
                        canvas.DrawLine(0, Height, 0, Height - bHeightBase, paint);
                        canvas.DrawLine(bWidthBase, Height, bWidthBase, Height - (bHeightBase * 2), paint);
                        canvas.DrawLine(bWidthBase * 2, Height, bWidthBase * 2, Height - (bHeightBase * 3), paint);
                        paint.SetARGB(grey.A, grey.R, grey.G, grey.B);
                        canvas.DrawLine(bWidthBase * 3, Height, bWidthBase * 3, Height - (bHeightBase * 4), paint);
                        canvas.DrawLine(bWidthBase * 4, Height, bWidthBase * 4, 0, paint);
                        break;
                    case 4:
                        var green = Color.ParseColor("#00BC81");
                        paint.SetARGB(green.A, green.R, green.G, green.B);
                        canvas.DrawLine(0, Height, 0, Height - bHeightBase, paint);
                        canvas.DrawLine(bWidthBase, Height, bWidthBase, Height - (bHeightBase * 2), paint);
                        canvas.DrawLine(bWidthBase * 2, Height, bWidthBase * 2, Height - (bHeightBase * 3), paint);
                        canvas.DrawLine(bWidthBase * 3, Height, bWidthBase * 3, Height - (bHeightBase * 4), paint);
                        paint.SetARGB(grey.A, grey.R, grey.G, grey.B);
                        canvas.DrawLine(bWidthBase * 4, Height, bWidthBase * 4, 0, paint);
                        break;
                    case 5:
                        var greenWide = Color.ParseColor("#00BC81");
                        paint.SetARGB(greenWide.A, greenWide.R, greenWide.G, greenWide.B);
                        canvas.DrawLine(0, Height, 0, Height - bHeightBase, paint);
                        canvas.DrawLine(bWidthBase, Height, bWidthBase, Height - (bHeightBase * 2), paint);
                        canvas.DrawLine(bWidthBase * 2, Height, bWidthBase * 2, Height - (bHeightBase * 3), paint);
                        canvas.DrawLine(bWidthBase * 3, Height, bWidthBase * 3, Height - (bHeightBase * 4), paint);
                        canvas.DrawLine(bWidthBase * 4, Height, bWidthBase * 4, 0, paint);
                        break;
                    default:
                        break;

                }
            }
        }

        /// <summary>
        /// Any int is accepted; the bars change only on the draw pass that Invalidate requests.
        /// </summary>
        public void SetRatio(int ratio)
        {
            this.ratio = ratio;
            Invalidate();
        }

        public void DrawRatio(int ratio)
        {
            SetRatio(ratio);
        }
    }
}
