/*
 * Shows the result of a placed order: the order Id, a payment reminder when the response asks for
 * prompt payment, and up to two payment options. Each option is a card shown only when its string
 * in the response is non-empty. Tapping a card asks for confirmation, then opens the string as a
 * URI with a view intent and closes the modal. The content is inflated and added on each resume.
 */
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Widget;
using CALMENO.ClassLibrary.Api;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using Google.Android.Material.Card;
using System;

namespace CALMENO.DroidApp.v2.Modals
{
    class OrderCompleteModal : BaseModal
    {
        CreateOrderResponse response;
        public OrderCompleteModal(string title, CreateOrderResponse orderresponse) : base("OrderCompleteModal", title, true, false, 120)
        {
            this.response = orderresponse;
        }

        public override void OnResume()
        {
            base.OnResume();

            var content = Inflater.Inflate(Resource.Layout.modal_ordercomplete, Container, false);

            EditText cntMessage = content.FindViewById<EditText>(Resource.Id.cc_modal_ordercomplete_text);
            // With ForcePayment set, the Id line ends with a period and a newline before the
            // reminder, so the reminder appears on a second line.
            cntMessage.Text = $"Номер вашего заказа {response.Id}";

            if (response.ForcePayment)
                cntMessage.Text += ".\nНеобходимо оплатить заказ в ближайшее время.";

            MaterialCardView cntPayLink = content.FindViewById<MaterialCardView>(Resource.Id.cc_modal_ordercomplete_linkmar);
            // Without a pay link the card is hidden. With one, a tap shows a confirmation dialog,
            // and only its positive action opens the link.
            if (!string.IsNullOrEmpty(response?.PayLink))
            {
                cntPayLink.Click += (e, a) =>
                {
                    Alerts.ShowDialogMessage(GUI.Activity, "Оплата заказа", "Перейти на страницу платежной системы для оплаты заказа?", "Да", () =>
                    {
                        // The system chooses the app that handles the URI, such as a browser for a
                        // web address. Close runs after the intent is started, so the modal is
                        // gone when the user returns.
                        Android.Net.Uri link = Android.Net.Uri.Parse(response.PayLink);
                        Intent i = new Intent(Intent.ActionView, link);
                        Activity.StartActivity(i);
                        Close();
                    },null, null, true);
                };
            }
            else
            {
                cntPayLink.Visibility = ViewStates.Gone;
            }

            MaterialCardView cntSBPayLink = content.FindViewById<MaterialCardView>(Resource.Id.cc_modal_ordercomplete_sbpmar);
            // The fast-payment payload is handled exactly like the pay link: parsed as a URI after
            // confirmation and opened by whichever app handles it.
            if (!string.IsNullOrEmpty(response?.SBPPayload))
            {
                cntSBPayLink.Click += (e, a) =>
                {
                    Alerts.ShowDialogMessage(GUI.Activity, "Оплата заказа", "Перейти на страницу Cистемы Быстрых Платежей (СБП) для оплаты заказа?", "Да", () =>
                    {
                        Android.Net.Uri link = Android.Net.Uri.Parse(response.SBPPayload);
                        Intent i = new Intent(Intent.ActionView, link);
                        Activity.StartActivity(i);
                        Close();
                    },null, null, true);
                };
            }
            else
            {
                cntSBPayLink.Visibility = ViewStates.Gone;
            }

            AddContentView(content);
        }
    }
}
