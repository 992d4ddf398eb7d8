/*
 * Shows the user's favourite products in a two-column grid, or a blank placeholder with a call to
 * action when there is nothing to show. The product list is taken once in the constructor, and
 * each resume rebuilds the grid and adapter over it. Adapter callbacks send taps to the product
 * screen and cart changes to the store and badge. Favourite toggles redraw the single row that
 * changed.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Fragments
{
    /// <summary>
    /// Фрагмент с любимыми товарами
    /// </summary>
    class FavouritesFragment : BaseFragment
    {
        // слои с содержимым
        private RelativeLayout contentcontainer;
        // товары
        private List<Product> products;
        // основной список
        private RecyclerView itemsRV;
        private ProductsRowAdapter productsAdapter;

        public FavouritesFragment() : base(FragmentType.Favourites.ToString())
        {
            // Evaluated once, when the fragment is constructed, not on each resume; in demo mode
            // an empty list is used instead of the store's favourites.
            products = App.DemoMode ? new List<Product>() : App.Store.UserFavourites;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_favourites, container, false);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            HideLeftButton = true;
            HideRightButton = true;
            Title = "Избранное";

            contentcontainer = view.FindViewById<RelativeLayout>(Resource.Id.favouritescontentcontainer);
            itemsRV = view.FindViewById<RecyclerView>(Resource.Id.favouriteslistrw);

            // A new layout manager and adapter are set on every resume, so the grid is rebuilt
            // from the current contents of products.
            itemsRV.SetLayoutManager(new GridLayoutManager(Activity, 2));
            
            // Demo mode leads to a login prompt, while a null or empty list leads to a prompt to
            // open the catalog. In each case the content is hidden and the method returns before
            // any adapter is created, so productsAdapter can remain null.
            if (App.DemoMode || products is null || products.Count == 0)
            {
                RelativeLayout blankcontainer = view.FindViewById<RelativeLayout>(Resource.Id.favouritesblankcontainer);

                contentcontainer.Visibility = ViewStates.Gone;
                // Stretches the placeholder to GUI.HeightPx so it fills that height.
                blankcontainer.LayoutParameters.Height = GUI.HeightPx;

                if (App.DemoMode)
                {
                    ShowBlankView("Вы не вошли", "Для добавления товаров в избранное выполните вход или регистрацию", "Войти",
                            () => OpenAuthModal(),
                            blankcontainer, null, null);
                }
                else
                {
                    ShowBlankView("В избранном пока ничего нет", "Добавьте любимые товары в избранное в каталоге", "В Каталог",
                            () => ParentActivity.SwitchToNavigationItem(FragmentType.Catalog),
                            blankcontainer, null, null);
                }                
                return;
            }

            // The product-tap and cart callbacks receive the product id i; the favourite toggle
            // receives the SKU s and n instead.
            productsAdapter = new ProductsRowAdapter(products,
                clickAction: (i) =>
                {
                    ParentActivity.ReplaceFragment(FragmentType.Product, i);
                },
                addToCartAction: (i) =>
                {
                    // Looks the product up again in the store to get the name and certificate flag
                    // AddToCart needs; the empty callback means nothing here reacts after adding.
                    Product p = App.Store.GetProductById(i);
                    AddToCart(i, p.Name, p.IsCertificate, () => { });
                },
                removeFromCartAction: (i) =>
                {
                    // Each tap removes one unit, then the cart badge is refreshed.
                    App.Store.RemoveFromCartById(i, 1);
                    GUI.UpdateBadge();
                },
                addremFavAction: (s, n) =>
                {
                    AddRemoveFavourite(s, n, () => 
                    {
                        // Finds the row by SKU so only that row is rebound; if the toggled SKU
                        // belongs to the third product, ind is 2 and row 2 is redrawn.
                        int ind = products.IndexOf(products.First(p => p.SKU == s));
                        productsAdapter.NotifyItemChanged(ind);
                    },
                    false);
                });

            itemsRV.SetAdapter(productsAdapter);

            // The fade-in and the notification check are reached only on the non-empty path.
            FadeInView(contentcontainer);

            // Проверка наличия отложенных уведомлений
            CheckForNotifications();
        }
    }
}
