/*
 * Drives the catalog side of the app and compares what its lists show with values computed from
 * the server's state in _app.State, such as categories by OrderNumber, products by price for a
 * city, search hits, and feedback authors by date. Screens are reached through AppFixture helpers
 * and through log lines written after a recorded mark of Runtime.Lines. Some tests first change
 * that state, through a product sync time, an HTML page's markup or a held server connection, to
 * see how the app copes. The partial AppFixture adds HoldServer, which ties up the server with an
 * unfinished raw HTTP request until its returned action sends the rest.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2;
using CALMENO.DroidApp.v2.Static;
using StandIn;
using Xunit;
using static CALMENO.Tests.AppFixture;

namespace CALMENO.Tests
{
    /// <summary>
    /// The catalog side of the app driven through its screens: the catalog tab, the city, search,
    /// categories and their order, the product page with its reviews, and favourites.
    /// </summary>
    [Collection("Store server")]
    public class AppCatalogTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// One fixture instance, with its app and server state, is shared by every test of the
        /// class.
        /// </summary>
        readonly AppFixture _app;

        public AppCatalogTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The server product with this SKU; First throws if the state has none.
        /// </summary>
        Product P(string sku)
        {
            return _app.State.Products.First(p => p.SKU == sku);
        }

        /// <summary>
        /// The child count of a list, read on the UI thread, or -1 when the list isn't on screen,
        /// so a missing list is never taken for an empty one.
        /// </summary>
        static int Rows(int listId)
        {
            return Runtime.Invoke(() => AppFixture.Find<RecyclerView>(listId)?.ChildCount ?? -1);
        }

        [Fact]
        public void CatalogShowsTheCitysBannersNewsAndCategoriesAndABannerOpensItsPage()
        {
            _app.Start();

            // The expectations use city 2's banners; six category rows mark the catalog as loaded.
            AppFixture.WaitFor(() => Rows(Resource.Id.categorysRV) == 6);
            // Categories must show in ascending OrderNumber, and the new-products strip must show
            // only products flagged ForceNew, in state order.
            Assert.Equal(_app.State.Categories.OrderBy(c => c.OrderNumber).Select(c => c.Name), Texts(Resource.Id.categorysRV, Resource.Id.category_title));
            Assert.Equal(_app.State.Products.Where(p => p.ForceNew).Select(p => p.Name), Texts(Resource.Id.newsRV, Resource.Id.prod_name_tv));
            Assert.Equal(_app.State.Banners[2].Count, Rows(Resource.Id.bannersRV));
            // The first banner opens a category page titled "Торты" and the second the page of
            // product CAKE-001; back returns to the catalog between them.
            Tap(Resource.Id.bannersRV, 0);
            AppFixture.WaitFor(() => Text(Resource.Id.action_title) == "Торты");
            AppFixture.Click(Resource.Id.action_back);
            Tap(Resource.Id.bannersRV, 1);
            AppFixture.WaitFor(() => Text(Resource.Id.action_title) == P("CAKE-001").Name);
        }

        [Fact]
        public void WebLinkBannerOpensTheServersHtmlPage()
        {
            _app.Start();
            // The third banner's uri names the page: its file name without extension is the Guid
            // key of the server's HTML pages.
            var page = _app.State.HtmlPages[Guid.Parse(Path.GetFileNameWithoutExtension(_app.State.Banners[2][2].uri))];
            // A colour in the page's style is shown as part of the page.
            page.Message = page.Message.Replace("<h1>", "<h1 style=\"color:#ED1C24\">");

            // The page is changed before the tap, and the web view's data must equal the changed
            // markup exactly.
            Tap(Resource.Id.bannersRV, 2);

            AppFixture.WaitFor(() => AppFixture.Find<WebView>(Resource.Id.cc_modal_htmlcontent_webview)?.Data == page.Message);
            Assert.Equal(page.Title, Text(Resource.Id.headertext));
        }

        /// <summary>
        /// A catalogue older than its sync interval is fetched again when the tab opens, and the
        /// tab waits for it, however slow the server, instead of reporting a failed sync.
        /// </summary>
        [Fact]
        public void CatalogTabSyncsAStaleCatalogueBeforeShowingIt()
        {
            _app.Start();
            // MinValue makes the stored catalogue older than any sync interval, so the next visit
            // to the tab has to sync.
            App.Store.Catalog.ProductSyncTime = DateTime.MinValue;
            var mark = Runtime.Lines.Count;

            // The server is held before the tabs switch, so the sync request has to wait; leaving
            // for favourites and coming back opens the catalog tab again.
            var release = _app.HoldServer();
            AppFixture.Tab(Resource.Id.navigation_favs);
            AppFixture.Tab(Resource.Id.navigation_catalog);
            // A dialog line shows that the tab is waiting on the sync; the 300 ms sleep keeps the
            // server held a little longer before the release.
            AppFixture.WaitForLine(mark, "dialog");
            Thread.Sleep(300);
            release();

            AppFixture.WaitFor(() => Rows(Resource.Id.categorysRV) == 6);
            // After the release the catalog loads in full, no sync is pending, and no logged line
            // carries an error text.
            Assert.False(App.Store.SyncCatalogNeed);
            Assert.DoesNotContain(Runtime.Lines.Skip(mark), l => l.Contains("Ошибка"));
        }

        [Fact]
        public async Task AnotherCityRebuildsTheCatalogWithItsPricesAndIsSavedForTheUser()
        {
            var ivan = _app.State.Users.First(u => u.Login == "ivan");
            // The city at index 1 of the server's list, whose id and price increment are used
            // below.
            var city = _app.State.Cities[1];
            _app.Start(await _app.SignIn("ivan", "cake456"));
            AppFixture.WaitFor(() => Rows(Resource.Id.categorysRV) == 6);

            AppFixture.Click(Resource.Id.city_selector);
            // The selector lists every server city in state order; tapping the second row and
            // continuing switches to that city.
            Assert.Equal(_app.State.Cities.Select(c => c.Name), Texts(Resource.Id.selectcityRecyclerView, Resource.Id.shop_radiotitle));
            Tap(Resource.Id.selectcityRecyclerView, 1);
            AppFixture.Click(Resource.Id.continuebutton);

            // City 1 has no express delivery and excludes the sweets.
            AppFixture.WaitFor(() => Rows(Resource.Id.categorysRV) == 4);
            Assert.Equal(city.Name, Text(Resource.Id.city_chooser_city_text));
            Assert.Equal(_app.State.Banners[city.Id].Count, Rows(Resource.Id.bannersRV));
            // The only new product shown is PAST-001, priced for the city with its increment and
            // followed by " ₽".
            Assert.Equal(new[] { P("PAST-001").GetResultPriceForCityID(city.Id, city.PriceIncrement) + " ₽" }, Texts(Resource.Id.newsRV, Resource.Id.resultPrice));
            // The chosen city is also saved on the server for the signed-in user.
            Assert.Equal(city.Id, ivan.CityId);
        }

        [Fact]
        public void SearchListsTheMatchingProductsAndOpensOne()
        {
            _app.Start();
            // Expected hits come from the server's own search, mapped to names in the order of its
            // ids.
            var found = _app.State.Search("торт").Select(id => _app.State.Products.First(p => p.Id == id).Name).ToArray();

            AppFixture.Click(Resource.Id.action_right);
            AppFixture.Type(Resource.Id.searcheditext, "торт");
            AppFixture.Click(Resource.Id.searchbtn);

            AppFixture.WaitFor(() => Rows(Resource.Id.searchresults) == found.Length);
            Assert.Equal(found, Texts(Resource.Id.searchresults, Resource.Id.search_row_name));
            // A query with no hits empties the list.
            AppFixture.Type(Resource.Id.searcheditext, "пицца");
            AppFixture.Click(Resource.Id.searchbtn);
            AppFixture.WaitFor(() => Rows(Resource.Id.searchresults) == 0);
            // Searching the same word again after an empty result refills the list; tapping its
            // second row opens that product.
            AppFixture.Type(Resource.Id.searcheditext, "торт");
            AppFixture.Click(Resource.Id.searchbtn);
            AppFixture.WaitFor(() => Rows(Resource.Id.searchresults) == found.Length);
            Tap(Resource.Id.searchresults, 1);
            AppFixture.WaitFor(() => Text(Resource.Id.action_title) == found[1]);
        }

        /// <summary>
        /// A search asks the server behind the please-wait dialog; a blank one shows the empty
        /// list at once.
        /// </summary>
        [Fact]
        public void BlankSearchSendsNothing()
        {
            _app.Start();
            AppFixture.Click(Resource.Id.action_right);
            var mark = Runtime.Lines.Count;

            // Only spaces are typed; after 300 ms no dialog may have been logged, and the list
            // must be present and empty, 0 rather than -1.
            AppFixture.Type(Resource.Id.searcheditext, "   ");
            AppFixture.Click(Resource.Id.searchbtn);

            Thread.Sleep(300);
            Assert.DoesNotContain(Runtime.Lines.Skip(mark), l => l.StartsWith("dialog"));
            Assert.Equal(0, Rows(Resource.Id.searchresults));
        }

        [Fact]
        public void CategoryListsItsProductsInTheChosenOrder()
        {
            _app.Start();
            // Products of category 1 that are in stock for city 2, which the cakes page lists by
            // default.
            var cakes = _app.State.Products.Where(p => p.CategoryIds.Contains(1) && p.InStockForCity(2)).ToList();

            Tap(Resource.Id.categorysRV, 1);
            AppFixture.WaitFor(() => Text(Resource.Id.action_title) == "Торты");
            // By default they are listed by descending Popularity.
            Assert.Equal(cakes.OrderByDescending(p => p.Popularity).Select(p => p.Name), Texts(Resource.Id.itemsRV, Resource.Id.product_name));
            AppFixture.Click(Resource.Id.orderButton);
            // The sort rows are tapped by the enum's numeric value, so their order must match
            // CatalogOrder; ascending price is chosen and confirmed.
            Tap(Resource.Id.sosrecycleview, (int)CatalogOrder.ByPriceAsc);
            AppFixture.Click(Resource.Id.continuebutton);

            Assert.Equal(CatalogOrder.ByPriceAsc.GetEnumDescription(), Text(Resource.Id.orderButton, Resource.Id.titleTextView));
            // The order button then shows the enum's description, and the list sorts by the city-2
            // price without increment.
            Assert.Equal(cakes.OrderBy(p => p.GetResultPriceForCityID(2, 0)).Select(p => p.Name), Texts(Resource.Id.itemsRV, Resource.Id.product_name));
        }

        [Fact]
        public void ProductPageShowsPriceStockDescriptionReviewsAndImages()
        {
            _app.Start();
            var cake = P("CAKE-003");
            // Authors of the product's feedback, newest first, as both lists must show them.
            var authors = _app.State.Reviews[cake.SKU].OrderByDescending(r => r.Date).Select(r => r.Author).ToArray();

            Tap(Resource.Id.newsRV, 0);

            // The product page shows the first five authors; the full list, opened by the show-all
            // button, shows every author.
            AppFixture.WaitFor(() => Rows(Resource.Id.productReviewsRV) == 5);
            Assert.Equal(authors.Take(5), Texts(Resource.Id.productReviewsRV, Resource.Id.review_author_name));
            Assert.Equal(cake.Name, Text(Resource.Id.productNameTV));
            Assert.Equal($"{cake.GetResultPriceForCityID(2, 0)} ₽", Text(Resource.Id.resutpriceTV));
            Assert.Equal(cake.GetQuantityStringForCityID(2), Text(Resource.Id.stockstringTV));
            // The image list holds one more row than the server's stored images for the SKU, e.g.
            // 3 stored images give 4 rows.
            Assert.Equal(1 + _app.State.Images[cake.SKU].Count, Rows(Resource.Id.productLayoutIamgeRV));
            AppFixture.Click(Resource.Id.productFullInfoBtn);
            Assert.Contains(cake.Excerpt, Text(Resource.Id.modalproddesc));
            Assert.Equal(ViewStates.Visible, AppFixture.Find<View>(Resource.Id.productShowAllReviewsBtn).Visibility);
            AppFixture.Click(Resource.Id.productShowAllReviewsBtn);
            Assert.Equal(authors, Texts(Resource.Id.reviewslist, Resource.Id.review_author_name));
            Tap(Resource.Id.productLayoutIamgeRV, 0);
            // Tapping the first image opens a viewer whose bitmap must load.
            AppFixture.WaitFor(() => AppFixture.Find<ImageView>(Resource.Id.image_view)?.Bitmap != null);
        }

        [Fact]
        public async Task ReviewWithRatingAndPhotoReachesTheServer()
        {
            _app.Start(await _app.SignIn("anna", "sweet123"));
            // A small file in the temp folder is handed to the picker as the chosen photo, and its
            // bytes are later compared with what the server stored.
            var photo = Path.Combine(Path.GetTempPath(), "review-photo.png");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            var mark = Runtime.Lines.Count;

            // The second new product opens, and the feedback sent from it is filed under PAST-001
            // on the server.
            Tap(Resource.Id.newsRV, 1);
            AppFixture.Click(Resource.Id.productaddReviewBtn);
            AppFixture.Click(Resource.Id.star4);
            AppFixture.Type(Resource.Id.feedbackText, "Свежие и хрустящие");
            AppFixture.Click(Resource.Id.selectImagesButton);
            AppFixture.WaitForLine(mark, "intent android.intent.action.CHOOSER");
            // The chooser intent is answered with an Ok result carrying the file's uri, as a
            // picker would return it.
            Runtime.Answer(Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("file://" + photo)));
            // The image button's text changes to offer removing the photo once the photo is
            // attached.
            AppFixture.WaitFor(() => Text(Resource.Id.selectImagesButton) == "Убрать фото");
            AppFixture.Click(Resource.Id.feedBackSubmitButton);

            AppFixture.WaitForLine(mark, "Отзыв отправлен");
            // Single fails unless exactly one pending entry exists for the product; its text and
            // its rating from the fourth star must match, and its stored image must match the file
            // bytes.
            var review = _app.State.PendingReviews["PAST-001"].Single();
            Assert.Equal(("Свежие и хрустящие", 4), (review.Content, review.Rating));
            Assert.Equal(File.ReadAllBytes(photo), _app.State.ReviewImages[review.Image]);
        }

        [Fact]
        public async Task HeartsAddAndRemoveFavouritesOnTheServerAndTheTabListsThem()
        {
            var anna = _app.State.Users.First(u => u.Login == "anna");
            _app.Start(await _app.SignIn("anna", "sweet123"));

            Tap(Resource.Id.categorysRV, 1);
            // Taps the heart inside the second product row; the server favourites become CAKE-001
            // and CAKE-002, in that order.
            Tap(Resource.Id.itemsRV, 1, Resource.Id.product_fav);
            AppFixture.WaitFor(() => App.Store.ProductInFavourite("CAKE-002"));
            Assert.Equal(new[] { "CAKE-001", "CAKE-002" }, anna.Favourites);
            AppFixture.Tab(Resource.Id.navigation_favs);
            // The favourites tab lists them in the server's order.
            Assert.Equal(anna.Favourites.Select(sku => P(sku).Name), Texts(Resource.Id.favouriteslistrw, Resource.Id.product_name));
            Tap(Resource.Id.favouriteslistrw, 0);
            // The heart of the product page, and the catalog tab at once while it is saved.
            var mark = Runtime.Lines.Count;
            // The product page's heart and the catalog tab run in one UI-thread call, so the page
            // is gone before the removal answers.
            Runtime.Invoke(() =>
            {
                AppFixture.Click(Resource.Id.action_right);
                AppFixture.Tab(Resource.Id.navigation_catalog);
            });

            // The removal must still reach the server, leave no please-wait dialog open and log no
            // error line.
            AppFixture.WaitFor(() => !App.Store.ProductInFavourite("CAKE-001"));
            Assert.Equal(new[] { "CAKE-002" }, anna.Favourites);
            AppFixture.WaitFor(() => Runtime.Dialogs.All(d => d.FindViewById(Resource.Id.dialog_pleasewait_message) == null));
            Assert.DoesNotContain(Runtime.Lines.Skip(mark), l => l.StartsWith("error "));
        }

        [Fact]
        public void HeartAsksAGuestToSignIn()
        {
            _app.Start();
            Tap(Resource.Id.categorysRV, 1);
            var mark = Runtime.Lines.Count;

            // A guest's heart only asks the guest to sign in, and the favourites tab shows its
            // blank state.
            Tap(Resource.Id.itemsRV, 0, Resource.Id.product_fav);

            AppFixture.WaitForLine(mark, "Необходимо войти");
            AppFixture.Tab(Resource.Id.navigation_favs);
            Assert.Equal("Вы не вошли", Text(Resource.Id.blankstateviewtitle));
        }
    }

    public partial class AppFixture
    {
        /// <summary>
        /// Keeps the server busy (it answers one request at a time) with a request whose body
        /// comes only when the returned action runs, so the app's requests wait until then.
        /// </summary>
        public Action HoldServer()
        {
            // Connects straight to the server's host and port with a raw socket, outside the app.
            var url = new Uri(Url);
            var client = new TcpClient(url.Host, url.Port);
            // Sends only the headers of a POST that announces a 2-byte body, so the server waits
            // for that body.
            client.GetStream().Write(Encoding.ASCII.GetBytes($"POST /products/reviews HTTP/1.1\r\nHost: {url.Authority}\r\nContent-Length: 2\r\n\r\n"));
            // A short pause lets the server take up this request before the caller goes on.
            Thread.Sleep(200);
            return () =>
            {
                // The action sends the two body bytes, waits for at least one byte of the reply so
                // the request has been answered, and then closes the connection.
                client.GetStream().Write(Encoding.ASCII.GetBytes("{}"));
                client.GetStream().ReadAtLeast(new byte[1024], 1);
                client.Dispose();
            };
        }
    }
}
