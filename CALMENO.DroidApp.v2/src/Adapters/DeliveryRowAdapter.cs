/*
 * Shows a city's delivery options as radio rows using RadioViewHolder. Each row gets the delivery
 * name plus text from its DeliveryType. The selection is a delivery Id. A tap stores the id,
 * notifies the caller, then rebinds every row so only that option is checked. Because the id is
 * stored before the callback runs, the adapter already holds the new selection during the
 * callback.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Extentions;
using System;
using System.Collections.Generic;

namespace CALMENO.DroidApp.v2.Adapters
{
    public class DeliveryRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        List<CityDelivery> cityDeliveries;
        Action<int> selectDeliveryActon;
        /// <summary>
        /// A delivery Id rather than a position, compared with CityDelivery.Id on each bind.
        /// </summary>
        int selectedDelivery;

        public DeliveryRowAdapter(List<CityDelivery> cityDeliveries, Action<int> selectDeliveryActon, int selectedDelivery) : base()
        {
            this.cityDeliveries = cityDeliveries;
            this.selectedDelivery = selectedDelivery;
            this.selectDeliveryActon = selectDeliveryActon;
        }

        public override int ItemCount
        {
            get
            {
                return this.cityDeliveries == null || this.cityDeliveries.Count <= 0 ? 0 : this.cityDeliveries.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            CityDelivery delivery = this.cityDeliveries[position];

            var viewholder = (ViewHolders.RadioViewHolder)holder;

            // The fourth argument is the delivery type turned into text by the GetString
            // extension.
            viewholder.SetParams(delivery.Id, delivery.Id == selectedDelivery, delivery.Name, delivery.DeliveryType.GetString());
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.radiorowview, parent, false);

            var radiobutton = itemView.FindViewById<AndroidX.AppCompat.Widget.AppCompatRadioButton>(Resource.Id.shop_radiobutton);
            var radiotitle = itemView.FindViewById<TextView>(Resource.Id.shop_radiotitle);
            var radiotext = itemView.FindViewById<EditText>(Resource.Id.shop_radiotext);
            // Keeps the row's EditText from taking part in the list's nested scrolling.
            radiotext.NestedScrollingEnabled = false;

            var viewholder = new ViewHolders.RadioViewHolder(itemView, (int i) =>
            {
                this.selectedDelivery = i;
                this.selectDeliveryActon.Invoke(i);
                this.NotifyDataSetChanged();
            })
            {
                radio = radiobutton,
                radioTitle = radiotitle,
                radioText = radiotext
            };

            viewholder.SetEvents();
            return viewholder;
        }
    }
}
