/*
 * Shows a review form for one product, with a star rating, free text and at most one photo, filled
 * in from a ReviewState when one is given. Sending and picking a photo both happen outside this
 * class. Either button packs the current rating, trimmed text and image URI into a new ReviewState
 * and passes it to the caller's action, so the entered values can be carried over. The view is
 * inflated and wired in OnResume, and SetStars and SetReviewImage redraw it from the ratio and
 * imageUrl fields after each change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Views;
using Xamarin.Essentials;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Modals
{
    class AddReviewModal : BaseModal
    {
        private Product product;

        /// <summary>
        /// Called by the submit button; the modal does not close itself after calling it.
        /// </summary>
        private Action<ReviewState> sendAction;        
        /// <summary>
        /// Called when the photo button is pressed while no image is attached.
        /// </summary>
        private Action<ReviewState> imageSelectBtnAction;
        /// <summary>
        /// Passed to the image adapter for taps on the attached photo.
        /// </summary>
        private Action<string> imageClickAction;

        private EditText reviewText;
        private LinearLayout imgBlock;
        private RecyclerView userImages;

        /// <summary>
        /// The single attached image; null means none, and it decides the photo button's label.
        /// </summary>
        private String imageUrl;
        /// <summary>
        /// Star rating, kept within 1 to 5 by the constructor and the star handlers.
        /// </summary>
        private int ratio;
        /// <summary>
        /// Text restored into the editor on resume and refreshed from it before each callback.
        /// </summary>
        private String savedText;

        private TextView star1;
        private TextView star2;
        private TextView star3;
        private TextView star4;
        private TextView star5;

        private AppCompatButton addremoveImageButton;
        /// <summary>
        /// A state rating outside 1 to 5 falls back to 5, so Ratio 0 or 7 both give 5, and so does
        /// a missing state.
        /// </summary>
        public AddReviewModal(String title, Product product, Action<ReviewState> sendAction, Action<ReviewState> imageSelectBtnAction, Action<string> imageClickAction, ReviewState state) : base("AddReview", title, false, true, 120) {
            this.product = product;
            this.sendAction = sendAction;
            this.imageSelectBtnAction = imageSelectBtnAction;
            this.imageClickAction = imageClickAction;
            
            if (state != null) {
                this.ratio = (state.Ratio > 0 && state.Ratio <= 5) ? state.Ratio : 5;
                this.savedText = state.Text;
                this.imageUrl = state.ImageUri;
            }
            else {
                this.ratio = 5;
            }
        }

        /// <summary>
        /// Inflates, wires and attaches the whole form on each resume, refilling it from ratio,
        /// savedText and imageUrl.
        /// </summary>
        public override void OnResume() {

            base.OnResume();

            View view = this.Inflater.Inflate(Resource.Layout.addreview, Container, false);

            EditText productTitle = view.FindViewById<EditText>(Resource.Id.productTitle);
            productTitle.Text = this.product.Name;
            Android.Widget.ImageView productImage = view.FindViewById<Android.Widget.ImageView>(Resource.Id.productImage);
            // The product thumbnail loads on the thread pool so the form shows without waiting for
            // it.
            Task.Run(async () => { await GUI.SetAsyncBitmap(productImage, App.Store.ProductThumbUrl(this.product.Page)); });
            
            this.star1 = view.FindViewById<TextView>(Resource.Id.star1);
            // Each star sets the rating to its own position and recolours all five.
            this.star1.Click += (e, a) => {
                this.ratio = 1;
                this.SetStars();
            };
            this.star2 = view.FindViewById<TextView>(Resource.Id.star2);
            this.star2.Click += (e, a) => {
                this.ratio = 2;
                this.SetStars();
            };
            this.star3 = view.FindViewById<TextView>(Resource.Id.star3);
            this.star3.Click += (e, a) => {
                this.ratio = 3;
                this.SetStars();
            };
            this.star4 = view.FindViewById<TextView>(Resource.Id.star4);
            this.star4.Click += (e, a) => {
                this.ratio = 4;
                this.SetStars();
            };
            this.star5 = view.FindViewById<TextView>(Resource.Id.star5);
            this.star5.Click += (e, a) => {
                this.ratio = 5;
                this.SetStars();
            };

            this.reviewText = view.FindViewById<EditText>(Resource.Id.feedbackText);
            if (!String.IsNullOrEmpty(this.savedText)) {
                this.reviewText.Text = this.savedText;
            }

            this.imgBlock = view.FindViewById<LinearLayout>(Resource.Id.imagesblock);
            this.userImages = view.FindViewById<RecyclerView>(Resource.Id.userImages);
            this.userImages.SetLayoutManager(new LinearLayoutManager(GUI.Activity, (int)Android.Widget.Orientation.Horizontal, false));
            
            this.addremoveImageButton = view.FindViewById<AppCompatButton>(Resource.Id.selectImagesButton);
            this.addremoveImageButton.Click += (e, a) => {
                this.addremoveImageButtonAction();
            };

            AppCompatButton submit = view.FindViewById<AppCompatButton>(Resource.Id.feedBackSubmitButton);
            submit.Click += (e, a) => {
                // Nothing is sent when no action was supplied.
                if (this.sendAction != null) {
                    this.savedText = this.reviewText.Text.Trim();
                    this.sendAction(new ReviewState() {
                        Ratio = this.ratio,
                        Text = this.savedText,
                        ImageUri = this.imageUrl
                    });                    
                }
            };

            this.SetStars();
            this.SetReviewImage();
            
            this.AddContentView(view);
        }

        
        /// <summary>
        /// Acts as a toggle. With no image it saves the text and asks the caller to pick one; with
        /// an image it removes it and redraws.
        /// </summary>
        private void addremoveImageButtonAction() {            
            if (String.IsNullOrEmpty(this.imageUrl)) {
                if (this.imageSelectBtnAction != null) {
                    this.savedText = this.reviewText.Text.Trim();
                    this.imageSelectBtnAction(new ReviewState() {
                        Ratio = this.ratio,
                        Text = this.savedText,
                        ImageUri = this.imageUrl
                    });
                }
            }
            else {
                this.imageUrl = null;
                this.SetReviewImage();
            }
        }
        
        /// <summary>
        /// Shows the one image through a single-item SmallImagesAdapter and changes the button to
        /// "remove". If building it throws, the image is dropped so the view and imageUrl agree
        /// again.
        /// </summary>
        private void SetReviewImage() {            
            if (this.imageUrl != null) {
                try {
                    List<String> images = new List<string>();
                    images.Add(this.imageUrl);
                    SmallImagesAdapter adapter = new SmallImagesAdapter(images, this.imageClickAction, true);
                    this.userImages.SetAdapter(adapter);
                    this.imgBlock.Visibility = ViewStates.Visible;
                    this.addremoveImageButton.Text = "Убрать фото";
                }
                catch(Exception e) {
                    this.imgBlock.Visibility = ViewStates.Gone;
                    this.imageUrl = null;
                    this.addremoveImageButton.Text = "Добавить фото";
                }
            }
            else {
                this.imgBlock.Visibility = ViewStates.Gone;
                this.addremoveImageButton.Text = "Добавить фото";
            }
        }

        /// <summary>
        /// Colours stars 1 to ratio red and the rest grey; for example, ratio 3 gives stars 1 to 3
        /// red and 4 and 5 grey. A value outside 1 to 5 leaves the colours unchanged.
        /// </summary>
        private void SetStars() {
            Color selectedColor = Color.ParseColor("#ED1C24");
            Color unSelectedColor = Color.ParseColor("#EAEAEA");
            switch (this.ratio ) {
                case 1: {
                    this.star1.SetTextColor(selectedColor);
                    this.star2.SetTextColor(unSelectedColor);
                    this.star3.SetTextColor(unSelectedColor);
                    this.star4.SetTextColor(unSelectedColor);
                    this.star5.SetTextColor(unSelectedColor);
                    break;
                }
                case 2: {
                    this.star1.SetTextColor(selectedColor);
                    this.star2.SetTextColor(selectedColor);
                    this.star3.SetTextColor(unSelectedColor);
                    this.star4.SetTextColor(unSelectedColor);
                    this.star5.SetTextColor(unSelectedColor);
                    break;
                }
                case 3: {
                    this.star1.SetTextColor(selectedColor);
                    this.star2.SetTextColor(selectedColor);
                    this.star3.SetTextColor(selectedColor);
                    this.star4.SetTextColor(unSelectedColor);
                    this.star5.SetTextColor(unSelectedColor);
                    break;
                }
                case 4: {
                    this.star1.SetTextColor(selectedColor);
                    this.star2.SetTextColor(selectedColor);
                    this.star3.SetTextColor(selectedColor);
                    this.star4.SetTextColor(selectedColor);
                    this.star5.SetTextColor(unSelectedColor);
                    break;
                }
                case 5: {
                    this.star1.SetTextColor(selectedColor);
                    this.star2.SetTextColor(selectedColor);
                    this.star3.SetTextColor(selectedColor);
                    this.star4.SetTextColor(selectedColor);
                    this.star5.SetTextColor(selectedColor);
                    break;
                }
                default: {
                    break;
                }
            }
        }
    }
}
