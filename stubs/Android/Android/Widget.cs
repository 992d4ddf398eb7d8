// Stands in for Android.Widget of Mono.Android: layouts (with their layout params), text views whose
// Text setter raises the text events, buttons, images and the number picker. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;
using Math = System.Math;

namespace Android.Widget
{
    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal override ViewGroup.LayoutParams NewParams(ViewGroup.LayoutParams source)
        {
            return new LayoutParams(source);
        }

        internal override bool Fits(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }

        internal override ViewGroup.LayoutParams NewParams(ViewGroup.LayoutParams source)
        {
            return new LayoutParams(source);
        }

        internal override bool Fits(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal override ViewGroup.LayoutParams NewParams(ViewGroup.LayoutParams source)
        {
            return new LayoutParams(source);
        }

        internal override bool Fits(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class TextView : View
    {
        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        private IOnEditorActionListener editorActionListener;
        private string text = string.Empty;

        public TextView(Context context) : base(context) { }

        /// <summary>Takes android:text and android:hint (literal or @string/name) from an inflated element.</summary>
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is StandIn.AttributeSet a)
            {
                text = a.Text("text") ?? string.Empty;
                Hint = a.Text("hint");
            }
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>Setting it tells the text watchers and raises TextChanged, as typing does.</summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                var old = text;
                var now = value ?? string.Empty;
                foreach (var w in watchers.ToArray())
                {
                    w.BeforeTextChanged(new StandIn.Chars(old), 0, old.Length, now.Length);
                }
                text = now;
                var chars = new StandIn.Chars(now);
                TextChanged?.Invoke(this, new TextChangedEventArgs(now, 0, old.Length, now.Length));
                foreach (var w in watchers.ToArray())
                {
                    w.OnTextChanged(chars, 0, old.Length, now.Length);
                }
                foreach (var w in watchers.ToArray())
                {
                    w.AfterTextChanged(chars);
                }
            }
        }

        public ICharSequence TextFormatted
        {
            get
            {
                return new StandIn.Chars(text);
            }
            set
            {
                Text = value?.ToString();
            }
        }

        public string Hint { get; set; }

        public float TextSize { get; set; } = 14;

        public Typeface Typeface { get; set; }

        public TextPaint Paint { get; } = new TextPaint();

        public InputTypes InputType { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public void SetText(int resid)
        {
            Text = Context.GetString(resid);
        }

        public void SetTextColor(Color color)
        {
        }

        public void SetTextColor(ColorStateList colors)
        {
        }

        /// <summary>
        /// The unit is ignored, so SetTextSize(Sp, 14) reads back 14. Android's TextSize is in
        /// pixels, for example 38.5 at density 2.75 with a font scale of 1.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = size;
        }

        public void SetAllCaps(bool allCaps)
        {
        }

        /// <summary>
        /// The style is ignored and the face is kept as given. Android derives a bold or italic
        /// face from it for a non-normal style.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
        }

        /// <summary>
        /// The filters are dropped, so a length filter does not cut text set through Text.
        /// Android's setText runs the filters first.
        /// </summary>
        public void SetFilters(IInputFilter[] filters)
        {
        }

        public void AddTextChangedListener(ITextWatcher watcher)
        {
            watchers.Add(watcher);
        }

        public void SetOnEditorActionListener(IOnEditorActionListener listener)
        {
            editorActionListener = listener;
        }

        /// <summary>Hands an IME action (Done, Send...) to the editor action listener, as the keyboard does.</summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            // The listener's result is ignored. When it returns false, Android still acts on Next
            // by moving focus and on Done by hiding the keyboard, which this stub does not do.
            editorActionListener?.OnEditorAction(this, actionCode, null);
        }

        public partial interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
        }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Any index is accepted here, while Android throws an IndexOutOfBoundsException for one
        /// beyond the text's length.
        /// </summary>
        public void SetSelection(int index)
        {
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            isChecked = (attrs as StandIn.AttributeSet)?["checked"] == "true";
        }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool Checked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
            }
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>A tap toggles the button, then raises Click.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>A radio button is only ever checked by a tap.</summary>
        public override void Toggle()
        {
            Checked = true;
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }

        public Bitmap Bitmap { get; private set; }

        public Matrix ImageMatrix { get; set; }

        public void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
            Drawable = null;
        }

        public void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            Bitmap = null;
        }

        public void SetImageResource(int resId)
        {
            SetImageDrawable(resId == 0 ? null : Context.Resources.GetDrawable(resId));
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Matrix = new ScaleType();

            private ScaleType()
            {
            }
        }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class NumberPicker : LinearLayout
    {
        private int min;
        private int max;
        private int value;
        private IFormatter formatter;
        private string[] displayed;

        public NumberPicker(Context context) : this(context, null) { }

        /// <summary>Holds the one EditText that shows the value, as the wheel does.</summary>
        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            AddView(new EditText(context));
        }

        public NumberPicker(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public NumberPicker(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public bool WrapSelectorWheel { get; set; }

        public int MinValue
        {
            get
            {
                return min;
            }
            set
            {
                // A negative minimum is accepted, and one above MaxValue lifts MaxValue to it:
                // with max 5, setting min to 8 gives max 8 and value 8. Android throws for a
                // negative minimum and leaves MaxValue alone.
                min = value;
                max = Math.Max(max, min);
                Value = this.value;
            }
        }

        public int MaxValue
        {
            get
            {
                return max;
            }
            set
            {
                // A negative maximum is accepted, and one below MinValue lowers MinValue to it.
                // Android throws for a negative maximum.
                max = value;
                min = Math.Min(min, max);
                Value = this.value;
            }
        }

        /// <summary>Set from code the value is only kept within the range; ValueChanged is not raised.</summary>
        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                // Out-of-range values are always clamped, even with WrapSelectorWheel on. With a
                // range of 0 to 9, setting 11 gives 9 here, where Android wraps it to 1.
                this.value = Math.Min(max, Math.Max(min, value));
                ((EditText)GetChildAt(0)).Text = displayed != null && this.value - min < displayed.Length ? displayed[this.value - min]
                    : formatter != null ? formatter.Format(this.value) : this.value.ToString();
            }
        }

        public void SetFormatter(IFormatter formatter)
        {
            this.formatter = formatter;
            Value = value;
        }

        public void SetDisplayedValues(string[] displayedValues)
        {
            displayed = displayedValues;
            Value = value;
        }

        /// <summary>Stand-in for the user's scroll to a value: sets it and raises ValueChanged.</summary>
        public void ScrollToValue(int newValue)
        {
            var old = value;
            Value = newValue;
            if (old != value)
            {
                ValueChanged?.Invoke(this, new ValueChangeEventArgs(value));
            }
        }

        public partial interface IFormatter
        {
            string Format(int value);
        }

        public partial class ValueChangeEventArgs : EventArgs
        {
            /// <summary>
            /// Only the new value is carried here, while Xamarin's event args also give the old
            /// value and the picker.
            /// </summary>
            public ValueChangeEventArgs(int newVal)
            {
                NewVal = newVal;
            }

            public int NewVal { get; }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
