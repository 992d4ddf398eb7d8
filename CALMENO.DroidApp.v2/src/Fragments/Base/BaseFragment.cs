/*
 * Base class for the app's fragments. It opens modal dialogs, drives the MainActivity header
 * through setter-only properties, shows blank-state views and wraps the cart and favourite
 * actions. Most modal openers close any tracked dialog first, then keep the new one in modal or
 * imageModal. Server work runs off the UI thread through Task.Run and GUI.OperationPWFunc, with a
 * completion callback. In demo mode, cart and favourite actions show the sign-in dialog instead.
 * The auth-modal state survives between resumes so OnResume can reopen it.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using Xamarin.Essentials;

namespace CALMENO.DroidApp.v2.Fragments.Base
{
    public class BaseFragment : AndroidX.Fragment.App.Fragment
    {
        public View view;
        /// <summary>
        /// Most recent dialog opened by the Open*Modal methods; each new one overwrites it, and
        /// CloseModals closes it.
        /// </summary>
        public BaseModal modal;
        public ImageModal imageModal;

        /// <summary>
        /// Last state reported by the AuthModal callback; in demo mode, OnResume reads it to decide
        /// whether to reopen the modal.
        /// </summary>
        private AuthorizationState _authState;

        private string _tag;
        public string FragmentTag
        {
            get
            {
                return _tag;
            }
        }

        /// <summary>
        /// Null when the fragment is detached or hosted by another activity type; members that use
        /// it without a ParentSet check then throw NullReferenceException.
        /// </summary>
        public MainActivity ParentActivity
        {
            get
            {
                return this.Activity as MainActivity;
            }
        }
        public bool ParentSet
        {
            get
            {
                return this.Activity != null && this.Activity as MainActivity != null;
            }
        }

        public BaseFragment(string tag)
        {
            _tag = tag;
        }

        /// <summary>
        /// Closes whichever dialogs exist; the fields keep their references afterwards.
        /// </summary>
        private void CloseModals()
        {
            if (modal != null)
            {
                modal.Close();
            }
            if (imageModal != null)
            {
                imageModal.Close();
            }
        }

        /// <summary>
        /// Outside demo mode this only closes open dialogs. The callback stores each state change
        /// so OnResume can bring the modal back.
        /// </summary>
        public void OpenAuthModal()
        {
            CloseModals();

            if (App.DemoMode)
            {
                modal = new AuthModal("Вход или регистрация", null, _authState, (AuthorizationState state) =>
                {
                    _authState = state;
                });
                modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
            }
        }

        /// <summary>
        /// Does not close other dialogs, so the image can open over a modal that is already shown.
        /// </summary>
        public void OpenImageModal(string title, string url, bool local)
        {
            imageModal = new ImageModal(title, url, local);
            imageModal.Show(ParentActivity.SupportFragmentManager, imageModal.Tag);
        }

        /// <summary>
        /// Always animates alpha from 0 to 1 over 300 ms, so a view that is already visible first
        /// blinks to transparent.
        /// </summary>
        public void FadeInView(View viewtofadein)
        {
            ObjectAnimator fadeIn = ObjectAnimator.OfFloat(viewtofadein, "alpha", 0f, 1f);
            fadeIn.SetDuration(300);

            AnimatorSet mAnimationSet = new AnimatorSet();

            mAnimationSet.Play(fadeIn);

            mAnimationSet.Start();
        }

        public void OpenSelectCityModal(Action<int> slectCityAction)
        {
            CloseModals();
            modal = new SelectCityModal("Ваш город", slectCityAction);
            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
        }

        /// <summary>
        /// The callback writes name and email, and the birthday only when given, into the local
        /// profile before UpdateUser runs. aftersaveaction is passed as the completion callback of
        /// that background call.
        /// </summary>
        public void OpenChangeContactsModal(Action aftersaveaction, bool changeBD = false)
        {
            CloseModals();

            modal = new ChangeContactsModal("Ваши данные", (na, em, bd) =>
            {
                App.Store.Profile.UserName = na;
                App.Store.Profile.UserEmail = em;
                if (bd.HasValue)
                {
                    App.Store.Profile.UserBirthDay = bd.Value;
                }

                Task.Run(async () =>
                {
                    await GUI.OperationPWFunc(null, async () =>
                    {
                        await App.Store.Profile.UpdateUser();
                    }, () =>
                    {
                        aftersaveaction();
                    });
                });
            }, changeBD);
            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
        }

        public void OpenAddAddressModal(Action actionOnSuccessAdd)
        {

            CloseModals();
            modal = new AddAddressModal("Добавление адреса", (a) =>
            {
                // Stays 0 unless AddAddress returns an id; the completion callback below treats
                // any value of 0 or less as a failed add.
                int addrId = 0;
                Task.Run(async () =>
                {
                    await GUI.OperationPWFunc(null, async () =>
                    {
                        addrId = await App.Store.Profile.AddAddress(a);
                    }, () =>
                    {
                        // Only a new address replaces the selected one, so a failed add keeps
                        // the user's selection.
                        if (addrId > 0)
                        {
                            App.Store.SelectedDeliveryAddressId = addrId;
                        }
                        // Activity is null once the user has left the screen, and then nothing
                        // is shown.
                        Activity?.RunOnUiThread(() =>
                        {
                            if (addrId > 0)
                            {
                                if (actionOnSuccessAdd != null)
                                {
                                    actionOnSuccessAdd();
                                }
                            }
                            else
                            {
                                Alerts.ShowInfoMessage(this.ParentActivity, "Ошибка", "К сожалению что-то пошло не так при сохранении адреса", null);
                            }
                        });
                    });
                });
                
            });
            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
        }

        public void OpenSelectAddressModal(Action addressSelected)
        {
            // Unlike the other openers, it skips CloseModals and overwrites modal directly. The
            // title shows the address count, for example 3 addresses gives "(3)". The first
            // callback stores the picked id and notifies. The second closes this list, opens the
            // add-address modal and notifies only after a successful add. The third only notifies.
            modal = new SelectAddressModal("Address", $"Адреса доставки({App.Store.AvailableAddresses.Count})",App.Store.AvailableAddresses,App.Store.SelectedDeliveryAddressId, (addrid) => {
                App.Store.SelectedDeliveryAddressId = addrid;
                if(addressSelected != null)
                {
                    addressSelected();
                }
            }, () => {
                modal.Close();
                OpenAddAddressModal(() => {
                    if(addressSelected != null)
                    {
                        addressSelected();
                    }
                    
                });

            }, () => {
                if(addressSelected != null)
                {
                    addressSelected();
                }
                
            });
            modal.Show(ParentActivity.SupportFragmentManager, modal.Tag);
        }

        /// <summary>
        /// Needs App.Store.SelectedAddress to be set, because its address string replaces every
        /// ##ADDR## in the message. No dialog appears when action is null. A second button is added
        /// only when secondaryaction is given.
        /// </summary>
        public void ShowErrorMessageActionAlert(ErrorMessageAction ema, Action action,string secondaryactionbuttontext, Action secondaryaction)
        {
            var errormessage = ema.Message;
            errormessage = errormessage.Replace("##ADDR##", App.Store.SelectedAddress.addressstring);
            if(action != null)
            {
                if(secondaryaction != null)
                {
                    Alerts.ShowDialogMessage(ParentActivity, ema.Name, errormessage, ema.ActionText, () =>
                    {
                        action();
                    }, secondaryactionbuttontext, secondaryaction, false);
                } else {
                    Alerts.ShowDialogMessage(ParentActivity, ema.Name, errormessage, ema.ActionText, () =>
                    {
                        action();
                    });
                }
            }
            
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }
        /// <summary>
        /// In demo mode, a state that is not Authorized and changed under 20 minutes ago reopens
        /// the auth modal; 15 minutes gives 15 &lt; 20 and reopens. Otherwise, any existing state
        /// is replaced with Authorized, so later resumes never reopen it.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if(App.DemoMode)
            {
                if (_authState != null && _authState.Type != AuthStateType.Authorized)
                {
                    if ((DateTime.Now - _authState.ChangeTime).TotalMinutes < 20)
                    {
                        OpenAuthModal();
                        return;
                    }
                }
                if (_authState != null)
                {
                    _authState = new AuthorizationState() { Type = AuthStateType.Authorized, Data = null };
                }
            }

        }
        public override void OnPause()
        {
            base.OnPause();
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Asks at most once per 72 hours while notifications are off. The default of four days ago
        /// (96 h &gt; 72) makes the first check ask. A stored value that fails to parse keeps that
        /// default, so it asks again. The time is saved right after the dialog is shown, whatever
        /// the user picks. The outer catch logs any failure, including a missing ParentActivity.
        /// </summary>
        public void CheckForNotifications()
        {
            try
            {
                bool enabled = NotificationManagerCompat.From(ParentActivity).AreNotificationsEnabled();
                if (!enabled)
                {
                    var notifAsked = DateTime.Now.AddDays(-4);
                    if (Preferences.ContainsKey("UserNotificationAskDT"))
                    {
                        try
                        {
                            notifAsked = DateTime.Parse(Preferences.Get("UserNotificationAskDT", string.Empty));
                        }
                        catch
                        {
                            App.Log.LogWarning("Cant parse notif ask datetime");
                        }
                    }
                    
                    if ((DateTime.Now - notifAsked).TotalHours > 72)
                    {
                        App.Log.LogInfo("Ask user for notification permission daily interval");

                        Alerts.ShowDialogMessage(ParentActivity,"Отключены уведомления", "Рекомендуем включить уведомления. С помощью уведомлений мы присылаем информацию по вашим заказам, персональные предложения и акции, действующие только в нашем мобильном приложении. Включить уведомления можно в настройках.", "К Настройкам", () =>
                        {
                            try
                            {
                                // Opens this package's system app-details screen, where the user
                                // can turn notifications on.
                                Intent intentAppSettings = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                                Android.Net.Uri intentAppSettingsData = Android.Net.Uri.FromParts("package", AppInfo.PackageName, null);
                                intentAppSettings.SetData(intentAppSettingsData);
                                StartActivity(intentAppSettings);
                            }
                            catch(Exception ex)
                            {
                                App.Log.LogError("Cant start settings w error " + ex.Message);
                            }
                                
                        });

                        Preferences.Set("UserNotificationAskDT", DateTime.Now.ToString());
                    }

                }
            }
            catch(Exception ex)
            {
                App.Log.LogError("Error checking notifications permissiong w error " + ex.Message);
            }
            
        }

        #region Navigation baked

        public bool ShowTitle
        {
            set
            {
                ParentActivity.TitleVisible = value;
            }
        }

        public bool ShowBigTitle
        {
            set
            {
                ParentActivity.BigTitleVisible = value;
            }
        }

        /// <summary>
        /// ShowBack and ShowCitySelector exclude each other: setting one true sets the other false.
        /// Setting false does not call back, so ShowBack = true stops after ShowCitySelector =
        /// false.
        /// </summary>
        public bool ShowBack
        {
            set
            {
                ParentActivity.BackVisible = value;
                if(value == true)
                {
                    ShowCitySelector = false;
                }
            }
        }

        public bool ShowCitySelector
        {
            set
            {
                ParentActivity.CitySelectorVisible = value;
                if (value == true)
                {
                    ShowBack = false;
                }
            }
        }

        /// <summary>
        /// An empty value hides the city selector; a non-empty one sets the title and shows the
        /// selector, which also hides the back button.
        /// </summary>
        public string CityText
        {
            set
            {
                if(String.IsNullOrEmpty(value))
                {
                    ShowCitySelector = false;
                } else
                {
                    ParentActivity.CityTitle = value;
                    ShowCitySelector = true;
                }
            }
        }

        public Action CitySelectAction
        {
            set
            {
                ParentActivity.CitySelectAction = value;
            }
        }

        /// <summary>
        /// Same rule as CityText: an empty value hides the small title, and any other value sets it
        /// and shows it.
        /// </summary>
        public string Title
        {
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    ShowTitle = false;
                } else
                {
                    ParentActivity.HeaderTitle = value;
                    ShowTitle = true;
                }
                  
            }
        }

        /// <summary>
        /// An empty value hides the small title and the big one.
        /// </summary>
        public string BigTitle
        {
            set
            {
                // Only the showing branch checks ParentSet; hiding writes to ParentActivity
                // directly.
                if (String.IsNullOrEmpty(value))
                {
                    ShowTitle = ShowBigTitle = false;
                }
                else if (ParentSet)
                {
                    ParentActivity.BigHeaderTitle = value;
                    ShowBigTitle = true;
                }
            }
        }

        /// <summary>
        /// This and the next three setters act only on true, and only when attached; false never
        /// shows the element again.
        /// </summary>
        public bool HideLeftButton
        {
            set
            {
                if (value && ParentSet)
                {
                    ShowCitySelector = false;
                    ParentActivity.LButtonInvisible = true;
                }
            }
        }

        public bool HideRightButton
        {
            set
            {
                if (value && ParentSet)
                {
                    ParentActivity.RButtonInvisible = true;
                }
            }
        }

        public bool ShowSearch
        {
            set
            {
                if (value && ParentSet)
                {
                    ParentActivity.SearchVisible = true;
                }
            }
        }

        public bool ShowSignOut
        {
            set
            {
                if (value && ParentSet)
                {
                    ParentActivity.SOVisible = true;
                }
            }
        }

        /// <summary>
        /// Null hides the favourite icon, and only when attached. Any other value shows the icon,
        /// stores the SKU and makes the right header button toggle that SKU in favourites. In demo
        /// mode the button shows the sign-in dialog instead. The non-null branch does not check
        /// ParentSet.
        /// </summary>
        public string FavForProductIconSku
        {
            set
            {
                if (value == null)
                {
                    if (ParentSet)
                    {
                        ParentActivity.FavVisible = false;
                    }
                }
                else
                {
                    ParentActivity.FavVisible = true;
                    ParentActivity.FavSKu = value;
                    
                    ParentActivity.RButtonAction = new Action(() =>
                    {
                        if(App.DemoMode)
                        {
                            AuthDialog("Для добавления товаров в избранное необходимо войти в систему", null);
                        } else {
                            Task.Run(async () =>
                            {
                                await GUI.OperationPWFunc(null, async () =>
                                {
                                    await App.Store.AddRemoveFavourite(value);
                                }, () =>
                                {
                                    // Once the user has left the page there is no header to update.
                                    if (ParentSet)
                                        ParentActivity.FavSKu = value;
                                });
                            });
                        }
                    });
                }
            }
        }
        #endregion

        #region Exception Views

        /// <summary>
        /// Fills the blank-state layout with title, description and main button. The second button
        /// appears only when both its name and action are given. Each call appends a new view to
        /// the container and does not remove earlier ones.
        /// </summary>
        public void ShowBlankView(string title, string desc, string buttonname,Action action, ViewGroup view, string buttonname2 = null, Action action2 = null)
        {
            View blankstateview = ParentActivity.LayoutInflater.Inflate(Resource.Layout.blankview, null);
            TextView blankstateviewtitle = blankstateview.FindViewById<TextView>(Resource.Id.blankstateviewtitle);
            blankstateviewtitle.Text = title;
            EditText blankstateviewtext = blankstateview.FindViewById<EditText>(Resource.Id.blankstateviewtext);
            blankstateviewtext.Text = desc;
            AndroidX.AppCompat.Widget.AppCompatButton addbButton = blankstateview.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.addnewbButton);
            addbButton.Text = buttonname;
            addbButton.Click += delegate (object sender, EventArgs e)
            {
                action();
            };

            AndroidX.AppCompat.Widget.AppCompatButton skipbButton = blankstateview.FindViewById<AndroidX.AppCompat.Widget.AppCompatButton>(Resource.Id.skipbButton);
            if (buttonname2 != null && action2 != null)
            {
                skipbButton.Visibility = ViewStates.Visible;
                skipbButton.Text = buttonname2;
                skipbButton.Click += delegate (object sender, EventArgs e)
                {
                    action2();
                };
            }
            else
            {
                skipbButton.Visibility = ViewStates.Gone;
            }

            view.AddView(blankstateview);
            // Set after AddView: inflating with a null root leaves LayoutParameters unset until
            // the container adds default ones. The height is the screen height minus 80 dp in
            // pixels.
            blankstateview.LayoutParameters.Height = CALMENO.DroidApp.v2.Static.GUI.HeightPx - CALMENO.DroidApp.v2.Static.GUI.ConvertDpToPixels(80);

        }

        #endregion



        /// <summary>
        /// A null or empty message falls back to the default text. The sign-in button calls
        /// OpenAuthModal, which shows a modal only in demo mode.
        /// </summary>
        public void AuthDialog(string message, string modaltitle)
        {

            CALMENO.DroidApp.v2.Modals.Alerts.ShowDialogMessage(ParentActivity, "Необходимо войти", 
                String.IsNullOrEmpty(message) ? "Для продолжения необходимо войти в систему" : message,
                "Войти", (() =>
                {
                    OpenAuthModal();
                }));
        }

        /// <summary>
        /// A digital item goes in only when the cart is empty or holds only digital items;
        /// otherwise a warning is shown. Adds quantity 1, and refreshes the badge and runs
        /// afteraddaction only when the store reports success.
        /// </summary>
        public void AddToCart(int productId,string productName, bool digital, Action afteraddaction = null, bool showAlert = false)
        {
            if (App.DemoMode)
            {
                AuthDialog("Для добавления товаров в корзину необходимо войти в систему",null);
            }
            else
            {
                if (digital && !App.Store.CartEmpty && !App.Store.CartDigitalOnly)
                {
                    Alerts.ShowInfoMessage(ParentActivity, "Внимание", "Цифровые товары приобретаются только отдельно");
                }
                else
                {
                    if (App.Store.AddToCartById(productId, 1))
                    {
                            GUI.UpdateBadge();
                            if(afteraddaction != null)
                            {
                                afteraddaction();
                            }
                    }
                }
            }
        }

        /// <summary>
        /// In demo mode it does nothing unless showauth asks for the sign-in dialog. Otherwise it
        /// toggles the SKU in the background and passes afteraction as the completion callback.
        /// </summary>
        public void AddRemoveFavourite(string sku, string name, Action afteraction, bool showauth = false)
        {
            if (App.DemoMode)
            {
                if(showauth)
                {
                    AuthDialog("Для добавления товаров в избранное необходимо войти в систему", null);
                }
            } else
            {
                Task.Run(async () =>
                {
                    await GUI.OperationPWFunc(null, async () =>
                    {
                        await App.Store.AddRemoveFavourite(sku);
                    }, () =>
                    {
                        if (afteraction != null)
                        {
                            afteraction();
                        }
                    });
                });
            }
        }
    }
}
