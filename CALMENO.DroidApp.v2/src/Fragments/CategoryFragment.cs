/*
 * Shows the products of one category in a two-column grid, with a button that changes the sort
 * order. The id constructor stores the category id in Arguments. This lets OnCreate look the
 * category up again when Android recreates the fragment through the parameterless constructor.
 * Each resume reloads the products and creates a new adapter. Picking a sort order updates
 * App.Store.SortOrder, the button caption and the list held by the existing adapter.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;

namespace CALMENO.DroidApp.v2.Fragments
{
    public class CategoryFragment : BaseFragment
    {
        Category category;
        List<Product> products;
        RecyclerView itemsRV;
        ProductsRowAdapter productsAdapter;

        // Android recreates the fragment through this constructor, with the Arguments kept.
        public CategoryFragment() : base("Category")
        {
        }

        /// <summary>
        /// The (int) cast unboxes categoryId, so any value that is not a boxed int throws
        /// InvalidCastException.
        /// </summary>
        public CategoryFragment(object categoryId) : base("Category")
        {
            category = App.Store.GetCategoryById((int)categoryId);
            Arguments = new Bundle();
            Arguments.PutInt("categoryId", (int)categoryId);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps the instance found by the constructor and falls back to the saved id only
            // after recreation.
            category = category ?? App.Store.GetCategoryById(Arguments.GetInt("categoryId"));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_category, container, false);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ShowBack = true;
            ShowSearch = true;
            Title = category.Name;
            var orderButton = view.FindViewById<IconButtonView>(Resource.Id.orderButton);
            orderButton.SetParams(App.Store.SortOrderByCategory(category.Id).GetEnumDescription(), "\uF107", () => {
                // Closes any open sort modal before creating a new one, so at most one is shown
                // from this button.
                if (modal != null)
                    modal.Close();
                modal = new SelectSortOrderModal("Сортировка", App.Store.SortOrderByCategory(category.Id), (so) => {
                    App.Store.SortOrder = so;
                    orderButton.SetTitle(App.Store.SortOrderByCategory(category.Id).GetEnumDescription());
                    products = App.Store.GetProductsByCategory(category.Id);
                    // The whole list is replaced, so the entire data set is announced as changed
                    // rather than single rows.
                    productsAdapter.SetProducts(products);
                    productsAdapter.NotifyDataSetChanged();
                });
                modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
            }, true, "#212121", "#212121", true, 13f);

            products = App.Store.GetProductsByCategory(category.Id);

            itemsRV = view.FindViewById<RecyclerView>(Resource.Id.itemsRV);
            itemsRV.SetLayoutManager(new GridLayoutManager(Activity, 2));
            productsAdapter = new ProductsRowAdapter(products, (i) => {
                ParentActivity.ReplaceFragment(FragmentType.Product, i);
            }, (i) => {
                var p = App.Store.GetProductById(i);
                AddToCart(i, p.Name, p.IsCertificate);
            }, (i) =>
            {
                App.Store.RemoveFromCartById(i, 1);
                GUI.UpdateBadge();
            },
            (s, n) => {
                AddRemoveFavourite(s, n, () => {
                    // First throws if the SKU is not in the current list. The index lets only that
                    // cell be redrawn.
                    var p = products.First(p => p.SKU == s);
                    var ind = products.IndexOf(p);
                    productsAdapter.NotifyItemChanged(ind);
                }, true);
            });

            itemsRV.SetAdapter(productsAdapter);
        }
    }
}
