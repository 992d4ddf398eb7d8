/*
 * Builds the catalog home screen: a horizontal strip of banners, a horizontal list of new products
 * fetched with a count of 20, and a two-column grid of categories. On each resume, OnResume checks
 * App.Store.SyncCatalogNeed. If it is set, the fragment syncs products, banners, cities and
 * company info in parallel before building the lists. Otherwise it builds them straight from the
 * store. The sync counts as failed if the flag is still set afterwards, and a retry dialog then
 * reruns it. Choosing a different city saves it, reloads that city's banners and calls OnResume
 * again so the screen is rebuilt.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ClassLibrary.Utils;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;

namespace CALMENO.DroidApp.v2.Fragments
{
    public class CatalogFragment : BaseFragment
    {
        /// <summary>
        /// Starts hidden behind a fade and is faded in only after all three lists have their
        /// adapters.
        /// </summary>
        RelativeLayout contentcontainer;
        RecyclerView bannersRV;
        RecyclerView newsRV;
        /// <summary>
        /// Kept as a field so the favourite callback can refresh a single row after the toggle
        /// completes.
        /// </summary>
        NewsRowAdapter newsAdapter;
        RecyclerView categorysRV;

        public CatalogFragment() : base("Catalog")
        {

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// SyncCatalogAndBanners is the work delegate of GUI.OperationPWAction, and the second
        /// delegate runs after it. Each retry calls this method again, and this code sets no limit
        /// on retries.
        /// </summary>
        private void SyncAndSet()
        {
            Task.Run(async () =>
            {
                await GUI.OperationPWAction(null, () =>
                {
                    SyncCatalogAndBanners();
                }, () =>
                {
                    // SyncCatalogNeed is read again after the sync, so a flag that is still set is
                    // treated as a server error instead of building lists from stale data.
                    if (App.Store.SyncCatalogNeed)
                    {
                        Alerts.ShowDialogMessage(ParentActivity, "Ошибка", "Произошла ошибка при получении данных с сервера", "Повторить",
                            () => {
                                SyncAndSet();
                            }, null, null, true);
                        return;
                    }
                    else
                        Initalize();
                });
            });
        }

        /// <summary>
        /// Starts the five store calls concurrently and blocks the calling background thread until
        /// all of them finish. If any call faults, WaitAll throws an AggregateException once every
        /// task has ended.
        /// </summary>
        private void SyncCatalogAndBanners()
        {
            // Task.Run unwraps the async lambdas, so WaitAll and ContinueWhenAll below wait for the
            // store calls to complete before SyncCatalogNeed is read again.
            var tasks = new[] {
                Task.Run(async () => {
                    await App.Store.SyncProducts();
                }),
                Task.Run(async () => {
                    await App.Store.SyncBanners();
                }),
                Task.Run(async () => {
                    await App.Store.GetBannersForCity(false);
                }),
                Task.Run(async () => {
                    await App.Store.SyncCitys();
                }),
                Task.Run(async () => {
                    await App.Store.SyncCompanyInfo();
                })
            };
            // This continuation only logs and is not awaited, so the log line may appear after
            // WaitAll has already returned.
            Task.Factory.ContinueWhenAll(
                tasks,
                (completedTasks) => {
                    App.Log.LogInfo("sync completed");
                });
            Task.WaitAll(tasks);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_catalog, container, false);
            return view;
        }

        /// <summary>
        /// Initalize runs either at once or later after a background sync. The header fields below
        /// are set immediately in both cases.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ShowSearch = true;
            if (App.Store.SyncCatalogNeed)
                SyncAndSet();
            else
                Initalize();
            // In demo mode the method returns before the city header, the city picker action and
            // the notification check are set up.
            if (App.DemoMode)
            {
                HideLeftButton = true;
                Title = "Каталог";
                return;
            }
            Title = null;
            CityText = App.Store.SelectedCity.Name;
            CitySelectAction = () => { CitySelection(); };
            CheckForNotifications();
        }

        /// <summary>
        /// Looks up the views and creates new adapters on every call, so each resume rebuilds all
        /// lists from the current store data.
        /// </summary>
        void Initalize()
        {
            contentcontainer = view.FindViewById<RelativeLayout>(Resource.Id.contentcontainer);

            bannersRV = view.FindViewById<RecyclerView>(Resource.Id.bannersRV);
            bannersRV.SetLayoutManager(new LinearLayoutManager(Activity, (int)Orientation.Horizontal, false));
            var bannersAdapter = new BannerRowAdapter(App.Store.Banners, (b) =>
            {
                switch (b.LinkType)
                {
                    case BannerLinkType.Category:
                        Category c = App.Store.Catalog.GetCategoryByUrl(b.uri);
                        if (c != null)
                            ParentActivity.ReplaceFragment(FragmentType.Category, c.Id);
                        break;
                    case BannerLinkType.Product:
                        Product p = App.Store.Catalog.GetProductByUrl(b.uri);
                        if (p != null)
                            ParentActivity.ReplaceFragment(FragmentType.Product, p.Id);
                        break;
                    case BannerLinkType.WebLink:
                        // Takes the text after the last '/' up to the first '.' and parses it as a
                        // Guid. For example, "a/b/<id>.html" yields "<id>". With no '/',
                        // LastIndexOf returns -1, so the whole string is used. If parsing fails,
                        // the tap does nothing.
                        if (Guid.TryParse(b.uri[(b.uri.LastIndexOf("/") + 1)..].Split('.').First(), out Guid contentid))
                        {
                            MessageResponse message = null;
                            Task.Run(async () =>
                            {
                                await GUI.OperationPWFunc(null, async () =>
                                {
                                    // The closure assigns message here, and the completion
                                    // delegate reads it to decide whether to show the modal.
                                    message = await App.Device.GetHtmlMessage(contentid);
                                }, () =>
                                {
                                    if (message != null)
                                        new HtmlContentModal(message.Title, message.Message).Show(ParentActivity.SupportFragmentManager, null);
                                });
                            });
                        }
                        break;
                }
            });
            bannersRV.SetAdapter(bannersAdapter);

            var iconTitleNews = view.FindViewById<IconTitleView>(Resource.Id.iconTitleNews);
            iconTitleNews.SetParams("Новинки", "\uF005", "#ED1C24");

            var newproducts = App.Store.GetNewProducts(20);

            newsRV = view.FindViewById<RecyclerView>(Resource.Id.newsRV);
            newsRV.SetLayoutManager(new LinearLayoutManager(Activity, (int)Orientation.Horizontal, false));
            // The four callbacks, in order, open the product, add one to the cart, remove one from
            // the cart and update the badge, and toggle the favourite.
            newsAdapter = new NewsRowAdapter(newproducts, (i) => {
                ParentActivity.ReplaceFragment(FragmentType.Product, i);
            }, (i) =>
            {
                var p = App.Store.GetProductById(i);
                AddToCart(i, p.Name, p.IsCertificate);
            }, (i) => {
                App.Store.RemoveFromCartById(i, 1);
                GUI.UpdateBadge();
            },
            (s, n) => {
                AddRemoveFavourite(s, n, () => {
                    // First throws if no product has this SKU. The index is used to redraw only
                    // the changed row.
                    var p = newproducts.First(p => p.SKU == s);
                    var ind = newproducts.IndexOf(p);
                    newsAdapter.NotifyItemChanged(ind);
                }, false);
            });
            newsRV.SetAdapter(newsAdapter);

            var categorys = App.Store.Catalog.GetOrdersCategories();

            var iconTitleCat = view.FindViewById<IconTitleView>(Resource.Id.iconTitleCat);
            iconTitleCat.SetParams("Категории", "\uF009", "#212121");
            categorysRV = view.FindViewById<RecyclerView>(Resource.Id.categorysRV);
            categorysRV.SetLayoutManager(new GridLayoutManager(Activity, 2));
            categorysRV.NestedScrollingEnabled = false;
            var categorysAdapter = new CategoryRowAdapter(categorys, (id) => {
                ParentActivity.ReplaceFragment(FragmentType.Category, id);
            });
            categorysRV.SetAdapter(categorysAdapter);
            FadeInView(contentcontainer);

            // On a first run with no city chosen, the city picker opens automatically, except in
            // demo mode.
            if (!App.DemoMode && App.Store.CityIsNotSet)
                CitySelection();
        }

        /// <summary>
        /// The modal passes the chosen city id. Nothing happens unless the id differs from the
        /// current one or no city is set yet.
        /// </summary>
        private void CitySelection()
        {
            OpenSelectCityModal((i) =>
            {
                if (App.Store.SelectedCityId != i || App.Store.CityIsNotSet)
                {
                    Task.Run(async () => {
                        await GUI.OperationPWFunc(null, async () => {
                            await App.SetCity(i);
                            await App.Store.GetBannersForCity(true);
                        }, () => {
                            GUI.PopallControllers();
                            // Calling OnResume again refreshes the city caption and rebuilds the
                            // banners and lists for the new city.
                            OnResume();
                        });
                    });
                }
            });
        }
    }
}
