// Stands in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: contexts
// (system services, resources and assets from the app's output folder), intents, the clipboard,
// broadcast receivers and content providers declared by the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [ClipboardService] = new ClipboardManager(),
            [NotificationService] = new NotificationManager(),
            [InputMethodService] = new InputMethodManager()
        };

        /// <summary>
        /// A fixed name in this stub, whereas Android gives the package name declared in the app's
        /// manifest; SendBroadcast compares Intent.Package with this value.
        /// </summary>
        public virtual string PackageName => "com.example.shopapp";

        public virtual AssetManager Assets { get; } = new AssetManager();

        public virtual Resources Resources => Resources.System;

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>Starts the app's activity the intent names on the UI thread; another intent is printed.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Activity.Start(intent);
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public Color GetColor(int id)
        {
            return Resources.GetColor(id, null);
        }

        public Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return services.TryGetValue(name, out var service) ? service : null;
        }

        /// <summary>Hands the intent, on the UI thread, to each receiver of the app whose [IntentFilter] takes its action, if the
        /// intent is limited to the app's package (since Android 8 a declared receiver gets no implicit broadcast).</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            var receivers = StandIn.Types.AllTypes().Where(t => intent.Package == PackageName && typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers.ToList())
            {
                StandIn.Runtime.Post(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(this, intent));
            }
        }
    }

    public partial class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 67108864,
        NewTask = 268435456
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        /// <summary>
        /// packageContext is ignored in this stub and only the class is kept, whereas Android takes
        /// the package name from that context to build the component.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; set; }

        public string Package { get; private set; }

        /// <summary>The activity class the intent names.</summary>
        internal Type Component { get; set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, int value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            return Put(name, value);
        }

        public bool HasExtra(string name)
        {
            return extras.ContainsKey(name);
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public IList<string> GetStringArrayListExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as IList<string> : null;
        }

        /// <summary>Action, data, type and extras, as the console line of an outgoing intent shows them.</summary>
        public override string ToString()
        {
            var parts = new List<string> { Action ?? Component?.Name, Data?.ToString(), Type };
            parts.AddRange(extras.Select(e => e.Key + "=" + (e.Value is Intent i ? "(" + i + ")" : e.Value)));
            return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        private Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }
    }

    public partial class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public partial class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager()
        {
        }

        public ClipData PrimaryClip { get; set; }
    }

    public partial class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        internal string Label { get; }

        internal string Text { get; }

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, text);
        }
    }

    public partial class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        /// <summary>Opens a file: URI (what a test hands back as a picked file); other URIs are not found.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme != "file")
            {
                throw new FileNotFoundException("No content provider: " + uri);
            }
            return File.OpenRead(uri.Path);
        }

        /// <summary>There is no media store to ask.</summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }
    }

    public partial class ContentValues : Java.Lang.Object
    {
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public abstract partial class ContentProvider : Java.Lang.Object
    {
        public Context Context { get; private set; }

        public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);

        public abstract string GetType(Android.Net.Uri uri);

        public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);

        public abstract bool OnCreate();

        public abstract ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);

        public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);

        /// <summary>Creates each provider the app declares with [ContentProvider] and calls its OnCreate, as Android does before the app starts.</summary>
        internal static void CreateDeclared(Context context)
        {
            var types = StandIn.Types.AllTypes().Where(t => typeof(ContentProvider).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<ContentProviderAttribute>() != null);
            foreach (var type in types.ToList())
            {
                var provider = (ContentProvider)Activator.CreateInstance(type, true);
                provider.Context = context;
                provider.OnCreate();
            }
        }
    }

    public partial interface IDialogInterface
    {
        void Dismiss();
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public partial class PackageManager : Java.Lang.Object
    {
        public const string FeatureMicrophone = "android.hardware.microphone";
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: strings, colours and drawables of its Resources/ folder, by the ids of its Resource class.</summary>
    public partial class Resources : Java.Lang.Object
    {
        private Resources()
        {
        }

        /// <summary>
        /// In Android, Resources.System gives only the platform's resources, never the app's; in
        /// this stub it is the one instance there is, it serves the app's strings, colours and
        /// drawables, and every Context.Resources returns it.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id)
        {
            var name = StandIn.Res.Name("String", id);
            return StandIn.Res.Resolve(StandIn.Res.Value("string", name) ?? throw new NotFoundException($"String resource ID #0x{id:x} ({name})"));
        }

        public Color GetColor(int id, Theme theme)
        {
            var name = StandIn.Res.Name("Color", id);
            var value = StandIn.Res.Resolve(StandIn.Res.Value("color", name) ?? throw new NotFoundException($"Color resource ID #0x{id:x} ({name})"));
            return new Color(StandIn.Res.ParseColor(value));
        }

        public Drawable GetDrawable(int id)
        {
            return GetDrawable(id, null);
        }

        /// <summary>A drawable or mipmap of the app; its size is read when it is a PNG file.</summary>
        public Drawable GetDrawable(int id, Theme theme)
        {
            var kind = StandIn.Res.Name("Drawable", id) != null ? "drawable" : "mipmap";
            var name = StandIn.Res.Name(kind == "drawable" ? "Drawable" : "Mipmap", id) ?? throw new NotFoundException($"Resource ID #0x{id:x}");
            var file = Directory.Exists(StandIn.Res.Folder)
                ? Directory.GetDirectories(StandIn.Res.Folder, kind + "*").SelectMany(d => Directory.GetFiles(d, name + ".png")).FirstOrDefault()
                : null;
            var bitmap = file == null ? null : BitmapFactory.DecodeFile(file);
            return new Drawable(id, bitmap?.Width ?? -1, bitmap?.Height ?? -1);
        }

        /// <summary>The app's resource id of that type ("drawable", "string"...) and name; 0 when unknown.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored in this stub, which looks only in the app's own Resource
            // class, whereas Android searches the package it names.
            return StandIn.Res.Id(defType, name);
        }

        public partial class Theme : Java.Lang.Object
        {
        }

        public partial class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public partial class ColorStateList : Java.Lang.Object
    {
        /// <summary>
        /// Both arrays are ignored in this stub, whereas Android's ColorStateList keeps them and
        /// picks a colour by the view's state.
        /// </summary>
        public ColorStateList(int[][] states, int[] colors)
        {
        }
    }

    /// <summary>The app's Assets/ folder in its output folder.</summary>
    public partial class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}
