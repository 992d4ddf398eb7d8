// Stands in for Android's menu resources: the items of a Resources/menu/NAME.xml file.
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Java.Lang;

namespace StandIn
{
    /// <summary>The items of a Resources/menu/NAME.xml file (android:id, android:title).</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<Item> items;

        internal Menu(string path)
        {
            var root = path == null ? null : System.Xml.Linq.XDocument.Load(path).Root;
            // Only top-level item elements are read; unlike Android's MenuInflater, items inside a
            // group or a submenu are left out.
            items = root == null ? new List<Item>() : root.Elements().Where(e => e.Name.LocalName == "item").Select(e => new Item(new AttributeSet(e))).ToList();
        }

        public int Size()
        {
            return items.Count;
        }

        public IMenuItem GetItem(int index)
        {
            return items[index];
        }

        public IMenuItem FindItem(int id)
        {
            return items.FirstOrDefault(i => i.ItemId == id);
        }

        private sealed class Item : Java.Lang.Object, IMenuItem
        {
            internal Item(AttributeSet attrs)
            {
                ItemId = attrs.Id;
                TitleFormatted = new Chars(attrs.Text("title"));
            }

            public int ItemId { get; }

            public ICharSequence TitleFormatted { get; }
        }
    }
}
