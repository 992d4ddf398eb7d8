/*
 * Shows a strip of product thumbnails, one for each entry of the product list given at
 * construction. OrderRowAdapter builds one per order from SKUs looked up in the store.
 * OnCreateViewHolder inflates a row and keeps its image view in a ContentsRowView.
 * OnBindViewHolder then starts a background thumbnail load for that product, or clears the image.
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
    public class ContentsRowAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The list is kept by reference, not copied, and ItemCount reads its Count on each call.
        /// </summary>
        List<Product> products;

        public override int ItemCount
        {
            get
            {
                return this.products.Count;
            }
        }

        public ContentsRowAdapter(List<Product> products)
        {
            this.products = products;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Indexing assumes the position is below ItemCount, which RecyclerView guarantees for
            // binds.
            Product row = products[position];
            var contentHolder = holder as ContentsRowView;
            // Rows can be null, since the list maps SKUs through the store lookup; those rows show
            // no image.
            if (row?.Page != null)
                System.Threading.Tasks.Task.Run(async () => await GUI.SetAsyncBitmap(contentHolder.imageView, App.Store.ProductThumbUrl(row.Page), true));
            else
                contentHolder.imageView.SetImageBitmap(null);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Passing false for attachToRoot lets RecyclerView attach the inflated row itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.contentRow, parent, false);

            var image = itemView.FindViewById<ImageView>(Resource.Id.prodcontentView);
            var view = new ContentsRowView(itemView) { imageView = image };
            return view;
        }
    }

    public class ContentsRowView : RecyclerView.ViewHolder
    {
        public ImageView imageView;

        public ContentsRowView(View view) : base(view) { }
    }
}
