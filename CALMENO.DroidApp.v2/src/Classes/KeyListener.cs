/*
 * Treats Enter as the end of input for one EditText, through three listener roles: key listener,
 * editor-action listener and text watcher. On Enter or a typed newline, it hides the keyboard,
 * clears focus and passes the text to the optional callback.
 */
using System;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Classes
{
    class KeyListener : Java.Lang.Object, View.IOnKeyListener, TextView.IOnEditorActionListener, ITextWatcher, INoCopySpan
    {
        EditText editText;
        Action<string> action;
        public KeyListener(EditText editText, Action<string> action)
        {
            this.editText = editText;
            this.action = action;
        }

        /// <summary>
        /// Strips every newline and passes the stripped text to the callback, then writes it back.
        /// Setting Text fires this method again, but the text has no newline by then, so it does
        /// not loop.
        /// </summary>
        public void AfterTextChanged(IEditable s)
        {
            var txt = s.ToString();
            if(txt.Contains("\n")) {
                txt = txt.Replace("\n","");
                GUI.HideKeyboard(this.editText);
                editText.ClearFocus();
                if (action != null)
                {
                    action(txt);
                }
                editText.Text = txt;
                
            }
        }

        /// <summary>
        /// Marks the action handled only for a key-down event; a null event or any other action
        /// returns false and is left unhandled.
        /// </summary>
        public bool OnEditorAction(TextView v, [GeneratedEnum] Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            if (e != null && e.Action == KeyEventActions.Down)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only key-down Enter or numpad Enter counts; returning true marks the key handled, and
        /// other keys fall through.
        /// </summary>
        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down)
            {
                if (keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter)
                {
                    GUI.HideKeyboard(this.editText);
                    editText.ClearFocus();
                    if (action != null)
                    {
                        action(editText.Text);
                    }
                    return true;
                }
            }
            return false;
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
            
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            
        }
    }
}
