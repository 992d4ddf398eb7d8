/*
 * A selectable tab with a text label and an indicator shown while it is active. Clicking sets
 * Active to true and then runs the stored action. Nothing here clears other selectors, so
 * deactivating siblings falls to the action or the owner.
 */
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using CALMENO.DroidApp.v2.Static;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class LoginSelectorView : RelativeLayout
    {
        private TextView textTV;
        private View activeSelector;
        Action action;
        private bool active;
        /// <summary>
        /// The setter keeps the field and the indicator in step. Invisible, unlike Gone, keeps the
        /// indicator's space, so the layout does not shift.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                activeSelector.Visibility = active ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        public LoginSelectorView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public LoginSelectorView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public LoginSelectorView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public LoginSelectorView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_loginselector, this);

            textTV = FindViewById<TextView>(Resource.Id.Text);
            activeSelector = FindViewById<View>(Resource.Id.activeSelector);
            activeSelector.Visibility = ViewStates.Invisible;
            Click += (e, a) =>
            {
                Active = true;
                if (action != null)
                {
                    action();
                }
            };
        }
        /// <summary>
        /// Sets Active through the property so the indicator matches the state passed in.
        /// </summary>
        public void SetParams(string text, bool active, Action action)
        {
          
            textTV.Text = text;
            Active = active;
            this.action = action;
        }
    }
}
