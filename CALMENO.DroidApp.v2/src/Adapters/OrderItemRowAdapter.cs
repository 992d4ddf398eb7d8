/*
 * Shows an order's lines as rows with the name, the quantity in pieces, the discounted line sum in
 * rubles and a product thumbnail. Each thumbnail comes from the store's product for the line's
 * SKU. A line whose SKU is not found gets an empty image, so a recycled row does not keep the
 * previous picture. The adapter has no click handling and never changes its list.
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
    class OrderItemRowAdapter : RecyclerView.Adapter
    {
        List<OrderItemLine> lines;

        public OrderItemRowAdapter(List<OrderItemLine> lines)
        {
            this.lines = lines;
        }

        public override int ItemCount
        {
            get
            {
                // A null list reports zero rows.
                return lines != null && lines.Count > 0 ? lines.Count : 0;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var orderline = lines[position];
            var oih = holder as OrderItemViewHolder;
            oih.prodcutName.Text = orderline.Name;
            oih.productCount.Text = $"{orderline.Quantity} шт.";
            // The sum is formatted with the current culture's number rules, followed by a space
            // and the ruble sign.
            oih.productSum.Text = $"{orderline.LineSumwDiscount} ₽";
            var product = App.Store.GetProductBySKU(orderline.SKU);
            if (product != null)
                System.Threading.Tasks.Task.Run(async () => await GUI.SetAsyncBitmap(oih.productImage, App.Store.ProductThumbUrl(product.Page), true));
            else
                oih.productImage.SetImageBitmap(null);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Reuses the cart row layout; its views are found once here and kept on the holder, so
            // binding needs no lookups.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cartItemRow, parent, false);

            ImageView prodimage = itemView.FindViewById<ImageView>(Resource.Id.prodimageview);
            EditText prodcutName = itemView.FindViewById<EditText>(Resource.Id.prodcutname);
            TextView productCount = itemView.FindViewById<TextView>(Resource.Id.itemcount);
            TextView productSum = itemView.FindViewById<TextView>(Resource.Id.itemTotalPrice);
            var view = new OrderItemViewHolder(itemView) { productImage = prodimage, prodcutName = prodcutName, productSum = productSum, productCount = productCount };
            return view;
        }
    }

    public class OrderItemViewHolder : RecyclerView.ViewHolder
    {
        internal ImageView productImage;
        internal EditText prodcutName;
        internal TextView productCount;
        internal TextView productSum;

        public OrderItemViewHolder(View view) : base(view) { }
    }
}
