/*
 * Shows a row of images from a list of URLs, loading each one in the background with false as the
 * flag the thumbnail adapters pass as true. AddImageUrls appends more URLs and reports only the
 * new range to the RecyclerView. A tap calls the caller's action with that image's URL, when an
 * action was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary;

namespace CALMENO.DroidApp.v2.Adapters
{
    class ProductImageRowAdapter : RecyclerView.Adapter
    {
        List<string> imgageUrls;
        Action<string> clickAction;

        public ProductImageRowAdapter(List<string> imgageUrls, Action<string> clickAction)
        {
            this.imgageUrls = imgageUrls;
            this.clickAction = clickAction;
        }

        public override int ItemCount
        {
            get
            {
                // A null list reports zero rows.
                return imgageUrls != null && imgageUrls.Count > 0 ? imgageUrls.Count : 0;
            }
        }

        public void AddImageUrls(List<string> imageUrls)
        {
            // The inserted range starts at the old count, so 3 existing URLs plus 2 new ones
            // inserts positions 3 and 4; the list must be non-null here.
            var startPosition = imgageUrls.Count;
            imgageUrls.AddRange(imageUrls);
            NotifyItemRangeInserted(startPosition, imgageUrls.Count() - startPosition);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var imageurl = imgageUrls[position];
            var imageHolder = holder as ImageRowView;
            // When the adapter has no action, holders keep a null clickAction and taps do nothing.
            if (clickAction != null)
                imageHolder.clickAction = () => clickAction(imageurl);
            System.Threading.Tasks.Task.Run(async () => await GUI.SetAsyncBitmap(imageHolder.imageView, imageurl, false));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.imageRow, parent, false);

            var image = itemView.FindViewById<ImageView>(Resource.Id.prodImageView);

            var view = new ImageRowView(itemView) { imageView = image };
            return view;
        }
    }

    public class ImageRowView : RecyclerView.ViewHolder
    {
        public ImageView imageView;
        public Action clickAction;

        public ImageRowView(View view) : base(view)
        {
            // The handler reads clickAction at tap time, so it uses the action set by the latest
            // bind.
            view.Click += (e, a) =>
            {
                if (this.clickAction != null)
                    this.clickAction();
            };
        }
    }
}
