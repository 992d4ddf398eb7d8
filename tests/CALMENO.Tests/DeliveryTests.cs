/*
 * Checks the rules of a city delivery read from CourierJson with Newtonsoft.Json, plus zone lookup
 * and pickup distances on hand-built objects. The JSON holds a minimum sum, zone and general cost
 * tiers, day rules with time intervals, and payment groups. Some of these are tied to zone 10 by
 * ZoneIds. Each test asks CityDelivery for the tier, date, interval or payment group that applies
 * to a sum, zone or day. Dates come from DateTime.Today through Next, so the expected days hold
 * whatever weekday the run falls on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALMENO.ClassLibrary;
using CALMENO.StoreRepository;
using Newtonsoft.Json;
using Xunit;

namespace CALMENO.Tests
{
    public class DeliveryTests
    {
        /// <summary>
        /// A courier delivery as the server sends it. Zone 10 has its own Wednesday rule and
        /// payments; every zone gets the Sunday rule and the other payments.
        /// </summary>
        const string CourierJson = @"{
            ""Id"": 1, ""Name"": ""Курьер"", ""MultiZoneDelivery"": true, ""MinSum"": 1500, ""DeliveryDays"": 7,
            ""DeliveryZones"": [
                { ""Id"": 10, ""DoublePolygon"": [[37.0, 55.0], [38.0, 55.0], [38.0, 56.0], [37.0, 56.0]],
                  ""DeliveryСosts"": [
                    { ""Sum"": 0, ""Cost"": 300, ""Text"": ""Доставка"" },
                    { ""Sum"": 3000, ""Cost"": 0, ""Text"": ""Бесплатно"" },
                    { ""Sum"": 1000, ""Cost"": 0, ""Promo"": ""FREE"", ""Text"": ""Бесплатно"" } ] },
                { ""Id"": 20, ""DeliveryСosts"": [ { ""Sum"": 1000, ""Cost"": 100, ""Text"": ""Доставка"" } ] } ],
            ""Costs"": [ { ""Sum"": 0, ""Cost"": 200, ""Text"": ""Доставка"" } ],
            ""DeliveryRules"": [
                { ""Days"": [0], ""IntervalGroup"": { ""Intervals"": [ { ""Id"": 5, ""TZ"": 5, ""Name"": ""00:00-09:00"", ""StartHour"": 0 } ] } },
                { ""ZoneIds"": [10], ""Days"": [3], ""IntervalGroup"": { ""DefaultIntervalTZ"": 2, ""Intervals"": [
                    { ""Id"": 2, ""TZ"": 2, ""Name"": ""14:00-18:00"", ""StartHour"": 14 },
                    { ""Id"": 1, ""TZ"": 1, ""Name"": ""10:00-14:00"", ""StartHour"": 10 } ] } } ],
            ""PaymentGroups"": [
                { ""Payments"": [ { ""Id"": 2, ""Name"": ""Наличными"", ""CashPayment"": true }, { ""Id"": 1, ""Name"": ""Онлайн"" } ] },
                { ""ZoneIds"": [10], ""Payments"": [ { ""Id"": 1, ""Name"": ""Онлайн"" } ] } ]
        }";

        static CityDelivery Courier()
        {
            // A new object per call, so a test that changes its copy leaves the others unaffected.
            return JsonConvert.DeserializeObject<CityDelivery>(CourierJson);
        }

        static DateTime Next(DayOfWeek day, int fromDays)
        {
            var date = DateTime.Today.AddDays(fromDays);
            // First given weekday on or after today plus fromDays; adding 7 before % 7 keeps the
            // offset in 0..6. E.g. on a Monday with fromDays 1 the date is a Tuesday (2), and for
            // Wednesday (3) the offset is (3 − 2 + 7) % 7 = 1 day.
            return date.AddDays(((int)day - (int)date.DayOfWeek + 7) % 7);
        }

        [Fact]
        public void DeliveryIsOfferedFromItsMinimumSum()
        {
            var courier = Courier();

            // MinSum is 1500, so a 1000 cart is 500 short, the figure the excluded text must
            // contain.
            Assert.False(courier.IsIncluded(1000));
            Assert.Equal(500, courier.SumDiff(1000));
            Assert.Contains("500", courier.ExcludedText(1000));
            Assert.True(courier.IsIncluded(1500));
            Assert.Equal(0, courier.SumDiff(1500));
        }

        [Fact]
        public void CostFollowsTheCartSumZoneAndPromoCode()
        {
            var courier = Courier();
            var free = new Promocode { Promo = "free" };

            // Zone 10 charges 300 below 3000 and nothing from 3000, so 2999 stays on the paid
            // tier.
            Assert.Equal(300, courier.SelectedCostByPromo(2999, 10, null).Cost);
            Assert.Equal(0, courier.SelectedCostByPromo(3000, 10, null).Cost);
            // The tier with Promo FREE matches the code "free", so the match ignores case; below
            // its 1000 threshold the paid 300 tier applies.
            Assert.Equal(0, courier.SelectedCostByPromo(1000, 10, free).Cost);
            Assert.Equal(300, courier.SelectedCostByPromo(999, 10, free).Cost);
            Assert.Equal(3000, courier.FreeMinSumByPromocode(10, null));
            Assert.Equal(1000, courier.FreeMinSumByPromocode(10, free));
            // Zone 20 has no tier below 1000; without a zone the delivery's own tiers apply.
            Assert.Null(courier.SelectedCostByPromo(999, 20, null));
            Assert.Equal(200, courier.SelectedCostByPromo(999, null, null).Cost);
            Assert.Equal(0, courier.FreeMinSumByPromocode(null, free));
        }

        [Fact]
        public void ZoneOfAnAddressIsTheLowestOrderPolygonAroundItsLongitudeAndLatitude()
        {
            // Builds a 1° by 1° square as [longitude, latitude] pairs, the same order as
            // DoublePolygon in CourierJson.
            List<List<double>> Square(double lon, double lat)
            {
                return new List<List<double>> { new() { lon, lat }, new() { lon + 1, lat }, new() { lon + 1, lat + 1 }, new() { lon, lat + 1 } };
            }
            // Squares 1 and 2 overlap from 37.5/55.5 to 38/56; zone 3 has no polygon at all.
            var zones = new List<DeliveryZone>
            {
                new DeliveryZone { Id = 1, Order = 2, DoublePolygon = Square(37.0, 55.0) },
                new DeliveryZone { Id = 2, Order = 1, DoublePolygon = Square(37.5, 55.5) },
                new DeliveryZone { Id = 3, Order = 0 }
            };
            var delivery = new Delivery(Parts.Client(), Parts.Log);

            // 37.75, 55.75 lies in both squares; zone 2 is chosen for its lower Order of 1.
            Assert.Equal(2, delivery.GetZoneBySelectedAddress(zones, new Coordinate { Latitude = 55.75, Longitude = 37.75 }).Id);
            // 37.25, 55.25 lies only in square 1, so its higher Order doesn't matter.
            Assert.Equal(1, delivery.GetZoneBySelectedAddress(zones, new Coordinate { Latitude = 55.25, Longitude = 37.25 }).Id);
            // With latitude and longitude swapped the point falls outside every polygon, which
            // shows polygons are read longitude first.
            Assert.Null(delivery.GetZoneBySelectedAddress(zones, new Coordinate { Latitude = 37.25, Longitude = 55.25 }));
        }

        [Fact]
        public void DatesFollowTheRuleDaysExtraDaysAndOrderDeadline()
        {
            var courier = Courier();

            // Zone 20 has only the Sunday rule; its 00:00 slot is never orderable the same day.
            Assert.Equal(new[] { Next(DayOfWeek.Sunday, 3) }, courier.GetDeliveryDates(20, 3));
            Assert.Empty(courier.GetDeliveryRule(Next(DayOfWeek.Sunday, 0), 20).GetIntervalsByOrdered(DateTime.Today));

            // At least one day ahead, so the Wednesday is never today.
            var wednesday = Next(DayOfWeek.Wednesday, 1);
            var rule = courier.GetDeliveryRule(wednesday, 10);
            var slots = rule.GetIntervalsByOrdered(wednesday);
            // Ids 1 then 2: the intervals come back by start hour, not in JSON order.
            Assert.Equal(new[] { 1, 2 }, slots.Select(i => i.Id));
            // The store keeps a slot from one call and looks it up in the list of the next.
            Assert.Contains(slots[0], courier.GetDeliveryRule(wednesday, 10).GetIntervalsByOrdered(wednesday));
            var day = new DateIntervals { Date = wednesday, DefaultIntervalTZ = rule.IntervalGroup.DefaultIntervalTZ, Intervals = slots };
            // DefaultIntervalTZ 2 yields the 14:00-18:00 interval, whose Id and TZ are both 2.
            Assert.Equal(2, day.DefaultInterval.Id);
            // Zone 20 is not in the Wednesday rule's ZoneIds, so that day has no slots for it.
            Assert.Empty(courier.GetDeliveryRule(wednesday, 20).GetIntervalsByOrdered(wednesday));

            // Zone 10 gets its own group with online payment only.
            Assert.Equal(new[] { 1 }, courier.GetPaymentGroup(10).Payments.Select(p => p.Id));
            // Zone 99 matches no ZoneIds and falls back to the group without them, in JSON order
            // 2, 1.
            Assert.Equal(new[] { 2, 1 }, courier.GetPaymentGroup(99).Payments.Select(p => p.Id));
        }

        [Fact]
        public void NearestPickupIsMeasuredInKilometres()
        {
            CitySelfAddress At(int id, double lat, double lon)
            {
                return new CitySelfAddress { Id = id, Coordinate = new Coordinate { Latitude = lat, Longitude = lon } };
            }
            var points = new[] { At(1, 55.750, 37.600), At(2, 55.760, 37.600), At(3, 55.750, 37.612) };

            // 0.01° of latitude is 1.112 km; 0.012° of longitude at 55.75° is 0.751 km.
            Assert.InRange(points[0].DistanceTo(55.760, 37.600), 1.105, 1.119);
            Assert.InRange(points[0].DistanceTo(55.750, 37.612), 0.745, 0.757);
            // From 55.752, 37.607, point 3 is about 0.38 km away, point 1 about 0.49 km and point
            // 2 about 0.99 km.
            Assert.Equal(3, points.OrderBy(p => p.DistanceTo(55.752, 37.607)).First().Id);
        }
    }
}
