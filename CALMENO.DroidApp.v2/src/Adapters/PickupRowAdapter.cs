/*
 * Lists pickup points for checkout as radio rows, titled by address with the pickup company's text
 * below. The selected point is kept by id. SetSelected replaces that id and redraws every row, so
 * only the row with a matching id is checked. A tap calls the caller's callback first and then
 * SetSelected, and SetSelected is also public for setting the selection from outside.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Extentions;
using CALMENO.DroidApp.v2.ViewHolders;

namespace CALMENO.DroidApp.v2.Adapters
{
    class PickupRowAdapter : RecyclerView.Adapter
    {
        List<CitySelfAddress> pickups;
        Action<int> selectPickup;
        int selectedPickupId;

        /// <summary>
        /// Unlike PaymentRowAdapter, this constructor takes the selected id before the callback.
        /// </summary>
        public PickupRowAdapter(List<CitySelfAddress> pickups, int selectedPickupId, Action<int> selectPickup)
        {
            this.pickups = pickups;
            this.selectPickup = selectPickup;
            this.selectedPickupId = selectedPickupId;
        }

        public override int ItemCount
        {
            get
            {
                return pickups != null && pickups.Count > 0 ? pickups.Count : 0;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var pickup = pickups[position];
            var pickupholder = holder as RadioViewHolder;
            // When no pickup's id matches selectedPickupId, no row is checked.
            pickupholder.SetParams(
                pickup.Id, 
                pickup.Id == selectedPickupId, 
                pickup.Address, 
                pickup.PickUpCompany.GetString());
        }

        public void SetSelected(int selectedPickupId)
        {
            this.selectedPickupId = selectedPickupId;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.checkoutRow, parent, false);
            var radio = itemView.FindViewById<AppCompatRadioButton>(Resource.Id.select_radiobtn);
            var radioTitle = itemView.FindViewById<TextView>(Resource.Id.unit_name_tv);
            var radioText = itemView.FindViewById<EditText>(Resource.Id.visibleDescription);
            radioText.NestedScrollingEnabled = false;

            var holder = new RadioViewHolder(itemView, (i) => 
            {
                selectPickup(i);
                // Selection is updated after the callback, so while the callback runs the old row
                // still looks checked.
                SetSelected(i);
            }) { radio = radio, radioTitle = radioTitle, radioText = radioText };
            holder.SetEvents();

            return holder;
        }
    }
}
