/*
 * Turns touch input on a view into one callback for a downward drag. SwipeDownListener passes
 * every touch to a GestureDetector. SwipeGestureListener invokes the action from OnScroll once the
 * drag has gone far enough down in a large enough step.
 */
using Android.Runtime;
using Android.Views;
using Java.Lang;
using System;
using Exception = System.Exception;
using Math = System.Math;

namespace CALMENO.DroidApp.v2.Classes
{
    //util class that implements gesture detection for swipe down event
    public class SwipeDownListener : Java.Lang.Object, View.IOnTouchListener
    {
        private GestureDetector gestureDetector;
        public SwipeDownListener(Action action, Android.App.Activity activity)
        {
            // The activity serves as the Context that GestureDetector requires.
            gestureDetector = new GestureDetector(activity, new SwipeGestureListener(action));
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // The detector's result decides whether the view treats the touch as consumed.
            return gestureDetector.OnTouchEvent(e);
        }
    }

    public class SwipeGestureListener : Java.Lang.Object, GestureDetector.IOnGestureListener
    {
        private const int swipetreshold = 100;
        private const int distancetreshold = 100;
        private Action action;

        public SwipeGestureListener(Action action)
        {
            this.action = action;
        }

        public bool OnDown(MotionEvent e)
        {
            // Returning true makes OnTouch consume the down event, so the view keeps receiving the
            // rest of the gesture.
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {    
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
            
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // Screen Y grows downward, so a positive difference from the first touch to the
            // current one means the finger moved down.
            var diffY = e2.GetY() - e1.GetY();
            // Needs a total downward drag over 100 px and a single scroll step over 100 px. For
            // example, a 150 px drag with a 120 px step fires, but a slow drag in small steps
            // never does. Several large steps in one drag can fire the action more than once.
            if (Math.Abs(diffY) > SwipeGestureListener.swipetreshold && Math.Abs(distanceY) > SwipeGestureListener.distancetreshold
                && diffY > 0)
            {
                action.Invoke();
            }

            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
            
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
