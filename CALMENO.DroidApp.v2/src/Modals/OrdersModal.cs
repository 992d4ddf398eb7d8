/*
 * Lists orders in a modal and turns a tap on a row into a call to the caller's showOrderAction
 * with that order's id, after which the modal closes. OnCreateView builds the list once from the
 * list passed to the constructor.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;



using AndroidX.Lifecycle;
using CALMENO.DroidApp.v2.Views;

namespace CALMENO.DroidApp.v2.Modals
{
    internal class OrdersModal : BaseModal
    {
        private List<OrderInfo> orders;
        private Action<int> showOrderAction;
        private RecyclerView ordersRV;
        private OrderRowAdapter orderAdapter;

        public OrdersModal(string title, List<OrderInfo> orders, Action<int> showOrderAction) : base("OrdersModal", title, true, true, 120)
        {
            this.orders = orders;
            this.showOrderAction = showOrderAction;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            View inflatedView = Inflater.Inflate(Resource.Layout.modal_orders, Container, false);

            ordersRV = inflatedView.FindViewById<RecyclerView>(Resource.Id.ordersmodal_list);
            ordersRV.SetLayoutManager(new LinearLayoutManager(Activity));
            // The adapter reports the tapped order's id; the caller's action runs before Close.
            orderAdapter = new OrderRowAdapter(orders, (oid) =>
            {
                showOrderAction(oid);
                Close();
            });
            ordersRV.SetAdapter(orderAdapter);
            // Turned off so the list does not scroll separately inside the modal's content.
            ordersRV.NestedScrollingEnabled = false;

            AddContentView(inflatedView);

            return view;
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();          
        }
    }
}
