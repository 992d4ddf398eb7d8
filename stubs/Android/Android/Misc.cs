// Stands in for the small Mono.Android namespaces the app touches: Android.Database, Android.Provider,
// Android.Media, Android.Speech, Android.Webkit, Android.Animation, the framework's Android.Resource,
// and the imported-only Android.Hardware.Lights and Android.Opengl.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Database
{
    public partial interface ICursor : IDisposable
    {
        bool MoveToFirst();

        string GetString(int columnIndex);

        int GetColumnIndexOrThrow(string columnName);
    }
}

namespace Android.Provider
{
    public static partial class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static partial class MediaStore
    {
        public static partial class Images
        {
            public static partial class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static partial class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Data = "_data";
                }
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public static partial class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            // The type is ignored, so every type gives this notification-sound URI here. Android
            // gives the default ringtone URI for Ringtone and the default alarm URI for Alarm.
            return Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}

namespace Android.Speech
{
    public static partial class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraPrompt = "android.speech.extra.PROMPT";
        public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputMinimumLengthMillis = "android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraResults = "android.speech.extra.RESULTS";
    }
}

namespace Android.Webkit
{
    /// <summary>Keeps the HTML it is given; nothing is rendered.</summary>
    public partial class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Data { get; private set; }

        /// <summary>The data is read as a data URL's: a '#' ends it and %xx escapes are decoded.</summary>
        public void LoadData(string data, string mimeType, string encoding)
        {
            Data = Uri.UnescapeDataString(data.Split('#')[0]);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Data = data;
        }

        /// <summary>
        /// The client is dropped, so none of its callbacks is ever called. Android calls them as
        /// pages load.
        /// </summary>
        public void SetWebViewClient(WebViewClient client)
        {
        }
    }

    public partial class WebViewClient : Java.Lang.Object
    {
    }
}

namespace Android.Animation
{
    /// <summary>Animations do nothing; they can be built and started.</summary>
    public partial class Animator : Java.Lang.Object
    {
        public virtual void Start()
        {
        }
    }

    public partial class ObjectAnimator : Animator
    {
        private ObjectAnimator()
        {
        }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            return new ObjectAnimator();
        }

        public ObjectAnimator SetDuration(long duration)
        {
            return this;
        }
    }

    public partial class AnimatorSet : Animator
    {
        /// <summary>
        /// The builder returned is not tied to this set, so nothing is added to it. Android's Play
        /// adds the animator to the set so that Start runs it.
        /// </summary>
        public Builder Play(Animator anim)
        {
            return new Builder();
        }

        public partial class Builder : Java.Lang.Object
        {
            internal Builder()
            {
            }
        }
    }
}

namespace Android
{
    /// <summary>The framework's own resources (android.R).</summary>
    public sealed partial class Resource
    {
        public sealed partial class Attribute
        {
            public const int StateEnabled = 16842910;
        }
    }
}

namespace Android.Hardware.Lights
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}

namespace Android.Opengl
{
    /// <summary>Keeps the imported-only namespace visible to the app.</summary>
    internal static class ImportOnly
    {
    }
}
