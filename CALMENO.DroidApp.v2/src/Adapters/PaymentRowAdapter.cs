/*
 * Lists payment options as radio rows and tracks the selected one by id. Each row's id is cast to
 * a PaymentType byte, which gives the title from the enum description and the text from GetString.
 * Picking a row stores its id, calls the caller's selection callback and redraws every row. After
 * that, only the row whose id equals the stored id shows as checked.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ClassLibrary.Extentions;
using CALMENO.DroidApp.v2.ViewHolders;

namespace CALMENO.DroidApp.v2.Adapters
{
    class PaymentRowAdapter : RecyclerView.Adapter
    {
        List<DeliveryPayment> deliveryPayments;
        Action<int> selectDeliveryPayment;
        int selectedDeliveryPayment;

        public PaymentRowAdapter(List<DeliveryPayment> deliveryPayments, Action<int> selectDeliveryPayment, int selectedDeliveryPayment)
        {
            this.deliveryPayments = deliveryPayments;
            this.selectDeliveryPayment = selectDeliveryPayment;
            this.selectedDeliveryPayment = selectedDeliveryPayment;
        }

        public override int ItemCount
        {
            get
            {
                // A null list reports zero rows.
                return deliveryPayments != null && deliveryPayments.Count > 0 ? deliveryPayments.Count : 0;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var payment = deliveryPayments[position];
            var paymentholder = holder as RadioViewHolder;
            // The cast through byte keeps only the low 8 bits, so in an unchecked context id 257
            // maps to the same PaymentType as id 1.
            paymentholder.SetParams(
                payment.Id, 
                payment.Id == selectedDeliveryPayment, 
                Enumerations.GetEnumDescription((PaymentType)(byte)payment.Id), 
                ((PaymentType)(byte)payment.Id).GetString());
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.checkoutRow, parent, false);

            var radio = view.FindViewById<AppCompatRadioButton>(Resource.Id.select_radiobtn);
            var radioTitle = view.FindViewById<TextView>(Resource.Id.unit_name_tv);
            var radioText = view.FindViewById<EditText>(Resource.Id.visibleDescription);
            // Nested scrolling is turned off on the description field so it does not scroll inside
            // the list.
            radioText.NestedScrollingEnabled = false;

            var holder = new RadioViewHolder(view, (i) =>
            {
                selectedDeliveryPayment = i;
                selectDeliveryPayment(i);
                // A full refresh is needed because the previously checked row must be redrawn
                // unchecked.
                NotifyDataSetChanged();
            }) { radio = radio, radioTitle = radioTitle, radioText = radioText };
            holder.SetEvents();

            return holder;
        }
    }
}
