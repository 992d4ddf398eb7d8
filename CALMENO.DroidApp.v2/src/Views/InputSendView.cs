/*
 * A titled input with optional helper text and a send button that passes the trimmed text to a
 * callback. Setparams fills the title, helper line, hint, initial value and input type, and stores
 * sendaction. Sending happens either from the button's click handler or from OnKey on Enter. Both
 * paths hide the keyboard and clear focus, then call sendaction only when the trimmed text is not
 * empty, so whitespace-only input is dropped without notice.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using CALMENO.DroidApp.v2.Static;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class InputSendView : RelativeLayout, View.IOnKeyListener
    {
        private TextView titleTV;
        private EditText input;
        private TextView addInfoTV;        
        private AppCompatButton sendButton;
        private Action<string> sendaction;

        public InputSendView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public InputSendView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public InputSendView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public InputSendView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected InputSendView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_dialoginput, this);
            titleTV = FindViewById<TextView>(Resource.Id.titletV);
            input = FindViewById<EditText>(Resource.Id.inputEditText);
            input.SetOnKeyListener(this);
            addInfoTV = FindViewById<TextView>(Resource.Id.infotextView);
        
            sendButton= FindViewById<AppCompatButton>(Resource.Id.sendButton);
            sendButton.Click += (e, a) =>
            {
                // HideKeyboard is given the field here, while OnKey calls the parameterless form.
                GUI.HideKeyboard(input);
                input.ClearFocus();
                if (sendaction != null)
                {
                    if (!string.IsNullOrEmpty(input.Text.Trim()))
                    {
                        sendaction(input.Text.Trim());
                    }
                }
            };
        }
        public void Setparams(string title, string addinfo, string value, string placeholder, Action<string> sendaction, InputTypes inputType = InputTypes.ClassText)
        {
            titleTV.Text = title;
            // An empty addinfo sets the helper line to Gone. The other branch sets only its Text,
            // so on a reused view the line stays Gone after an empty call.
            if (!string.IsNullOrEmpty(addinfo))
            {
                addInfoTV.Text = addinfo;
            }
            else
            {
                addInfoTV.Visibility = Android.Views.ViewStates.Gone;
            }

            input.Hint = placeholder;
            input.Text = value;
            // InputType defaults to plain text unless the caller passes another class.
            input.InputType = inputType;
            this.sendaction = sendaction;
        }

        /// <summary>
        /// Replaces the text without sending it.
        /// </summary>
        public void SetValue(string value)
        {
            input.Text= value;
        }

        public bool OnKey(View v, [GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (e.Action == Android.Views.KeyEventActions.Down)
            {
                // Returning true on key-down consumes Enter. Key-up and other keys return false
                // and fall through to the EditText.
                if (keyCode == Android.Views.Keycode.Enter || keyCode == Android.Views.Keycode.NumpadEnter)
                {
                    GUI.HideKeyboard();
                    input.ClearFocus();
                    if (sendaction != null)
                    {
                        if (!string.IsNullOrEmpty(input.Text.Trim()))
                        {
                            sendaction(input.Text.Trim());
                        }
                    }
                    return true;
                }
            }


            return false;
        }
    }
}
