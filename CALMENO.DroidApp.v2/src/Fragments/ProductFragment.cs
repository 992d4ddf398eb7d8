/*
 * Shows one product's detail screen. The product is looked up in App.Store by id. OnResume fills
 * the views with the name, rating, city prices and parameters. It then loads reviews, the full
 * description and extra images in the background and updates the review list and image carousel on
 * the UI thread. The product must be set, either by the id constructor or in OnCreate from the
 * "productId" argument, before OnResume runs, and OnResume also needs the view inflated in
 * OnCreateView. Writing a review goes through AddReviewModal, and reviewState keeps the draft
 * while that modal is closed for image picking and then reopened.
 */
using System;
using System.Collections.Generic;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.ClassLibrary;
using Android.OS;
using Android.Views;
using Android.Util;
using Android.Widget;
using CALMENO.ClassLibrary.Static;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Adapters;
using System.Linq;
using System.Threading.Tasks;
using CALMENO.DroidApp.v2.Modals;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;
using CALMENO.DroidApp.v2.Classes;

namespace CALMENO.DroidApp.v2.Fragments
{
    public class ProductFragment : BaseFragment
    {
        /// <summary>
        /// Read from App.Store by id; OnResume reads its members directly, so it must be set by
        /// then.
        /// </summary>
        Product product;
        /// <summary>
        /// Filled by the background load in OnResume; it stays null until that load finishes, and
        /// while null the full-info button shows a message instead of the modal.
        /// </summary>
        ProductDescripton description;

        List<Comment> comments;
        List<string> additionalImages;

        RecyclerView iamgesRV;
        TextView reviesCounter;

        /// <summary>
        /// Draft review (text, rating, image path) kept between openings of AddReviewModal; passed
        /// back in when the modal is rebuilt and reset to null only after a successful send.
        /// </summary>
        ReviewState reviewState;

        // Android recreates the fragment through this constructor, with the Arguments kept.
        public ProductFragment() : base("Product")
        {
        }

        /// <summary>
        /// productId must be a boxed int, since both casts unbox it directly. The id is also stored
        /// in Arguments so the parameterless constructor path can find the product again in
        /// OnCreate.
        /// </summary>
        public ProductFragment(object productId) : base("Product")
        {
            product = App.Store.GetProductById((int)productId);
            reviewState = null;
            Arguments = new Bundle();
            Arguments.PutInt("productId", (int)productId);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps the product set by the id constructor; after recreation the field is null, so
            // it is loaded again from the saved argument.
            product = product ?? App.Store.GetProductById(Arguments.GetInt("productId"));


        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Stored in the shared view field, which OnResume uses to find every child view.
            view = inflater.Inflate(Resource.Layout.ProductFragmentLayout, container, false);


            return view;
        }

        /// <summary>
        /// All binding, handlers and background loads are set up again each time the fragment
        /// resumes, not once at creation.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ShowBack = true;
            Title = product.Name;
            FavForProductIconSku = product.SKU;


            iamgesRV = view.FindViewById<RecyclerView>(Resource.Id.productLayoutIamgeRV);
            // Makes the carousel square, with a side of screen width minus 32dp. For example, a
            // 1080px screen where 32dp converts to 96px gives 984x984.
            iamgesRV.LayoutParameters.Width = GUI.WidthPx - GUI.ConvertDpToPixels(32);
            iamgesRV.LayoutParameters.Height = iamgesRV.LayoutParameters.Width;
            iamgesRV.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Horizontal, false));


            // The carousel starts with only the main image; extra images are added to this same
            // adapter once they load. Tapping an image opens it in the image modal.
            ProductImageRowAdapter imagesAdapter = new ProductImageRowAdapter(new List<string>() {App.Store.ProductImageUrl(product.MainImage)}, (url) => {
                OpenImageModal(product.Name, url, false);
            });
            iamgesRV.SetAdapter(imagesAdapter);

            EditText productNameTV = view.FindViewById<EditText>(Resource.Id.productNameTV);
            productNameTV.Text = product.Name;

            TextView productRatingTV = view.FindViewById<TextView>(Resource.Id.productBlockRatingTV);
            reviesCounter = view.FindViewById<TextView>(Resource.Id.productBlockRevCounter);
            reviesCounter.Visibility = ViewStates.Gone;
            
            // Ratio is nullable; the rating is shown only when it is positive and is truncated to
            // int before formatting, otherwise the label is hidden.
            if (product.Ratio != null && product.Ratio > 0)
                productRatingTV.Text = GUI.GetRatoString((int)product.Ratio).ToString();
            else
                productRatingTV.Visibility = ViewStates.Gone;

            ProductCartBlockView productCartBlock = view.FindViewById<ProductCartBlockView>(Resource.Id.productFragmentCartBlock);
            // Every price, quantity and stock value is taken for the store's current city id, with
            // App.Store.PriceIncrement passed to the two price lookups.
            productCartBlock.SetParams(
                product.GetResultPriceForCityID(App.Store.CityId, App.Store.PriceIncrement),
                product.GetMainPriceForCityID(App.Store.CityId, App.Store.PriceIncrement),
                product.GetQuantityRatioForCityID(App.Store.CityId), 
                product.GetQuantityStringForCityID(App.Store.CityId), 
                () => {
                    AddToCart(product.Id, product.Name, product.IsCertificate, () => { }, true);
                },
                product.InStockForCity(App.Store.CityId)
                );

            EditText productExcerpt = view.FindViewById<EditText>(Resource.Id.productDescriptionTV);
            productExcerpt.Text = product.Excerpt;

            ProductParamView weightBlock = view.FindViewById<ProductParamView>(Resource.Id.productparmWeight);
            // A positive weight is shown with a gram suffix, e.g. 250 gives "250г"; null or 0
            // gives "-". Portions below follow the same rule with no suffix.
            weightBlock.SetParam("Вес", product.Weight != null && product.Weight > 0 ? product.Weight.ToString() + "г" : "-");

            ProductParamView portionsBlock = view.FindViewById<ProductParamView>(Resource.Id.productparmPortions);
            portionsBlock.SetParam("Порций", product.Portions != null && product.Portions > 0 ? product.Portions.ToString() : "-");

            ProductParamView productionParamView = view.FindViewById<ProductParamView>(Resource.Id.productparmProduction);
            productionParamView.SetParam("Производство", ProductStaticDefinitions.Country[product.ResultCountry]);

            ProductParamView articlParam = view.FindViewById<ProductParamView>(Resource.Id.productparmArtikl);
            articlParam.SetParam("Артикул", product.SKU);


            IconButtonView productFullInfoButton = view.FindViewById<IconButtonView>(Resource.Id.productFullInfoBtn);
            productFullInfoButton.SetParams("Полное описание", "\uF15C", () =>
            {
                // The description comes from the background load, so until that load finishes, or
                // when its text is empty, the user gets an info message.
                if (description == null || string.IsNullOrEmpty(description.Description))
                {
                    Alerts.ShowInfoMessage(ParentActivity, "Нет описания", "К сожалению, пока нет более подробного описания этого товара");
                    return;
                }

                // One modal field is shared by every dialog on this screen; the current one is
                // closed first so that only one is open and tracked.
                if (modal != null)
                    modal.Close();

                modal = new ProductDetailsModal("Описание", product, description);
                modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
            });

            RelativeLayout additionalContentPanel = view.FindViewById<RelativeLayout>(Resource.Id.productContentPanel);
            additionalContentPanel.NestedScrollingEnabled = false;

            AppCompatButton addReviewBtn = view.FindViewById<AppCompatButton>(Resource.Id.productaddReviewBtn);
            // In demo mode users cannot add reviews, so the button is hidden and no handler is
            // attached.
            if (App.DemoMode)
                addReviewBtn.Visibility = ViewStates.Gone;
            else
            {
               addReviewBtn.Visibility = ViewStates.Visible;
                addReviewBtn.Click += (e, a) =>
                {
                    ShowAddReviewModal();
                };
            }

               

            RecyclerView reviewsRV = view.FindViewById<RecyclerView>(Resource.Id.productReviewsRV);
            reviewsRV.NestedScrollingEnabled = false;

            IconButtonView showAllReviews = view.FindViewById<IconButtonView>(Resource.Id.productShowAllReviewsBtn);
            showAllReviews.SetParams("Смотреть все отзывы", "\uF0E6", () =>
            {
                // Opens every review, newest first; the button is only made visible after loading
                // when there are more than five.
                ReviewsModal rModal = new ReviewsModal(
                    comments.OrderByDescending(c => c.Date).ToList(),
                    product,
                    (uri) =>
                    {
                        OpenImageModal("Отзыв: " + product.Name, uri, false);
                    },
                    "Reviews",
                    "Отзывы"
                    );
                rModal.Show(ParentActivity.SupportFragmentManager, rModal.Tag);
            });

            // Runs off the UI thread. Each StartNew with an async lambda returns a nested task,
            // and Unwrap gives a task that ends only when the inner await ends. Without Unwrap,
            // the continuation below could run before the data was assigned.
            Task.Run(async () =>
            {
                Task[] loadTasks = new Task[3]
                {
                    Task.Factory.StartNew(
                        async () => {
                            this.comments = await App.Store.GetReviews(product.SKU);
                        }
                    ).Unwrap(),
                    Task.Factory.StartNew(
                        async () => {
                            description = await App.Store.GetDescription(product.SKU);
                        }
                    ).Unwrap(),
                    Task.Factory.StartNew(
                        async () => {
                            additionalImages = await App.Store.GetProductImages(product.SKU);
                        }
                    ).Unwrap()
                };

                // Runs once all three loads have finished, including any that failed. Activity?.
                // skips the UI update if the fragment is no longer attached.
                await Task.Factory.ContinueWhenAll(loadTasks, (tasks) => {

                    App.Log.LogInfo("sync completed");

                    Activity?.RunOnUiThread(() =>
                    {
                        if (comments != null && comments.Any())
                        {
                            reviewsRV.SetLayoutManager(new LinearLayoutManager(Activity));


                            // Shows the five newest reviews. For example, 8 reviews give 5 rows
                            // with the show-all button visible, while 3 reviews give 3 rows with
                            // the button hidden.
                            ReviewRowAdapter adapter = new ReviewRowAdapter(comments.OrderByDescending(c => c.Date).Take(5).ToList(), (uri) =>
                            {
                                OpenImageModal("Отзыв: " + product.Name, uri, false);
                            });
                            reviewsRV.SetAdapter(adapter);


                            if (comments.Count > 5)
                                showAllReviews.Visibility = ViewStates.Visible;
                            else
                                showAllReviews.Visibility = ViewStates.Gone;
                        }
                        else
                            reviewsRV.Visibility = ViewStates.Gone;

                        // Extra images are appended after the main image already in the carousel.
                        if (additionalImages != null && additionalImages.Any())
                        {
                            App.Log.LogInfo(string.Format("prod has {0} additional images", additionalImages.Count));
                           
                            
                            imagesAdapter.AddImageUrls(additionalImages);
                        }
                    });
                });

                // The tasks are already complete here; WaitAll rethrows any load failure as an
                // AggregateException.
                Task.WaitAll(loadTasks);

             
           });
        }

        /// <summary>
        /// Replaces any open modal with a review form seeded from reviewState. Its three callbacks
        /// handle sending, picking an image (which closes and later reopens this form) and
        /// previewing the chosen image.
        /// </summary>
        void ShowAddReviewModal()
        {
            if (modal != null)
                modal.Close();

            modal = new AddReviewModal("Ваш отзыв", product,
                state =>
                {
                    // Shared by the send operation and modalAction through the closure, so the
                    // result dialog can tell whether the send succeeded.
                    bool sendresult = false;
                    reviewState = state;
                    Task.Run(
                        async () =>
                        {
                            // Passed as the follow-up action to GUI.OperationPWFunc; it closes the
                            // form and reports the result.
                            Action modalAction = () =>
                            {
                                modal.Close();

                                App.Log.LogInfo(string.Format("GUI review resut {0}", sendresult));
                                if (sendresult)
                                {
                                    Alerts.ShowInfoMessage(ParentActivity, "Отзыв отправлен", "Спасибо! Ваш отзыв отправлен и будет доступен поле проверки модератором.");
                                    // Only a successful send clears the draft; after a failure it
                                    // is kept so the next form reopens with the same text, rating
                                    // and image.
                                    reviewState = null;
                                }
                                else
                                    Alerts.ShowInfoMessage(ParentActivity, "Что-то пошло не так", "Сожалеем, отзыв не отправлен. Попробуйте отправить отзыв позднее");
                            };
                            await GUI.OperationPWFunc(null, async () =>
                            {
                                byte[] imagebytes = null;
                                // An image is attached only if the path is non-empty and the file
                                // exists. A read error is logged and the review is sent with a
                                // null image.
                                if (!string.IsNullOrEmpty(reviewState.ImageUri) && System.IO.File.Exists(reviewState.ImageUri))
                                {
                                    try
                                    {
                                        imagebytes = await System.IO.File.ReadAllBytesAsync(reviewState.ImageUri);
                                    }
                                    catch (Exception e)
                                    {
                                        App.Log.LogError("Error getting review image bytes with message " + e.Message + " " + e.StackTrace);
                                    }
                                }
                                sendresult = await App.Store.SendNewReview(new MobileProductComment { Comment = reviewState.Text, Ratio = reviewState.Ratio, ProductId = product.Id, Image = imagebytes});
                            }, modalAction);
                        }
                    );
                },
                state => {
                    // Saves the draft, registers what to do when image selection finishes, then
                    // closes the form and starts the picker. An empty result leaves the form
                    // closed; otherwise the path goes into the draft and the form is rebuilt from
                    // it.
                    reviewState = state;

                    App.ImageSelectionCompleteAction = () =>
                    {
                        if (!string.IsNullOrEmpty(App.ImageSelectionLastResult))
                        {
                            reviewState.ImageUri = App.ImageSelectionLastResult;
                            ShowAddReviewModal();
                        }
                    };
                    modal.Close();
                    ParentActivity.StartImageSelectionIntent();
                },
                (uri) =>
                {
                    OpenImageModal("Ваше фото", uri, true);
                }, reviewState);
            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
        }
    }
}
