using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALMENO.ClassLibrary.Enums;
using Newtonsoft.Json;

namespace CALMENO.ClassLibrary
{
    /// <summary>
    /// A city of the city list. PriceIncrement is the percent added to prices in the city.
    /// </summary>
    public class DeliveryCityBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PriceIncrement { get; set; }
        public bool ExpressEnabled { get; set; }
        public bool CertificatesEnabled { get; set; }
        public bool PackEnabled { get; set; }
    }

    /// <summary>
    /// The selected city with its deliveries. ExtraWHDays is added to the delivery dates of carts
    /// with goods that are not in the city's stock; Coordinate is the city centre.
    /// </summary>
    public class DeliveryCity : DeliveryCityBase
    {
        public List<CityDelivery> DeliveryCitys { get; set; } = new List<CityDelivery>();
        public int ExtraWarehouseId { get; set; }
        public int ExtraWHDays { get; set; }
        public bool ExpressOverrideAny { get; set; }
        public Coordinate Coordinate { get; set; }
    }

    public class Coordinate
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    /// <summary>
    /// One way of delivery in a city. Its lookups take a zone id, which is the pickup point's id
    /// for self delivery. A cost tier, rule or payment group that names the zone wins over one for
    /// every zone (an empty ZoneIds list).
    /// </summary>
    public class CityDelivery
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool SelfDelivery { get; set; }
        public bool ExpressDelivery { get; set; }
        public bool MultiZoneDelivery { get; set; }
        public DeliveryType DeliveryType { get; set; }

        /// <summary>
        /// The delivery is offered from this cart sum on.
        /// </summary>
        public int MinSum { get; set; }
        public List<DeliveryZone> DeliveryZones { get; set; } = new List<DeliveryZone>();
        public int DefaultDeliveryZoneId { get; set; }
        public DeliveryCost DefaultCost { get; set; }

        /// <summary>
        /// Cost tiers of the delivery's pickup points, and of any zone id that is not one of
        /// DeliveryZones; zones carry their own tiers.
        /// </summary>
        public List<DeliveryCost> Costs { get; set; } = new List<DeliveryCost>();
        public List<CitySelfAddress> CitySelfAddresses { get; set; } = new List<CitySelfAddress>();

        /// <summary>
        /// How many days from the first possible one are offered.
        /// </summary>
        public int DeliveryDays { get; set; } = 7;
        public List<DeliveryRule> DeliveryRules { get; set; } = new List<DeliveryRule>();
        public List<PaymentGroup> PaymentGroups { get; set; } = new List<PaymentGroup>();
        public string OrderPrefix { get; set; }
        public bool PrefixAsSuffix { get; set; }
        public bool PrefixInfoOnly { get; set; }

        public bool IsIncluded(int sum)
        {
            return sum >= MinSum;
        }

        /// <summary>
        /// What the sum lacks to reach MinSum; 0 when it is reached.
        /// </summary>
        public int SumDiff(int sum)
        {
            return Math.Max(0, MinSum - sum);
        }

        public string ExcludedText(int sum)
        {
            return $"Для доставки «{Name}» не хватает {SumDiff(sum)}₽";
        }

        /// <summary>
        /// The zone's tiers, or the delivery's own ones, that apply without a promo code or with
        /// this one.
        /// </summary>
        IEnumerable<DeliveryCost> Tiers(int? zoneId, Promocode promocode)
        {
            var tiers = DeliveryZones.FirstOrDefault(z => z.Id == zoneId)?.DeliveryСosts ?? Costs;
            return tiers.Where(c => string.IsNullOrEmpty(c.Promo) || string.Equals(c.Promo, promocode?.Promo, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The cheapest tier whose Sum the cart sum reaches, the higher Sum on a tie; null when
        /// none does.
        /// </summary>
        public DeliveryCost SelectedCostByPromo(int sum, int? zoneId, Promocode promocode)
        {
            return Tiers(zoneId, promocode).Where(c => c.Sum <= sum).OrderBy(c => c.Cost).ThenByDescending(c => c.Sum).FirstOrDefault();
        }

        /// <summary>
        /// The lowest Sum of a free tier, 0 when delivery is never free.
        /// </summary>
        public int FreeMinSumByPromocode(int? zoneId, Promocode promocode)
        {
            return Tiers(zoneId, promocode).Where(c => c.Cost == 0).Select(c => c.Sum).DefaultIfEmpty(0).Min();
        }

        /// <summary>
        /// The rule for the date's weekday and the zone; a rule without intervals when none fits.
        /// </summary>
        public DeliveryRule GetDeliveryRule(DateTime date, int zoneId)
        {
            var rules = DeliveryRules.Where(r => r.Days.Count == 0 || r.Days.Contains(date.DayOfWeek)).ToList();
            return rules.FirstOrDefault(r => r.ZoneIds.Contains(zoneId)) ?? rules.FirstOrDefault(r => r.ZoneIds.Count == 0) ?? new DeliveryRule();
        }

        public PaymentGroup GetPaymentGroup(int zoneId)
        {
            return PaymentGroups.FirstOrDefault(g => g.ZoneIds.Contains(zoneId)) ?? PaymentGroups.FirstOrDefault(g => g.ZoneIds.Count == 0) ?? new PaymentGroup();
        }

        /// <summary>
        /// DeliveryDays days from today plus extraDays, keeping the days whose rule still has an
        /// interval to order.
        /// </summary>
        public List<DateTime> GetDeliveryDates(int zoneId, int extraDays = 0)
        {
            return Enumerable.Range(extraDays, Math.Max(0, DeliveryDays))
                .Select(d => DateTime.Today.AddDays(d))
                .Where(date => GetDeliveryRule(date, zoneId).GetIntervalsByOrdered(date).Any())
                .ToList();
        }
    }

    /// <summary>
    /// When and in which slots a delivery goes: on Days (every day when empty) to ZoneIds (every
    /// zone when empty). A slot can be ordered until LeadHours before it starts.
    /// </summary>
    public class DeliveryRule
    {
        public List<int> ZoneIds { get; set; } = new List<int>();
        public List<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();
        public int LeadHours { get; set; }
        public IntervalGroup IntervalGroup { get; set; } = new IntervalGroup();

        /// <summary>
        /// The group's own slots that can still be ordered for the date, by start hour.
        /// </summary>
        public List<Interval> GetIntervalsByOrdered(DateTime date)
        {
            var deadline = DateTime.Now.AddHours(LeadHours);
            return IntervalGroup.Intervals.Where(i => date.Date.AddHours(i.StartHour) >= deadline).OrderBy(i => i.StartHour).ToList();
        }
    }

    public class IntervalGroup
    {
        public int DefaultIntervalTZ { get; set; }
        public List<Interval> Intervals { get; set; } = new List<Interval>();
    }

    /// <summary>
    /// A delivery slot. TZ is its code in the order; InternalIntervals are the slots inside it.
    /// </summary>
    public class Interval
    {
        public int Id { get; set; }
        public int TZ { get; set; }
        public string Name { get; set; }
        public int StartHour { get; set; }
        public int IntervalCost { get; set; }
        public List<Interval> InternalIntervals { get; set; } = new List<Interval>();
    }

    /// <summary>
    /// The payments of ZoneIds (every zone when empty).
    /// </summary>
    public class PaymentGroup
    {
        public List<int> ZoneIds { get; set; } = new List<int>();
        public List<DeliveryPayment> Payments { get; set; } = new List<DeliveryPayment>();
    }

    /// <summary>
    /// Id is a PaymentType value.
    /// </summary>
    public class DeliveryPayment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool CashPayment { get; set; }
    }

    /// <summary>
    /// A zone of a delivery; DoublePolygon holds [longitude, latitude] vertices, null when the
    /// zone has no shape. The lower Order wins where zones overlap.
    /// </summary>
    public class DeliveryZone
    {
        public int Id { get; set; }
        public int Order { get; set; }
        public List<List<double>> DoublePolygon { get; set; }
        public List<DeliveryCost> DeliveryСosts { get; set; } = new List<DeliveryCost>();
    }

    /// <summary>
    /// A cost tier: Cost applies from a cart sum of Sum on, only with the promo code Promo when
    /// that is set.
    /// </summary>
    public class DeliveryCost
    {
        public int Sum { get; set; }
        public int Cost { get; set; }
        public string Promo { get; set; }
        public string Text { get; set; }
        public string IncreasedText { get; set; }
        public string SKU { get; set; }
    }

    public class CitySelfAddress
    {
        const double EarthRadiusKm = 6371;

        public int Id { get; set; }
        public string Address { get; set; }
        public string AddressString { get; set; }
        public Coordinate Coordinate { get; set; }
        public PickUpCompany PickUpCompany { get; set; }
        public string WorkTimeDescription { get; set; }

        /// <summary>
        /// Great-circle (haversine) distance in kilometres from this point.
        /// </summary>
        public double DistanceTo(double lat, double lon)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var dLat = Rad(lat - Coordinate.Latitude.Value);
            var dLon = Rad(lon - Coordinate.Longitude.Value);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(Coordinate.Latitude.Value)) * Math.Cos(Rad(lat)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }

    /// <summary>
    /// A date of the date picker with its slots.
    /// </summary>
    public class DateIntervals
    {
        static readonly CultureInfo Russian = CultureInfo.GetCultureInfo("ru-RU");

        public int Id { get; set; }
        public DateTime Date { get; set; }
        public int DefaultIntervalTZ { get; set; }
        public List<Interval> Intervals { get; set; } = new List<Interval>();

        /// <summary>
        /// For example "пт, 5 июня".
        /// </summary>
        [JsonIgnore]
        public string DateString
        {
            get { return Date.ToString("ddd, d MMMM", Russian); }
        }

        /// <summary>
        /// The slot with DefaultIntervalTZ, else the first one.
        /// </summary>
        [JsonIgnore]
        public Interval DefaultInterval
        {
            get { return Intervals?.FirstOrDefault(i => i.TZ == DefaultIntervalTZ) ?? Intervals?.FirstOrDefault(); }
        }
    }

    public class SelectionString
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class AddressSelection
    {
        public int Id { get; set; }
        public string City { get; set; }
        public string FlatorOffice { get; set; }
        public string Street { get; set; }
    }

    /// <summary>
    /// A message with an action; "##ADDR##" in Message stands for the selected address.
    /// </summary>
    public class ErrorMessageAction
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public string ActionText { get; set; }
        public ActionType ActionType { get; set; }
    }
}
