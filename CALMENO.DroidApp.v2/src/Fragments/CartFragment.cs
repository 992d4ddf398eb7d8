/*
 * Shows the shopping cart screen: the list of cart rows, sums and discount totals, and the promo
 * code, certificate and bonus point blocks, all read from and written to App.Store. OnResume
 * either shows a blank screen (demo mode or empty cart) or binds the widgets once through
 * Initalize and starts SyncAndSet. SyncAndSet syncs discounts, gifts and products on a background
 * task, then SetContent drops unavailable rows and fills the table and blocks. After that, every
 * user action changes App.Store first and then redraws the affected parts through SetTable,
 * SetBlocks and SetDynamicTexts, which read the store again rather than keeping their own copy of
 * the cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System.Threading.Tasks;
using Android.Text;
using Google.Android.Material.Slider;
using Java.Interop;
using Java.Lang;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Static;
using App = CALMENO.DroidApp.v2.Static.App;
using Color = Android.Graphics.Color;
using Java.Lang.Reflect;
using Slider = Google.Android.Material.Slider.Slider;

namespace CALMENO.DroidApp.v2.Fragments
{
    /// <summary>
    /// Implements IBaseOnChangeListener so the fragment itself can be registered as the bonus
    /// slider's change listener in OnCreateView; slider moves then arrive in OnValueChange.
    /// </summary>
    public class CartFragment : BaseFragment, IBaseOnChangeListener
    {
        private ScrollView contentcontainer;
        /// <summary>
        /// Set only by Initalize and cleared for each newly inflated view, so click handlers and
        /// the adapter setup run once per view.
        /// </summary>
        private bool initalized;
        private bool closed;
        private IconButtonView clearCartBtn;
        private TextView topCounter;
        private RecyclerView cartTableRV;
        private TextView fullSum;
        private TextView allDiscount;
        private InputSendView promocertInput;
        private InputSendView bonusInput;
        private CardView promocodeContainer;
        private TextView promocodeText;
        private TextView promocodeValue;
        private TextView removePromocode;

        /// <summary>
        /// Gift chosen through the promo code; shown inside the promo code block and refreshed by
        /// SetPromocodeBlock.
        /// </summary>
        private GiftView promocodeGiftBlock;

        //cert
        private CardView certContainer;
        private TextView certText;
        private TextView certValue;
        private TextView removeCert;
        private Slider bonusSlider;
        /// <summary>
        /// Gift bought with bonus points; its visibility is decided last in SetBonusBlock, after
        /// the slider part.
        /// </summary>
        private GiftView bonusGiftBlock;
        private AppCompatButton selectGiftForBonusBtn;
        private TextView resultSum;


        private InfoButtonView checkoutBtn;

        public CartFragment() : base("Cart")
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Every widget below is looked up from this freshly inflated view, so the fields
            // always refer to the current view instance.
            view = inflater.Inflate(Resource.Layout.fragment_cart, container, false);

            contentcontainer = view.FindViewById<ScrollView>(Resource.Id.cartcontainer);
            topCounter = view.FindViewById<TextView>(Resource.Id.cart_catalog_counter);

            clearCartBtn = view.FindViewById<IconButtonView>(Resource.Id.cart_clearallbtn);
            clearCartBtn.Click += ClearCartBtn_Click;
            cartTableRV = view.FindViewById<RecyclerView>(Resource.Id.cart_itemsRV);
            
            fullSum = view.FindViewById<TextView>(Resource.Id.cart_fullsum);
            allDiscount = view.FindViewById<TextView>(Resource.Id.cart_discountsum);


            promocertInput=view.FindViewById<InputSendView>(Resource.Id.cart_promocode_cert_view);
            promocodeContainer = view.FindViewById<CardView>(Resource.Id.promo_container);
            promocodeText = view.FindViewById<TextView>(Resource.Id.cart_cart_promocodetext);
            promocodeValue= view.FindViewById<TextView>(Resource.Id.cart_promocode_valuetext);
            removePromocode = view.FindViewById<TextView>(Resource.Id.cart_promocodeclear_btn);
            removePromocode.Click += RemovePromocode_Click;

            promocodeGiftBlock = view.FindViewById<GiftView>(Resource.Id.cart_gift_view);
            certContainer= view.FindViewById<CardView>(Resource.Id.cert_container);
            certText= view.FindViewById<TextView>(Resource.Id.cart_cert_text);
            certValue= view.FindViewById<TextView>(Resource.Id.cart_cert_valuetext);
            removeCert= view.FindViewById<TextView>(Resource.Id.cart_cert_clearbtn);
            removeCert.Click += RemoveCert_Click;

            bonusInput = view.FindViewById<InputSendView>(Resource.Id.cart_bonus_input);
            bonusSlider = view.FindViewById<Slider>(Resource.Id.cart_bonus_slider);

            
            //not safe method for add def slide listener
            var lm = Class.ForName("com.google.android.material.slider.BaseSlider").GetDeclaredMethods();
            var addOnChangeListenerMethod = lm.FirstOrDefault(x => x.Name == "addOnChangeListener");

            // If the method is not found, no listener is attached and moving the slider does not
            // reach OnValueChange.
            if (addOnChangeListenerMethod != null)
            {
                // Passes this fragment as the single argument, so the slider calls OnValueChange
                // on each value change.
                addOnChangeListenerMethod
               .Invoke(bonusSlider, new Java.Lang.Object[] { this });
            }

            bonusGiftBlock = view.FindViewById<GiftView>(Resource.Id.bonun_gift_view);
            selectGiftForBonusBtn = view.FindViewById<AppCompatButton>(Resource.Id.cart_bonusgift_btn);
            selectGiftForBonusBtn.Click += SelectGiftForBonusBtn_Click;
            // The flag is reset with each new view, so Initalize binds the new view's widgets.
            initalized = false;
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The title and header flags are set on every resume, before the cart is checked, so
            // they also apply to the blank screen.
            Title = "Корзина";
            ShowTitle = true;
            HideRightButton = true;
            ShowCitySelector = ShowBack = false;

            // In demo mode the cart is never loaded, even if it has rows; the login prompt is
            // shown instead.
            if (!App.DemoMode && App.Store.Cart.Rows.Any())
            {
                // Initalize binds the click handlers and adapters only once per view. Running it
                // again on every resume would attach them twice.
                if (!initalized) Initalize();
                // Runs before the sync, so the counter and sums show the stored values right away
                // and are updated again when SetContent finishes.
                SetDynamicTexts();
                SyncAndSet();
                closed = false;
            }
            else
            {
                SetViewEmptyOrDemomode();
            }
        }

        private void SetViewEmptyOrDemomode()
        {
            // The main container is hidden and the blank container is sized to GUI.HeightPx so the
            // message fills the screen height.
            var blankContainer = view.FindViewById<RelativeLayout>(Resource.Id.cartcontainer_blank);
            contentcontainer.Visibility = ViewStates.Gone;
            blankContainer.LayoutParameters.Height = GUI.HeightPx;
            // Demo mode shows a login prompt whose button opens the auth modal; otherwise the
            // empty-cart message switches to the catalog tab.
            if (App.DemoMode)
            {
                ShowBlankView("Вы не вошли",
                    "Для добавления товаров выполните вход или регистрацию",
                    "Войти",
                    () =>
                    {
                        OpenAuthModal();
                    }, blankContainer);
            }
            else
            {
                ShowBlankView("В корзине пока ничего нет",
                    "Перейдите в каталог или воспользуйтесь поиском, чтобы найти то что нужно",
                    "В Каталог",
                    () =>
                    {
                        ParentActivity.SwitchToNavigationItem(FragmentType.Catalog);
                    }, blankContainer);
            }
        }

        private void Initalize()
        {
            // The clear button gets an empty action here; the delete confirmation comes from the
            // Click handler attached in OnCreateView.
            clearCartBtn.SetParams("УДАЛИТЬ ВСЕ", "\uf1f8",
                (() => { }), true,"#646464","#646464",fontsize:13);
            cartTableRV.SetLayoutManager(new LinearLayoutManager(Activity));
          
            // With nested scrolling off, the rows scroll together with the outer ScrollView
            // instead of inside their own list.
            cartTableRV.NestedScrollingEnabled = false;

            // One input takes both kinds of code: the same text is passed to SetPromocode and then
            // to SetCertificate, after products are synced first.
            promocertInput.Setparams("У вас есть промокод/сертификат ?", null, null, "Промокод/Сертификат",
                (input =>
                {
                    // The work runs off the calling thread through GUI.OperationPWFunc;
                    // SetContentAction is handed over as the step that redraws the table, blocks
                    // and totals afterwards.
                    Task.Run(async () => 
                    { await GUI.OperationPWFunc(null,async () => 
                    {
                        await App.Store.SyncProducts();
                        await App.Store.SetPromocode(input);
                        await App.Store.SetCertificate(input);
                    }, SetContentAction); });
                  

                }));

            // resultSum and checkoutBtn are looked up here rather than in OnCreateView, so
            // SetDynamicTexts only works after Initalize; OnResume keeps that order.
            resultSum = view.FindViewById<TextView>(Resource.Id.cart_resultsum);
            checkoutBtn = view.FindViewById<InfoButtonView>(Resource.Id.cart_checkoutview);
            // Checkout replaces this fragment with the checkout screen and passes no arguments.
            checkoutBtn.SetParams("Оформить заказ", () =>
                ParentActivity.ReplaceFragment(FragmentType.Checkout, null));
            initalized = true;
        }

        private void SetContent()
        { 
            // Rows that are no longer available are deleted from the store first; when any were
            // removed the user gets a notice and the badge count is refreshed.
            if (App.Store.CartRecheckAvaulabilityOrDelete())
            {
                Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Из корзины удалены отсутствующие позиции");
                GUI.UpdateBadge();
            }

            // The availability check can remove every row, so emptiness is tested again here and
            // the blank view replaces the content.
            if (App.Store.CartEmpty)
            {
                SetViewEmptyOrDemomode();
            }
            else
            {
                SetTable();
                SetBlocks();
                SetDynamicTexts();
            }

            // The fade-in and notification check run in both branches, after the empty or filled
            // content has been chosen.
            FadeInView(contentcontainer);
            CheckForNotifications();
        }

        private void SetTable()
        {
            // Declared as null first because the row callbacks below refer to the adapter, and C#
            // does not let a lambda use a local variable inside that variable's own initializer.
            CartRowAdapter cartrowsAdapter=null;
            cartrowsAdapter =
                new CartRowAdapter(App.Store.Cart.Rows, (id, name, digital) =>
                {
                    // The first callback adds one more of the row's product; once AddToCart
                    // finishes, the rows are reloaded from the store and totals, promo code and
                    // bonus blocks are redrawn.
                    AddToCart(id, null, digital, () =>
                    {
                        GUI.UpdateBadge();
                        cartrowsAdapter.SetLines(App.Store.Cart.Rows);
                        SetDynamicTexts();
                        SetPromocodeBlock();
                        SetBonusBlock();
                    });
                }, id =>
                {
                    // The second callback removes a quantity of 1 for the given id; if that
                    // empties the cart, the blank view is shown and the adapter is not touched.
                    App.Store.RemoveFromCartById(id, 1);
                    GUI.UpdateBadge();
                    if (App.Store.CartEmpty)
                    {
                        SetViewEmptyOrDemomode();
                        return;
                    }

                    cartrowsAdapter.SetLines(App.Store.Cart.Rows);
                    SetDynamicTexts();
                    SetPromocodeBlock();
                    SetBonusBlock();
                });
            // A new adapter is created and set on every call, so calling SetTable again fully
            // rebuilds the list from App.Store.Cart.Rows.
            cartTableRV.SetAdapter(cartrowsAdapter);
        }

        private void SetBlocks()
        {
            // The order is promo code, certificate, then bonus; each block reads its own state
            // from App.Store.
            SetPromocodeBlock();
            SetCertBlock();
            SetBonusBlock();
        }

        private void SetBonusBlock()
        {
            // A cart with only digital items hides every bonus control, including the gift
            // selection button, and skips the rest.
            if (App.Store.CartDigitalOnly)
            {
                bonusInput.Visibility = ViewStates.Gone;
                bonusSlider.Visibility = ViewStates.Gone;
                bonusGiftBlock.Visibility = ViewStates.Gone;
                bonusGiftBlock.Visibility = ViewStates.Gone;
                selectGiftForBonusBtn.Visibility = ViewStates.Gone;
                
                return;
            }

            // Example: with MaxBonusToDebit 500 and BonusDebit 200, the input shows "из 500" and
            // the slider runs from 0 to 500 positioned at 200.
            if (App.Store.MaxBonusToDebit > 0)
            {
                bonusInput.Visibility = ViewStates.Visible;

                bonusInput.Setparams("Потратить бонусные баллы", $"из {App.Store.MaxBonusToDebit}",
                    App.Store.BonusDebit.ToString(),"Бонусы",
                    (input =>
                    {
                        // Typed text is converted with Str2Int, stored as the debit and copied to
                        // the slider, then all blocks and totals are redrawn from the new value.
                        App.Store.BonusDebit = input.Str2Int();
                        bonusSlider.Value = App.Store.BonusDebit;
                        SetBlocks();
                        SetDynamicTexts();
                    }),inputType:InputTypes.ClassNumber);

                bonusSlider.Visibility = ViewStates.Visible;
                bonusSlider.ValueFrom = 0;
                bonusSlider.ValueTo = App.Store.MaxBonusToDebit;
                bonusSlider.Value = App.Store.BonusDebit;
            
                bonusGiftBlock.Visibility = ViewStates.Visible;
            }
            else
            {
                bonusInput.Visibility = ViewStates.Gone;
                bonusSlider.Visibility = ViewStates.Gone;
                bonusGiftBlock.Visibility = ViewStates.Gone;
            }

            // A gift already chosen for bonus points takes precedence: the select button is hidden
            // and the gift is shown with an action that clears the choice and redraws.
            if (App.Store.GiftForBonusSelection != null)
            {
                selectGiftForBonusBtn.Visibility = ViewStates.Gone;
                bonusGiftBlock.Visibility = ViewStates.Visible;
            
                bonusGiftBlock.SetParams(App.Store.GiftForBonusSelection.Product,
                    (() =>
                    {
                        App.Store.ClearGiftForBonus();
                        SetBlocks();
                        SetDynamicTexts();
                    }),
                    title: "Подарок за бонусы");
                return;

            }
            // Without a chosen gift, the select button appears only when the user has some bonus
            // points and the list of gifts offered for points is not null and not empty.
            if (App.Store.AllCurrentUserBonus > 0 && App.Store.AvailableGiftsForBonusSelections != null && App.Store.AvailableGiftsForBonusSelections.Any())
            {
                selectGiftForBonusBtn.Visibility = ViewStates.Visible;
            }
            else
            {
                selectGiftForBonusBtn.Visibility = ViewStates.Gone;
            }
            // Reached only when no bonus gift is chosen, so this overrides the Visible set above
            // for the slider case.
            bonusGiftBlock.Visibility = ViewStates.Gone;

        }

        private void SetPromocodeBlock()
        {
            // Digital-only carts hide both the applied promo code card and the promo
            // code/certificate input.
            if (App.Store.CartDigitalOnly)
            {
                promocodeContainer.Visibility = ViewStates.Gone;
                promocertInput.Visibility = ViewStates.Gone;
                return;
            }

            if (App.Store.CartHasPromocode)
            {
                promocodeContainer.Visibility = ViewStates.Visible;
                
                promocodeText.Text = App.Store.Promocode.Promo;
                // The discount is shown as a percent, for example Discount 10 gives "10%".
                promocodeValue.Text = $"{App.Store.Promocode.Discount}%";

                if (App.Store.SelectedGiftProduct != null)
                {
                    // An unavailable gift is reset in the store before the gift block is bound.
                    if (!App.Store.SelectedGiftAvailable)
                        App.Store.ResetGiftPromocode();

                    promocodeGiftBlock.SetParams(App.Store.SelectedGiftProduct,
                        (() =>
                        {
                            // Any open gift modal is closed first, so only one modal is kept in
                            // the shared modal field.
                            modal?.Close();
                            var list = new List<GiftSelection>();
                            // The choice list holds one entry per SKU of each available gift; for
                            // example two gifts with 3 and 1 SKUs give 4 entries.
                            foreach (var gift in App.Store.AvailableGifts)
                            {
                                foreach (var sku in gift.SKUs)
                                {
                                    list.Add(new GiftSelection(){Gift = gift,Product =App.Store.GetProductBySKU(sku)});
                                }

                            }

                            modal = new GiftModal("Выбор подарка", list, App.Store.GiftSelection,
                                (gs)=>{
                                    // After a choice only the promo code block is redrawn, not the
                                    // totals.
                                    App.Store.SetGiftBySelection(gs);
                                    SetPromocodeBlock();
                                });
                            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
                        }),
                        title: "Подарок по промокоду",
                        icon: "\uf0ec");

                    promocodeGiftBlock.Visibility = ViewStates.Visible;
                    return;
                }
                promocodeGiftBlock.Visibility = ViewStates.Gone;
                return;
            }
            // Without a promo code the card is hidden, and the gift block keeps its last
            // visibility.
            promocodeContainer.Visibility = ViewStates.Gone;
        }

        private void SetCertBlock()
        {
            if (App.Store.CartHasCertificate)
            {
                certContainer.Visibility = ViewStates.Visible;
                certText.Text = App.Store.CertificateString;
                // The certificate value is shown in rubles, for example 1000 gives "1000₽".
                certValue.Text = $"{App.Store.CertificateValue}₽";

                return;
            }

            certContainer.Visibility = ViewStates.Gone;
        }

        private void SetDynamicTexts()
        {
            // All texts are formatted from current store values each time, so this is safe to call
            // after any store change to bring totals in line.
            topCounter.Text = $"{App.Store.CartIemsCount} товаров".ToUpper();
            fullSum.Text = $"{App.Store.CartFullSum}₽"; 
            allDiscount.Text = $"- {App.Store.ResultDiscount}₽";
            // Also writes the bonus debit back into the input, so a value set from the slider
            // shows in the text field.
            bonusInput.SetValue(App.Store.BonusDebit.ToString());
            resultSum.Text = $"{App.Store.CartAllResultSum}₽";
            checkoutBtn.SetValue($"{App.Store.CartAllResultSum}₽");
        }

        private void SyncAndSet()
        {
            // The sync runs on a background task; GUI.OperationPWAction runs SyncCartAndDiscounts
            // and then the completion step.
            Task.Run(async () =>
            {
                await GUI.OperationPWAction(null,() =>
                {
                    SyncCartAndDiscounts();
                },()=>
                {
                    // If the store still reports that the catalog needs syncing, an error dialog
                    // offers to retry by calling SyncAndSet again; otherwise SetContent fills the
                    // screen.
                    if(App.Store.SyncCatalogNeed)
                        Alerts.ShowDialogMessage(ParentActivity, "Ошибка",
                            "Произошла ошибка при получении данных с сервера",
                            "Повторить",
                            (SyncAndSet));
                    else
                    {
                        SetContent();
                    }
                });
            });
        }
        private void SyncCartAndDiscounts()
        {
            // Task.Run unwraps the async lambdas, so WaitAll waits for the syncs themselves.
            var exTasks = new Task[]
            {
                Task.Run(async () => { await App.Store.SyncDiscounts(); }),
                Task.Run(async () => { await App.Store.SyncUserDiscounts(); }),
                Task.Run(async () => { await App.Store.SetGiftsForPoints(); }),
                Task.Run(async () => { await App.Store.SyncProducts(); })
            };
            // The continuation only writes a log entry once all four tasks are done; it does not
            // affect the result.
            Task.Factory.ContinueWhenAll(exTasks, (completedTasks) =>
            {
                App.Log.LogInfo("sync completed");
            });
            // Blocks the calling background thread until all four syncs finish; if any of them
            // throws, WaitAll raises an AggregateException.
            Task.WaitAll(exTasks);
        }

        public void OnValueChange(Java.Lang.Object slider, float value, bool fromUser)
        {
            // The slider's float is truncated to a whole number of points, for example 150.7
            // becomes 150, before it is stored as the debit.
            var v = (int) value;
            App.Store.BonusDebit = v;
            // All blocks are redrawn, because the debit can change the totals and the bonus gift
            // options.
            SetBlocks();
            SetDynamicTexts();
        }

        private void ClearCartBtn_Click(object e, EventArgs a)
        {
            // Nothing is removed until the user confirms the dialog.
            Alerts.ShowDialogMessage(ParentActivity, "Удалить все?", "Вы действительно хотите удалить все товары из корзины?", "Удалить", () =>
            {
                Task.Run(async () => await GUI.OperationPWFunc(null, async () =>
                {
                    // Saved cart data is cleared through the store first; the local cart, badge
                    // and selections are reset only in the step that runs after it.
                    await App.Store.ClearCartSaveds();
                }, () =>
                {
                    App.Store.ClearCart();
                    GUI.UpdateBadge();
                    App.Store.ResetSelections();
                    // The blank view is shown directly, without going through SetContent.
                    SetViewEmptyOrDemomode();
                }));
            });
        }

        private void RemovePromocode_Click(object e, EventArgs a)
        {
            App.Store.RemovePromocode();
            // Unlike removing a certificate, this also rebuilds the row table, then the blocks and
            // totals.
            SetTable();
            SetBlocks();
            SetDynamicTexts();
        }

        private void RemoveCert_Click(object e, EventArgs a)
        {
            App.Store.RemoveCertificate();
            SetBlocks();
            SetDynamicTexts();
        }

        private void SelectGiftForBonusBtn_Click(object e, EventArgs a)
        {
            modal?.Close();
            // The title includes the user's current bonus total, and the same total is passed to
            // the modal together with the already chosen gift.
            modal = new GiftModal($"Выбор подарка ({App.Store.AllCurrentUserBonus}Б)",
                App.Store.AvailableGiftsForBonusSelections, App.Store.GiftForBonusSelection,
                (gs) =>
                {
                    App.Store.SetGiftForBonusBySelection(gs);
                    // Only the bonus block and totals are redrawn after a gift is chosen for
                    // points.
                    SetBonusBlock();
                    SetDynamicTexts();
                }, true,App.Store.AllCurrentUserBonus);
            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
        }
        
        /// <summary>
        /// Used as the completion step of the promo code/certificate input: a full redraw of table,
        /// blocks and totals, without the availability check that SetContent does.
        /// </summary>
        private void SetContentAction()
        {
            SetTable();
            SetBlocks();
            SetDynamicTexts();
        }
    }
}
