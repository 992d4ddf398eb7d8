/*
 * A card-shaped badge that shows an order state as an icon glyph, a text and a background color.
 * Both higher-level setters end in SetParams(text, icon, color). One maps an OrderStatus to a
 * color and glyph and uses the enum's description as text; the other picks one of two fixed labels
 * from a paid flag.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.CardView.Widget;
using CALMENO.ClassLibrary.Enums;
using System;

namespace CALMENO.DroidApp.v2.Views
{
    class OrderStatusBadge : CardView
    {
        private TextView orderStatusIcon;
        private TextView orderStatusText;
        private CardView cardView;

        public OrderStatusBadge(Android.Content.Context context) : base(context)
        {
            InitView();
        }

        public OrderStatusBadge(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitView();
        }

        public OrderStatusBadge(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitView();
        }

        protected OrderStatusBadge(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InitView();
        }

        private void InitView()
        {
            Inflate(Context, Resource.Layout.view_orderstatusbadge, this);
            cardView = FindViewById<CardView>(Resource.Id.cardView);
            orderStatusText = FindViewById<TextView>(Resource.Id.orderStatusText);
            orderStatusIcon = FindViewById<TextView>(Resource.Id.orderStatusIcon);
        }
        /// <summary>
        /// The outer card is made transparent so only the inner cardView's color shows. color must
        /// be a string that Color.ParseColor accepts.
        /// </summary>
        public void SetParams(string text, string icon, string color)
        {
            
            orderStatusText.Text = text;
            orderStatusIcon.Text = icon;

            
            SetBackgroundColor(Color.Transparent);

            cardView.SetCardBackgroundColor(Color.ParseColor(color));

        }

        public void SetParams(OrderStatus orderStatus)
        {
            // These starting values cover any status not named in the switch, so such statuses
            // render like None.
            string colorHex = "#6A96F6";
            string icon = "\uF017";

            switch (orderStatus)
            {
                // None, Insert and Reserve share one look, the three error statuses share another,
                // and Complete has its own.
                case OrderStatus.None:
                case OrderStatus.Insert:
                case OrderStatus.Reserve:
                    colorHex = "#6A96F6";
                    icon = "\uF017";
                    break;
                case OrderStatus.Canceled:
                case OrderStatus.ErrorNoPrice:
                case OrderStatus.AmoutError:
                    colorHex = "#ED1C24";
                    icon = "\uF00D";
                    break;
                case OrderStatus.Complete:
                    colorHex = "#00BC81";
                    icon = "\uF00C";
                    break;
            }

            // The text comes from GetEnumDescription on the status.
            SetParams(orderStatus.GetEnumDescription(), icon, colorHex);
            
        }

        /// <summary>
        /// true shows the paid label and false the waiting-for-payment label, each with its own
        /// glyph and color.
        /// </summary>
        public void SetParamsByPayed(bool payed)
        {
            if (payed)
            {
                SetParams("Оплачен", "\uF05D", "#00BC81");
            }
            else
            {
                SetParams("Ожидает оплаты", "\uF09D", "#F0B90B");
            }
        }
    }
}
