// Stands in for AndroidX.AppCompat (App and Widget): the AppCompat activity with its action bar, the
// alert dialog (title, message, custom view and buttons that call their handlers), and the AppCompat widgets.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        private ActionBar supportActionBar;

        /// <summary>
        /// Created on first use, so it is never null here, unlike AppCompat, which returns null
        /// when the activity's theme has no action bar.
        /// </summary>
        public ActionBar SupportActionBar => supportActionBar ?? (supportActionBar = new ActionBar(this));
    }

    /// <summary>The bar sits in the activity's window, so the activity finds the views of its custom view.</summary>
    public partial class ActionBar : Java.Lang.Object
    {
        public const int DisplayShowCustom = 16;

        private readonly FrameLayout frame;

        internal ActionBar(Android.App.Activity activity)
        {
            frame = new FrameLayout(activity);
            ((ViewGroup)activity.Window.DecorView).AddView(frame, 0);
        }

        public View CustomView { get; private set; }

        public bool IsShowing => frame.Visibility == ViewStates.Visible;

        /// <summary>
        /// Both arguments are ignored in this stub, unlike AppCompat, which updates the bar's
        /// display options; the custom view shows whether or not the custom option is set.
        /// </summary>
        public void SetDisplayOptions(int options, int mask)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike AppCompat, which turns showing the custom view on or
        /// off.
        /// </summary>
        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
        }

        public void SetCustomView(int resId)
        {
            frame.RemoveAllViews();
            CustomView = LayoutInflater.From(frame.Context).Inflate(resId, frame, false);
            frame.AddView(CustomView);
        }

        public void Show()
        {
            frame.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            frame.Visibility = ViewStates.Gone;
        }
    }

    public partial class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }
    }

    public partial class AppCompatDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            return new AppCompatDialog(Activity);
        }
    }

    public partial class AlertDialog : AppCompatDialog
    {
        private readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        private AlertDialog(Context context) : base(context)
        {
        }

        /// <summary>The button of that DialogButtonType (an AppCompatButton), or null when the builder set none.</summary>
        public Button GetButton(int whichButton)
        {
            return buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly Context context;
            private readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
            private string title;
            private View view;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add(((int)DialogButtonType.Positive, text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add(((int)DialogButtonType.Negative, text, handler));
                return this;
            }

            /// <summary>Title, custom view and a row of buttons; a button calls its handler, then dismisses.</summary>
            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                var panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
                if (!string.IsNullOrEmpty(title))
                {
                    panel.AddView(new TextView(context) { Text = title });
                }
                if (view != null)
                {
                    panel.AddView(view);
                }
                var row = new LinearLayout(context);
                foreach (var (which, text, handler) in buttons)
                {
                    var button = new AndroidX.AppCompat.Widget.AppCompatButton(context) { Text = text };
                    button.Click += (s, e) =>
                    {
                        handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    };
                    dialog.buttons[which] = button;
                    row.AddView(button);
                }
                panel.AddView(row);
                dialog.SetContentView(panel);
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    [Register("androidx.appcompat.widget.AppCompatButton")]
    public partial class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context) { }
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("androidx.appcompat.widget.AppCompatTextView")]
    public partial class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("androidx.appcompat.widget.AppCompatRadioButton")]
    public partial class AppCompatRadioButton : RadioButton
    {
        public AppCompatRadioButton(Context context) : base(context) { }
        public AppCompatRadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatRadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatRadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Only stored in this stub; AppCompat tints the radio button's drawable with the list.
        /// </summary>
        public ColorStateList SupportButtonTintList { get; set; }
    }

    [Register("androidx.appcompat.widget.AppCompatCheckBox")]
    public partial class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context) { }
        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatCheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatCheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
