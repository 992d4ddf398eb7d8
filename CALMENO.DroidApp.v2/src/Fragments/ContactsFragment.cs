/*
 * Builds an about-the-service screen. The view is inflated once, with the app version appended to
 * a label, and each resume fills in the rest from App.Store.CompanyInfo. The company text and the
 * public-offer and phone buttons read CompanyInfo when they are used, so they reflect whatever the
 * store holds at that moment. Failures while building the text or starting an activity are caught
 * and shown as a hidden block or an info alert. The authorization button exists only in demo mode
 * and opens the shared auth modal.
 */
using System;
using System.Text;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Fragments.Base;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Static;
using Xamarin.Essentials;

namespace CALMENO.DroidApp.v2.Fragments
{
    /// <summary>
    /// Контакты
    /// </summary>
    public class ContactsFragment : BaseFragment
    {
        public ContactsFragment() : base("Сontacts")
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_contacts, container, false);
            var version = view.FindViewById<TextView>(Resource.Id.contactsversion);
            // Appends to the text already set in the layout, so a label "X" and version 1.2 give
            // "X 1.2"; this runs once per view creation, so the suffix is not added again on
            // resume.
            version.Text = $"{version.Text} {VersionTracking.CurrentVersion}";

            return view;
        }

        /// <summary>
        /// Runs on every resume and relies on view having been set by OnCreateView, so company
        /// details and button actions are rebuilt from the store's current state each time.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ShowBack = true;
            HideRightButton = true;
            Title = "О Сервисе";

            var contactscompanytext = view.FindViewById<TextView>(Resource.Id.contactscompanytext);
            // Any exception while reading CompanyInfo, such as CompanyInfo being null, hides the
            // block instead of breaking the screen; Invisible keeps its space in the layout.
            try
            {
                // Builds four lines joined with "\n": the name, then INN, OGRN and actual address,
                // each with its label.
                StringBuilder companyinfotext = new StringBuilder(App.Store.CompanyInfo.Name);
                companyinfotext.Append("\n").Append("ИНН: ").Append(App.Store.CompanyInfo.Inn);
                companyinfotext.Append("\n").Append("ОГРН: ").Append(App.Store.CompanyInfo.Ogrn);
                companyinfotext.Append("\n").Append("Фактический адрес: ").Append(App.Store.CompanyInfo.FactAddress);

                contactscompanytext.Text = companyinfotext.ToString();
                contactscompanytext.Visibility = ViewStates.Visible;
            }
            catch (Exception)
            {
                contactscompanytext.Visibility = ViewStates.Invisible;
            }

            var publicofferbtn = view.FindViewById<Views.IconButtonView>(Resource.Id.contactspublicoferbtn);
            publicofferbtn.SetParams
                ("Публичная оферта", "\uf0f6", () =>
                {
                    try
                    {
                        // The link is read at tap time; a parse failure or no app able to handle
                        // ActionView (Android throws in that case) ends in the same "not
                        // supported" alert.
                        Android.Net.Uri uri = Android.Net.Uri.Parse(App.Store.CompanyInfo.PublicOfferLink);
                        Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                        GUI.Activity.StartActivity(intent);
                    }
                    catch
                    {
                        Alerts.ShowInfoMessage(GUI.Activity, "Ошибка",
                            "К сожалению, не поддерживается на данном устройстве.");
                    }
                }, false, "#ED1C24", "#ED1C24", false);

            var phonebtn = view.FindViewById<Views.IconButtonView>(Resource.Id.contactsphonebtn);
            phonebtn.SetParams("Позвонить нам", "\uf095", () =>
            {
                // The user must confirm with "Да" before anything is dialled; ActionDial only
                // opens the dialer with the number filled in, it does not place the call.
                Alerts.ShowDialogMessage(GUI.Activity, "Позвонить нам?",
                    $"Вы действительно хотите совершить звонок на номер {App.Store.CompanyInfo.Phone}?", "Да",
                    () =>
                    {
                        try
                        {
                            Android.Net.Uri uri = Android.Net.Uri.Parse($"tel:{App.Store.CompanyInfo.Phone}");
                            Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionDial, uri);
                            GUI.Activity.StartActivity(intent);
                        }
                        catch
                        {
                            Alerts.ShowInfoMessage(GUI.Activity, "Ошибка",
                                "К сожалению, не поддерживается на данном устройстве.");
                        }
                    });
            }, false);

            AppCompatButton authorizationbtn = view.FindViewById<AppCompatButton>(Resource.Id.contactsauthorizationbtn);
            if (App.DemoMode)
            {
                authorizationbtn.Visibility = ViewStates.Visible;
                // Removing before adding keeps exactly one handler attached, although OnResume
                // runs many times over the fragment's life.
                authorizationbtn.Click -= OnAuthorizationClick;
                authorizationbtn.Click += OnAuthorizationClick;
            }
            else
            {
                // Gone removes the button from the layout entirely rather than leaving an empty
                // gap.
                authorizationbtn.Visibility = ViewStates.Gone;
            }
        }

        private void OnAuthorizationClick(object sender, EventArgs e)
        {
            OpenAuthModal();
        }
    }
}
