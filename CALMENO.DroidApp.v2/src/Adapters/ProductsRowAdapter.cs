/*
 * Binds a product list to grid tiles sized so two fit across the screen. Each tile shows the name,
 * prices for the store's current city, rating, country flag, portions and weight, a cart counter,
 * an express icon, the favourite state and a thumbnail. OnCreateViewHolder inflates and sizes each
 * tile once and wires the title and favourite taps through the holder's current product.
 * OnBindViewHolder points the holder at a new product whenever it is reused. The cart callbacks
 * re-read the quantity from App.Store after calling the supplied action, so the counter shows the
 * store's count.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace CALMENO.DroidApp.v2.Adapters {
    public class ProductsRowAdapter : RecyclerView.Adapter {
        /// <summary>
        /// May be null; ItemCount then reports zero rows.
        /// </summary>
        List<Product> products;
        Action<int> itemclickAction;
        Action<int> addToCartAction;
        Action<int> removeFromCartAction;
        /// <summary>
        /// Receives the product SKU and name, not the Id the other callbacks get.
        /// </summary>
        Action<string, string> addremFavAction;

        public ProductsRowAdapter(List<Product> products, Action<int> clickAction, Action<int> addToCartAction, Action<int> removeFromCartAction, Action<string, string> addremFavAction) {
            this.products = products;
            this.itemclickAction = clickAction;
            this.addToCartAction = addToCartAction;
            this.removeFromCartAction = removeFromCartAction;
            this.addremFavAction = addremFavAction;
        }

        public override int ItemCount => products != null && products.Count > 0 ? products.Count : 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var product = products[position];
            var productHolder = (ProductRowView)holder;
            // Set first: the click handlers read holder.product at tap time, and the image
            // predicate below compares against it.
            productHolder.product = product;
            productHolder.title.Text = product.Name;
            // The result price comes first and the main price second, both worked out for the
            // current city and price increment.
            productHolder.prices.SetParams(product.GetResultPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), product.GetMainPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), "₽");

            // Hidden when the rating is null or not positive; the int cast drops any fractional
            // part.
            if (product.Ratio != null && product.Ratio > 0) {
                productHolder.ratio.Visibility = ViewStates.Visible;
                productHolder.ratio.Text = GUI.GetRatoString((int)product.Ratio);
            } else {
                productHolder.ratio.Visibility = ViewStates.Gone;
            }

            // The flag is hidden when no bitmap is returned for the country.
            var country = GUI.GetCountryFlagBitmap(product.ResultCountry);
            if (country != null) {
                productHolder.coutntryImage.SetImageBitmap(country);
                productHolder.coutntryImage.Visibility = ViewStates.Visible;
            } else {
                productHolder.coutntryImage.Visibility = ViewStates.Gone;
            }
            // With PortionsString "X" and Weight 250 this gives "X, 250 г."; with weight alone it
            // gives "250 г.".
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(product.PortionsString)) {
                sb.Append(product.PortionsString ?? "");
            }
            if (product.Weight != null) {
                if (!string.IsNullOrEmpty(product.PortionsString)) {
                    sb.Append(", ");
                }
                sb.Append($"{product.Weight.Value} г.");
            }

            // Empty only when both parts are missing, and then the whole line is hidden.
            if (string.IsNullOrEmpty(sb.ToString())) {
                productHolder.portionsWeight.Visibility = ViewStates.Gone;
            } else {
                productHolder.portionsWeight.Visibility = ViewStates.Visible;
                productHolder.portionsWeight.Text = sb.ToString();
            }

            // Each bind replaces the actions on the reused button, so taps always act on the
            // product bound now.
            if (product.InStockForCity(App.Store.CityId)) {
                productHolder.cartButton.SetActions(() => {
                    addToCartAction.Invoke(product.Id);
                    productHolder.cartButton.SetCount(App.Store.GetSameProductQuantityInCartById(product.Id), false);
                }, () => {
                    removeFromCartAction.Invoke(product.Id);
                    productHolder.cartButton.SetCount(App.Store.GetSameProductQuantityInCartById(product.Id), false);
                });
                // Sets the starting count for this product from the cart.
                productHolder.cartButton.SetCount(App.Store.GetSameProductQuantityInCartById(product.Id), false);
            } else {
                productHolder.cartButton.SetNotInStock();
            }

            // The express icon shows only outside demo mode, when the store offers express and the
            // product allows it in this city.
            if (App.DemoMode || !App.Store.ExpressAvailable || product.IsNotAvailableForExpress(App.Store.CityId)) {
                productHolder.exprIcon.Visibility = ViewStates.Gone;
            } else {
                productHolder.exprIcon.Visibility = ViewStates.Visible;
            }

            // The favourite is shown as set only outside demo mode and when the SKU is in the
            // favourites.
            GUI.SetFavIcon(productHolder.favIcon, (!App.DemoMode && App.Store.ProductInFavourite(product.SKU)));

            // The thumbnail loads on a thread-pool task. The predicate stays true only while this
            // holder still shows this product, because a rebind replaces holder.product.
            var task = Task.Run(async () => {
                await GUI.SetAsyncBitmap(productHolder.image, App.Store.ProductThumbUrl(product.Page), true, () => productHolder.product == product);
            });
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_block, parent, false);

            // With a 1080 px screen and 10 dp at 30 px, the width is (1080 - 30) / 2 = 525 px. The
            // height adds 140 dp, giving 525 + 420 = 945 px.
            view.LayoutParameters.Width = (GUI.WidthPx - GUI.ConvertDpToPixels(10)) / 2;
            view.LayoutParameters.Height = view.LayoutParameters.Width + GUI.ConvertDpToPixels(140);

            var imageView = view.FindViewById<ImageView>(Resource.Id.product_image);
            // The image is square and 10 dp narrower than the tile; with the numbers above it is
            // 495 × 495 px.
            imageView.LayoutParameters.Width = view.LayoutParameters.Width - GUI.ConvertDpToPixels(10);
            imageView.LayoutParameters.Height = imageView.LayoutParameters.Width;

            var favView = view.FindViewById<ImageView>(Resource.Id.product_fav);
            var prices = view.FindViewById<PricesView>(Resource.Id.product_prices_block);
            var ratio = view.FindViewById<TextView>(Resource.Id.product_ratio);
            var country = view.FindViewById<ImageView>(Resource.Id.product_country);
            var portionsWeight = view.FindViewById<TextView>(Resource.Id.product_weight_portions);
            var name = view.FindViewById<EditText>(Resource.Id.product_name);
            var addToCart = view.FindViewById<ItemCartView>(Resource.Id.product_buy);
            var productExpr = view.FindViewById<ImageView>(Resource.Id.product_expr);

            var viewHolder = new ProductRowView(view, itemclickAction) { 
                image = imageView,
                prices = prices,
                ratio = ratio,
                title = name,
                coutntryImage = country,
                portionsWeight = portionsWeight,
                cartButton = addToCart,
                favIcon = favView,
                exprIcon = productExpr
            };

            // These handlers are added once per holder, not per bind, so they don't pile up. They
            // read viewHolder.product at tap time, so a reused holder acts on its current product.
            viewHolder.title.Click += (e, a) => {
                itemclickAction(viewHolder.product.Id);
            };

            viewHolder.favIcon.Click += (e, a) => {
                addremFavAction(viewHolder.product.SKU, viewHolder.product.Name);
            };

            return viewHolder;
        }

        /// <summary>
        /// Raises no change notification, so the RecyclerView shows the new list only after a
        /// Notify call.
        /// </summary>
        internal void SetProducts(List<Product> products) {
            this.products = products;
        }
    }

    /// <summary>
    /// Holds the tile's view references and the product currently bound to it.
    /// </summary>
    public class ProductRowView : RecyclerView.ViewHolder {
        public ImageView image;
        public ImageView favIcon;
        public ImageView exprIcon;
        public PricesView prices;
        public EditText title;
        public TextView ratio;
        public ImageView coutntryImage;
        public TextView portionsWeight;
        public ItemCartView cartButton;

        public Product product;

        public ProductRowView(View view, Action<int> itemclickAction) : base(view) {
            view.Click += (sender, e) =>
            {
                // Ignores taps that come while no product is bound or no callback was given.
                if (itemclickAction != null && product != null) {
                    itemclickAction(product.Id);
                }
            };
        }
    }
}
