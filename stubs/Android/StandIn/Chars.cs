// Stands in for java.lang.String / SpannableStringBuilder as the char sequences handed to text watchers.
using Android.Text;
using Java.Lang;

namespace StandIn
{
    internal sealed class Chars : Object, ICharSequence, IEditable, ISpanned
    {
        private readonly string text;

        internal Chars(string text)
        {
            this.text = text ?? string.Empty;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
