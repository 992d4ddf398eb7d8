/*
 * Wraps a checkbox and a title label from the view_checker layout into one row. Tapping anywhere
 * on the row flips the checkbox and then runs an optional callback. Checked and SetParams change
 * the state without running that callback.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Tabs;
using Java.Lang;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class CheckboxView : RelativeLayout
    {
        AppCompatCheckBox checkBox;
        TextView titleTV;

        /// <summary>
        /// Runs after each tap-driven toggle. It stays null until the three-argument SetParams sets
        /// it, and a null value just skips the call.
        /// </summary>
        System.Action checkAction;

        public CheckboxView(Context context) : base(context)
        {
            InitView();
        }

        public CheckboxView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public CheckboxView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public CheckboxView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor when it wraps an existing Java object. Like
        /// the other constructors it inflates the layout, so the child fields are set however the
        /// view is built.
        /// </summary>
        protected CheckboxView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        public bool Checked
        {
            set
            {
                checkBox.Checked = value;
            }

            get
            {
                return checkBox.Checked;
            }
        }

        void InitView()
        {
            // Inflating with this as the root attaches the layout's views as children, which lets
            // the FindViewById calls below find them.
            Inflate(Context, Resource.Layout.view_checker, this);
            checkBox = FindViewById<AppCompatCheckBox>(Resource.Id.checker);
            titleTV = FindViewById<TextView>(Resource.Id.check_title);

            Click += (object e, EventArgs a) =>
            {
                // The toggle happens before the callback, so the callback sees the new state
                // through Checked.
                checkBox.Checked = checkBox.Checked ? false : true;
                if (checkAction != null)
                {
                    checkAction();
                }
            };
        }

        /// <summary>
        /// Sets state and text without firing checkAction, and keeps any callback that was set
        /// earlier.
        /// </summary>
        public void SetParams(bool ischecked, string title)
        {
            checkBox.Checked = ischecked;
            titleTV.Text = title;
        }

        public void SetParams(bool ischecked, string title, System.Action action)
        {
            SetParams(ischecked, title);
            checkAction = action;
        }
    }
}
