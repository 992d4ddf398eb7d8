// Stands in for Google Material's BottomNavigation, Navigation and Badge: the bottom bar with the items of
// its app:menu resource, whose selection calls the listener, and the badges it keeps per item.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Badge;
using Java.Lang;

namespace Google.Android.Material.Navigation
{
    public partial class NavigationBarView : FrameLayout
    {
        /// <summary>
        /// Keeps the bar's selected item id, its item-selected listener and one badge per menu item
        /// id, made on first request; the items come from the menu resource named by app:menu, and
        /// the first item starts out selected.
        /// </summary>
        private readonly Dictionary<int, BadgeDrawable> badges = new Dictionary<int, BadgeDrawable>();
        private IOnItemSelectedListener listener;
        private int selectedItemId;

        public NavigationBarView(Context context) : this(context, null) { }

        /// <summary>Reads the items of the app:menu="@menu/NAME" resource.</summary>
        public NavigationBarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menu = (attrs as StandIn.AttributeSet)?["menu"];
            Menu = new StandIn.Menu(menu == null ? null : StandIn.Res.File("menu", menu.Substring(menu.IndexOf('/') + 1)));
            selectedItemId = Menu.Size() > 0 ? Menu.GetItem(0).ItemId : 0;
        }

        /// <summary>
        /// The defStyleAttr argument is dropped in this stub, unlike Material, which applies it as
        /// the default style attribute when it builds the view.
        /// </summary>
        public NavigationBarView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        protected NavigationBarView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMenu Menu { get; }

        /// <summary>Selecting an item of the menu (again or not) calls the listener, as a tap does.</summary>
        public int SelectedItemId
        {
            get
            {
                return selectedItemId;
            }
            set
            {
                var item = Menu.FindItem(value);
                if (item != null && (listener == null || listener.OnNavigationItemSelected(item)))
                {
                    selectedItemId = value;
                }
            }
        }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener)
        {
            this.listener = listener;
        }

        public BadgeDrawable GetOrCreateBadge(int menuItemId)
        {
            if (!badges.TryGetValue(menuItemId, out var badge))
            {
                badges[menuItemId] = badge = new BadgeDrawable();
            }
            return badge;
        }

        public partial interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    [Register("com.google.android.material.bottomnavigation.BottomNavigationView")]
    public partial class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context) { }
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public BottomNavigationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected BottomNavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Google.Android.Material.Badge
{
    public partial class BadgeDrawable : Drawable
    {
        internal BadgeDrawable() : base(0, -1, -1)
        {
        }

        public int BackgroundColor { get; set; }

        public int Number { get; set; }

        public bool IsVisible { get; private set; } = true;

        public void SetVisible(bool visible)
        {
            IsVisible = visible;
        }
    }
}
