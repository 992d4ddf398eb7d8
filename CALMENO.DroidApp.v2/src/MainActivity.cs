/*
 * Main screen that hosts the app's fragments in one container, switches top-level sections through
 * a bottom navigation bar, and drives a custom action bar (back button, right button, small and
 * big titles, city selector). Fragments change the header only through the public properties, so
 * those work only after OnCreate has found the views. OnCreate also installs the GUI.UpdateBadge
 * and GUI.PopallControllers delegates, which Logoff and other code call later. OnResume reports
 * and dispatches pending push data. OnActivityResult stores voice and image results in App fields
 * and runs the matching completion actions.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Graphics;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using Google.Android.Material.BottomNavigation;
using System;
using static Android.Widget.TextView;
using static Google.Android.Material.Navigation.NavigationBarView;
using AndroidX.Fragment.App;
using AndroidX.Core.App;
using System.Collections.Generic;
using Android.Gms.Common;
using Android.Gms.Extensions;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

namespace CALMENO.DroidApp.v2
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MainActivity : AndroidX.AppCompat.App.AppCompatActivity, IOnItemSelectedListener
    {
        /// <summary>
        /// Assigned in OnCreate from the action bar's custom view. Every header property below
        /// dereferences these, so using them before OnCreate throws.
        /// </summary>
        private CitySelectorView citySelector;
        private ImageButton lButton, rButton;
        /// <summary>
        /// Installed by SOVisible and SearchVisible, or replaced through RButtonAction. The click
        /// handler reads it when the button is clicked, so a null action makes the click do
        /// nothing.
        /// </summary>
        private Action rButtonAction;
        private TextView title, bigtitle;
        private BottomNavigationView navigation;
        /// <summary>
        /// The one instance registered with the dispatcher. The back button and GoBack reuse it, so
        /// all three paths pop the same single entry.
        /// </summary>
        private BackPress callback;

        /// <summary>
        /// Showing the selector also hides the big title and back button. Hiding it touches only
        /// the selector and restores nothing.
        /// </summary>
        public bool CitySelectorVisible
        {
            get
            {
                return citySelector.Visibility == ViewStates.Visible;       
            }
            set
            {
                if (value)
                {
                    citySelector.Visibility = ViewStates.Visible;
                    bigtitle.Visibility = ViewStates.Gone;
                    lButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    citySelector.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// Write-only and one-way: true hides the back button and false is ignored. Use BackVisible
        /// to show it again.
        /// </summary>
        public bool LButtonInvisible
        {
            set 
            {
                if (value)
                {
                    lButton.Visibility = ViewStates.Gone;
                }                
            }
        }
        /// <summary>
        /// One-way like LButtonInvisible. FavVisible, SOVisible or SearchVisible set to true make
        /// the button visible again.
        /// </summary>
        public bool RButtonInvisible
        {
            set
            {
                if (value)
                {
                    rButton.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// Showing the back button hides the big title, because the big title belongs to a root
        /// header with no back navigation.
        /// </summary>
        public bool BackVisible
        {
            get
            {
                return lButton.Visibility == ViewStates.Visible;
            }
            set
            {
                if (value)
                {
                    lButton.Visibility = ViewStates.Visible;
                    bigtitle.Visibility = ViewStates.Gone;
                }
                else
                {
                    lButton.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// The right button has three modes, flagged by rButtonFav, rButtonSO and rButtonSearch.
        /// Setting one true clears the other two, so at most one getter reports true. Each getter
        /// also needs the button to be visible. Unlike the other two, favourite mode changes
        /// neither icon nor action: FavSKu sets the icon and RButtonAction the click.
        /// </summary>
        public bool FavVisible
        {
            get
            {
                // Example: after SOVisible = true and then FavVisible = false, rButtonSO is still
                // true, but the button is hidden, so SOVisible also reads false.
                return rButtonFav && rButton.Visibility == ViewStates.Visible;
            }
            set
            {
                rButtonFav = value;
                if (value)
                {
                    rButtonSO = false;
                    rButtonSearch = false;
                    rButton.Visibility = ViewStates.Visible;                    
                }
                else
                {
                    rButton.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// When shown, the small title replaces the big one. Hiding it leaves the big title as it
        /// was.
        /// </summary>
        public bool TitleVisible
        {
            get
            {
                return title.Visibility == ViewStates.Visible;
            }
            set
            {
                if (value)
                {
                    bigtitle.Visibility = ViewStates.Gone;
                    title.Visibility = ViewStates.Visible;
                }
                else
                {
                    title.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// The big title marks a root screen: showing it hides the small title, the back button and
        /// the city selector.
        /// </summary>
        public bool BigTitleVisible
        {
            get
            {
                return bigtitle.Visibility == ViewStates.Visible;
            }
            set
            {
                if (value)
                {
                    bigtitle.Visibility = ViewStates.Visible;
                    title.Visibility = ViewStates.Gone;
                    lButton.Visibility = ViewStates.Gone;
                    citySelector.Visibility = ViewStates.Gone;
                }
                else
                {
                    bigtitle.Visibility = ViewStates.Gone;
                }                    
            }
        }
        private bool rButtonSO;
        public bool SOVisible
        {
            get
            {
                return rButtonSO && rButton.Visibility == ViewStates.Visible;
            }
            set
            {
                rButtonSO = value;
                if (value)
                {
                    rButtonFav = false;
                    rButtonSearch = false;
                    // Unlike favourite mode, this mode sets both the icon and the click action
                    // together.
                    rButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.EXIt, null));
                    rButton.Visibility = ViewStates.Visible;
                    // The click opens a confirmation dialog. Logoff is passed only as the dialog's
                    // confirm callback, so cancelling keeps the session.
                    rButtonAction = () =>
                    {
                        Alerts.ShowDialogMessage(this, "Действительно выйти?", "Вы хотите выполнить выход из системы?", "Выход", () =>
                        {
                            Logoff();
                        });
                    };
                }
                else
                {
                    rButton.Visibility = ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// Drops the stored token (only when the key exists), resets the user and cart in the
        /// store, deletes the cart file and enters demo mode. It then refreshes the badge, empties
        /// the back stack and selects the Catalog tab. It relies on the delegates that OnCreate
        /// assigns to GUI.
        /// </summary>
        public void Logoff()
        {
            if (Xamarin.Essentials.Preferences.ContainsKey("UserToken"))
            {
                Xamarin.Essentials.Preferences.Remove("UserToken");
            }
            App.Store.ResetUser();           
            App.Store.ClearCart();
            App.Store.RemoveCartFile();
            App.DemoMode = true;
            GUI.UpdateBadge.Invoke();
            GUI.PopallControllers.Invoke();
            // Setting the selected tab goes through OnNavigationItemSelected, which clears the
            // back stack again and shows a fresh catalog root.
            SwitchToNavigationItem(FragmentType.Catalog);
        }

        private bool rButtonSearch;
        public bool SearchVisible
        {
            get
            {
                return rButtonSearch && rButton.Visibility == ViewStates.Visible;
            }
            set
            {
                rButtonSearch = value;
                if (value)
                {
                    rButtonFav = false;
                    rButtonSO = false;
                    rButton.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.Search, null));
                    rButton.Visibility = ViewStates.Visible;
                    rButtonAction = () =>
                    {
                        // The callback gets a product id. Only an id the store knows opens a
                        // ProductFragment, animated and on the back stack. Any other id shows an
                        // unavailable notice instead.
                        var fragModal = new SearchModal("Поиск по каталогу", (id) =>
                        {
                            if (App.Store.GetProductById(id) != null)
                            {
                                this.ReplaceFragment(FragmentType.Product, id, true, true);
                            }
                            else
                            {
                                CALMENO.DroidApp.v2.Modals.Alerts.ShowInfoMessage(this, "Не доступен", "К сожалению данный товар сейчас не достуен.");
                            }
                        });
                        fragModal.Show(this.SupportFragmentManager, fragModal.Tag);
                    };
                }
                else
                {
                    rButton.Visibility = ViewStates.Gone;
                }
            }
        }
        private bool rButtonFav;

        /// <summary>
        /// Same as a system back press: pops one back-stack entry, or does nothing at the root.
        /// </summary>
        public void GoBack()
        {
            callback.HandleOnBackPressed();
        }

        public string HeaderTitle
        {
            get { return title.Text;}
            set { title.Text = value; }
        }
        public string BigHeaderTitle
        {
            get { return bigtitle.Text; }
            set { bigtitle.Text = value; }
        }
        public string CityTitle
        {
            set
            {
                citySelector.SetCityText(value);
            }
        }
        public Action CitySelectAction
        {
            set
            {
                citySelector.SetAction(value);
            }
        }
        /// <summary>
        /// Only updates the right button's icon. In demo mode the icon always shows the
        /// not-favourite state, and the store is not asked.
        /// </summary>
        public string FavSKu
        {        
            set
            {
                GUI.SetFavIcon(rButton, !App.DemoMode && App.Store.ProductInFavourite(value));
            }
        }
        /// <summary>
        /// Overrides the action set by SOVisible or SearchVisible. A later call to either of those
        /// replaces this action again.
        /// </summary>
        public Action RButtonAction
        {
            set
            {
                rButtonAction = value;
            }
        }
        /// <summary>
        /// Order matters: the content view must exist before the navigation lookup, and the custom
        /// action bar layout before CustomView is read.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.activity_main);

            callback = new BackPress(this);
            // Passing the activity as the lifecycle owner keeps the callback active only while the
            // activity is started.
            OnBackPressedDispatcher.AddCallback(this, callback);
            // Value and mask are both DisplayShowCustom, so only that flag is turned on and the
            // other display options keep their state.
            SupportActionBar.SetDisplayOptions(AndroidX.AppCompat.App.ActionBar.DisplayShowCustom, AndroidX.AppCompat.App.ActionBar.DisplayShowCustom);
            SupportActionBar.SetDisplayShowCustomEnabled(true);
            SupportActionBar.SetCustomView(Resource.Layout.actionbar);
            var v = SupportActionBar.CustomView;

            // The header views are looked up inside the action bar's custom view. The navigation
            // bar, further down, comes from the activity layout itself.
            citySelector = v.FindViewById<CitySelectorView>(Resource.Id.city_selector);
            lButton = v.FindViewById<ImageButton>(Resource.Id.action_back);
            lButton.Click += (e, a) => {
                callback.HandleOnBackPressed();
            };
            rButton = v.FindViewById<ImageButton>(Resource.Id.action_right);
            // The handler reads rButtonAction on each click, so later mode or action changes apply
            // without subscribing again.
            rButton.Click += (e, a) => {
                if (rButtonAction != null)
                {
                    rButtonAction();
                }
            };
            title = v.FindViewById<TextView>(Resource.Id.action_title);
            bigtitle = v.FindViewById<TextView>(Resource.Id.big_title);

            navigation = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            navigation.SetOnItemSelectedListener(this);

            // The badge is created once. The UpdateBadge closure captures it, so any code can
            // refresh the count later through GUI.
            var navBadge = navigation.GetOrCreateBadge(Resource.Id.navigation_cart);
            navBadge.BackgroundColor= Color.ParseColor("#ED1C24").ToArgb();
            GUI.UpdateBadge = () =>
            {
                var items = App.Store.CartIemsCount;
                navBadge.Number = items;
                // Number is set before the visibility check. A count of zero or less hides the
                // badge. Example: 3 items shows 3, and 0 hides it.
                if(items <= 0)
                {
                    navBadge.SetVisible(false);
                }
                else
                {
                    navBadge.SetVisible(true);
                }
            };
            // Run once at startup so the badge matches the cart as loaded.
            GUI.UpdateBadge.Invoke();

            GUI.Activity = this;
            GUI.PWModal = new PleaseWaitModal(this);
            // Clears the whole back stack and keeps no entries. Logoff uses this.
            GUI.PopallControllers = ()=> {
                CleanBackStack(0);
            };

            // The first screen is shown without animation or a back-stack entry, so back at this
            // root does nothing.
            ReplaceFragment(FragmentType.Catalog, null, false, false);
        }

        /// <summary>
        /// Opens the screen a notification points to. It is called from OnResume only when EntityId
        /// is set. Product and category screens open over the current one, on the back stack. User
        /// and cart switch tabs, which also clears the stack.
        /// </summary>
        private void ProcessPushData()
        {
            switch (GUI.PushData.Type)
            {
                case NotificationType.Product:
                    {
                        // Convert.ToInt32 turns a null string into 0, and 0 is skipped. Example:
                        // "15" opens product 15 only if the store has it.
                        int id = Convert.ToInt32(GUI.PushData.EntityId);
                        if (id != default(int) && App.Store.GetProductById(id) != null)
                        {
                            ReplaceFragment(FragmentType.Product, id, false, true);
                        }
                    };
                    break;
                case NotificationType.Category:
                    {
                        int id = Convert.ToInt32(GUI.PushData.EntityId);
                        if (id != default(int) && App.Store.GetCategoryById(id) != null)
                        {
                            ReplaceFragment(FragmentType.Category, id, false, true);
                        }
                    };
                    break;
                case NotificationType.User:
                    {
                        SwitchToNavigationItem(FragmentType.Profile);
                    }
                    break;
                case NotificationType.Cart:
                    {
                        SwitchToNavigationItem(FragmentType.Cart);
                    }
                    break;
                case NotificationType.Massage:
                    {
                        int massageid = Convert.ToInt32(GUI.PushData.EntityId);
                        MessageResponse message = null;
                        // The fetch runs on a pool thread and the result is discarded, so this
                        // method returns, and clears EntityId, before the message arrives. The id
                        // is captured in massageid first.
                        _ = Task.Run(() => GUI.OperationPWFunc(
                                null,
                                async () => message = await App.Device.GetMessage(massageid),
                                () =>
                                {
                                    if (message != null)
                                    {
                                        // CopyData, when present, goes to the clipboard as plain
                                        // text before the message is shown.
                                        if (message.CopyData != null)
                                        {
                                            ClipboardManager clipboard = (ClipboardManager)GetSystemService(Context.ClipboardService);
                                            ClipData clip = ClipData.NewPlainText(null, message.CopyData);
                                            clipboard.PrimaryClip = clip;
                                        }
                                        Alerts.ShowInfoMessage(this, message.Title, message.Message);
                                    }
                                })
                        );
                    };
                    break;
                case NotificationType.HTMLMessage:
                    {
                        // Only an id that parses as a GUID starts a fetch. Any other value is
                        // dropped without feedback.
                        if (Guid.TryParse(GUI.PushData.EntityId, out var massageid))
                        {
                            MessageResponse message = null;
                            _ = Task.Run(() => GUI.OperationPWFunc(
                                null,
                                async () => message = await App.Device.GetHtmlMessage(massageid),
                                () =>
                                {
                                    if (message != null)
                                    {
                                        var htmlModal = new HtmlContentModal(message.Title, message.Message);
                                        htmlModal.Show(SupportFragmentManager, htmlModal.Tag);
                                    }
                                })
                            );
                        }
                    }
                    break;
            }
            // Cleared for every type, handled or not, so the next OnResume does not open the same
            // screen again.
            GUI.PushData.EntityId = null;
        }

        /// <summary>
        /// Each resume re-shows the action bar and handles pending push data. PushId and EntityId
        /// are handled separately, so a notification may carry either or both.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (SupportActionBar != null)
            {
                SupportActionBar.Show();
            }
            if (GUI.PushData?.PushId != null)
            {
                // Reports the opened push in the background and refreshes message counters only on
                // success. PushId is cleared after the attempt even when it fails or throws, so
                // the report is tried at most once per resume that finds it.
                _ = Task.Run(async () => {
                    try
                    {
                        var res = await App.Device.SendOpenedPush(GUI.PushData.PushId);
                        if (res)
                        {
                            App.Log.LogError("Push open info send");
                            await App.Store.SyncUserMessageCounters();
                        }
                        else
                        {
                            App.Log.LogWarning("Push open info send with error");
                        }
                    }
                    catch
                    {
                        App.Log.LogError("Cant send push open data");
                    }
                    GUI.PushData.PushId = null;
                });
            }
            if (GUI.PushData?.EntityId != null)
            {
                App.Log.LogInfo("Have push data, processing");
                ProcessPushData();           
            }
        }

        /// <summary>
        /// Forwarded to Xamarin.Essentials so its permission requests complete, then to base.
        /// </summary>
        public override void OnRequestPermissionsResult(Int32 requestCode, String[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Changing SelectedItemId triggers OnNavigationItemSelected, which does the fragment work.
        /// Types without a tab are ignored.
        /// </summary>
        public void SwitchToNavigationItem(FragmentType type)
        {
            switch (type)
            {
                case FragmentType.Cart: navigation.SelectedItemId = Resource.Id.navigation_cart; break;
                case FragmentType.Catalog: navigation.SelectedItemId = Resource.Id.navigation_catalog; break;
                case FragmentType.Favourites: navigation.SelectedItemId = Resource.Id.navigation_favs; break;
                case FragmentType.Profile: navigation.SelectedItemId = Resource.Id.navigation_profile; break;
                default: break;
            }
        }

        #region navigation

        /// <summary>
        /// Each tab selection empties the back stack first, then shows a fresh root fragment
        /// without a back-stack entry. Returning false for unknown ids tells the bar not to select
        /// that item.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            CleanBackStack(0);
            switch (item.ItemId)
            {
                case Resource.Id.navigation_catalog:
                    ReplaceFragment(FragmentType.Catalog, null, false, false);
                    return true;
                case Resource.Id.navigation_cart:
                    ReplaceFragment(FragmentType.Cart, null, false, false);
                    return true;
                case Resource.Id.navigation_favs:
                    ReplaceFragment(FragmentType.Favourites, null, false, false);
                    return true;
                case Resource.Id.navigation_profile:
                    ReplaceFragment(FragmentType.Profile, null, false, false);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new fragment for the type. Nothing changes if a fragment with the same
        /// FragmentTag is visible right now, so repeated requests don't stack copies. param is
        /// passed only to the product and category fragments.
        /// </summary>
        public void ReplaceFragment(FragmentType type, object param, bool animate = true, bool addtoBackStack = true)
        {
            BaseFragment fragment = null;
            switch (type)
            {
                case FragmentType.Product: fragment = new ProductFragment(param); break;
                case FragmentType.Category: fragment = new CategoryFragment(param); break;
                case FragmentType.Catalog: fragment = new CatalogFragment(); break;               
                case FragmentType.Cart: fragment = new CartFragment(); break;
                case FragmentType.Checkout: fragment = new CheckoutFragment(); break;
                case FragmentType.Favourites: fragment = new FavouritesFragment(); break;
                case FragmentType.Profile: fragment = new ProfileFragment(); break;
                case FragmentType.Contacts: fragment = new ContactsFragment(); break;
            }
            var fragmentByTag = (BaseFragment)SupportFragmentManager.FindFragmentByTag(fragment.FragmentTag);
            if(fragmentByTag != null && fragmentByTag.IsVisible)
            {
                return;
            }
            var transaction = SupportFragmentManager.BeginTransaction();
            if (addtoBackStack)
            {
                // The entry is named by the fragment tag. CleanBackStack relies on this to find
                // the fragment for each entry.
                transaction.AddToBackStack(fragment.FragmentTag);
            }
            if (animate)
            {
                // The four animations are for enter and exit, then pop-enter and pop-exit when
                // going back.
                transaction.SetCustomAnimations(
                    Resource.Animation.side_from_right,
                    Resource.Animation.side_to_left,
                    Resource.Animation.side_from_left,
                    Resource.Animation.side_to_right);
            }
            // Tagging the fragment is what makes the FindFragmentByTag check above able to find
            // it.
            transaction.Replace(Resource.Id.container, fragment, fragment.FragmentTag);
            transaction.Commit();
        }
        #endregion
        /// <summary>
        /// Walks the stack from the top while more than remains entries are counted. For each entry
        /// it removes the fragment named by that entry, then pops. Pops are queued, not immediate,
        /// so the loop counts with the local variable. Example: 3 entries and remains 0 run for
        /// entries at indexes 2, 1 and 0.
        /// </summary>
        public void CleanBackStack(int remains)
        {
            int count = SupportFragmentManager.BackStackEntryCount;
            if (count > remains)
            {
                for(;count > remains; count--)
                {
                    var ft = SupportFragmentManager.BeginTransaction();                   
                    var bse = SupportFragmentManager.GetBackStackEntryAt(count-1);
                    var frag = SupportFragmentManager.FindFragmentByTag(bse.Name);
                    ft.Remove(frag);
                    ft.SetCustomAnimations(Resource.Animation.crossfade, Resource.Animation.crossfade);
                    // Allowing state loss lets this commit go through after the activity state is
                    // saved, for example when Logoff runs.
                    ft.CommitAllowingStateLoss();
                    try
                    {
                        // A null name with the inclusive flag asks the manager to pop every entry,
                        // not just the top one. Failures are logged so the loop continues.
                        SupportFragmentManager.PopBackStack(null, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);
                    }
                    catch(Exception e)
                    {
                        App.Log.LogError("Backstack clear exception " + e.Message + " " + e.StackTrace);
                    }
                }
                App.Log.LogInfo($"Cleared backstack count {SupportFragmentManager.BackStackEntryCount}");
            }
        }

        /// <summary>
        /// Base is called after either branch, so fragments and libraries still see every result.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultVal, Intent data)
        {
            // VOICE carries a voice recognition result and IMAGE the photo picked by
            // StartImageSelectionIntent. Other codes only reach base.
            switch (requestCode)
            {
                case Constants.VOICE:
                {
                    if (resultVal == Result.Ok)
                    {
                        // Only the first recognition result is kept. An exception from the
                        // completion action is logged and not rethrown.
                        IList<string> res = data.GetStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults);
                        if (res.Count > 0)
                        {
                            App.VoiceToTextLastResult = res[0];
                            if (App.VoceToTextCompleteAction != null)
                            {
                                try
                                {
                                    App.VoceToTextCompleteAction();
                                }
                                catch(Exception e)
                                {
                                    App.Log.LogError("Smth wrong with VOT with error " + e.Message + " stack " + e.StackTrace);
                                }
                            }
                        }
                        else
                        {
                            App.Log.LogInfo("No text to speech result");
                        }
                    }
                    break;
                }
                case Constants.IMAGE:
                {
                    if (resultVal == Result.Ok && data.Data != null) {
                        try
                        {
                            using var img_stream = ContentResolver.OpenInputStream(data.Data);
                            // The name is fixed, so each selection overwrites the previous copy.
                            // Consumers must read the file before the next pick.
                            var img_path = System.IO.Path.GetTempPath() + "/selected_image_copy.file";
                            if (System.IO.File.Exists(img_path))
                            {
                                try
                                {
                                    // A failed delete is only logged. File.Create below still
                                    // truncates and overwrites an existing file.
                                    System.IO.File.Delete(img_path);
                                }
                                catch (Exception e)
                                {
                                    App.Log.LogError("Cant delete file " + img_path + " " + e.Message + " " + e.StackTrace);
                                }
                            }
                            byte[] byteChunk = new byte[8192];
                            // Copies in 8192-byte chunks until Read returns 0. The using block
                            // closes the file before the path is published and the callback runs,
                            // so the callback sees the complete copy.
                            using (var output = System.IO.File.Create(img_path))
                            {
                                int readed;
                                while ((readed = img_stream.Read(byteChunk, 0, byteChunk.Length)) > 0)
                                {
                                    output.Write(byteChunk, 0, readed);
                                }
                            }
                            App.ImageSelectionLastResult = img_path;
                            if (!string.IsNullOrEmpty(App.ImageSelectionLastResult) && App.ImageSelectionCompleteAction != null)
                            {
                                App.ImageSelectionCompleteAction();
                            }
                        }
                        catch(Exception e)
                        {
                            // Any failure to open, copy or run the callback is logged, and no
                            // result path is set for that attempt.
                            App.Log.LogError("Smth wrong with image selected action with error " + e.Message + " stack " + e.StackTrace);
                        }
                    }
                    break;
                }
            }
            base.OnActivityResult(requestCode, resultVal, data);
        }

        public void StartImageSelectionIntent()
        {
            // This replaces the activity's Intent property. The request code IMAGE must match
            // OnActivityResult.
            Intent = new Intent();
            // The chooser lists apps that can return any image MIME type.
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            Intent.PutExtra("return-data", true);
            StartActivityForResult(Intent.CreateChooser(Intent, "Выбрать фото"), Constants.IMAGE);
        }

        /// <summary>
        /// Resolves a content URI to a file path in two queries. First it reads column 0 of the
        /// first row as a document id and keeps the text after the last colon. Example: "image:42"
        /// gives "42", and a value with no colon is kept whole, since -1 + 1 is 0. Then it looks
        /// that id up in external MediaStore images and returns the DATA column of the first row,
        /// or null if the query returns no cursor.
        /// </summary>
        public string GetPathToImage(Android.Net.Uri uri)
        {
            string mediaId = "";
            using (var cursor = ContentResolver.Query(uri, null, null, null, null))
            {
                cursor.MoveToFirst();
                string document_id = cursor.GetString(0);
                mediaId = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }
            string image = null;
            string sel = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, sel, new string[] { mediaId }, null))
            {
                if (cursor == null)
                {
                    return image;
                }
                int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                image = cursor.GetString(columnIndex);
            }
            return image;
        }

        /// <summary>
        /// Returns true only for ConnectionResult.Success. For other codes it logs whether the
        /// error is one the user can resolve, but shows nothing to the user. A thrown exception
        /// also returns false.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {            
            try
            {
                int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
                if (resultCode != ConnectionResult.Success)
                {
                    if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                        App.Log.LogError("Google services not available with error message " + GoogleApiAvailability.Instance.GetErrorString(resultCode));
                    else
                    {
                        App.Log.LogError("Google services not available on device");
                    }
                    return false;
                }
                else
                {
                    App.Log.LogInfo("Google Play Services is available");
                    return true;
                }
            }
            catch(Exception e)
            {
                App.Log.LogError("Google services check failed with error " + e.Message);
                return false;
            }                        
        }
    }
}
