/*
 * Drives the profile screen. In demo mode it hides the content and shows a sign-in prompt.
 * Otherwise it sets up the edit and delete buttons, runs six store syncs in parallel, and then
 * fills every row, counter and tap handler from App.Store. Tap handlers open one modal at a time
 * through the shared base field `modal`, closing the last one first. Order details offer repeat,
 * pay or cancel actions depending on status and paid flag. The `initalized` flag, reset on each
 * inflate, limits the fade-in and notification check to the first refresh of each view.
 */
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;

using CALMENO.ClassLibrary;
using Enums = CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;

using System;
using System.Linq;
using System.Threading.Tasks;


namespace CALMENO.DroidApp.v2.Fragments
{
    /// <summary>
    /// Uses base members such as view, modal, Title, BigTitle and ParentActivity. Every view field
    /// below stays null until OnCreateView runs, so OnResume and UpdateProfileTexts depend on it
    /// having run first.
    /// </summary>
    internal class ProfileFragment : BaseFragment
    {
        private Android.Widget.ScrollView contentcontainer;

        /// <summary>
        /// Set to false in OnCreateView and to true on the first UpdateProfileTexts of that view.
        /// Later refreshes after edits, address picks or resumes therefore skip the fade-in and
        /// CheckForNotifications.
        /// </summary>
        private bool initalized;
        private Android.Widget.TextView phone;
        private Android.Widget.TextView email;

        private IconButtonView editprofile;
        private IconButtonView deleteprofile;
        /// <summary>
        /// These rows show a title and a value string. SetParams also installs the tap handler, so
        /// each refresh replaces the handler along with the value.
        /// </summary>
        private TitleParamView ordersButton;
        private TitleParamView addressesButton;
        private TitleParamView messagesButton;
        private TitleParamView bonusesButton;
        private TitleParamView discountsButton;
        private CardView statusCard;
        private Android.Widget.TextView statusName;
        private Android.Widget.TextView statusDiscount;
        private RecyclerView promocodesRV;
        private IconButtonView aboutServiceBtn;


        /// <summary>
        /// Passes "Profile" to the base fragment.
        /// </summary>
        public ProfileFragment() : base("Profile")
        {
        }

        public override void OnCreate(Android.OS.Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override Android.Views.View? OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup? container, Android.OS.Bundle? savedInstanceState)
        {
            // Stored in the base field view. OnResume looks up wrappercontainer through it, so
            // this must run before OnResume.
            view = inflater.Inflate(Resource.Layout.fragment_profile, container, false);

            contentcontainer = view.FindViewById<Android.Widget.ScrollView>(Resource.Id.contentcontainer);

            phone = view.FindViewById<Android.Widget.TextView>(Resource.Id.phone);
            email = view.FindViewById<Android.Widget.TextView>(Resource.Id.email);

            editprofile = view.FindViewById<IconButtonView>(Resource.Id.editprofile);
            deleteprofile = view.FindViewById<IconButtonView>(Resource.Id.deleteprofile);
            ordersButton = view.FindViewById<TitleParamView>(Resource.Id.ordersButton);
            addressesButton = view.FindViewById<TitleParamView>(Resource.Id.addressesButton);
            messagesButton = view.FindViewById<TitleParamView>(Resource.Id.messagesButton);
            bonusesButton = view.FindViewById<TitleParamView>(Resource.Id.bonusesButton);
            discountsButton = view.FindViewById<TitleParamView>(Resource.Id.discountsButton);
            statusCard = view.FindViewById<CardView>(Resource.Id.statusCard);
            statusName = view.FindViewById<Android.Widget.TextView>(Resource.Id.statusName);
            statusDiscount = view.FindViewById<Android.Widget.TextView>(Resource.Id.statusDiscount);
            promocodesRV = view.FindViewById<RecyclerView>(Resource.Id.promocodesRV);
            aboutServiceBtn = view.FindViewById<IconButtonView>(Resource.Id.aboutServiceBtn);

            // Cleared on every inflate, so a view created again (for example when the fragment
            // comes back) fades in and checks notifications once more.
            initalized = false;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Applied on every resume, before the demo check, so both branches hide the back
            // button.
            ShowBack = false;

            // The demo session has no profile to sync. The scroll content is removed and a blank
            // prompt is shown in its place.
            if (App.DemoMode)
            {
                Title = "Профиль";
                HideRightButton = true;
                HideLeftButton = true;

                var wrappercontainer = view.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.wrappercontainer);

                contentcontainer.Visibility = Android.Views.ViewStates.Gone;
                // The wrapper takes the GUI.HeightPx value, so the blank view still has height
                // once the scroll content is Gone.
                wrappercontainer.LayoutParameters.Height = GUI.HeightPx;

                // The blank view gets two actions: the first opens the auth modal, and the second
                // swaps in the Contacts fragment, as the About Service button does in the
                // signed-in branch.
                ShowBlankView("Вы не вошли", "Для просмотра и редактирования ваших данных выполните вход или регистрацию"
                              , "Войти", () => OpenAuthModal(), wrappercontainer, "О Сервисе", () =>
                              {
                                  ParentActivity.ReplaceFragment(FragmentType.Contacts, null, true, true);
                              });
            }
            else
            {
                ShowSignOut = true;

                // After the change-contacts modal finishes, its callback re-runs
                // UpdateProfileTexts, so the new name, phone and email show without a full resync.
                editprofile.SetParams("Редактировать профиль", "\uF044", () => OpenChangeContactsModal(() => { UpdateProfileTexts(); }, true), false, "#ED1C24");

                deleteprofile.SetParams("Удалить профиль", "\uF014", () =>
                {
                    // The deletion runs only after the user confirms. Logoff is passed as the
                    // follow-up to the awaited DeleteUserProfile, so sign-out comes after the
                    // delete call rather than alongside it.
                    Alerts.ShowDialogMessage(ParentActivity, "Удаление профиля", "Вы действительно хотите удалить свой профиль?\n(Все Ваши данные, бонусы и персональные скидки будут удалены из нашей системы).\nВнимание, эта операция не обратима!", "Да", () =>
                    {
                        Task.Run(async () =>
                        {
                            await GUI.OperationPWFunc(null, async () =>
                            {
                                await App.Store.Profile.DeleteUserProfile();
                            }, () => ParentActivity.Logoff());
                        });
                    }, null, null, true);
                }, false, "#ED1C24");

                //Profile Sync
                SyncServerProfile();
            }
        }

        /// <summary>
        /// Task.Run keeps OnResume from waiting on this chain. SyncProfile blocks until all six
        /// syncs end, and only then does the follow-up call UpdateProfileTexts, so the texts read
        /// the synced store.
        /// </summary>
        private void SyncServerProfile()
        {
            Task.Run(async () =>
            {
                await GUI.OperationPWAction(null, () =>
                {
                    SyncProfile();

                }, () =>
                {
                    UpdateProfileTexts();
                });
            });
        }

        /// <summary>
        /// Rebuilds every row value, tap handler, status card and promocode list from App.Store. It
        /// is called after the sync, after profile edits, after address changes, and from Update,
        /// and each call overwrites what the previous one set.
        /// </summary>
        private void UpdateProfileTexts()
        {

            BigTitle = App.Store.Profile.UserName;

            phone.Text = App.Store.Profile.UserPhone;
            email.Text = App.Store.Profile.UserEmail;

            // The value is "active / all" orders. With 2 active of 15 total it reads "2 / 15". A
            // tap does nothing when UserLastOrders is empty.
            ordersButton.SetParams("Заказы", string.Format("{0} / {1}", App.Store.ActiveUserOrdersCount, App.Store.AllUserOrdersCount), () =>
            {
                if (App.Store.UserLastOrders.Any())
                {
                    // Only one modal is tracked in the shared field, so the open one is closed
                    // before the field is replaced.
                    modal?.Close();

                    // Orders are listed newest first by orderdate. Picking one passes its id to
                    // ShowOrderDetailsModal, which loads the details and opens a second modal.
                    modal = new OrdersModal("Заказы", App.Store.UserLastOrders.OrderByDescending(o => o.orderdate).ToList(), (oid) =>
                    {
                        ShowOrderDetailsModal(oid);
                    });

                    modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
                }
            });

            // The value counts AvailableDelveryAddressSelections, but the tap checks
            // Profile.UserAddresses. With none there, the tap goes straight to the add-address
            // modal.
            addressesButton.SetParams("Адреса доставки", App.Store.AvailableDelveryAddressSelections.Count.ToString(), () =>
            {
                if (App.Store.Profile.UserAddresses != null && App.Store.Profile.UserAddresses.Count > 0)
                {
                    modal?.Close();

                    // There are three callbacks. Picking an address stores its id as the selected
                    // delivery address and refreshes. Adding closes this list and opens the
                    // add-address modal. The last callback refreshes only.
                    modal = new SelectAddressModal("Address", string.Format("Адреса доставки({0})", App.Store.Profile.UserAddresses.Count), App.Store.Profile.UserAddresses, App.Store.SelectedDeliveryAddressId, (int addrid) =>
                    {
                        App.Store.SelectedDeliveryAddressId = addrid;
                        UpdateProfileTexts();
                    }, () =>
                    {
                        modal.Close();
                        OpenAddAddressModal(() => UpdateProfileTexts());
                    }, () =>
                    {
                        UpdateProfileTexts();
                    });

                    modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);

                }
                else
                {
                    OpenAddAddressModal(() => UpdateProfileTexts());
                }
            });

            // Shows "unread / total" from the message counters. With 3 unread of 10 it reads "3 /
            // 10".
            messagesButton.SetParams("Сообщения", string.Format("{0} / {1}", App.Store.Profile.MessageCounters.UnreadMessages, App.Store.Profile.MessageCounters.TotalMessages), () =>
            {
                // With a null or empty message list the tap only shows a "no messages" alert and
                // opens no modal.
                if (App.Store.UserMessages != null && App.Store.UserMessages.Any())
                {
                    modal?.Close();

                    Task.Run(async () =>
                    {
                        await GUI.OperationPWFunc(null, async () =>
                        {
                            // The list is resynced only when the counters disagree with what is
                            // loaded. With counters at 7 and 5 messages held, SyncUserMessages
                            // runs. With 7 and 7 it is skipped.
                            if (App.Store.Profile.MessageCounters.TotalMessages != App.Store.UserMessages.Count)
                            {
                                await App.Store.SyncUserMessages();
                            }
                        }, () =>
                        {
                            // The modal is built in the follow-up, after any resync, so it is
                            // given the current UserMessages list. The first handler runs when a
                            // single message is tapped, with that message's id.
                            modal = new MessagesModal("Сообщения", App.Store.UserMessages, (Guid id) =>
                            {
                                modal.Close();

                                var umsg = App.Store.GetMessageById(id);

                                // An unread message is marked read locally and the counter updates
                                // at once. The server call MessageRead then runs, and the counter
                                // is set again from whatever that call leaves in the store.
                                if (!umsg.Read)
                                {
                                    App.Store.SetMessageRead(id);
                                    messagesButton.SetValue(string.Format("{0} / {1}", App.Store.Profile.MessageCounters.UnreadMessages, App.Store.Profile.MessageCounters.TotalMessages));
                                    Task.Run(async () =>
                                    {
                                        await GUI.OperationPWFunc(null, async () => await App.Store.MessageRead(id), () =>
                                        {
                                            messagesButton.SetValue(string.Format("{0} / {1}", App.Store.Profile.MessageCounters.UnreadMessages, App.Store.Profile.MessageCounters.TotalMessages));
                                        });
                                    });
                                }

                                // Each message type leads to its own target. HTML messages are
                                // fetched by Guid and shown. Order, category and product messages
                                // parse EntityId as an int and open the order details or navigate.
                                // A type not listed here just closes the list.
                                switch (umsg.Type)
                                {
                                    case Enums.MessageType.AdminHTMLMessage:
                                        {
                                            // EntityId must parse as a Guid. Otherwise nothing is
                                            // fetched and nothing is shown.
                                            if (Guid.TryParse(umsg.EntityId, out Guid massageid))
                                            {
                                                CALMENO.ClassLibrary.Api.MessageResponse message = null;
                                                // The fetched message is captured in the outer
                                                // variable so the follow-up can read it. A null
                                                // result shows no sheet.
                                                _ = Task.Run(async () =>
                                                  {
                                                      await GUI.OperationPWFunc(null, async () =>
                                                      {
                                                          message = await App.Device.GetHtmlMessage(massageid);
                                                      }, () =>
                                                      {
                                                          // The sheet is made and shown on the UI
                                                          // thread, once the message is in.
                                                          if (message != null)
                                                          {
                                                              modal = new HtmlContentModal(message.Title, message.Message);
                                                              modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
                                                          }
                                                      });
                                                  });
                                            }
                                            break;
                                        }
                                    case Enums.MessageType.Order:
                                        {
                                            // Convert.ToInt32 turns a null string into 0, and the
                                            // != 0 check below then skips opening details.
                                            var orderid = Convert.ToInt32(umsg.EntityId);

                                            if (orderid != 0)
                                            {
                                                ShowOrderDetailsModal(orderid);
                                            }
                                            break;
                                        }
                                    case Enums.MessageType.Category:
                                        {
                                            var cateid = Convert.ToInt32(umsg.EntityId);
                                            // The category must be known to the local store before
                                            // navigating. A zero or unknown id leaves the user on
                                            // the profile.
                                            if (cateid != 0 && App.Store.GetCategoryById(cateid) != null)
                                            {
                                                ParentActivity.ReplaceFragment(FragmentType.Category, cateid, false, true);
                                            }
                                            break;
                                        }
                                    case Enums.MessageType.Product:
                                        {
                                            var pid = Convert.ToInt32(umsg.EntityId);
                                            if (pid != 0 && App.Store.GetProductById(pid) != null)
                                            {
                                                ParentActivity.ReplaceFragment(FragmentType.Product, pid, false, true);
                                            }
                                            break;
                                        }
                                }
                            }, () =>
                            {
                                // This handler marks every message read. The local state goes
                                // first: the counter shows "0 / total" and the open list is
                                // reloaded. RequestMessagesRead then runs, and the counter is
                                // rewritten from the store once it finishes.
                                App.Store.SetAllMessagesRead();
                                messagesButton.SetValue(string.Format("0 / {0}", App.Store.Profile.MessageCounters.TotalMessages));
                                ((MessagesModal)modal).SetMessages(App.Store.UserMessages);

                                Task.Run(async () =>
                                {
                                    await GUI.OperationPWFunc(null, async () =>
                                    {
                                        await App.Store.RequestMessagesRead();
                                    }, () =>
                                    {
                                        messagesButton.SetValue(string.Format("{0} / {1}", App.Store.Profile.MessageCounters.UnreadMessages, App.Store.Profile.MessageCounters.TotalMessages));
                                    });
                                });
                            });

                            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
                        });
                    });

                }
                else
                {
                    Alerts.ShowInfoMessage(ParentActivity, "Нет сообщений", $"У Вас пока нет сообщений");
                }

            });

            // The bonuses row gets only a value and no tap handler.
            bonusesButton.SetParams("Бонусы", App.Store.AllCurrentUserBonus.ToString());

            // Shows discount percent and promocode count. A 5% discount with 2 codes reads "5% /
            // 2".
            discountsButton.SetParams("Скидки", String.Format("{0}% / {1}", App.Store.Profile.UserDiscount, App.Store.Profile.UserPromocodes.Count));

            // The status card appears only for a positive discount. At 0 it is Gone and takes no
            // space.
            if (App.Store.Profile.UserDiscount > 0)
            {
                statusCard.Visibility = Android.Views.ViewStates.Visible;
                statusName.Text = App.Store.Profile.UserStatusName;
                statusDiscount.Text = $"Скидка {App.Store.Profile.UserDiscount}%";
            }
            else
            {
                statusCard.Visibility = Android.Views.ViewStates.Gone;
            }

            if (App.Store.Profile.UserHasPersonalPromocodes)
            {
                promocodesRV.Visibility = Android.Views.ViewStates.Visible;

                // A new layout manager and adapter are created on every refresh, so the list
                // always mirrors the current UserPromocodes.
                promocodesRV.SetLayoutManager(new LinearLayoutManager(Activity));
                var adapter = new PersonalPromocodeAdapter(App.Store.Profile.UserPromocodes, p =>
                {

                    // A tapped promocode is applied only when the cart has rows. With an empty
                    // cart the user is told to add goods first and no request is sent.
                    if (App.Store.Cart.Rows.Any())
                    {
                        Task.Run(async () =>
                        {
                            await GUI.OperationPWFunc(null, async () =>
                            {
                                await App.Store.SetPromocode(p);
                            }, () =>
                            {
                                Alerts.ShowInfoMessage(ParentActivity, "Применен промокод", $"Применен промокод {p}");
                            });
                        });
                    }
                    else
                    {
                        Alerts.ShowInfoMessage(ParentActivity, "В корзине нет товаров", $"Для применения промокода сначала добавьте товары в корзину");
                    }
                });
                promocodesRV.SetAdapter(adapter);
                // Nested scrolling is off, so the list moves with the outer ScrollView instead of
                // scrolling on its own.
                promocodesRV.NestedScrollingEnabled = false;
            }
            else
            {
                // Invisible keeps the list's space in the layout, unlike the Gone used for the
                // status card.
                promocodesRV.Visibility = Android.Views.ViewStates.Invisible;
            }

            aboutServiceBtn.SetParams("О Сервисе", "\uF05A", () =>
            {
                ParentActivity.ReplaceFragment(FragmentType.Contacts, null, true, true);
            });

            // The ?. operator covers a null CompanyInfo as well as a null Name. Either one hides
            // the About Service button.
            if (App.Store.CompanyInfo?.Name == null)
            {
                aboutServiceBtn.Visibility = Android.Views.ViewStates.Gone;
            }
            else
            {
                aboutServiceBtn.Visibility = Android.Views.ViewStates.Visible;
            }


            //Подтверждение завершения заказа
            if (App.Store.OrderResponse != null)
            {
                // This local variable shadows the shared modal field, so the completion sheet is
                // not tracked there and is not closed by the other handlers.
                var modal = new OrderCompleteModal(string.Empty, App.Store.OrderResponse);
                modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);

                // Cleared right after showing, so the completion sheet appears once and not on
                // every later refresh.
                App.Store.ResetOrderResponse();
            }

            // The fade-in and notification check run on the first refresh of each view only.
            if (!initalized)
            {
                initalized = true;
                FadeInView(contentcontainer);

                CheckForNotifications();
            }
        }

        /// <summary>
        /// Loads the order on a pool task, then picks the modal's buttons from its status and paid
        /// flag. By default button 1 repeats the order, and buttons 2 and 3 have no action. For a
        /// New or NeedPayment order that is paid, button 1 cancels. If it is unpaid, button 1 pays
        /// via the first provider, button 2 via the fast-payment link, and button 3 cancels.
        /// </summary>
        private void ShowOrderDetailsModal(int oid)
        {
            Task.Run(async () =>
            {
                OrderDetails orderDetails = null;
                await GUI.OperationPWFunc(null, async () =>
                {
                    orderDetails = await App.Store.GetOrderDetails(oid);

                }, () =>
                {
                    if (orderDetails != null)
                    {
                        Action button1Action = () =>
                        {
                            // Every order line becomes an SKUQuantity carrying its SKU and
                            // quantity, so the whole order is added to the cart in one call. The
                            // badge update then shows the new cart count.
                            App.Store.AddToCartByListSKU(orderDetails.orderItems.Select(oi => new SKUQuantity() { Quantity = oi.Quantity, SKU = oi.SKU }).ToList());

                            Alerts.ShowInfoMessage(ParentActivity, "Добавлено", $"Товары из заказа №{orderDetails.Id} добавлены в корзину");
                            GUI.UpdateBadge();
                        };

                        var text1button = "Повторить заказ";
                        var icon1 = "cc_arrowclock_white";


                        var text3button = "Отменить заказ";
                        // The cancel label and icon are always passed. The modal gets them even
                        // when button3Action stays null.
                        var icon3id = Resources.GetIdentifier("cc_xcircle", "drawable", Android.App.Application.Context.PackageName);

                        Action button2Action = null, button3Action = null;

                        if (Enums.OrderStatus.New == orderDetails.status || Enums.OrderStatus.NeedPayment == orderDetails.status)
                        {
                            if (orderDetails.payed)
                            {
                                text1button = "Отменить заказ";
                                icon1 = "cc_xcircle_white";
                                button1Action = () =>
                                {
                                    CancelOrderAction(orderDetails.Id);
                                };
                            }
                            else
                            {
                                text1button = "Оплатить онлайн";
                                icon1 = "cc_wallet_white";
                                button1Action = () =>
                                {
                                    GoPayment(orderDetails, Enums.PaymentProvider.MariaBank);
                                };

                                button2Action = () =>
                                {
                                    GoPayment(orderDetails, Enums.PaymentProvider.NSPK);
                                };
                                button3Action = () =>
                                {
                                    CancelOrderAction(orderDetails.Id);
                                };
                            }
                        }

                        // The icon is resolved only after icon1 has its final value, since the
                        // status branch above may change it. GetIdentifier returns 0 when no
                        // drawable has that name.
                        var icon1id = Resources.GetIdentifier(icon1, "drawable", Android.App.Application.Context.PackageName);

                        modal = new OrderDetailsModal($"Заказ {orderDetails.Id}", orderDetails, button1Action, text1button, icon1id, button2Action, button3Action, text3button, icon3id);

                        modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
                    }
                    else
                    {
                        // Details that come back null give a generic error alert and open no
                        // modal.
                        Alerts.ShowInfoMessage(ParentActivity, "Ошибка", "К сожалению, что-то пошло не так. Попробуйте позднее");
                    }
                });
            });
        }

        /// <summary>
        /// Asks for confirmation before cancelling. The bool from CancelOrder then chooses between
        /// the "request sent" and "not sent, retry later" messages.
        /// </summary>
        private void CancelOrderAction(int id)
        {
            Alerts.ShowDialogMessage(ParentActivity, "Отмена заказа", $"Вы действительно хотите отменить заказ №{id}?", "Да", async () =>
            {
                bool operationsuccess = false;
                await GUI.OperationPWFunc(null, async () =>
                {

                    operationsuccess = await App.Store.CancelOrder(id);

                }, () =>
                {
                    if (operationsuccess)
                    {
                        Alerts.ShowInfoMessage(ParentActivity, "Отправлено", $"Запрос на отмену заказа №{id} отправлен");
                    }
                    else
                    {
                        Alerts.ShowInfoMessage(ParentActivity, "Что-то пошло не так", $"Запрос на отмену заказа №{id} не отправлен, пожалуйста повторите запрос позже");
                    }
                });
            }, null, null, true);
        }

        /// <summary>
        /// Opens a pay link only when Paylinks exists and its status is PENDING. The provider
        /// chooses both the link and the system name in the prompt. A provider not in the switch
        /// leaves paymenturl null and gives the error alert.
        /// </summary>
        private void GoPayment(OrderDetails orderDetails, Enums.PaymentProvider provider)
        {
            Android.Net.Uri paymenturl;
            if (orderDetails.Paylinks != null && orderDetails.Paylinks.PaymentStatus == Enums.PaymentStatus.PENDING)
            {
                var systemname = string.Empty;
                paymenturl = null;
                switch (provider)
                {
                    case Enums.PaymentProvider.MariaBank:
                        {
                            systemname = "платежной системы";
                            paymenturl = Android.Net.Uri.Parse(orderDetails.Paylinks.OnlinePayLink);
                            break;
                        }
                    case Enums.PaymentProvider.NSPK:
                        {
                            systemname = "Cистемы Быстрых Платежей (СБП)";
                            paymenturl = Android.Net.Uri.Parse(orderDetails.Paylinks.SPBPayLink);
                            break;
                        }
                }

                if (paymenturl != null)
                {
                    Alerts.ShowDialogMessage(ParentActivity, "Оплата заказа", $"Перейди на сайт {systemname} для оплаты заказа №{orderDetails.Id}?", "Да", () =>
                    {

                        // The ActionView intent hands the pay URL to whichever app handles it,
                        // outside this activity.
                        var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, paymenturl);
                        ParentActivity.StartActivity(intent);

                    }, null, null, true);
                }
                else
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Невозможно оплатить Ваш заказ, свяжитесь с нашими операторами по телефону 8(800) 000-00-00 или попробуйте позднее.");
                }
            }
            else
            {
                // Without PENDING status, missing links or NOT_PAYED count as unpayable. Any other
                // status is reported as already paid.
                if (orderDetails.Paylinks == null || orderDetails.Paylinks.PaymentStatus == Enums.PaymentStatus.NOT_PAYED)
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Невозможно оплатить Ваш заказ, свяжитесь с нашими операторами по телефону 8(800) 000-00-00 или попробуйте позднее.");
                }
                else
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Заказ оплачен", "По нашим данным заказ уже был оплачен.");
                }
            }
        }

        private void SyncProfile()
        {
            // Each Task.Run unwraps its async lambda, so WaitAll and the continuation below wait
            // for the six syncs to end.
            var tasks = new Task[]
            {
                Task.Run(async () => await App.Store.Profile.SyncAddresses()),
                Task.Run(async () => await App.Store.SyncUserDiscounts()),
                Task.Run(async () => await App.Store.SyncUserOrders()),
                Task.Run(async () => await App.Store.SyncCompanyInfo()),
                Task.Run(async () => await App.Store.SyncUserMessageCounters()),
                Task.Run(async () => await App.Store.SyncUserMessages()),
            };

            // The continuation only logs. It is not waited on, so the log line may come after this
            // method returns.
            Task.Factory.ContinueWhenAll(tasks, (completedTasks) => { App.Log.LogInfo("sync completed"); });

            // Blocks the calling thread until all six syncs end. If any of them faults, WaitAll
            // throws an AggregateException after the rest finish.
            Task.WaitAll(tasks);
        }

        /// <summary>
        /// Sends the profile through UpdateUser on a pool task, then refreshes the screen in the
        /// follow-up so the rows show the stored result.
        /// </summary>
        private void Update()
        {
            Task.Run(async () =>
            {
                await GUI.OperationPWFunc(null, async () =>
                {
                    await App.Store.Profile.UpdateUser();
                }, () =>
                {
                    UpdateProfileTexts();
                });

            });
        }
    }
}
