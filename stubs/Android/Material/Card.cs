// Stands in for Google.Android.Material.Card of the Material Components binding: the card view,
// plus the Button, FloatingActionButton and Tabs namespaces that the app imports without using a
// type.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.CardView.Widget;

namespace Google.Android.Material.Card
{
    [Register("com.google.android.material.card.MaterialCardView")]
    public partial class MaterialCardView : CardView
    {
        public MaterialCardView(Context context) : base(context) { }
        public MaterialCardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MaterialCardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}

// CheckboxView and CitySelectorView import these namespaces but use none of their types; an
// internal type is enough for the namespace to exist in this assembly's metadata.
namespace Google.Android.Material.Button
{
    internal static class ImportOnly { }
}

namespace Google.Android.Material.FloatingActionButton
{
    internal static class ImportOnly { }
}

namespace Google.Android.Material.Tabs
{
    internal static class ImportOnly { }
}
