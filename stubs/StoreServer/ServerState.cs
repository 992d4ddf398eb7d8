// Stands in for the shop's backend, which can't be had here: its data (read from seed.json) and the
// rules it applies to it, kept in memory for as long as the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace CALMENO.StoreServer
{
    /// <summary>
    /// A customer as the server keeps them. Phone is 7 and ten digits.
    /// </summary>
    public class Account
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public long Phone { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public DateTime BirthDay { get; set; }
        public int CityId { get; set; }
        public int LastAddressId { get; set; }
        public int Bonus { get; set; }
        public DiscountStatus Discount { get; set; }
        public List<string> Promocodes { get; set; } = new List<string>();
        public List<string> Favourites { get; set; } = new List<string>();
        public List<IdQuantity> Cart { get; set; } = new List<IdQuantity>();
        public List<UserAddress> Addresses { get; set; } = new List<UserAddress>();
        public List<UserTextMessage> Messages { get; set; } = new List<UserTextMessage>();
        public List<ShopOrder> Orders { get; set; } = new List<ShopOrder>();
        public List<ClassLibrary.Device> Devices { get; set; } = new List<ClassLibrary.Device>();
        public List<string> OpenedPushes { get; set; } = new List<string>();
    }

    /// <summary>
    /// An accepted order: the app's Order with the number and status the server gave it.
    /// </summary>
    public class ShopOrder
    {
        public int Id { get; set; }
        public OrderStatus Status { get; set; }
        public Order Order { get; set; }
    }

    /// <summary>
    /// A promo code with where it works: in CityIds (every city when empty), for UserId alone
    /// when it is a personal one (0: for everybody).
    /// </summary>
    public class ShopPromocode : Promocode
    {
        public List<int> CityIds { get; set; } = new List<int>();
        public int UserId { get; set; }
    }

    /// <summary>
    /// The shop's data from seed.json, plus what starts empty: tokens, SMS codes, reviews waiting
    /// for moderation and their photos, and certificates spent. Requests come one at a time
    /// (Program holds a gate).
    /// </summary>
    public class ServerState
    {
        const int FirstOrderId = 100000;

        /// <summary>
        /// How far (km) a map point may be from a known street address to be taken for it.
        /// </summary>
        const double ReverseRadiusKm = 1;

        public List<Category> Categories { get; set; }
        public List<Product> Products { get; set; }
        public Dictionary<string, List<Comment>> Reviews { get; set; }
        public Dictionary<string, List<string>> Images { get; set; }
        public Dictionary<int, List<Banner>> Banners { get; set; }
        public CompanyInfo Company { get; set; }
        public Dictionary<Guid, MessageResponse> HtmlPages { get; set; }
        public Dictionary<int, MessageResponse> PushMessages { get; set; }
        public List<DeliveryCity> Cities { get; set; }
        public Dictionary<int, string> Conditions { get; set; }
        public Dictionary<int, ErrorMessageAction> ErrorMessages { get; set; }
        public DiscountParamsResponse Bonuses { get; set; }
        public int MinimalCartSumForGifts { get; set; }
        public List<ShopPromocode> Promocodes { get; set; }
        public List<Certificate> Certificates { get; set; }
        public Dictionary<int, List<HintAddress>> Streets { get; set; }
        public List<Account> Users { get; set; }

        public Dictionary<string, int> Tokens { get; } = new Dictionary<string, int>();

        /// <summary>
        /// The last code sent by SMS, by phone (7 and ten digits).
        /// </summary>
        public Dictionary<long, string> SmsCodes { get; } = new Dictionary<long, string>();
        public Dictionary<string, List<Comment>> PendingReviews { get; } = new Dictionary<string, List<Comment>>();
        public Dictionary<string, byte[]> ReviewImages { get; } = new Dictionary<string, byte[]>();
        public HashSet<string> UsedCertificates { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        int NextOrderId { get; set; }
        int NextAddressId { get; set; }

        public static ServerState Load(string seedFile)
        {
            var state = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(seedFile));
            state.NextOrderId = state.Users.SelectMany(u => u.Orders).Select(o => o.Id).DefaultIfEmpty(FirstOrderId).Max() + 1;
            state.NextAddressId = state.Users.SelectMany(u => u.Addresses).Select(a => a.Id).DefaultIfEmpty(0).Max() + 1;
            return state;
        }

        /// <summary>
        /// 7 and the last ten digits, however the phone was typed.
        /// </summary>
        public static long Phone(long phone)
        {
            return 70000000000 + phone % 10000000000;
        }

        static string Fold(string text)
        {
            return (text ?? string.Empty).ToLowerInvariant().Replace('ё', 'е');
        }

        static string[] Words(string text)
        {
            return Fold(text).Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Account UserOf(HttpContext context)
        {
            return Tokens.TryGetValue(context.Request.Headers["Token"].ToString(), out var id) ? Users.FirstOrDefault(u => u.Id == id) : null;
        }

        public string NewToken(Account user)
        {
            var token = Guid.NewGuid().ToString("N");
            Tokens[token] = user.Id;
            return token;
        }

        public Account AddUser(long phone, string login = null, string password = null, string name = null, string email = null)
        {
            var user = new Account { Id = Users.Select(u => u.Id).DefaultIfEmpty(0).Max() + 1, Phone = phone, Login = login, Password = password, Name = name, Email = email };
            Users.Add(user);
            return user;
        }

        /// <summary>
        /// Gives the address the next id, keeps it as sent, and makes it the user's last one.
        /// </summary>
        public int AddAddress(Account user, UserAddress address)
        {
            address.Id = NextAddressId++;
            user.Addresses.Add(address);
            user.LastAddressId = address.Id;
            return address.Id;
        }

        public void RemoveUser(Account user)
        {
            Users.Remove(user);
            foreach (var token in Tokens.Where(t => t.Value == user.Id).Select(t => t.Key).ToList())
                Tokens.Remove(token);
        }

        public Product ProductBySku(string sku)
        {
            return Products.FirstOrDefault(p => p.SKU == sku);
        }

        /// <summary>
        /// Ids of the products whose name holds every word of the query, the most popular first.
        /// </summary>
        public List<int> Search(string query)
        {
            var words = Words(query);
            return Products.Where(p => words.Length > 0 && words.All(Fold(p.Name).Contains)).OrderByDescending(p => p.Popularity).Select(p => p.Id).ToList();
        }

        public string Description(Product product)
        {
            var html = $"<h2>{product.Name}</h2><p>{product.Excerpt}</p>";
            if (product.Weight.HasValue)
                html += $"<p>Вес: {product.Weight} г</p>";
            if (!string.IsNullOrEmpty(product.PortionsString))
                html += $"<p>{product.PortionsString}</p>";
            return html;
        }

        public ShopPromocode FindPromocode(string code, int cityId, Account user)
        {
            return Promocodes.FirstOrDefault(p => string.Equals(p.Promo, code?.Trim(), StringComparison.OrdinalIgnoreCase) && p.Enddate >= DateTime.Today
                && (p.CityIds.Count == 0 || p.CityIds.Contains(cityId)) && (p.UserId == 0 || p.UserId == user.Id));
        }

        public Certificate FindCertificate(string code)
        {
            return Certificates.FirstOrDefault(c => string.Equals(c.UId, code?.Trim(), StringComparison.OrdinalIgnoreCase) && c.EndDate >= DateTime.Today && !UsedCertificates.Contains(c.UId));
        }

        public UserDiscount Discounts(Account user)
        {
            return new UserDiscount
            {
                currentDiscount = user.Discount,
                CurrentBonus = user.Bonus,
                Promocodes = Promocodes.Where(p => user.Promocodes.Contains(p.Promo, StringComparer.OrdinalIgnoreCase) && p.Enddate >= DateTime.Today).ToList<Promocode>()
            };
        }

        public MessageCounters Counters(Account user)
        {
            return new MessageCounters { UnreadMessages = user.Messages.Count(m => !m.Read), TotalMessages = user.Messages.Count };
        }

        void Message(Account user, int orderId, string title, string text)
        {
            user.Messages.Add(new UserTextMessage { Id = Guid.NewGuid(), DateTime = DateTime.Now, Type = MessageType.Order, EntityId = orderId.ToString(), Title = title, Text = text });
        }

        /// <summary>
        /// Checks a delivery slot as the app offers it: the city has a delivery of the kind that
        /// serves the zone or pickup point, the date is among its dates (with or without the extra
        /// days of goods to order) and the slot can still be ordered for that date.
        /// </summary>
        public DeliveryAvailability Check(int cityId, Func<CityDelivery, bool> kind, int zoneId, DateTime date, Func<Interval, bool> slot)
        {
            var city = Cities.FirstOrDefault(c => c.Id == cityId);
            var deliveries = city?.DeliveryCitys.Where(kind).ToList();
            if (deliveries == null || deliveries.Count == 0)
                return DeliveryAvailability.DeliveryNotAvailable;
            var delivery = deliveries.FirstOrDefault(d => d.SelfDelivery ? d.CitySelfAddresses.Any(a => a.Id == zoneId) : d.DeliveryZones.Any(z => z.Id == zoneId));
            if (delivery == null)
                return DeliveryAvailability.ZoneNotAvailable;
            if (!delivery.GetDeliveryDates(zoneId).Union(delivery.GetDeliveryDates(zoneId, city.ExtraWHDays)).Contains(date.Date))
                return DeliveryAvailability.DateNotAvailable;
            if (!delivery.GetDeliveryRule(date.Date, zoneId).GetIntervalsByOrdered(date.Date).Any(slot))
                return DeliveryAvailability.IntervalNotAvailable;
            return DeliveryAvailability.Available;
        }

        /// <summary>
        /// The kind of delivery an order names: 1 pickup, 3 express, 2 courier.
        /// </summary>
        public static Func<CityDelivery, bool> Kind(int deliveryId)
        {
            switch (deliveryId)
            {
                case 1:
                    return d => d.SelfDelivery;
                case 3:
                    return d => d.ExpressDelivery;
                case 2:
                    return d => !d.SelfDelivery && !d.ExpressDelivery;
                default:
                    return d => false;
            }
        }

        static bool PaidOnReceipt(Order order)
        {
            return order.paymentid == (int)PaymentType.Cash || order.paymentid == (int)PaymentType.CardOnDelivery;
        }

        /// <summary>
        /// Accepts an available order: the next number, the points debited, the certificate spent,
        /// the saved cart emptied and a message. Orders paid online wait for payment, which this
        /// server never takes; their pay links lead to its /pay page.
        /// </summary>
        public CreateOrderResponse PlaceOrder(Account user, Order order, DeliveryAvailability availability, string baseUrl)
        {
            if (order.orderItems == null || order.orderItems.Count == 0)
                availability = DeliveryAvailability.Conditions;
            if (availability != DeliveryAvailability.Available)
                return new CreateOrderResponse { Availability = availability };
            var online = !PaidOnReceipt(order);
            var placed = new ShopOrder { Id = NextOrderId++, Status = online ? OrderStatus.NeedPayment : OrderStatus.New, Order = order };
            user.Orders.Add(placed);
            user.Bonus = Math.Max(0, user.Bonus - order.bonus_debit);
            if (!string.IsNullOrEmpty(order.paycoupon))
                UsedCertificates.Add(order.paycoupon);
            user.Cart = new List<IdQuantity>();
            Message(user, placed.Id, $"Заказ №{placed.Id} принят", $"Сумма заказа {order.allsum} ₽");
            return new CreateOrderResponse
            {
                Id = placed.Id,
                Availability = DeliveryAvailability.Available,
                ForcePayment = online,
                PayLink = online ? $"{baseUrl}/pay/{placed.Id}" : null,
                SBPPayload = online ? $"{baseUrl}/pay/{placed.Id}?sbp=1" : null
            };
        }

        /// <summary>
        /// An order in the old request form, made into the compatible one.
        /// </summary>
        public Order OrderOf(CreateOrderRequest request)
        {
            var items = request.CartLines.Select(l => new OrderItemLine
            {
                Name = l.Product.Name, SKU = l.Product.SKU, Product_Id = l.Product.Id, Quantity = l.Quantity, Price = l.Product.MainPrice,
                LineSum = l.Product.MainPrice * l.Quantity, LineSumwDiscount = l.Product.MainPrice * l.Quantity, IsBoughtCert = l.Product.IsCertificate
            }).ToList();
            return new Order
            {
                orderdate = DateTime.Now, cityId = request.Delivery?.CityId ?? 0, dateselected = request.Delivery?.Date ?? DateTime.Today,
                DeliveryId = request.Digital ? 9999 : request.Delivery?.DeliveryId ?? 0, ZoneId = request.Delivery?.ZoneId ?? 0,
                address = request.Address?.streetaddress ?? string.Empty, Coordinate = request.Address?.coordinate, flatoroffice = request.Address?.flatoroffice,
                promoCode = request.Promocode?.Promo, paycoupon = request.Certificate?.UId, paymentid = (int)PaymentType.Online,
                orderItems = items, subsum = items.Sum(i => i.LineSum), allsum = items.Sum(i => i.LineSumwDiscount)
            };
        }

        static bool Goods(OrderItemLine line)
        {
            return line.Product_Id != 9999;
        }

        public OrderInfo Info(ShopOrder order)
        {
            return new OrderInfo
            {
                Id = order.Id, status = order.Status, orderdate = order.Order.orderdate, dateselected = order.Order.dateselected,
                address = order.Order.address ?? string.Empty, allsum = order.Order.allsum,
                ItemCount = order.Order.orderItems.Where(Goods).Sum(i => i.Quantity),
                SKUs = order.Order.orderItems.Where(Goods).Select(i => i.SKU).Distinct().ToList()
            };
        }

        public OrderDetails Details(ShopOrder order)
        {
            return new OrderDetails
            {
                Id = order.Id, status = order.Status, orderdate = order.Order.orderdate, dateselected = order.Order.dateselected,
                address = order.Order.address ?? string.Empty, interval = order.Order.interval, orderItems = order.Order.orderItems, allsum = order.Order.allsum
            };
        }

        /// <summary>
        /// An order paid online can be paid until it is done or cancelled; the links lead to this
        /// server's /pay page.
        /// </summary>
        public OrderPaylinks Paylinks(ShopOrder order, string baseUrl)
        {
            if (order == null || PaidOnReceipt(order.Order) || order.Status == OrderStatus.Canceled || order.Status == OrderStatus.Complete)
                return new OrderPaylinks { PaymentStatus = PaymentStatus.NOT_PAYED };
            return new OrderPaylinks { PaymentStatus = PaymentStatus.PENDING, OnlinePayLink = $"{baseUrl}/pay/{order.Id}", SPBPayLink = $"{baseUrl}/pay/{order.Id}?sbp=1" };
        }

        /// <summary>
        /// Cancels an order that has not gone past processing and gives the points back; false
        /// when it has.
        /// </summary>
        public bool Cancel(Account user, ShopOrder order)
        {
            if (order.Status != OrderStatus.New && order.Status != OrderStatus.NeedPayment && order.Status != OrderStatus.Waiting && order.Status != OrderStatus.InProcess)
                return false;
            order.Status = OrderStatus.Canceled;
            user.Bonus += order.Order.bonus_debit;
            Message(user, order.Id, $"Заказ №{order.Id} отменён", "Заказ отменён по вашей просьбе");
            return true;
        }

        HintAddress Hint(DeliveryCity city, HintAddress street)
        {
            var full = $"{city.Name}, {street.streetaddress}";
            return new HintAddress { streetaddress = street.streetaddress, coordinate = street.coordinate, suggestion = full, addressstring = full };
        }

        /// <summary>
        /// Street addresses of the city that hold every word typed, at most ten.
        /// </summary>
        public List<HintAddress> Suggest(string text, int cityId)
        {
            var city = Cities.FirstOrDefault(c => c.Id == cityId);
            var words = Words(text);
            if (city == null || words.Length == 0 || !Streets.TryGetValue(cityId, out var streets))
                return new List<HintAddress>();
            return streets.Where(s => words.All(Fold(s.streetaddress).Contains)).Take(10).Select(s => Hint(city, s)).ToList();
        }

        /// <summary>
        /// The known street address nearest to the point, if it lies within ReverseRadiusKm.
        /// </summary>
        public HintAddress Reverse(Coordinate point)
        {
            double Km(Coordinate c) => Math.Sqrt(Math.Pow((c.Latitude.Value - point.Latitude.Value) * 111.1, 2)
                + Math.Pow((c.Longitude.Value - point.Longitude.Value) * 111.1 * Math.Cos(point.Latitude.Value * Math.PI / 180), 2));
            var nearest = Streets.SelectMany(s => s.Value.Select(street => (City: Cities.First(c => c.Id == s.Key), Street: street)))
                .OrderBy(s => Km(s.Street.coordinate)).FirstOrDefault();
            return nearest.Street != null && Km(nearest.Street.coordinate) <= ReverseRadiusKm ? Hint(nearest.City, nearest.Street) : null;
        }
    }
}
