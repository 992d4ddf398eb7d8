/*
 * Lists products as rows showing the name, the result and main price for the store's current city,
 * an optional rating, a favourite icon, a cart counter and a thumbnail. The caller supplies
 * callbacks for opening a product, adding it to or removing it from the cart, and toggling a
 * favourite. The adapter passes these callbacks either product ids or SKU and name. Click handlers
 * are wired once in OnCreateViewHolder and read the holder's product field. OnBindViewHolder sets
 * that field on every bind, so a recycled row always acts on its current product.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary;

namespace CALMENO.DroidApp.v2.Adapters
{
    public class NewsRowAdapter : RecyclerView.Adapter
    {
        List<Product> products;
        Action<int> itemclickAction;
        Action<int> addToCartAction;
        Action<int> removeFromCartAction;
        Action<string, string> addremFavAction;

        public NewsRowAdapter(List<Product> products, Action<int> clickAction, Action<int> addToCartAction, Action<int> removeFromCartAction, Action<string, string> addremFavAction)
        {
            this.products = products;
            this.itemclickAction = clickAction;
            this.addToCartAction = addToCartAction;
            this.removeFromCartAction = removeFromCartAction;
            this.addremFavAction = addremFavAction;
        }

        public override int ItemCount
        {
            get
            {
                // A null list reports zero rows instead of throwing.
                return products != null && products.Count > 0 ? products.Count : 0;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var product = products[position];
            var productHolder = holder as NewsProductRowView;
            // This must be set first, because the click handlers and the thumbnail check below
            // both read this field.
            productHolder.product = product;
            productHolder.title.Text = product.Name;
            // Both prices use the store's CityId and PriceIncrement: the result price is the first
            // argument and the main price the second, each shown with a ruble sign.
            productHolder.prices.SetParams(product.GetResultPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), product.GetMainPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), "₽");
            // A null or non-positive rating hides the text, and a positive one shows it again;
            // both branches are needed because holders are reused.
            if (product.Ratio != null && product.Ratio > 0)
            {
                productHolder.ratio.Visibility = ViewStates.Visible;
                productHolder.ratio.Text = GUI.GetRatoString((int)product.Ratio);
            }
            else productHolder.ratio.Visibility = ViewStates.Gone;

            // New cart actions are set on each bind, capturing this product. After the callback
            // changes the cart, the counter is read back from the store rather than adjusted
            // locally.
            productHolder.cartButton.SetActions(() =>
            {
                addToCartAction(product.Id);
                productHolder.cartButton.SetCount(App.Store.GetSameProductQuantityInCartById(product.Id), false);
            },
            () =>
            {
                removeFromCartAction(product.Id);
                productHolder.cartButton.SetCount(App.Store.GetSameProductQuantityInCartById(product.Id), false);
            });
            // Sets the counter to the cart quantity at bind time, before any tap.
            productHolder.cartButton.SetCount(App.Store.GetSameProductQuantityInCartById(product.Id), false);

            // In demo mode the icon always shows as not favourite, whatever the store holds.
            GUI.SetFavIcon(productHolder.favIcon, !App.DemoMode && App.Store.ProductInFavourite(product.SKU));

            // The thumbnail loads on a background task; if the holder is rebound to another product
            // before it ends, the late image is dropped.
            System.Threading.Tasks.Task.Run(async () => await GUI.SetAsyncBitmap(productHolder.image, App.Store.ProductThumbUrl(product.Page), true, () => productHolder.product == product));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.newsItemRow, parent, false);

            var image = itemView.FindViewById<ImageView>(Resource.Id.prodImageView);
            var favIcon = itemView.FindViewById<ImageView>(Resource.Id.ratingIcon);
            var prices = itemView.FindViewById<Views.PricesView>(Resource.Id.prodPrice);
            var ratio = itemView.FindViewById<TextView>(Resource.Id.ratingtextview);
            var title = itemView.FindViewById<EditText>(Resource.Id.prod_name_tv);
            var cartbtn = itemView.FindViewById<Views.ItemCartView>(Resource.Id.productcart_button);

            // The row click action goes to the holder constructor, while title and favourite
            // clicks are wired here.
            var view = new NewsProductRowView(itemView, itemclickAction) { image = image, favIcon = favIcon, prices = prices, ratio = ratio, title = title, cartButton = cartbtn };
            view.title.Click += (e, a) => itemclickAction(view.product.Id);
            view.favIcon.Click += (e, a) => addremFavAction(view.product.SKU, view.product.Name);
            return view;
        }
    }

    public class NewsProductRowView : RecyclerView.ViewHolder
    {
        public Product product;
        public ImageView image;
        public ImageView favIcon;
        public Views.PricesView prices;
        public EditText title;
        public TextView ratio;
        public Views.ItemCartView cartButton;

        public NewsProductRowView(View view, Action<int> itemclickAction) : base(view)
        {
            view.Click += (object sender, EventArgs e) =>
            {
                if (itemclickAction != null && product != null)
                    itemclickAction(product.Id);
            };
        }
    }
}
