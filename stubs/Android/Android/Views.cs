// Stands in for Android.Views of Mono.Android: the view tree (ids, visibility, layout params, clicks,
// key and touch listeners), the layout inflater, windows, menus and input event types.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private IOnKeyListener keyListener;
        private IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>Takes android:id and android:visibility from an inflated element.</summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs is StandIn.AttributeSet a)
            {
                Id = a.Id;
                Visibility = a["visibility"] == "gone" ? ViewStates.Gone : a["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public event EventHandler Click;

        public Context Context { get; private set; }

        public virtual int Id { get; set; } = NoId;

        public virtual ViewStates Visibility { get; set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>The group the view was added to.</summary>
        internal ViewGroup ParentGroup { get; set; }

        /// <summary>Nothing is measured: the size is the one the layout params fix, else 0.</summary>
        public int Width => Math.Max(0, LayoutParameters?.Width ?? 0);

        public int Height => Math.Max(0, LayoutParameters?.Height ?? 0);

        public bool Clickable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Pressed { get; set; }

        public bool NestedScrollingEnabled { get; set; }

        public IBinder WindowToken => null;

        public Matrix Matrix { get; } = new Matrix();

        public static View Inflate(Context context, int resource, ViewGroup root)
        {
            return LayoutInflater.From(context).Inflate(resource, root);
        }

        /// <summary>Raises Click, as a tap does; false when nobody listens.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        /// <summary>Hands a key event to the key listener, as the focused view gets it.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            // A group does not forward the event to its focused child here, as Android's ViewGroup
            // does. With no listener, or a false return, nothing else handles the key.
            return keyListener != null && keyListener.OnKey(this, e.KeyCode, e);
        }

        /// <summary>Hands a touch event to the touch listener.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Only the listener sees the event: a group does not pass it to its children and no
            // OnTouchEvent follows a false return. Unlike Android, a touch never leads to a click
            // here.
            return touchListener != null && touchListener.OnTouch(this, e);
        }

        public void SetOnKeyListener(IOnKeyListener listener)
        {
            keyListener = listener;
        }

        public void SetOnTouchListener(IOnTouchListener listener)
        {
            touchListener = listener;
        }

        /// <summary>This view or the first descendant (depth first) with the id; an InvalidCastException when it is not a T.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            return (T)Find(id);
        }

        public View FindViewById(int id)
        {
            return Find(id);
        }

        internal virtual View Find(int id)
        {
            // An id of NoId matches the first view without an id here, while Android's
            // FindViewById returns null for NoId.
            return Id == id ? this : null;
        }

        public virtual void SetBackgroundColor(Color color)
        {
        }

        public virtual void SetBackgroundResource(int resid)
        {
        }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual void BringToFront()
        {
        }

        public bool RequestFocusFromTouch()
        {
            // Focus is taken even by a view that is gone or not focusable, and the result is
            // always true. Android refuses such a view and returns false.
            if (Context is Android.App.Activity activity)
            {
                activity.CurrentFocus = this;
            }
            return true;
        }

        public virtual void ClearFocus()
        {
            if (Context is Android.App.Activity activity && activity.CurrentFocus == this)
            {
                activity.CurrentFocus = null;
            }
        }

        public void Invalidate()
        {
        }

        public partial interface IOnKeyListener
        {
            bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e);
        }

        public partial interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public partial class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;

        public DescendantFocusability DescendantFocusability { get; set; }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        /// <summary>Adds the child at the end, giving it layout params of this group's kind (kept when they already are).</summary>
        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.ParentGroup != null)
            {
                // Android throws Java.Lang.IllegalStateException with this message, while this
                // stub throws InvalidOperationException.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            var p = child.LayoutParameters;
            // Missing params become wrap_content both ways for every kind of group, so Width and
            // Height read 0. Android's FrameLayout defaults to match_parent both ways, and a
            // vertical LinearLayout to a match_parent width.
            child.LayoutParameters = p == null ? NewParams(new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)) : Fits(p) ? p : NewParams(p);
            child.ParentGroup = this;
            // An index past the end appends the child here, where Android throws an
            // IndexOutOfBoundsException.
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.ParentGroup = null;
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToArray())
            {
                RemoveView(child);
            }
        }

        /// <summary>Layout params of this group's kind sized by layout_width/layout_height.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            var a = attrs as StandIn.AttributeSet;
            // A missing layout_width or layout_height becomes wrap_content here, while Android's
            // inflater throws when either is absent.
            return NewParams(new LayoutParams(a?.Size("layout_width") ?? LayoutParams.WrapContent, a?.Size("layout_height") ?? LayoutParams.WrapContent));
        }

        internal virtual LayoutParams NewParams(LayoutParams source)
        {
            return new LayoutParams(source);
        }

        internal virtual bool Fits(LayoutParams p)
        {
            return true;
        }

        internal override View Find(int id)
        {
            var found = base.Find(id);
            for (int i = 0; found == null && i < children.Count; i++)
            {
                found = children[i].Find(id);
            }
            return found;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                {
                    SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
        AdjustPan = 32
    }

    public partial class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>Builds the tree of Resources/layout/NAME.xml; attached to root it returns root.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return StandIn.Inflation.Inflate(Context, resource, root, attachToRoot);
        }
    }

    /// <summary>The window of an activity or dialog: a frame that holds its content.</summary>
    public partial class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context);
        }

        public View DecorView { get; }

        public void SetBackgroundDrawableResource(int resId)
        {
        }
    }

    public partial interface IMenuItem
    {
        int ItemId { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }
    }

    public partial interface IMenu
    {
        int Size();

        IMenuItem GetItem(int index);

        IMenuItem FindItem(int id);
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        Del = 67,
        NumpadEnter = 160
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }

    public partial class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        /// <summary>A one-finger touch event, as a test hands it to DispatchTouchEvent.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(action, x, y);
        }

        public float GetX()
        {
            return x;
        }

        public float GetY()
        {
            return y;
        }

        public float GetX(int pointerIndex)
        {
            return pointerIndex == 0 ? x : throw new ArgumentException("pointerIndex out of range");
        }

        public float GetY(int pointerIndex)
        {
            return pointerIndex == 0 ? y : throw new ArgumentException("pointerIndex out of range");
        }
    }

    /// <summary>Turns touch events into gestures: down, scroll on each move (distance since the last event), then tap or fling on up.</summary>
    public partial class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener listener;
        private MotionEvent down;
        private MotionEvent last;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                down = last = e;
                return listener.OnDown(e);
            }
            if (down == null)
            {
                return false;
            }
            var previous = last;
            last = e;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Move:
                    // Unlike Android, no touch slop applies, so every move scrolls, even a 1 px
                    // one. The distance runs from the last event to this one, so x 50 then 40
                    // gives distanceX 10.
                    return listener.OnScroll(down, e, previous.GetX() - e.GetX(), previous.GetY() - e.GetY());
                case MotionEventActions.Up:
                    var start = down;
                    down = null;
                    // A tap needs the exact down position, and any other up is a fling whose
                    // velocities are just the distances: down at (10, 10) and up at (10, 12)
                    // flings with (0, 2). Android counts a move within the slop as a tap and
                    // flings only past a minimum speed in pixels per second.
                    return start.GetX() == e.GetX() && start.GetY() == e.GetY() ? listener.OnSingleTapUp(e)
                        : listener.OnFling(start, e, e.GetX() - start.GetX(), e.GetY() - start.GetY());
                default:
                    down = null;
                    return false;
            }
        }

        public partial interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>Nothing is animated; an animation is a name that can be started.</summary>
    public partial class Animation : Java.Lang.Object
    {
        internal Animation(int resId)
        {
            ResourceId = resId;
        }

        internal int ResourceId { get; }
    }

    public static partial class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            return new Animation(id);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    /// <summary>There is no keyboard to hide.</summary>
    public partial class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}
