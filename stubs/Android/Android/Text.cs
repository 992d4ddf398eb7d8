// Stands in for Android.Text and Android.Text.Method of Mono.Android: input types, text watcher
// interfaces, Html.FromHtml (tags stripped to plain text) and the password transformations.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        NumberVariationPassword = 16,
        TextVariationEmailAddress = 32,
        TextVariationPersonName = 96,
        TextVariationPassword = 128
    }

    public partial interface IEditable : ICharSequence
    {
    }

    public partial interface ISpanned : ICharSequence
    {
    }

    public partial interface INoCopySpan
    {
    }

    public partial interface IInputFilter
    {
    }

    public partial interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);

        void BeforeTextChanged(ICharSequence s, int start, int count, int after);

        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63
    }

    public static partial class Html
    {
        /// <summary>The text of the HTML: breaks and paragraphs become new lines, other tags go.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            // The flags are ignored, each </p> gives one new line and all styling is dropped.
            // Android's legacy mode puts two new lines after a paragraph and keeps styles as
            // spans.
            var text = Regex.Replace(source ?? string.Empty, @"<\s*(br|/p)\s*/?>", "\n", RegexOptions.IgnoreCase);
            return new StandIn.Chars(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)));
        }
    }

    public partial class TextPaint : Paint
    {
        /// <summary>Nothing is measured: the bounds are left empty.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
        }
    }
}

namespace Android.Text.Method
{
    public partial interface ITransformationMethod
    {
    }

    public partial class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }

    public partial class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod();
    }
}
