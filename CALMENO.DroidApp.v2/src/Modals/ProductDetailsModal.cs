/*
 * Shows a product's name, its HTML description and its thumbnail in a modal. The content is
 * inflated and added in OnResume rather than in OnCreateView. The image is loaded on a background
 * task while the text is already in place.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Opengl;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using Java.Net;
using System;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Modals
{
    internal class ProductDetailsModal : BaseModal
    {
        private Product product;
        private ProductDescripton productDescription;

        public ProductDetailsModal(string title, Product product, ProductDescripton productDescription) : base("ProductDetailsModal",title,true,true,120)
        {
            this.product = product;
            this.productDescription = productDescription;
        }

        public override void OnResume()
        {
            base.OnResume();

            View inflatedView = Inflater.Inflate(Resource.Layout.modalproductdetails, Container, false);

            AppCompatTextView description = inflatedView.FindViewById<AppCompatTextView>(Resource.Id.modalproddesc);
            // Legacy HTML mode turns the description markup into styled text for the view.
            description.TextFormatted = Html.FromHtml(productDescription.Description, FromHtmlOptions.ModeLegacy);

            EditText name = inflatedView.FindViewById<EditText>(Resource.Id.modalprodcname);
            name.Text = product.Name;

            ImageView productImage = inflatedView.FindViewById<ImageView>(Resource.Id.modalprodimage);

            // The load runs off the UI thread and is not awaited, so the content is added before
            // the image arrives.
            Task.Run(async () =>
            {
                // The thumbnail URL is derived from the product's Page value.
                await GUI.SetAsyncBitmap(productImage, App.Store.ProductThumbUrl(product.Page), true);
            });

            AddContentView(inflatedView);
        }
    }
}
