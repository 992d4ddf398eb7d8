/*
 * A multi-step checkout screen: it refreshes store data when shown, then fills in sections one
 * after another (delivery method, address or pickup point, date and slot, contacts, payment, order
 * options) and submits the order. Each section's state lives in App.Store, so a selection in one
 * block writes the store and re-runs the render of that block and those below it. SyncAndSet gates
 * re-syncing on a 5-minute age, and Timeout uses the same timestamp to drop the screen once it is
 * over an hour old. Background work runs through GUI.OperationPWAction/OperationPWFunc, whose last
 * delegate updates the views from the results.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using Xamarin.Essentials;
using Permissions = Xamarin.Essentials.Permissions;

namespace CALMENO.DroidApp.v2.Fragments {
    /// <summary>
    /// Checkout screen registered with the base fragment under the "Checkout" key.
    /// </summary>
    public class CheckoutFragment : BaseFragment {
        /// <summary>
        /// Set on every successful sync that finds available deliveries, not only the first; null
        /// means the blocks have never been rendered.
        /// </summary>
        private DateTime? initalizedTime = null;
        /// <summary>
        /// True once the last successful sync is more than maximumTimeoutMinutes old. With the
        /// limit of 60, a screen last synced 61 minutes ago is timed out and one synced 59 minutes
        /// ago is not.
        /// </summary>
        public bool Timeout {
            get {
                if (initalizedTime != null) {
                    return (DateTime.Now - initalizedTime.Value).TotalMinutes > maximumTimeoutMinutes;
                } else {
                    return false;
                }
            }
        }
        /// <summary>
        /// Instance-level throttle for the location permission prompt in Sync; null until the first
        /// prompt.
        /// </summary>
        private DateTime? permissionsCheckTime = null;
        RelativeLayout deliveryBlock;
        private RecyclerView contentsRV;
        private RecyclerView deliverysRV;
        RelativeLayout addressBlock;
        TextView selectAddressTitle;
        EditText selectedAddress;
        AppCompatButton selectAddress;
        /// <summary>
        /// Filled in by SetAddressBlock for the current mode (email, pickup point, add address or
        /// pick address); the select button click calls whatever was stored last.
        /// </summary>
        Action selectAddressAction;
        TextView deliveryPayment;
        RelativeLayout datetimeBlock;
        CardView datetimeButton;
        /// <summary>
        /// Filled in by SetDateTimeBlock with a closure over the date and slot list read at render
        /// time.
        /// </summary>
        Action selectDateTimeAction;
        TextView datetime;
        RelativeLayout contactsBlock;
        TextView name;
        TextView phone;
        TextView email;
        AppCompatButton changeContacts;
        /// <summary>
        /// Custom checkbox views; the first argument to SetParams is the initial checked state.
        /// </summary>
        CheckboxView acceptDiscounts, acceptPolicy;
        RelativeLayout paymentsBlock;
        RecyclerView paymentsRV;
        RelativeLayout orderBlock;
        /// <summary>
        /// Feedback preferences passed to the store just before the order is placed.
        /// </summary>
        CheckboxView smsNeed, callNeed;
        TextView orderCommentTitle;
        CardView ordercommentCard;
        EditText commentOrderInput;
        private View lastline;
        InfoButtonView sendorderBtn;
        /// <summary>
        /// Maximum minutes since the last successful sync before the screen counts as stale.
        /// </summary>
        private static int maximumTimeoutMinutes = 60;

        public CheckoutFragment() : base("Checkout") { }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Inflates the layout, caches every view and wires handlers. No store-dependent content is
        /// shown here; the blocks are filled later by SyncAndSet from OnResume.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            view = inflater.Inflate(Resource.Layout.checkout_fragment, container, false);
            deliveryBlock = view.FindViewById<RelativeLayout>(Resource.Id.deliveryBlock);
            contentsRV = view.FindViewById<RecyclerView>(Resource.Id.contentsrv);
            deliverysRV = view.FindViewById<RecyclerView>(Resource.Id.deliveryrv);
            // Nested scrolling is turned off so this list scrolls with the outer ScrollView.
            deliverysRV.NestedScrollingEnabled = false;
            addressBlock = view.FindViewById<RelativeLayout>(Resource.Id.addressBlock);
            selectAddressTitle = view.FindViewById<TextView>(Resource.Id.selectAddressTitle);
            selectedAddress = view.FindViewById<EditText>(Resource.Id.selectedAddress);
            selectAddress = view.FindViewById<AppCompatButton>(Resource.Id.selectaddress);
            // Indirection lets SetAddressBlock swap behaviour without re-registering the click
            // handler.
            selectAddress.Click += (e, a) => {
                selectAddressAction();
            };

            deliveryPayment = view.FindViewById<TextView>(Resource.Id.deliveryPayment);
            datetimeBlock = view.FindViewById<RelativeLayout>(Resource.Id.datetimeBlock);
            datetimeButton = view.FindViewById<CardView>(Resource.Id.datetimeButton);
            datetimeButton.Click += (e, a) => {
                selectDateTimeAction();
            };

            datetime = view.FindViewById<TextView>(Resource.Id.datetime);
            contactsBlock = view.FindViewById<RelativeLayout>(Resource.Id.contactsBlock);
            name = view.FindViewById<TextView>(Resource.Id.name);
            phone = view.FindViewById<TextView>(Resource.Id.phone);
            email = view.FindViewById<TextView>(Resource.Id.email);
            changeContacts = view.FindViewById<AppCompatButton>(Resource.Id.open_change_contacts);
            // After the contacts modal closes only name and email are refreshed; the phone text is
            // left as rendered.
            changeContacts.Click += (e, a) => {
                OpenChangeContactsModal(() => {
                    name.Text = App.Store.Profile.UserName;
                    email.Text = App.Store.Profile.UserEmail;
                }, false);
            };

            acceptDiscounts = view.FindViewById<CheckboxView>(Resource.Id.acceptDiscounts);
            // Discounts opt-in starts unchecked, policy acceptance starts checked.
            acceptDiscounts.SetParams(false, "Получать информацию об акциях");
            acceptPolicy = view.FindViewById<CheckboxView>(Resource.Id.acceptPolicy);
            acceptPolicy.SetParams(true, "Я принимаю условия магазина");
            paymentsBlock = view.FindViewById<RelativeLayout>(Resource.Id.paymentsBlock);
            paymentsRV = view.FindViewById<RecyclerView>(Resource.Id.paymentsrv);
            paymentsRV.NestedScrollingEnabled = false;
            orderBlock = view.FindViewById<RelativeLayout>(Resource.Id.orderBlock);
            smsNeed = view.FindViewById<CheckboxView>(Resource.Id.smsNeed);
            smsNeed.SetParams(true, "Прислать СМС");
            callNeed = view.FindViewById<CheckboxView>(Resource.Id.callNeed);
            callNeed.SetParams(false, "Подтвердить звонком оператора");
            orderCommentTitle = view.FindViewById<TextView>(Resource.Id.ordercommenttitle);
            ordercommentCard = view.FindViewById<CardView>(Resource.Id.ordercommentCard);
            commentOrderInput = view.FindViewById<EditText>(Resource.Id.commentOrderInput);
            // The comment is kept in the store so it survives leaving and re-entering the screen.
            commentOrderInput.Text = App.Store.UserComment;
            // One listener serves key, editor-action and text-change events, and each pushes the
            // current text into App.Store.UserComment.
            var keyListener = new KeyListener(commentOrderInput, (t) => {
                App.Store.UserComment = t;
            });
            commentOrderInput.SetOnKeyListener(keyListener);
            commentOrderInput.SetOnEditorActionListener(keyListener);
            commentOrderInput.AddTextChangedListener(keyListener);
            lastline = view.FindViewById<View>(Resource.Id.lastline);

            // Submit handler. Checks run in order: policy accepted, screen not timed out, then for
            // digital-only carts an email, otherwise a name and, for courier delivery, an address.
            // The first failing check shows a message and stops.
            sendorderBtn = view.FindViewById<InfoButtonView>(Resource.Id.sendorderButton);
            sendorderBtn.SetParams("Подтвердить заказ", () => {
                if (acceptPolicy.Checked) {
                    // A stale screen is not submitted; the user is sent back so the cart and
                    // delivery options are rebuilt.
                    if (Timeout) {
                        Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Параметры доставки изменились, пожалуйста проверьте товары в корзине и параметры доставки", () => {
                            ParentActivity.GoBack();
                        });
                        return;
                    }
                    // Digital-only orders need just an email; name and address are only required
                    // for physical delivery.
                    if (App.Store.CartDigitalOnly) {
                        if (App.Store.Profile.UserEmailIsNotSet) {
                            Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Вы не задали адрес E-Mail для доставки цифрового продукта, пожалуйста задайте Ваш адрес E-Mail", null);
                            return;
                        }
                    } else {
                        if (App.Store.Profile.UserNameEmpty) {
                            Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Не возможно продолжить - проверьте заполнение Вашего имени, это требуется для получения заказа", null);
                            return;
                        }
                        // Pickup orders skip the address check because the pickup point is chosen
                        // from the store's own list.
                        if (!App.Store.SelectedDelivery.SelfDelivery && App.Store.SelectedAddress == null) {
                            Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Не возможно продолжить - не выбран адрес доставки", null);
                            return;
                        }
                    }
                    // Overwrites the live comment with a trimmed copy just before submitting.
                    App.Store.UserComment = commentOrderInput.Text.Trim();
                    Task.Run(() => {
                        return GUI.OperationPWFunc(null, async () => {
                            // Digital carts skip the server-side delivery availability check. For
                            // other carts the order is only placed when the check returns
                            // Available.
                            if (App.Store.CartDigitalOnly ||
                                await App.Store.CheckDeliveryAvailability() == DeliveryAvailability.Available) {
                                App.Store.SetFeedBacks(smsNeed.Checked, callNeed.Checked);
                                await App.Store.MakeOldFormatOrder();
                            }
                        }, () => {
                            // OrderResponse null leads to the availability error text; a response
                            // that is not Available or has Id 0 or less leads to the
                            // order-creation error text. Both dialogs reset selections and go
                            // back.
                            if (App.Store.OrderResponse != null) {
                                // Success needs both Available and a positive Id. The cart is then
                                // cleared in memory and on disk, selections reset, the controller
                                // stack popped and the user taken to Profile.
                                if (App.Store.OrderResponse.Availability == DeliveryAvailability.Available
                                        && App.Store.OrderResponse.Id > 0) {
                                    App.Store.ClearCart();
                                    App.Store.RemoveCartFile();
                                    App.Store.ResetSelections();
                                    GUI.PopallControllers();
                                    GUI.UpdateBadge();
                                    ParentActivity.SwitchToNavigationItem(FragmentType.Profile);
                                } else {
                                    // The store's order-creation message is inserted mid-sentence
                                    // into the error text.
                                    Alerts.ShowDialogMessage(ParentActivity, "Ошибка", $"К сожалению, Ваш заказ не создан, так как {App.Store.MessageByOrderCreation}, проверьте пожалуйста параметры доставки и наличие товаров", "Проверить",
                                       () => {
                                           App.Store.ResetSelections();
                                           ParentActivity.GoBack();
                                       }, null, null, true);
                                }
                            } else {
                                // Reached when no order response exists, including when the
                                // availability check failed and no order was attempted.
                                Alerts.ShowDialogMessage(ParentActivity, "Ошибка", $"К сожалению, Ваш заказ не создан, так как {App.Store.MessageByDeliveryAvailability}, проверьте пожалуйста параметры доставки и наличие товаров", "Проверить",
                                       () => {
                                           App.Store.ResetSelections();
                                           ParentActivity.GoBack();
                                       }, null, null, true);
                            }
                        });
                    });
                } else {
                    Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Не возможно продолжить - Вы не согласились с условиями магазина", null);
                }
            });
            return view;
        }

        /// <summary>
        /// Drops the screen if it has gone stale while away; otherwise refreshes it through
        /// SyncAndSet.
        /// </summary>
        public override void OnResume() {
            base.OnResume();
            ShowBack = true;
            HideRightButton = true;
            this.Title = "Оформление заказа";
            // Example: returning 70 minutes after the last sync pops the fragment before any sync
            // starts.
            if (Timeout) {
                ParentActivity.SupportFragmentManager.PopBackStack();
                return;
            }
            SyncAndSet();
        }

        /// <summary>
        /// Re-syncs only on first show or when the last successful sync is more than 5 minutes old.
        /// A return after 3 minutes does nothing; one after 6 minutes re-syncs and resets
        /// initalizedTime.
        /// </summary>
        private void SyncAndSet() {
            // Because failures leave initalizedTime unchanged, the retry from the error dialog
            // always passes this guard again.
            if (initalizedTime == null || (DateTime.Now - initalizedTime.Value).TotalMinutes > 5) {
                Task.Run(async () => {
                    await GUI.OperationPWAction(
                    null ,
                    () =>
                    {
                        Sync();
                    } ,
                    () =>
                    {
                        // The store flag marks that delivery data did not arrive. A retry dialog
                        // is shown and rendering stops.
                        if ( App.Store.SyncDeliveryNeed )
                        {
                            Alerts.ShowDialogMessage( ParentActivity , "Ошибка" , "Произошла ошибка при получении данных с сервера" , "Повторить" ,
                                () =>
                                {
                                    SyncAndSet();
                                },
                                null,null,true);
                            return;
                        }
                        // If any cart item or the chosen gift has become unavailable, the whole
                        // form is replaced by a blank view pointing to the cart.
                        if (App.Store.CartRecheckAvaulabilityOrDelete() ||
                            !App.Store.SelectedGiftAvailable) {
                            HideBlocks();
                            // Blank views hide the main ScrollView and stretch the blank block to
                            // the full screen height.
                            RelativeLayout blanklayout = view.FindViewById<RelativeLayout>(Resource.Id.blankblock);
                            ScrollView mainlayout = view.FindViewById<ScrollView>(Resource.Id.mainlayout);
                            mainlayout.Visibility = ViewStates.Gone;
                            blanklayout.LayoutParameters.Height = GUI.HeightPx;
                            ShowBlankView("Набор товаров изменился", "Некоторые товары или подарки стали не доступны. Проверьте пожалуйста вашу корзину.", "В Корзину" , () => {
                                ParentActivity.SwitchToNavigationItem(FragmentType.Cart);
                            }, blanklayout);
                        } else if (App.Store.AvailableDeliverys.Any()) {
                            // Blocks are built only on the first successful sync. Later syncs just
                            // refresh the timestamp and keep the rendered blocks and selections.
                            if (initalizedTime == null) {
                                SetBlocks();
                            }
                            // Stamped after rendering, so Timeout and the 5-minute guard both
                            // count from this point.
                            initalizedTime = DateTime.Now;
                        } else {
                            HideBlocks();
                            RelativeLayout blanklayout = view.FindViewById<RelativeLayout>(Resource.Id.blankblock);
                            ScrollView mainlayout = view.FindViewById<ScrollView>(Resource.Id.mainlayout);
                            mainlayout.Visibility = ViewStates.Gone;
                            blanklayout.LayoutParameters.Height = GUI.HeightPx;
                            // Non-empty NADeliverys leads to a message that the cart total is too
                            // low. An empty list leads to a generic try-later message. Both
                            // buttons lead to the catalog.
                            if (App.Store.NADeliverys.Any()) {
                                ShowBlankView("Нет доступных способов доставки", "Сумма в корзине не достаточна для оформления заказа. Пожалуйста, добавьте товары в корзину", "В Каталог" , () => {
                                    ParentActivity.SwitchToNavigationItem(FragmentType.Catalog);
                                }, blanklayout);
                            } else {
                                ShowBlankView("Нет доступных способов доставки", "К сожалению, в данный момент оформить заказ не возможно, пожалуйста попробуйте позже", "В Каталог", () => {
                                    ParentActivity.SwitchToNavigationItem(FragmentType.Catalog);
                                }, blanklayout);

                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Starts four store syncs in parallel and blocks the calling thread until all of them
        /// finish. If any fails, Task.WaitAll rethrows its exception wrapped in an
        /// AggregateException.
        /// </summary>
        private void Sync() {
            // Task.Run unwraps the async lambdas, so WaitAll and ContinueWhenAll wait for the
            // sync operations themselves.
            Task[] syncTasks = new Task[] {
              Task.Run(async () => {
                await App.Store.Profile.SyncAddresses();
              }),
              Task.Run(async () => {
                await App.Store.SyncUserDiscounts();
              }),
              Task.Run(async () => {
                await App.Store.SyncSelectedCity();
              }),
              Task.Run(async () => {
                await App.Store.SyncProducts();
              })
            };
            // The continuation runs separately from the WaitAll below, so the permission check may
            // still be running after Sync returns.
            Task.Factory.ContinueWhenAll(syncTasks, (completedTasks) => {
                App.Log.LogInfo("sync operations completed");
                // Location permission is requested at most once per 12 hours per fragment
                // instance; the timestamp is set before the request, so a denial also waits the
                // full interval.
                if (permissionsCheckTime == null || (DateTime.Now - permissionsCheckTime.Value).TotalHours > 12) {
                    permissionsCheckTime = DateTime.Now;
                    Task.Run(async () => {
                        bool permissionsGranded = await CheckPermissions();
                        if (permissionsGranded) {
                            var locationRequest = new GeolocationRequest(GeolocationAccuracy.Medium);
                            App.Log.LogInfo("Location updated requested");
                        } else {
                            App.Log.LogInfo("Location updated requested and not granted");
                        }
                    });
                }
            });
            // Blocks until every sync task completes; the caller's completion handler relies on
            // the store already being refreshed.
            Task.WaitAll(syncTasks);
        }

        /// <summary>
        /// Requests the when-in-use location permission on the main thread, as Xamarin.Essentials
        /// requires, and reports whether it was granted.
        /// </summary>
        public async Task<bool> CheckPermissions() {
            bool res = await MainThread.InvokeOnMainThreadAsync<bool>(async () => {
                Task<PermissionStatus> locationStatusRequestTask = Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                await Task.WhenAll(locationStatusRequestTask).ConfigureAwait(false);
                PermissionStatus locationStatus = await locationStatusRequestTask.ConfigureAwait(false);
                // Any status other than Granted, such as Denied or Restricted, gives false.
                return locationStatus == PermissionStatus.Granted;
            }).ConfigureAwait(false);
            return res;
        }
        
        /// <summary>
        /// Renders the delivery list and then the address block; the address block in turn fills
        /// the date, contacts, payment and order blocks when its checks pass.
        /// </summary>
        private void SetBlocks()
        {
            SetDeliveryBlock();
            SetAddressBlock();
        }

        /// <summary>
        /// Hides all six form sections; used before showing a blank view in place of the form.
        /// </summary>
        private void HideBlocks() {
            deliveryBlock.Visibility = ViewStates.Gone;
            addressBlock.Visibility = ViewStates.Gone;
            datetimeBlock.Visibility = ViewStates.Gone;
            contactsBlock.Visibility = ViewStates.Gone;
            paymentsBlock.Visibility = ViewStates.Gone;
            orderBlock.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Renders the address or pickup section for the current delivery, validates it and either
        /// continues to the date block or shows why delivery is impossible. Called again from every
        /// selection callback, so it must work from store state alone.
        /// </summary>
        private void SetAddressBlock()
        {
            // Digital-only carts deliver by email: the email appears as the address, the button
            // opens the contacts modal, there is no delivery cost and no date, and the bottom
            // blocks are shown straight away.
            if (App.Store.CartDigitalOnly) {
                addressBlock.Visibility = ViewStates.Visible;
                selectedAddress.Text = "Доставка электронную почту";
                selectedAddress.Text = App.Store.Profile.UserEmail;
                selectAddressAction = () => {
                    OpenChangeContactsModal(() => {
                        selectedAddress.Text = App.Store.Profile.UserEmail;
                        SetBottomTextsAndActions();
                    }, false);
                };
                deliveryPayment.Text = "-";
                datetimeBlock.Visibility = ViewStates.Gone;
                SetBottomTextsAndActions();
            } else if (App.Store.IncludedDeliverys.Any(d => d.Id == App.Store.SelectedDeliveryId)) {
                addressBlock.Visibility = ViewStates.Visible;
                // Pickup: the field shows the chosen point, and the button opens a picker over the
                // store's available points.
                if (App.Store.SelectedDelivery.SelfDelivery) {
                    selectAddressTitle.Text = "Пункт самовывоза";
                    selectAddress.Text = "Выбрать пункт";
                    selectedAddress.Text = App.Store.SelectedSelfAddress.AddressString;
                    selectAddressAction = () => {
                        // Any open modal is closed first so the shared modal field only tracks one
                        // dialog.
                        if (modal != null) {
                            modal.Close();
                        }

                        modal = new SelectPickupModal("Выбор пункта самовывоза" , App.Store.AvailableSelfAddresses , App.Store.SelectedSelfAddressId , (i) => {
                            App.Store.SelectedSelfAddressId = i;
                            SetAddressBlock();
                        });
                        modal.Show(ParentActivity.SupportFragmentManager , modal.Tag);
                    };
                } else {
                    selectAddressTitle.Text = "Адрес доставки";
                    selectAddress.Text = "Изменить адрес";
                    // Courier delivery: with an address the button opens the address chooser;
                    // without one it opens the add-address form. Both re-render this block when
                    // they finish.
                    UserAddress address = App.Store.SelectedAddress;
                    if (address != null) {
                        // The city is prefixed only when present. For example, a city of "Moscow"
                        // and address "Lenina 1" gives "Moscow, Lenina 1"; an empty city gives
                        // "Lenina 1".
                        string cityDoubled = string.IsNullOrEmpty(address.cityaddress) ? string.Empty : address.cityaddress + ", ";
                        selectedAddress.Text = cityDoubled + address.addressstring;
                        selectAddressAction = () => {
                            OpenSelectAddressModal(() => {
                                SetAddressBlock();
                            });
                        };
                    } else {
                        selectedAddress.Text = "Не задан";
                        selectAddressAction = () => {
                            OpenAddAddressModal(() => {
                                SetAddressBlock();
                            });
                        };
                    }
                }
                // Validation needs the address that matches the mode: a pickup point for
                // self-delivery, a user address for courier delivery.
                if (App.Store.SelectedDelivery.SelfDelivery && App.Store.SelectedSelfAddress != null
                    || !App.Store.SelectedDelivery.SelfDelivery && App.Store.SelectedAddress != null) {
                    // For courier delivery with no delivery zone, a server-provided error message
                    // is fetched and shown, and the rest of the form is blocked.
                    if (!App.Store.SelectedDelivery.SelfDelivery && App.Store.SelectedDeliveryZone == null) {
                        ErrorMessageAction ems = null;
                        Task.Run(() => {
                            return GUI.OperationPWFunc(
                                null,
                                async () => {
                                    ems = await App.Store.GetErrorMessage(EventType.DeliveryCheck, EntityType.Address);
                                },
                                () => {
                                    if (ems != null) {
                                        // The alert offers the server-chosen action and a second
                                        // button that opens the address chooser.
                                        ShowErrorMessageActionAlert(ems, () => {
                                            ExecuteAction(ems.ActionType);
                                        }, "Выбрать другой адрес", () => {
                                            OpenSelectAddressModal(() => {
                                                SetAddressBlock();
                                            });
                                        });
                                    }
                                    CantDeliveryToAddressSet("Невозможно доставить на выбранный адрес");
                                });
                        });
                    } else if (App.Store.DeliveryCost < 0) {
                        // A negative delivery cost is treated as an error: a cost-check message is
                        // fetched and the rest of the form is blocked.
                        ErrorMessageAction ems = null;
                        Task.Run(() => {
                            return GUI.OperationPWFunc(
                                null,
                                async () => {
                                    ems = await App.Store.GetErrorMessage(EventType.DeliveryCostCheck, EntityType.Mix);
                                },
                                () => {
                                    if (ems != null) {
                                        ShowErrorMessageActionAlert(ems, () => {
                                            ExecuteAction(ems.ActionType);
                                        }, "Выбрать другой адрес", () => {
                                            OpenSelectAddressModal(() => {
                                                SetAddressBlock();
                                            });
                                        });
                                    }
                                    CantDeliveryToAddressSet("Невозможно доставить на выбранный адрес");
                                });
                        });
                    } else {
                        // A cost of 0 is shown as "free" text; otherwise the number is followed by
                        // a ruble sign, for example 250 gives "250₽".
                        deliveryPayment.Text = (App.Store.DeliveryCost == 0) ? "Бесплатно" : $"{App.Store.DeliveryCost}₽";
                        SetDateTimeBlock();
                    }
                } else {
                    // No usable address or pickup point: the cost label shows an undetermined text
                    // and the lower blocks are hidden.
                    CantDeliveryToAddressSet("Не определена");
                }
            } else {
                // Selected delivery is not among the included ones, so nothing below the delivery
                // list applies.
                addressBlock.Visibility = ViewStates.Gone;
                datetimeBlock.Visibility = ViewStates.Gone;
                contactsBlock.Visibility = ViewStates.Gone;
                paymentsBlock.Visibility = ViewStates.Gone;
                orderBlock.Visibility = ViewStates.Gone;
            }
        }      

        /// <summary>
        /// Runs the action attached to a server error message; most branches re-render the blocks
        /// after changing store state.
        /// </summary>
        private void ExecuteAction(ActionType actionType) {
            switch (actionType) {
                case ActionType.GoToAuth:
                    // The auth action switches to the cart tab.
                    ParentActivity.SwitchToNavigationItem(FragmentType.Cart);
                    break;
                case ActionType.ResetSelections:
                    App.Store.ResetSelections();
                    SetBlocks();
                    break;
                case ActionType.ChangeDeliveryToPickup:
                    // The ChangeDeliveryTo properties report whether the switch was applied;
                    // blocks are re-rendered only when it was.
                    if (App.Store.ChangeDeliveryToPickup) {
                        SetBlocks();
                    }
                    break;
                case ActionType.ChangeDeliveryToDelivery:
                    if (App.Store.ChangeDeliveryToDelivery) {
                        SetBlocks();
                    }
                    break;
                case ActionType.ChangeDeliveryToExpress:
                    if (App.Store.ChangeDeliveryToExpress) {
                        SetBlocks();
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts the reason into the cost label and hides the date, contacts, payment and order
        /// sections. The address block stays visible so the user can pick another address.
        /// </summary>
        private void CantDeliveryToAddressSet(string paymentText) {
            deliveryPayment.Text = paymentText;
            datetimeBlock.Visibility = ViewStates.Gone;
            contactsBlock.Visibility = ViewStates.Gone;
            paymentsBlock.Visibility = ViewStates.Gone;
            orderBlock.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Shows the chosen date and slot and then the bottom blocks. For a physical cart with no
        /// selected interval, or a delivery not among the included ones, nothing changes.
        /// </summary>
        private void SetDateTimeBlock()
        {
            if (App.Store.CartDigitalOnly)
            {
                SetBottomTextsAndActions();
            }
            else
            {
                // Re-checks the delivery because this is also called back from the date picker.
                if (App.Store.IncludedDeliverys.Any(d => d.Id == App.Store.SelectedDeliveryId) && App.Store.SelectedInterval != null)
                {
                    var dtselections = App.Store.AvailableDatesIntervals;
                    var date = App.Store.SelectedDate;
                    var interval = App.Store.SelectedInterval;
                    // Date as two-digit day, month and year followed by the abbreviated Russian
                    // weekday, then three spaces and the slot name.
                    datetime.Text = $"{date.ToString("dd.MM.yy, ddd", CultureInfo.GetCultureInfo("ru-ru"))}   {interval.Name}";
                    // The slot list is the one captured when the block was rendered; the current
                    // date and interval are read from the store each time the picker opens.
                    selectDateTimeAction = () =>
                    {
                        var dtpickermodal = new DateTimePickerModal(Activity);
                        // After a new slot is picked, the block is redrawn and the cost label
                        // refreshed from the store.
                        dtpickermodal.SetIntervalsAndSelections(dtselections, App.Store.SelectedDate, App.Store.SelectedInterval, () =>
                        {
                            SetDateTimeBlock();
                            deliveryPayment.Text = (App.Store.DeliveryCost == 0) ? "Бесплатно" : $"{App.Store.DeliveryCost}₽";
                        });
                        dtpickermodal.ShowDialog();
                    };
                    datetimeBlock.Visibility = ViewStates.Visible;
                    SetBottomTextsAndActions();
                }
            }
        }
        /// <summary>
        /// Shows the contacts, payment and order sections and sets the submit button's amount. It
        /// is called again after each change upstream and rebuilds the payment adapter each time.
        /// </summary>
        private void SetBottomTextsAndActions()
        {
            contactsBlock.Visibility = ViewStates.Visible;
            name.Text = App.Store.Profile.UserName;
            phone.Text = App.Store.Profile.UserPhone;
            email.Text = App.Store.Profile.UserEmail;

            // Choosing a payment row writes its id straight to the store; the current selection is
            // passed in so it appears checked.
            var paymentslist = App.Store.AvailablePayments;
            paymentsBlock.Visibility = ViewStates.Visible;
            paymentsRV.SetLayoutManager(new LinearLayoutManager(Activity));
            var paymentsAdapter = new PaymentRowAdapter(paymentslist, (i) => {
                App.Store.SelectedPaymentId = i;
            }, App.Store.SelectedPaymentId);
            paymentsRV.SetAdapter(paymentsAdapter);
            orderBlock.Visibility = ViewStates.Visible;
            // Digital-only orders hide the comment title, its input card and the last divider
            // line.
            if (App.Store.CartDigitalOnly) {
                orderCommentTitle.Visibility = ViewStates.Gone;
                ordercommentCard.Visibility = ViewStates.Gone;
                lastline.Visibility = ViewStates.Gone;
            }
            // The submit button shows the payable total including delivery, followed by a ruble
            // sign.
            sendorderBtn.SetValue($"{App.Store.CartResultPaySumwDelivery}₽");
        }

        /// <summary>
        /// Fills the horizontal strip of cart products, gifts included, and the vertical list of
        /// delivery methods.
        /// </summary>
        void SetDeliveryBlock() {
            // Only each row's product is kept for the strip; row quantities are not passed to the
            // adapter.
            var contentsList = App.Store.Cart.RowsWithGift.Select(r => r.Product).ToList();
            contentsRV.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Horizontal , false));
            var contentsAdapter = new ContentsRowAdapter(contentsList);
            contentsRV.SetAdapter(contentsAdapter);

            var deliveryList = App.Store.IncludedDeliverys;
            deliverysRV.SetLayoutManager(new LinearLayoutManager(Activity));
            // Picking a delivery method saves its id and re-renders the address block, which
            // cascades into the sections below.
            var deliveryAdapter = new DeliveryRowAdapter(deliveryList, (i) => {
                App.Store.SelectedDeliveryId = i;
                SetAddressBlock();
            }, App.Store.SelectedDeliveryId);
            deliverysRV.SetAdapter(deliveryAdapter);
        }
    }
}
