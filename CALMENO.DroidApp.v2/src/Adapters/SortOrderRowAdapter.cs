/*
 * Shows one radio row per CatalogOrder value and checks the one that is selected. A tap in a
 * RadioViewHolder reports its position to SetSelected. SetSelected casts the position back to the
 * enum, stores it, tells the caller and redraws every row so only one stays checked. The casts
 * between positions and enum values require the values to run 0, 1, 2 and so on in declaration
 * order.
 */
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ClassLibrary.Extentions;
using CALMENO.DroidApp.v2.ViewHolders;
using System;
using System.Linq;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Adapters {
    class SortOrderRowAdapter : RecyclerView.Adapter {
        CatalogOrder selectedOrder;
        Action<CatalogOrder> selectOrderAction;

        public SortOrderRowAdapter(CatalogOrder selectedOrder, Action<CatalogOrder> selectOrderAction) {
            this.selectedOrder = selectedOrder;
            this.selectOrderAction = selectOrderAction;
        }

        /// <summary>
        /// Distinct counts aliased values once; four names where two share a value give three rows.
        /// </summary>
        public override int ItemCount => Enum.GetValues(typeof(CatalogOrder)).Cast<CatalogOrder>().Distinct().Count();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var row = (CatalogOrder)position;
            var spHolder = (RadioViewHolder)holder;
            // Passes the position, whether it is selected, and the enum's description and string
            // forms.
            spHolder.SetParams(position, row == selectedOrder, row.GetEnumDescription(), row.GetString());
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.settings_rows, parent, false);
            var radio = view.FindViewById<AppCompatRadioButton>(Resource.Id.settings_rows_radio);
            var title = view.FindViewById<TextView>(Resource.Id.settings_rows_title);
            var text = view.FindViewById<EditText>(Resource.Id.settings_rows_text);
            text.NestedScrollingEnabled = false;
            // The holder reports a tap by its position, which SetSelected turns back into an
            // order.
            var spHolder = new RadioViewHolder(view, (i) => { SetSelected(i); }) {
                radio = radio,
                radioTitle = title,
                radioText = text
            };
            spHolder.SetEvents();
            return spHolder;
        }
       
        public void SetSelected(int selected) {
            var newOrder = (CatalogOrder)selected;
            selectedOrder = newOrder;
            selectOrderAction(newOrder);
            // A full refresh clears the old check and sets the new one.
            NotifyDataSetChanged();
        }
    }
}
