/*
 * Renders cart lines as rows with a name, unit prices, a row total, a quantity control and a
 * thumbnail. Prices and totals are computed at bind time from shared App.Store state: city, price
 * increment, cart promocode and user discount. Rows therefore show whatever that state holds when
 * they are bound. The quantity control passes add and remove taps to the caller's callbacks with
 * the product id. A refreshed list comes back through SetLines, which rebinds every row.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Adapters
{
    public class CartRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        List<CartLine> lines;
        Action<int, string, bool> addToCartAction;
        Action<int> removeFromCartAction;

        public CartRowAdapter(List<CartLine> lines, Action<int,string,bool> addToCartAction, Action<int> removeFromCartAction) : base()
        {
            this.addToCartAction = addToCartAction;
            this.removeFromCartAction = removeFromCartAction;
            this.lines = lines;
        }

        public override int ItemCount
        {
            get
            {

                return this.lines == null || this.lines.Count <= 0 ? 0 : this.lines.Count;
                
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var cartrow = this.lines[position];
            var productHolder = (CartRowView)holder;

            productHolder.line = cartrow;

            productHolder.name.Text = cartrow.Product.Name;
            // The result price for the store's city is passed first and the main price second,
            // both with a per-item ruble suffix.
            productHolder.prices.SetParams(cartrow.Product.GetResultPriceForCityID(App.Store.CityId, App.Store.PriceIncrement),
                cartrow.Product.GetMainPriceForCityID(App.Store.CityId, App.Store.PriceIncrement), 
                "₽/шт");
            // The row total receives the whole lines list as well as its own line, so other lines
            // in the cart can affect it.
            productHolder.totalsum.Text = $"{cartrow.GetRowResultSum(App.Store.CityId, App.Store.Cart.GetPromocode(), App.Store.Profile.UserDiscount, App.Store.PriceIncrement, lines)} ₽";


            // Actions are replaced on every bind, so a recycled quantity control acts on the
            // product it now shows.
            productHolder.cartButton.SetActions(
                () => this.addToCartAction(cartrow.Product.Id, cartrow.Product.Name, cartrow.Product.IsCertificate),
                () => this.removeFromCartAction(cartrow.Product.Id)
                );
            productHolder.cartButton.SetCount(cartrow.Quantity, false);

            // The thumbnail URL is built from the product's Page value.
            string productthumbImageurl = App.Store.ProductThumbUrl(cartrow.Product.Page);
            // The thumbnail loads asynchronously and may finish after the holder is rebound; then it
            // is dropped.
            Task.Run(async () => await GUI.SetAsyncBitmap(productHolder.image, productthumbImageurl, true, () => productHolder.line == cartrow));
        }
        /// <summary>
        /// Swaps in a new list and rebinds every row; a null list yields zero rows through
        /// ItemCount.
        /// </summary>
        internal void SetLines(List<CartLine> lines)
        {
            this.lines = lines;
            this.NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cartrowview, parent, false);
            var image = itemView.FindViewById<ImageView>(Resource.Id.shopping_cart_product_image);
            var prices = itemView.FindViewById<PricesView>(Resource.Id.shopping_cart_product_pricesview);
            var name = itemView.FindViewById<EditText>(Resource.Id.shopping_cart_product_name);
            var cartButton = itemView.FindViewById<ItemCartView>(Resource.Id.shopping_cart_product_cartview);
            var totalsum = itemView.FindViewById<TextView>(Resource.Id.shopping_cart_product_totalsum);
            
            var holder = new CartRowView(itemView) {
                image = image,
                prices = prices,
                name = name,
                cartButton = cartButton,
                totalsum = totalsum,
            };
            return holder;
        }
    }

    public class CartRowView : RecyclerView.ViewHolder
    {
        public ImageView image;
        public PricesView prices;
        public EditText name;
        public ItemCartView cartButton;
        public TextView totalsum;
        /// <summary>
        /// The CartLine bound last; the thumbnail loader compares against it to tell whether the
        /// holder has been rebound.
        /// </summary>
        public CartLine line;

        public CartRowView(View view) : base(view)
        {
            
        }
    }
}
