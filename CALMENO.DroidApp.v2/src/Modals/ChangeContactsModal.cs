/*
 * Edits the profile's name, email and, optionally, birthday in a modal that is built on each
 * resume and prefilled from App.Store.Profile. The values leave only through the save callback,
 * and only once both inputs pass validation; this code does not write to the store itself. The
 * birthday row is wired up only when the constructor flag is set and is hidden otherwise, so in
 * that case the callback gets a null birthday.
 */
using AndroidX.AppCompat.Widget;
using CALMENO.DroidApp.v2.Modals;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Provider;
using System.Globalization;

namespace CALMENO.DroidApp.v2.Modals
{
    class ChangeContactsModal : BaseModal
    {
        Action<string, string, DateTime?> saveAction;
        /// <summary>
        /// Birthday passed to the save callback. It stays null unless birthday editing is on; then
        /// it starts from the profile and is replaced by each pick.
        /// </summary>
        DateTime? selectedBD;
        bool setBD;
        public ChangeContactsModal(string title, Action<string, string, DateTime?> saveAction, bool setBD = false) : base("Contacts", title, true, true, 120)
        {
            this.saveAction = saveAction;
            this.setBD = setBD;
        }

        public override void OnResume()
        {
            base.OnResume();
            var content = Inflater.Inflate(Resource.Layout.modal_changecontacts, Container, false);

            FormInputView nameform = content.FindViewById<FormInputView>(Resource.Id.cc_modal_changecontacts_name);
            nameform.SetParams("Ваше имя", "Как к вам обращаться", 0, 3, 100);
            // The profile's placeholder name shows as an empty field, so the user has nothing to
            // delete first. The email line below does the same with its own placeholder.
            nameform.Value = App.Store.Profile.UserName != "Аноним" ? App.Store.Profile.UserName : string.Empty;

            FormInputView emailform = content.FindViewById<FormInputView>(Resource.Id.cc_modal_changecontacts_email);
            emailform.SetParams("Адрес электронной почты", "Введите ваш адрес E-Mail", 4, 5, 50);
            emailform.Value = App.Store.Profile.UserEmail != "Не задан" ? App.Store.Profile.UserEmail : string.Empty;

            if (setBD)
            {
                EditText bdayBtn = content.FindViewById<EditText>(Resource.Id.cc_modal_changecontacts_bday);
                bdayBtn.Text = App.Store.Profile.UserBDayString;
                // Tapping the field opens a picker seeded with the stored birthday. A pick updates
                // both the pending value and the field text, which is formatted as day, full month
                // name and year in the ru-RU culture.
                bdayBtn.Click += (e, a) =>
                {
                    BirthDayPickerModal modal = new BirthDayPickerModal(Activity, App.Store.Profile.UserBirthDay, d =>
                    {
                        selectedBD = d;
                        bdayBtn.Text = d.ToString("dd MMMM yyyy", CultureInfo.GetCultureInfo("ru-RU"));
                    });
                    modal.ShowDialog();
                };
                // Seeded here so that an unchanged birthday still reaches the save callback
                // instead of null.
                selectedBD = App.Store.Profile.UserBirthDay;
            }
            else
            {
                RelativeLayout bdayrow = content.FindViewById<RelativeLayout>(Resource.Id.cc_modal_changecontacts_bday_row);
                bdayrow.Visibility = ViewStates.Gone;
            }

            AppCompatButton save = content.FindViewById<AppCompatButton> (Resource.Id.cc_modal_changecontacts_btn_save);
            // The dialog closes only after a save; on an error it stays open with the typed input
            // for a retry.
            save.Click += (e, a) =>
            {
                if (nameform.Valid && emailform.Valid)
                {
                    saveAction?.Invoke(nameform.Value, emailform.Value, selectedBD);
                    Close();
                }
                else
                {
                    // Only one error is shown: the email error appears only once the name is
                    // valid. A null error becomes an empty message.
                    if (!nameform.Valid)
                        Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", nameform.Error ?? "");
                    else
                        Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", emailform.Error ?? "");
                }
            };

            AddContentView(content);
        }
    }
}
