/*
 * Holds the client-side delivery state: the city list, the detail of one city, and the chosen
 * city, delivery and interval. It also wraps the delivery, order and error message calls of the
 * REST service. The sync methods fetch and deserialize data, and stamp a sync time only when that
 * succeeds. SyncDeliveryNeed and SyncCitysNeed compare those stamps with fixed intervals, so
 * callers can tell when to run SyncSelectedCity and SyncCitys again. Most request methods turn a
 * failure into null or DeliveryAvailability.Conditions rather than throwing, but the two order
 * posts throw on an unreadable OK body.
 */
namespace CALMENO.StoreRepository
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ClassLibrary;
    using ClassLibrary.Api;
    using ClassLibrary.Enums;
    using ClassLibrary.Static;
    using Logging;
    using Newtonsoft.Json;
    using RestLibrary;

    public class Delivery
    {
        /// <summary>
        /// Hours that may pass after a successful SyncSelectedCity before SyncDeliveryNeed turns
        /// true.
        /// </summary>
        private const int DeliverySyncIntervalHrs = 2;

        /// <summary>
        /// Hours that may pass after a successful SyncCitys before SyncCitysNeed turns true.
        /// </summary>
        private const int CitysSyncIntervalHrs = 12;

        public RESTClient Restclient { get; set; }

        public Logger Log { get; set; }

        public DeliveryCity City { get; set; }

        /// <summary>
        /// Time of the last successful SyncSelectedCity. It starts at DateTime.MinValue, so
        /// SyncDeliveryNeed is true until the first success.
        /// </summary>
        private DateTime DeliverysSyncTime { get; set; }

        public List<DeliveryCityBase> Citys { get; set; }

        /// <summary>
        /// Time of the last successful SyncCitys. It starts at DateTime.MinValue, so SyncCitysNeed
        /// is true until the first success.
        /// </summary>
        private DateTime CitySyncTime { get; set; }

        public int SelectedCityId { get; set; }

        public int SelectedDelivery { get; set; }

        private DateTime _slectedDate { get; set; }

        public Interval SelectedInterval { get; set; }

        public Delivery(RESTClient client, Logger log)
        {
            Log = log;
            Restclient = client;
            // Default city id that GetConditions uses until a caller sets SelectedCity or
            // SelectedCityId.
            SelectedCityId = 2;
        }

        /// <summary>
        /// Alias for SelectedCityId whose getter is internal, so code outside the assembly can only
        /// set it.
        /// </summary>
        public int SelectedCity
        {
            internal get
            {
                return this.SelectedCityId;
            }
            set
            {
                this.SelectedCityId = value;
            }
        }

        public bool SyncDeliveryNeed
        {
            get
            {
                // The comparison is strictly greater and uses local time: synced at 10:00, this is
                // false at exactly 12:00 and true at 12:30 (2.5 hours).
                return (DateTime.Now - DeliverysSyncTime).TotalHours > DeliverySyncIntervalHrs;
            }
        }

        public bool SyncCitysNeed
        {
            get
            {
                return (DateTime.Now - CitySyncTime).TotalHours > CitysSyncIntervalHrs;
            }
        }

        public DeliveryZone GetZoneBySelectedAddress(List<DeliveryZone> deliveryZones, Coordinate coordinate)
        {
            // Zones with no polygon are dropped and the rest are sorted by Order ascending, so
            // where zones overlap, the one with the lowest Order wins.
            var filterdDeliveryZones = deliveryZones.Where(dz => dz.DoublePolygon != null).OrderBy(dz => dz.Order).ToList();
            for (int i = 0; i < filterdDeliveryZones.Count(); i++)
            {
                // The point is passed as longitude first, then latitude, with both decimal values
                // cast to double.
                if (Geography.PointInPolygon(new List<double> { (double)coordinate.Longitude, (double)coordinate.Latitude }, filterdDeliveryZones[i].DoublePolygon))
                {
                    return filterdDeliveryZones[i];
                }
            }

            // Null when the list is empty, when no zone has a polygon, or when no polygon holds
            // the point.
            return null;
        }

        public async Task SyncCitys()
        {
            // On a non-OK status or unreadable JSON, Citys and CitySyncTime keep their old values,
            // so SyncCitysNeed stays as it was and a later call retries. The completion line is
            // logged either way.
            var restResult = await Restclient.Get("delivery/getcitys", false, false, false);
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    Citys = JsonConvert.DeserializeObject<List<DeliveryCityBase>>(restResult.ResponseData);
                    CitySyncTime = DateTime.Now;
                }
                catch (Exception e)
                {
                    Log.LogInfo("Sync citys error " + e.Message + " " + e.StackTrace);
                }
            }

            Log.LogInfo("Sync cities completed");
        }

        /// <summary>
        /// Setting the stamp to its minimum makes SyncDeliveryNeed report true on its next check,
        /// so a caller that checks it will resync the selected city.
        /// </summary>
        internal void ResetSyncTime()
        {
            DeliverysSyncTime = DateTime.MinValue;
        }

        public async Task SyncSelectedCity(int selectedcity)
        {
            // Stores the result in City but leaves SelectedCityId unchanged. A failure leaves City
            // and DeliverysSyncTime as they were.
            var restResult = await Restclient.Get(string.Format("delivery/getregionic/{0}", selectedcity), false, true, false);
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    City = JsonConvert.DeserializeObject<DeliveryCity>(restResult.ResponseData);
                    DeliverysSyncTime = DateTime.Now;
                }
                catch (Exception e)
                {
                    Log.LogInfo("Sync delivery city error " + e.Message + " " + e.StackTrace);
                }
            }

            Log.LogInfo("Sync slected region completed");
        }

        /// <summary>
        /// Fetches conditions for SelectedCityId, not for City, and returns the Conditions field
        /// run through Tools.DecodeFrom64. Returns null on a non-OK status or when parsing or
        /// decoding throws.
        /// </summary>
        internal async Task<string> GetConditions()
        {
            var restResult = await Restclient.Get(string.Format("delivery/conditions/{0}", SelectedCityId), false, false, false);
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    return Tools.DecodeFrom64(JsonConvert.DeserializeObject<DeliveryConditionsResponse>(restResult.ResponseData).Conditions);
                }
                catch (Exception e)
                {
                    Log.LogError("Sync delivery city error " + e.Message + " " + e.StackTrace);
                }
            }

            Log.LogInfo("Sync slected region completed");
            return null;
        }

        internal async Task<DeliveryAvailability> CheckDeliveryAvailability(DeliveryRequest deliveryRequest)
        {
            string request = JsonConvert.SerializeObject(deliveryRequest);
            var restResult = await Restclient.Post("delivery/checkdeliveryavailable", request, false, false, false, false);
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    // The server's ResultCode is cast straight to DeliveryAvailability, so its
                    // numbers must match the enum's values.
                    return (DeliveryAvailability)JsonConvert.DeserializeObject<OperationResultResponse>(restResult.ResponseData).ResultCode;
                }
                catch (Exception e)
                {
                    Log.LogError("Check delivery error " + e.Message + " " + e.StackTrace);
                    return DeliveryAvailability.Conditions;
                }
            }

            // Any non-OK status reads as DeliveryAvailability.Conditions, the same answer a parse
            // failure gives.
            return DeliveryAvailability.Conditions;
        }

        internal async Task<CreateOrderResponse> MakeRegularOrder(CreateOrderRequest orderRequest)
        {
            string request = JsonConvert.SerializeObject(orderRequest);
            var restResult = await Restclient.Post("orders/createorderregular", request, true, false, false, false);
            // The server's answer, or on a non-OK status a failure, as for the old format order.
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                // This is not wrapped in try, so a malformed body makes JsonConvert throw to the
                // caller.
                return JsonConvert.DeserializeObject<CreateOrderResponse>(restResult.ResponseData);
            }

            return new CreateOrderResponse
            {
                Availability = DeliveryAvailability.Conditions,
            };
        }

        internal async Task<CreateOrderResponse> MakeOldFormatOrder(Order createdOrder)
        {
            string request = JsonConvert.SerializeObject(createdOrder);
            var restResult = await Restclient.Post("orders/createordercompatible", request, true, false, false, false);
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                // As in MakeRegularOrder, an unreadable OK body throws here; the Order is
                // serialized as is for the compatible endpoint.
                return JsonConvert.DeserializeObject<CreateOrderResponse>(restResult.ResponseData);
            }

            return new CreateOrderResponse
            {
                Availability = DeliveryAvailability.Conditions,
            };
        }

        /// <summary>
        /// Posts the event type, entity type and id, and returns the server's message action.
        /// Returns null on a non-OK status or an unreadable body, logging only the latter.
        /// </summary>
        internal async Task<ErrorMessageAction> GetErrorMessageById(EventType eventType, EntityType entityType, int entityId)
        {
            string request = JsonConvert.SerializeObject(new ErrorMessageActionRequest
            {
                EventType = eventType,
                Type = entityType,
                Entityid = entityId
            });
            var restResult = await Restclient.Post("errormessages/getbyid", request, false, false, false, false);
            if (restResult.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    return JsonConvert.DeserializeObject<ErrorMessageAction>(restResult.ResponseData);
                }
                catch (Exception e)
                {
                    Log.LogError("Error message  " + e.Message + " " + e.StackTrace);
                    return null;
                }
            }

            return null;
        }
    }
}
