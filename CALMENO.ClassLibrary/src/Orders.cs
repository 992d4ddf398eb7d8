using System;
using System.Collections.Generic;
using CALMENO.ClassLibrary.Enums;

namespace CALMENO.ClassLibrary
{
    /// <summary>
    /// An order in the compatible format; the store fills it and the server keeps it.
    /// </summary>
    public class Order
    {
        public DateTime statuschanged { get; set; }
        public int cityId { get; set; }
        public string city { get; set; }
        public DateTime clientBirthday { get; set; }
        public int allPromodiscount { get; set; }
        public string clientEmail { get; set; }
        public long clientPhone { get; set; }
        public string clientIP { get; set; }
        public string clientName { get; set; }
        public string orderFastLink { get; set; }
        public char clientsex { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Plain text here, unlike the OrderStatus enum that OrderDetails and OrderInfo carry.
        /// </summary>
        public string orderstatus { get; set; }
        public DateTime orderdate { get; set; }
        public bool smsneed { get; set; }
        /// <summary>
        /// Starts as an empty list so lines can be added without a null check; assigning null
        /// replaces it.
        /// </summary>
        public List<OrderItemLine> orderItems { get; set; } = new List<OrderItemLine>();
        public int bonus_credit { get; set; }
        public int bonus_debit { get; set; }
        public string prefix { get; set; }
        public bool PrefixAsSuffix { get; set; }
        public bool PrefixInfoOnly { get; set; }
        /// <summary>
        /// The sums are whole numbers; there is no place for a fraction of a rouble.
        /// </summary>
        public int subsum { get; set; }
        public int allsum { get; set; }
        public int alldiscount { get; set; }
        public int DeliveryId { get; set; }
        public int ZoneId { get; set; }
        public bool zoneundefined { get; set; }
        public bool operatorcallneed { get; set; }
        public bool express { get; set; }
        public int intervalId { get; set; }
        public int parentintervalId { get; set; }
        /// <summary>
        /// Nullable so that "not answered" (null) stays apart from an answer of no.
        /// </summary>
        public bool? oddneed { get; set; }
        public string interval { get; set; }
        public DateTime dateselected { get; set; }
        public int transprotfee { get; set; }
        public int paymentid { get; set; }
        public string paymenttype { get; set; }
        public string address { get; set; }
        public Coordinate Coordinate { get; set; }
        public string flatoroffice { get; set; }
        public string promoCode { get; set; }
        public string Delivery { get; set; }
        public string paycoupon { get; set; }
        public int paycouponsum { get; set; }
        public int discountsPercent { get; set; }
    }

    /// <summary>
    /// An order line; money in whole roubles. Product_Id 9999 is the delivery line.
    /// </summary>
    public class OrderItemLine
    {
        public string Name { get; set; }
        public string SKU { get; set; }
        public int Price { get; set; }
        /// <summary>
        /// 9999 is reserved for the delivery line, so no real product may carry that Id.
        /// </summary>
        public int Product_Id { get; set; }
        public int PromoDiscount { get; set; }
        public int Quantity { get; set; }
        public int LineDiscount { get; set; }
        public int LineSum { get; set; }
        public int LineSumwDiscount { get; set; }
        public int DiscountPercent { get; set; }
        public int DiscountPrice { get; set; }
        public bool Gift { get; set; }
        public bool IsBoughtCert { get; set; }
    }

    public class OrderDetails
    {
        public int Id { get; set; }
        public bool payed { get; set; }
        public OrderPaylinks Paylinks { get; set; }
        public string address { get; set; }
        public int allsum { get; set; }

        /// <summary>
        /// The courier's name first and phone number last, separated by spaces.
        /// </summary>
        public string courierInfo { get; set; }
        public DateTime dateselected { get; set; }
        public string interval { get; set; }
        public List<OrderItemLine> orderItems { get; set; } = new List<OrderItemLine>();
        public DateTime orderdate { get; set; }
        /// <summary>
        /// Read from the number the server sends, so it follows the OrderStatus codes.
        /// </summary>
        public OrderStatus status { get; set; }
    }

    /// <summary>
    /// A row of the user's order list.
    /// </summary>
    public class OrderInfo
    {
        public int Id { get; set; }
        public int ItemCount { get; set; }
        public List<string> SKUs { get; set; } = new List<string>();
        public string address { get; set; }
        public int allsum { get; set; }
        public DateTime dateselected { get; set; }
        public DateTime orderdate { get; set; }
        public OrderStatus status { get; set; }
    }

    public class OrderPaylinks
    {
        /// <summary>
        /// PENDING is 0, so pay links that arrive without a status read as pending.
        /// </summary>
        public PaymentStatus PaymentStatus { get; set; }
        public string OnlinePayLink { get; set; }
        public string SPBPayLink { get; set; }
    }

    public class Paystatus
    {
        public bool Payed { get; set; }
    }
}
