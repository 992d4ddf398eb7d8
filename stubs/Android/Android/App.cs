// Stands in for Android.App of Mono.Android: activities (started on the one UI thread, their layout
// inflated from the app's resources), the application context, services, dialogs that print one
// console line when shown, pending intents and notifications (printed when posted).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Activity : ContextWrapper
    {
        private const int ContentId = 16908290;
        private static (Activity Caller, int RequestCode)? pendingResult;
        private readonly FrameLayout content;

        public Activity()
        {
            Window = new Window(this);
            content = new FrameLayout(this) { Id = ContentId };
            ((ViewGroup)Window.DecorView).AddView(content);
        }

        public virtual Intent Intent { get; set; }

        public Window Window { get; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        /// <summary>The view that last asked for focus, until it clears it.</summary>
        public View CurrentFocus { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>Inflates Resources/layout/NAME.xml as the activity's content.</summary>
        public virtual void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        /// <summary>Runs the action now on the UI thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (StandIn.Runtime.IsUiThread)
            {
                action();
            }
            else
            {
                StandIn.Runtime.Post(action);
            }
        }

        /// <summary>An activity of the app is started; any other intent is printed and waits for Runtime.Answer.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (!Start(intent))
            {
                pendingResult = (this, requestCode);
            }
        }

        public virtual void Finish()
        {
            StandIn.Runtime.Track(this, false);
        }

        /// <summary>Posts the start of the app's activity the intent names; false (and one console line) when it names none.</summary>
        internal static bool Start(Intent intent)
        {
            if (Resolve(intent) == null)
            {
                StandIn.Runtime.Print("intent " + intent);
                return false;
            }
            StandIn.Runtime.Post(() => Launch(intent));
            return true;
        }

        /// <summary>Creates the activity on the UI thread, then OnCreate(null) and OnResume().</summary>
        internal static Activity Launch(Intent intent)
        {
            var type = Resolve(intent) ?? throw new ActivityNotFoundException("No Activity found to handle " + intent);
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            StandIn.Runtime.Track(activity, true);
            StandIn.Runtime.Print("activity " + type.Name);
            activity.OnCreate(null);
            activity.OnResume();
            return activity;
        }

        /// <summary>Hands the answer of the outside activity started last for a result to its caller.</summary>
        internal static void Answer(Result resultCode, Intent data)
        {
            var pending = pendingResult ?? throw new InvalidOperationException("No activity waits for a result");
            pendingResult = null;
            pending.Caller.OnActivityResult(pending.RequestCode, resultCode, data);
        }

        /// <summary>The component type, else an activity of the app whose [IntentFilter] takes the action and data.</summary>
        private static Type Resolve(Intent intent)
        {
            if (intent.Component != null || intent.Action == null)
            {
                return intent.Component;
            }
            return StandIn.Types.AllTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));
        }
    }

    public partial class Application : ContextWrapper
    {
        private static Application context;

        /// <summary>The app's context, made on first use; the app's content providers are created then, as at process start.</summary>
        public static Context Context
        {
            get
            {
                lock (typeof(Application))
                {
                    if (context == null)
                    {
                        context = new Application();
                        ContentProvider.CreateDeclared(context);
                    }
                    return context;
                }
            }
        }
    }

    public partial class Service : ContextWrapper
    {
    }

    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        /// <summary>Set by a dialog fragment: the fragment's class name, printed with the dialog.</summary>
        internal string Name { get; set; }

        /// <summary>Told when the dialog goes, as a dialog fragment's OnDismiss is.</summary>
        internal Action<Dialog> Dismissed { get; set; }

        internal virtual string Kind => "dialog";

        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        public void SetCancelable(bool flag)
        {
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        /// <summary>Shows the dialog and prints one line: its kind, name and the texts it holds.</summary>
        public void Show()
        {
            Show(true);
        }

        internal void Show(bool print)
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            StandIn.Runtime.Track(this, true);
            if (print)
            {
                StandIn.Runtime.Print(Describe());
            }
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            StandIn.Runtime.Track(this, false);
            Dismissed?.Invoke(this);
        }

        /// <summary>"kind Name: text | text | [button]" from the visible texts in the dialog, first ones first.</summary>
        internal string Describe()
        {
            var texts = new List<string>();
            Collect(Window.DecorView, texts);
            var head = Name == null ? Kind : Kind + " " + Name;
            return texts.Count == 0 ? head : head + ": " + string.Join(" | ", texts.Take(8));
        }

        private static void Collect(View view, List<string> texts)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            if (view is TextView t && !string.IsNullOrWhiteSpace(t.Text))
            {
                var text = string.Join(" ", t.Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                text = text.Length > 100 ? text.Substring(0, 100) + "…" : text;
                texts.Add(view is Button && !(view is CompoundButton) ? "[" + text + "]" : text);
            }
            if (view is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    Collect(g.GetChildAt(i), texts);
                }
            }
        }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        Immutable = 67108864,
        UpdateCurrent = 134217728
    }

    public partial class PendingIntent : Java.Lang.Object
    {
        // The live ones by request code and activity, which is how Android tells them apart (extras aside).
        private static readonly Dictionary<string, PendingIntent> live = new Dictionary<string, PendingIntent>();
        private readonly string key;
        private readonly PendingIntentFlags flags;

        private PendingIntent(Intent intent, string key, PendingIntentFlags flags)
        {
            Intent = intent;
            this.key = key;
            this.flags = flags;
        }

        internal Intent Intent { get; private set; }

        /// <summary>A live one for the same request code and activity comes back, with its old extras unless UpdateCurrent puts the new ones in.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = requestCode + " " + intent.Component;
            if (!live.TryGetValue(key, out var pending))
            {
                return live[key] = new PendingIntent(intent, key, flags);
            }
            if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
            {
                pending.Intent = intent;
            }
            return pending;
        }

        /// <summary>Starts the activity, as a tap on the notification that holds it does; a one-shot one is then gone.</summary>
        public void Send()
        {
            if ((flags & PendingIntentFlags.OneShot) != 0)
            {
                live.Remove(key);
            }
            Activity.Start(Intent);
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
        Max = 5
    }

    public partial class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }
    }

    public partial class Notification : Java.Lang.Object
    {
        internal Notification(string title, string text, PendingIntent contentIntent)
        {
            Title = title;
            Text = text;
            ContentIntent = contentIntent;
        }

        public PendingIntent ContentIntent { get; }

        internal string Title { get; }

        internal string Text { get; }
    }

    /// <summary>Posting a notification prints one line with its title and text.</summary>
    public partial class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            StandIn.Runtime.Track(notification);
            StandIn.Runtime.Print($"notification: {notification.Title} | {notification.Text}");
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }

        internal bool Matches(Intent intent)
        {
            return Actions.Contains(intent.Action)
                && (DataScheme == null || DataScheme == intent.Data?.Scheme)
                && (DataHost == null || DataHost == intent.Data?.Host);
        }
    }
}
