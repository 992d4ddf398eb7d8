/*
 * Shows review rows with the author, a rating string, a date, the text and an optional horizontal
 * image strip. When a comment has an image, every bind builds a new SmallImagesAdapter holding the
 * single URL that App.Store resolves for it. A tap on that image passes its URL to
 * imageClickAction.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;

namespace CALMENO.DroidApp.v2.Adapters {
    public class ReviewRowAdapter : RecyclerView.Adapter {
        List<Comment> comments;
        Action<string> imageClickAction;

        /// <summary>
        /// A null or empty comment list yields zero rows.
        /// </summary>
        public override int ItemCount => comments != null && comments.Count > 0 ? comments.Count : 0;

        public ReviewRowAdapter(List<Comment> comments, Action<string> imageClickAction) {
            this.comments = comments;
            this.imageClickAction = imageClickAction;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var comment = comments[position];
            var holderItem = (ReviewRowView)holder;
            holderItem.author.Text = comment.Author;
            holderItem.ratio.Text = GUI.GetRatoString(comment.Rating);
            // Shows a two-digit day, month and year separated by dots.
            holderItem.reviewDate.Text = comment.Date.ToString("dd.MM.yy");
            holderItem.reviewText.Text = comment.Content;
            // The layout manager and adapter are set again on each bind because the holder may
            // have shown another review. The false flag makes the strip load the image remotely.
            if (!string.IsNullOrEmpty(comment.Image)) {
                holderItem.reviewImages.Visibility = ViewStates.Visible;

                holderItem.reviewImages.SetLayoutManager(new LinearLayoutManager(GUI.Activity, LinearLayoutManager.Horizontal, false));
                var images = new List<string> { App.Store.UserReviewImage(comment.Image) };
                var adapter = new SmallImagesAdapter(images, imageClickAction, false);
                holderItem.reviewImages.SetAdapter(adapter);

            } else {
                // Hiding the strip stops a reused holder from showing the previous review's
                // images.
                holderItem.reviewImages.Visibility = ViewStates.Gone;

            }

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.review_row, parent, false);

            // Each child view is looked up once here, so binds only assign values.
            var viewHolder = new ReviewRowView(view) { 
                author = view.FindViewById<TextView>(Resource.Id.review_author_name),
                ratio = view.FindViewById<TextView>(Resource.Id.review_ratio),
                reviewDate = view.FindViewById<TextView>(Resource.Id.review_date),
                reviewText = view.FindViewById<EditText>(Resource.Id.review_text),
                reviewImages = view.FindViewById<RecyclerView>(Resource.Id.review_images)
            };

            return viewHolder;
        }
    }

    public class ReviewRowView : RecyclerView.ViewHolder {
        public TextView author;
        public TextView ratio;
        public TextView reviewDate;
        public EditText reviewText;
        public RecyclerView reviewImages;

        public ReviewRowView(View view) : base(view) {
        }
    }
}
