/*
 * Fills an order-details modal from one OrderDetails object and up to three caller-supplied
 * actions. OnCreateView inflates the content layout and sets up the option cards, order date,
 * status badges, address, delivery slot, courier contact, item list and total. It then hands that
 * content to AddContentView and returns the base view. An option card runs its action first and
 * then closes the modal. Which cards, badges and the courier box stay visible depends on the
 * order's status, its payment flag and its delivery date.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Globalization;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Card;

namespace CALMENO.DroidApp.v2.Modals
{
    internal class OrderDetailsModal : BaseModal
    {
        private OrderDetails orderDetails;
        private Action button1Action;
        private string button1Name;
        private int button1imageresource;
        private int button3imageresource;
        private string button3Name;
        private Action button3Action;
        private Action button2Actionsbp;

        /// <summary>
        /// Only stores the arguments; nothing is inflated until OnCreateView. The second option
        /// gets no name or icon here, so its text and image are whatever the layout defines.
        /// </summary>
        public OrderDetailsModal(string title, OrderDetails orderDetails, Action button1Action, string button1Name, int button1imageresource, Action button2Actionsbp, Action button3Action, string button3Name, int button3imageresource) : base("OrderDetailsModal", title, true, true, 120)
        {
            this.orderDetails = orderDetails;
            this.button1Action = button1Action;
            this.button1Name = button1Name;
            this.button1imageresource = button1imageresource;
            this.button2Actionsbp = button2Actionsbp;
            this.button3Action = button3Action;
            this.button3Name = button3Name;
            this.button3imageresource = button3imageresource;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            // The content is inflated without attaching it to the container; AddContentView at the
            // end places it, so every view below is set up before the content is added.
            View inflatedView = Inflater.Inflate(Resource.Layout.modal_orderdetails, Container, false);

            TextView voption1text = inflatedView.FindViewById<TextView>(Resource.Id.voption1text);
            voption1text.Text = button1Name;
            ImageView voption1icon = inflatedView.FindViewById<ImageView>(Resource.Id.voption1icon);
            voption1icon.SetImageResource(button1imageresource);
            MaterialCardView voption1 = inflatedView.FindViewById<MaterialCardView>(Resource.Id.voption1);            
            // The caller's action runs before Close, so it runs while the modal is still open.
            voption1.Click += (object sender, EventArgs e) =>
            {
                button1Action();
                Close();
            };
            
            MaterialCardView voption2 = inflatedView.FindViewById<MaterialCardView>(Resource.Id.voption2);
            MaterialCardView voption3 = inflatedView.FindViewById<MaterialCardView>(Resource.Id.voption3);
                    
            // A null third action hides the third card entirely; otherwise the card gets the
            // supplied label, icon and click handler.
            if(button3Action == null)
                voption3.Visibility = ViewStates.Gone;
            else
            {
                TextView voption3text = inflatedView.FindViewById<TextView>(Resource.Id.voption3text);
                voption3text.Text = button3Name;
                ImageView voption3icon = inflatedView.FindViewById<ImageView>(Resource.Id.voption3icon);
                voption3icon.SetImageResource(button3imageresource);
                voption3.Click += (object sender, EventArgs e) =>
                {
                    button3Action();
                    Close();
                };
            }

            // The second option is offered only for unpaid orders whose status is New, InProcess,
            // Ready, NotCompleted or Waiting. A paid order, or any other status, hides the card
            // and leaves it without a click handler.
            if (!orderDetails.payed && (orderDetails.status == OrderStatus.New || orderDetails.status == OrderStatus.InProcess || orderDetails.status == OrderStatus.Ready || orderDetails.status == OrderStatus.NotCompleted || orderDetails.status == OrderStatus.Waiting))
            {
                voption2.Click += (object sender, EventArgs e) =>
                {
                    button2Actionsbp();
                    Close();
                };
            }
            else
                voption2.Visibility = ViewStates.Gone;            

            TextView time = inflatedView.FindViewById<TextView>(Resource.Id.manageorderorderdate);
            // Format "dd MMMM yy" with ru-RU culture gives a two-digit day, the Russian month name
            // and a two-digit year.
            time.Text = orderDetails.orderdate.ToString("dd MMMM yy", new CultureInfo("ru-RU"));

            OrderStatusBadge statusbadge = inflatedView.FindViewById<OrderStatusBadge>(Resource.Id.manageorderstatus);
            statusbadge.SetParams(orderDetails.status);

            OrderStatusBadge payedstatusbadge = inflatedView.FindViewById<OrderStatusBadge>(Resource.Id.manageorderpayed);

            // The payment badge appears only for Waiting, New, InProcess and Ready. NotCompleted
            // is not in this list, unlike the list that governs the second option.
            if(orderDetails.status == OrderStatus.Waiting || orderDetails.status == OrderStatus.New || 
                orderDetails.status == OrderStatus.InProcess || orderDetails.status == OrderStatus.Ready)
                payedstatusbadge.SetParamsByPayed(orderDetails.payed);
            else
                payedstatusbadge.Visibility = ViewStates.Gone;

            EditText address = inflatedView.FindViewById<EditText>(Resource.Id.manageorderorderaddress);
            address.Text = orderDetails.address.Trim();

            TextView dateselected = inflatedView.FindViewById<TextView>(Resource.Id.manageorderorderdeliverydate);
            // Shows the day and Russian month of the delivery date with no year, followed by the
            // interval text.
            dateselected.Text = orderDetails.dateselected.ToString("dd MMMM", new CultureInfo("ru-RU")) + " " + orderDetails.interval;            

            RelativeLayout courier = inflatedView.FindViewById<RelativeLayout>(Resource.Id.manageordercourierbox);
            // The courier box is shown only when the order carries courier info and its delivery
            // date is today. It is hidden in every other case, including a failed parse below.
            if (orderDetails.courierInfo != null && orderDetails.dateselected.Date == DateTime.Today)
            {
                try
                {
                    ImageView phoneicon = inflatedView.FindViewById<ImageView>(Resource.Id.manageorderphoneicon);
                    phoneicon.SetImageResource(Resource.Drawable.ic_outline_phone_24);

                    // Splits the courier text on spaces: the first token becomes the description
                    // and the last becomes the phone number. For "Courier 8-900-123-45-67" the
                    // description is "Courier" and phoneNumber becomes "89001234567". With no
                    // space, both come from the same token. A number written with spaces leaves
                    // only its last group here.
                    string[] parts = orderDetails.courierInfo.Split(' ');
                    
                    long number = 0;
                    string phoneNumber = parts.Last().Replace("-","");

                    // number only serves as a parse check. If the last token is not an integer
                    // once its dashes are removed, the whole box is hidden. A leading sign such as
                    // "+" is accepted by Int64.TryParse.
                    if (Int64.TryParse(phoneNumber, out number))
                    {
                        TextView phonenumberdescription = inflatedView.FindViewById<TextView>(Resource.Id.manageorderphonenumberdescription);
                        phonenumberdescription.Text = parts.First();

                        IconButtonView phonenumberbtn = inflatedView.FindViewById<IconButtonView>(Resource.Id.manageorderphonenumberbtn);
                        // The button label keeps the dashes of the original token. Tapping it asks
                        // for confirmation before anything is dialled.
                        phonenumberbtn.SetParams(parts.Last(), "\uF095", () =>
                            {
                                Alerts.ShowDialogMessage(GUI.Activity, "Позвонить курьеру?", "Вы действительно хотите совершить звонок на номер " + parts.Last() + " (" + parts.First() + ")?", "Да", () =>
                                {
                                    // The dial URI uses the number without dashes, which keeps any
                                    // leading zeros and a "+" sign of the shown number.
                                    Android.Net.Uri Phone = Android.Net.Uri.Parse("tel:" + phoneNumber);
                                    // ActionDial opens the dialer with the number filled in and
                                    // leaves placing the call to the user.
                                    Android.Content.Intent CallIntent = new Android.Content.Intent(Android.Content.Intent.ActionDial, Phone);
                                    GUI.Activity.StartActivity(CallIntent);
                                });

                            },
                            false, "#ED1C24", "#ED1C24", false, 18);
                    }
                    else
                        courier.Visibility = ViewStates.Gone;
                }
                catch (Exception ex)
                {
                    App.Log.LogError("Smth wrong while parsing courier info w/message " + ex.Message);
                    courier.Visibility = ViewStates.Gone;
                }
            }
            else
                courier.Visibility = ViewStates.Gone;

            TextView counttext = inflatedView.FindViewById<TextView>(Resource.Id.manageordercount);
            // Counts units, not rows: two items with quantities 2 and 3 give "5 товар(ов)".
            counttext.Text = string.Format("{0} товар(ов)", orderDetails.orderItems.Sum(oi => oi.Quantity));

            RecyclerView orderitems = inflatedView.FindViewById<RecyclerView>(Resource.Id.manageorderlist);
            orderitems.SetLayoutManager(new LinearLayoutManager(Activity));

            OrderItemRowAdapter orderadapter = new OrderItemRowAdapter(orderDetails.orderItems);
            orderitems.SetAdapter(orderadapter);
            // Nested scrolling is turned off so the item list does not scroll on its own inside
            // the surrounding content.
            orderitems.NestedScrollingEnabled = false;

            TextView itogo = inflatedView.FindViewById<TextView>(Resource.Id.manageorderami);
            // allsum is inserted in its default string form before the ruble sign.
            itogo.Text = string.Format("Итого {0} ₽", orderDetails.allsum);

            AddContentView(inflatedView);

            return view;
        }     
    }
}
