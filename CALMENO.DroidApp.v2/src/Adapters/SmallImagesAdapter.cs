/*
 * Shows a horizontal list of thumbnails from URI strings. The local flag picks between loading
 * each image from a local path and loading it asynchronously. Each bind installs a click action on
 * the holder that captures that entry's URI. The holder's single row click handler calls it.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Adapters {
    public class SmallImagesAdapter : RecyclerView.Adapter {
        private bool local;
        List<string> imageUris;
        Action<string> imageClickAction;

        /// <summary>
        /// Unlike the other adapters, the list is not null-checked here, so it must not be null.
        /// </summary>
        public override int ItemCount => imageUris.Count;

        public SmallImagesAdapter(List<string> imageUris, Action<string> imageClickAction, bool local) {
            this.imageUris = imageUris;
            this.imageClickAction = imageClickAction;
            this.local = local;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var imageUri = imageUris[position];
            var smallImageHolder = (SmallImagesRowView)holder;
            // A null or empty entry clears the image and click action the holder had before.
            if (!string.IsNullOrEmpty(imageUri)) {

                if (local) {
                    GUI.SetBitmapLocal(smallImageHolder.imageView, imageUri);
                } else {
                    // The load runs on a thread-pool task that is not awaited.
                    var task = Task.Run(async () => {
                        await GUI.SetAsyncBitmap(smallImageHolder.imageView, imageUri, true);
                    });
                }

                if (imageClickAction != null) {
                    // Captures this entry's URI so a tap reports the image now shown.
                    smallImageHolder.clickAction = () => {
                        imageClickAction(imageUri);
                    };
                }
            } else {
                smallImageHolder.imageView.SetImageBitmap(null);
                smallImageHolder.clickAction = null;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.review_small_image, parent, false);
            var imageView = view.FindViewById<ImageView>(Resource.Id.review_image);
            var viewHolder = new SmallImagesRowView(view) { imageView = imageView };
            return viewHolder;
        }
    }

    public class SmallImagesRowView : RecyclerView.ViewHolder {
        public ImageView imageView;
        public Action clickAction;

        /// <summary>
        /// The handler is registered once and does nothing while clickAction is null.
        /// </summary>
        public SmallImagesRowView(View view) : base(view) {
            view.Click += (e, a) => {
                if (clickAction != null) {
                    clickAction();
                }
            };
        }
    }
}
