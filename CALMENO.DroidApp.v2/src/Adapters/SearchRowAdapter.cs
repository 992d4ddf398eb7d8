/*
 * Lists search results, each showing a thumbnail, the name and the prices for the current city.
 * The holder keeps only the product Id. A tap on the row or on the name hands that Id to
 * selectResultAction, and the image loader compares against it to tell whether its result is still
 * current.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Android.Resource;

namespace CALMENO.DroidApp.v2.Adapters {
    class SearchRowAdapter : RecyclerView.Adapter {
        List<Product> foundProducts;
        Action<int> selectResultAction;

        public SearchRowAdapter(List<Product> foundProducts, Action<int> selectResultAction) {
            this.foundProducts = foundProducts;
            this.selectResultAction = selectResultAction;
        }

        /// <summary>
        /// A null or empty result list yields zero rows.
        /// </summary>
        public override int ItemCount => foundProducts != null && foundProducts.Count > 0 ? foundProducts.Count : 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var product = foundProducts[position];
            var holderView = (SearchRowView)holder;
            // Stored first so taps and the image predicate below see this product's Id.
            holderView.id = product.Id;
            holderView.prodName.Text = product.Name;
            holderView.prodPrices.SetParams(product.GetResultPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), product.GetMainPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), "₽");
            // The predicate is true only while the holder still carries this product's Id.
            var task = Task.Run(async () => {
                await GUI.SetAsyncBitmap(holderView.prodImage, App.Store.ProductThumbUrl(product.Page), true, () => holderView.id == product.Id);
            });

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.search_row_view, parent, false);

            var imageView = view.FindViewById<ImageView>(Resource.Id.search_row_image);
            var name = view.FindViewById<EditText>(Resource.Id.search_row_name);
            var prices = view.FindViewById<PricesView>(Resource.Id.search_row_prices);

            var viewHolder = new SearchRowView(view, selectResultAction) { prodImage = imageView, prodName = name, prodPrices = prices };

            // The name field gets its own handler and passes the same Id as a tap on the row.
            viewHolder.prodName.Click += (e, a) => {
                selectResultAction(viewHolder.id);
            };

            return viewHolder;
        }
    }

    public class SearchRowView : RecyclerView.ViewHolder {
        public int id;
        public ImageView prodImage;
        public EditText prodName;
        public PricesView prodPrices;

        /// <summary>
        /// The handler reads id at tap time, so it follows whatever product was bound last.
        /// </summary>
        public SearchRowView(View view, Action<int> itemclickAction) : base(view) {
            view.Click += (sender, e) =>
            {
                if (itemclickAction != null) {
                    itemclickAction(id);
                }
            };
        }
    }
}
