/*
 * Shows the catalog sort orders in a scrollable bottom sheet and reports the chosen CatalogOrder
 * when continue is pressed. Row taps only update selectedSortOrder; the continue handler passes it
 * to selectsortOrderAction when one was given and then closes.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Button = AndroidX.AppCompat.Widget.AppCompatButton;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using System;
using CALMENO.ClassLibrary.Enums;

namespace CALMENO.DroidApp.v2.Modals
{
    class SelectSortOrderModal : BaseModal
    {
        private CatalogOrder selectedSortOrder;
        private Action<CatalogOrder> selectsortOrderAction;

        /// <summary>
        /// Passes scrollable true, so the content goes into the base ScrollView as its single
        /// child.
        /// </summary>
        public SelectSortOrderModal(string title, CatalogOrder selectedOrder, Action<CatalogOrder> selectsortOrderAction) : base("SortModal", title, true,true,120)
        {
            this.selectedSortOrder = selectedOrder;
            this.selectsortOrderAction = selectsortOrderAction;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            View contentLayout = inflater.Inflate(Resource.Layout.shortselect_modal, Container, false);

            RecyclerView ordersRecyclerView = contentLayout.FindViewById<RecyclerView>(Resource.Id.sosrecycleview);
            ordersRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            SortOrderRowAdapter adapter = new SortOrderRowAdapter(selectedSortOrder, i => 
            {
                selectedSortOrder = i;
            });
            ordersRecyclerView.SetAdapter(adapter);

            Button continueBtn = contentLayout.FindViewById<Button>(Resource.Id.continuebutton);
            continueBtn.Click += (e, a) =>
            {
                if (selectsortOrderAction != null)
                {
                    selectsortOrderAction.Invoke(selectedSortOrder);
                }
                Close();
            };

            // Unlike the other modals, the content is added here in OnCreateView, right after the
            // base view has found its containers, and not in OnResume.
            AddContentView(contentLayout);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
        }
    }
}
