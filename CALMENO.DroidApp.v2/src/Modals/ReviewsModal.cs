/*
 * Shows a product's name and thumbnail together with a list of review comments, in a modal whose
 * tag and title come from the caller. The content is built in OnResume. The review adapter
 * receives imageClickAction, and the product image loads in a background task that the method does
 * not wait for.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;



using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Modals
{
    public class ReviewsModal : BaseModal
    {
        private List<Comment> reviews;
        private Product product;
        private Action<string> imageClickAction;

        /// <summary>
        /// Unlike the other modals, tag and title are the last parameters and are passed to the
        /// base constructor in reverse order.
        /// </summary>
        public ReviewsModal(List<Comment> reviews, Product product, Action<string> imageClickAction, string tag, string title) : base(tag, title, true, true, 120)
        {
            this.reviews = reviews;
            this.product = product;
            this.imageClickAction = imageClickAction;
        }

        public override void OnResume()
        {
            base.OnResume();

            View inflatedView = Inflater.Inflate(Resource.Layout.modalreviews, Container, false);

            EditText pname = inflatedView.FindViewById<EditText>(Resource.Id.pname);
            pname.Text = product.Name;
            ImageView productImage = inflatedView.FindViewById<ImageView>(Resource.Id.imgproduct);

            RecyclerView reviewlist = inflatedView.FindViewById<RecyclerView>(Resource.Id.reviewslist);
            reviewlist.SetLayoutManager(new LinearLayoutManager(Activity));
            // Nested scrolling is off so the review list does not scroll on its own inside the
            // modal content.
            reviewlist.NestedScrollingEnabled = false;
            ReviewRowAdapter reviewsadapter = new ReviewRowAdapter(reviews, imageClickAction);
            reviewlist.SetAdapter(reviewsadapter);

            // Not awaited, so the reviews and name show before the thumbnail does.
            Task.Run(async () =>
            {
                await GUI.SetAsyncBitmap(productImage, App.Store.ProductThumbUrl(product.Page), true);
            });

            AddContentView(inflatedView);
        }
    }
}
