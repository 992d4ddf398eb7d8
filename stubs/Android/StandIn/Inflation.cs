// Stands in for Android's LayoutInflater machinery: builds a view tree from the app's
// Resources/layout/NAME.xml, creating each element's class and handing it the element's attributes.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace StandIn
{
    internal static class Inflation
    {
        internal static View Inflate(Context context, int layoutId, ViewGroup root, bool attach)
        {
            var element = Res.Xml("Layout", "layout", layoutId);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attach)
                {
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                Children(context, element, root);
                return root;
            }
            var view = Create(context, element, root);
            Children(context, element, view);
            if (root != null && attach)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static void Children(Context context, XElement element, View parent)
        {
            foreach (var child in element.Elements())
            {
                var group = parent as ViewGroup ?? throw new InvalidOperationException(parent.GetType().Name + " cannot hold child views");
                var name = child.Name.LocalName;
                // Android gives the parent the focus for a requestFocus tag; here the tag is
                // dropped.
                if (name == "requestFocus")
                {
                    continue;
                }
                View view;
                if (name == "include")
                {
                    var layout = (string)child.Attributes().First(a => a.Name.LocalName == "layout");
                    var layoutId = Res.Id("Layout", layout.Substring(layout.IndexOf('/') + 1));
                    if (Res.Xml("Layout", "layout", layoutId).Name.LocalName == "merge")
                    {
                        Inflate(context, layoutId, group, true);
                        continue;
                    }
                    view = Inflate(context, layoutId, group, false);
                    // Only android:id is taken from the include tag. Android also applies its
                    // layout_width, layout_height and visibility; here the included view keeps the
                    // layout parameters of its own root element.
                    var attrs = new AttributeSet(child);
                    if (attrs.Id != View.NoId)
                    {
                        view.Id = attrs.Id;
                    }
                }
                else
                {
                    view = Create(context, child, group);
                    Children(context, child, view);
                }
                group.AddView(view);
            }
        }

        /// <summary>Creates the element's view through its (Context, IAttributeSet) constructor.</summary>
        private static View Create(Context context, XElement element, ViewGroup parent)
        {
            var name = element.Name.LocalName;
            var type = name.Contains('.') ? Types.ByJavaName(name) ?? Types.ByFullName(name)
                : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
            var ctor = type?.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (ctor == null || !typeof(View).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
            }
            var attrs = new AttributeSet(element);
            View view;
            try
            {
                view = (View)ctor.Invoke(new object[] { context, attrs });
            }
            catch (TargetInvocationException e)
            {
                // Android wraps an exception from the view's constructor in an InflateException;
                // here the constructor's own exception comes out, with its stack trace.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (attrs.Id != View.NoId)
            {
                view.Id = attrs.Id;
            }
            if (parent != null)
            {
                view.LayoutParameters = parent.GenerateLayoutParams(attrs);
            }
            return view;
        }
    }

    /// <summary>The attributes of one layout element, read by local name (android:, app: alike).</summary>
    internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly XElement element;

        internal AttributeSet(XElement element)
        {
            this.element = element;
        }

        public int AttributeCount => element.Attributes().Count();

        public string GetAttributeValue(string namespaceURI, string name)
        {
            return (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI));
        }

        internal string this[string name] => GetAttributeValue(null, name);

        /// <summary>android:id="@+id/name" as the app's Resource.Id const (NoId when absent or unknown).</summary>
        internal int Id
        {
            get
            {
                var id = this["id"];
                // Platform ids such as @android:id/list give NoId here, while Android gives them
                // the platform's id value.
                var value = id == null || id.StartsWith("@android:") ? 0 : Res.Id("Id", id.Substring(id.IndexOf('/') + 1));
                return value == 0 ? View.NoId : value;
            }
        }

        internal string Text(string name)
        {
            return Res.Resolve(this[name]);
        }

        /// <summary>A size attribute in pixels: match_parent -1, wrap_content -2, NNdp/NNsp/NNpx.</summary>
        internal int Size(string name)
        {
            var text = this[name];
            if (text == null || text == "wrap_content")
            {
                return -2;
            }
            if (text == "match_parent" || text == "fill_parent")
            {
                return -1;
            }
            var digits = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (!float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number))
            {
                return -2;
            }
            // Every unit but px is scaled by the display density, unlike Android, so sp ignores
            // the font scale and pt, in and mm count as dp; 12sp at density 2 gives (int)(24 +
            // 0.5) = 24.
            return text.EndsWith("px") ? (int)number : (int)(number * Android.Content.Res.Resources.System.DisplayMetrics.Density + 0.5f);
        }
    }
}
