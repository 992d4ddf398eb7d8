/*
 * Wraps a titled text field that a form configures by a type code, checks against length, prefix
 * and format rules, and reports edits and Enter presses to its owner. InitView inflates the layout
 * and hooks TextChanged and the key listener. SetParams must run before use: it sets the rules,
 * the input mode and the prefix text, and it clears InputChanged, so handlers must be attached
 * after it. Valid reruns every rule on each read and leaves its message in error, which Error
 * returns. ignoreInputChange lets programmatic text writes pass without raising InputChanged, and
 * _prevvalue/_currentvalue keep one step of history for ResetToPrevious.
 */
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using CALMENO.ClassLibrary.Static;
using CALMENO.DroidApp.v2.Static;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class FormInputView : RelativeLayout, View.IOnKeyListener
    {
        private TextView titleView;
        private EditText inputControl;
        /// <summary>
        /// Raised with the raw, untrimmed text on each user edit. SetParams sets it to null, so
        /// assign it after SetParams.
        /// </summary>
        public Action<string> InputChanged;
        public Action EnterPressed;

        /// <summary>
        /// Set before a programmatic text write so the TextChanged handler skips InputChanged. The
        /// handler clears it after every event.
        /// </summary>
        private bool ignoreInputChange;
        private int minchars;
        private int maxchars;
        /// <summary>
        /// _prevvalue and _currentvalue form a one-step history. They advance only when
        /// InputChanged is set and the change was not programmatic.
        /// </summary>
        private string _prevvalue;
        private string _currentvalue;

        /// <summary>
        /// Type code chosen in SetParams: 1 is a text password, 2 a phone with a prefix, 3 a
        /// numeric password, 4 an email, and any other value plain text.
        /// </summary>
        private int type;
        private string prefix;
        private string error;
        private string name;
        /// <summary>
        /// Rules run in order: minimum length, maximum length, prefix, then type format. The first
        /// failure wins, and each read overwrites error. Example: with minchars 3, the text " ab "
        /// trims to "ab", whose length 2 is below 3, so it fails on the first rule. When name is
        /// set it goes into the message in place of the generic wording.
        /// </summary>
        public bool Valid
        {
            get
            {
                var value = inputControl.Text.Trim();

                if (value.Length < minchars)
                {
                    if (name == null)
                    {
                        error = $"Введено меньше {minchars} символов";
                    }
                    else
                    {
                        error = $"{name} не может быть меньше {minchars} символов";
                    }

                    return false;
                }

                if (value.Length > maxchars)
                {
                    if (name == null)
                    {
                        error = $"Введено больше {maxchars} символов";
                    }
                    else
                    {
                        error = $"{name} не может быть больше {maxchars} символов";
                    }
                    return false;
                }



                // An empty prefix, as on every type except 2, skips this check. The length test
                // comes first so Substring never runs past the end; "+" alone fails for the prefix
                // "+7".
                if (!string.IsNullOrEmpty(prefix))
                {
                    if (value.Length < prefix.Length || (value.Substring(0, prefix.Length) != prefix))
                    {
                        if (name == null)
                        {
                            error = $"Должен начинаться с {prefix}";
                        }
                        else
                        {
                            error = $"{name} должен начинаться с {prefix}";
                        }
                        return false;
                    }
                }

                // Only types 2 and 4 have a format check. Other codes pass once the length and
                // prefix rules hold.
                switch (type)
                {
                    case 2:

                        if (!Validator.PhoneIsValid(value))
                        {
                            if (name == null)
                            {
                                error = "Номер телефона введен в неверном формате";
                            }
                            else
                            {
                                error = $"{name} в неверном формате";
                            }
                            return false;
                        }
                        break;
                    case 4:
                        if (!Validator.EmailIsValid(value))
                        {
                            if (name == null)
                            {
                                error = "Электронная почта имеет неверный формат";
                            }
                            else
                            {
                                error = $"{name} в неверном формате";
                            }
                            return false;
                        }
                        break;
                }
                // Cleared on success so Error never returns a message from an earlier failed read.
                error = null;
                return true;
            }
        }
        /// <summary>
        /// Reads Valid, so every access reruns the whole validation. Null means the input passes.
        /// </summary>
        public string Error
        {
            get
            {
                if (Valid)
                {
                    return null;
                }
                return error;
            }
        }
        /// <summary>
        /// The getter trims. The setter writes the text as given and suppresses InputChanged for
        /// that one change.
        /// </summary>
        public string Value
        {
            get
            {
                return inputControl.Text.Trim();
            }

            set
            {
                ignoreInputChange=true;
                inputControl.Text = value;
                ignoreInputChange = false;
            }
        }
        public FormInputView(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public FormInputView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public FormInputView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        public FormInputView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitView();
        }

        protected FormInputView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            // Inflation must come before the FindViewById calls, which look up the children of
            // view_form_input inside this view.
            Inflate(Context, Resource.Layout.view_form_input, this);
            inputControl = FindViewById<EditText>(Resource.Id.EditText);
            titleView = FindViewById<TextView>(Resource.Id.Title);
            // The handler resets ignoreInputChange after every event, so a flag set before one
            // programmatic write covers exactly that write's TextChanged.
            inputControl.TextChanged += (e, a) =>
            {
                if (InputChanged != null && !ignoreInputChange)
                {
                    _prevvalue = _currentvalue;
                    _currentvalue = inputControl.Text;
                    InputChanged(inputControl.Text);
                }
                ignoreInputChange=false;
            };
            inputControl.SetOnKeyListener(this);
        }
        /// <summary>
        /// Forwards only title, placeholder and type, with limits 0 and 100 and no name. The
        /// remaining arguments are not read here.
        /// </summary>
        public void SetParams(string title, string placeholder, int type, string inputname, string inputadditional, string sendname, Action<string> sendaction)
        {
            SetParams(title, placeholder, type, 0, 100);
            
        }
        /// <summary>
        /// Hides the soft keyboard for this field and drops focus. OnKey calls it after Enter.
        /// </summary>
        public void Resign()
        {
            GUI.HideKeyboard(inputControl);
            inputControl.ClearFocus();
        }
        public void SetInputFirstRespontder()
        {
            inputControl.RequestFocusFromTouch();
        }
        /// <summary>
        /// Restores the field to the prefix, which is empty unless type is 2, and puts the cursor
        /// after it. The flag keeps this write from raising InputChanged or moving _prevvalue.
        /// </summary>
        public void ResetToPrefix()
        {
            ignoreInputChange = true;
            inputControl.Text = prefix;
            _currentvalue = prefix;
            inputControl.SetSelection(inputControl.Text.Length);
        }
        /// <summary>
        /// Goes back one step only. _currentvalue becomes _prevvalue, so a second call in a row
        /// lands on the same text.
        /// </summary>
        public void ResetToPrevious()
        {
            ignoreInputChange = true;
            inputControl.Text = _prevvalue;
            _currentvalue = _prevvalue;
            inputControl.SetSelection(inputControl.Text.Length);
        }
        /// <summary>
        /// Focus is cleared and InputChanged dropped before the text is reset, so the prefix write
        /// below reaches no handler.
        /// </summary>
        public void SetParams(string title, string placeholder, int type, int minchars = 0, int maxchars = 100, string name = null)
        {
            inputControl.ClearFocus();
            titleView.Text = title;
            inputControl.Hint = placeholder;
            InputChanged = null;
            this.type = type;
            this.minchars = minchars;
            this.maxchars = maxchars;
            this.name = name;
            prefix = string.Empty;

            switch (this.type)
            {
                case 1:
                    // Each case sets InputType and TransformationMethod together. The Password
                    // method masks characters and HideReturns shows them, so switching a reused
                    // view from type 1 or 3 to another type unmasks it.
                    inputControl.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
                    inputControl.TransformationMethod = PasswordTransformationMethod.Instance;
                    break;
                case 2:
                    inputControl.InputType = InputTypes.ClassPhone;
                    // Only type 2 gets a prefix, which Valid then requires at the start of the
                    // value.
                    prefix = "+7";
                    inputControl.TransformationMethod = HideReturnsTransformationMethod.Instance;
                    break;
                case 3:
                    inputControl.InputType = InputTypes.ClassNumber | InputTypes.NumberVariationPassword;
                    inputControl.TransformationMethod = PasswordTransformationMethod.Instance;
                    break;
                case 4:
                    inputControl.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                    inputControl.TransformationMethod = HideReturnsTransformationMethod.Instance;
                    break;
                default:
                    inputControl.InputType = InputTypes.ClassText;
                    inputControl.TransformationMethod = HideReturnsTransformationMethod.Instance;
                    break;
                
            }


            // The field starts as the prefix text, and _currentvalue is seeded with it, so
            // ResetToPrevious after a single edit returns here.
            inputControl.Text = prefix;
            _currentvalue = inputControl.Text;

        }

        public bool OnKey(View v, [GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            // Only key-down is handled, so one press raises EnterPressed once.
            if (e.Action == Android.Views.KeyEventActions.Down)
            {
                // Besides Enter, the numeric keypad's Enter is accepted as well.
                if (keyCode == Android.Views.Keycode.Enter || keyCode == Android.Views.Keycode.NumpadEnter)
                {
                    if (EnterPressed != null)
                    {
                        EnterPressed();
                    }
                    Resign();
                    // Returning true consumes Enter, so the EditText's own handling of that key
                    // does not run.
                    return true;
                }
            }


            // Other keys, and Enter's key-up, go on to the EditText's default handling.
            return false;
        }
    }
}
