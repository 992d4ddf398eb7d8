/*
 * Lists a user's orders as cards showing the date, number, a status badge, the address, item
 * count, total and a horizontal strip of product thumbnails. OnBindViewHolder hands each order to
 * OrderViewHolder.SetOrderInfo and sets the card's click action, which receives the order id. A
 * tap on the card and a tap on the address field both go through ClickAction. Each bind gives the
 * inner list a new horizontal LinearLayoutManager and a ContentsRowAdapter built from the order's
 * SKUs through the store lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary;

namespace CALMENO.DroidApp.v2.Adapters
{
    class OrderRowAdapter : RecyclerView.Adapter
    {
        List<OrderInfo> userOrders;
        Action<int> orderClickAction;
        public OrderRowAdapter(List<OrderInfo> userOrders, Action<int> orderClickAction)
        {
            this.userOrders = userOrders;
            this.orderClickAction = orderClickAction;
        }

        public override int ItemCount
        {
            get
            {
                // A null list reports zero rows.
                return userOrders != null && userOrders.Count > 0 ? userOrders.Count : 0;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var oholder = holder as OrderViewHolder;
            var order = userOrders[position];
            oholder.SetOrderInfo(order);
            oholder.SetActions(orderClickAction, null);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ordersItemRow, parent, false);

            var orderdate = itemView.FindViewById<TextView>(Resource.Id.orderdateTV);
            var orderno = itemView.FindViewById<TextView>(Resource.Id.orderno);
            var status1 = itemView.FindViewById<Views.OrderStatusBadge>(Resource.Id.status1);
            var status2 = itemView.FindViewById<Views.OrderStatusBadge>(Resource.Id.status2);
            var actionbtn = itemView.FindViewById<Views.IconButtonView>(Resource.Id.orderButton);
            var addressEt = itemView.FindViewById<EditText>(Resource.Id.edittext1);
            var itemcount = itemView.FindViewById<TextView>(Resource.Id.itemsCount);
            var ordersum = itemView.FindViewById<TextView>(Resource.Id.orderPrice);
            var contents = itemView.FindViewById<RecyclerView>(Resource.Id.orderContents);
            var oh = new OrderViewHolder(itemView) { itemcount = itemcount, orderdate = orderdate, orderno = orderno, status1 = status1, status2 = status2, ordersum = ordersum, addressET = addressEt, actionbtn = actionbtn, contents = contents };
            // A tap on the address field is routed to the same ClickAction as a tap on the card.
            oh.addressET.Click += (e, a) => oh.ClickAction();
            return oh;
        }
    }

    public class OrderViewHolder : RecyclerView.ViewHolder
    {
        public int orderid;
        public Action<int> clickaction;
        public Action<int> buttonclickaction;
        public TextView orderdate;
        public TextView orderno;
        internal Views.OrderStatusBadge status1;
        internal Views.OrderStatusBadge status2;
        internal Views.IconButtonView actionbtn;
        public EditText addressET;
        public TextView itemcount;
        public TextView ordersum;
        public RecyclerView contents;

        public OrderViewHolder(View view) : base(view)
        {
                // ClickAction reads orderid and clickaction at tap time, so it uses whatever the
                // latest bind set.
                view.Click += (e, a) => { ClickAction(); };       
        }

        public void ClickAction()
        {
            if (this.clickaction != null)
                this.clickaction.Invoke(orderid);
        }
        public void SetActions(Action<int> clickaction, Action<int> buttonclickaction)
        {
            this.clickaction = clickaction;
            this.buttonclickaction = buttonclickaction;
        }
  
        public void SetOrderInfo(OrderInfo order)
        {
            // orderid has to be set here, because ClickAction passes it to the click action.
            orderid = order.Id;
            // The date uses the current culture: two-digit day, full month name and two-digit
            // year.
            orderdate.Text = order.orderdate.ToString("dd MMMM yy");
            orderno.Text = $"№{order.Id}";
		
		    status1.SetParams(order.status);
            status2.Visibility = ViewStates.Gone;
            addressET.Text = order.address.Trim();
            // The item word stays the same whatever the count, and the sum is followed by the
            // ruble sign.
            itemcount.Text = $"{order.ItemCount} товаров";
            ordersum.Text = $"{order.allsum} ₽";

            // A new horizontal layout manager is set on every bind, created with the activity held
            // by GUI.
            contents.SetLayoutManager(new LinearLayoutManager(GUI.Activity, LinearLayoutManager.Horizontal, false));
            // SKUs not found in the store become null entries, which ContentsRowAdapter binds as
            // empty images.
            var adapter = new ContentsRowAdapter(order.SKUs.Select(s => App.Store.GetProductBySKU(s)).ToList());
            contents.SetAdapter(adapter);
        }
    }
}
