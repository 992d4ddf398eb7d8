/*
 * Registers this device's push token with the server and reads push and info messages from it, all
 * through the shared RESTClient. The device type is fixed at construction and sent with every
 * token update. The token field keeps the last accepted token, so a repeat call needs no request.
 * The reads return a deserialized MessageResponse or null, and SendOpenedPush reports only whether
 * the server answered OK.
 */
namespace CALMENO.StoreRepository
{
    using System;
    using System.Threading.Tasks;
    using ClassLibrary;
    using ClassLibrary.Api;
    using ClassLibrary.Enums;
    using Logging;
    using Newtonsoft.Json;
    using RestLibrary;

    public class Device
    {
        private DeviceType deviceType;
        /// <summary>
        /// Last token that UpdateToken posted with success, used to skip repeat posts of the same
        /// value.
        /// </summary>
        private string token;
        public RESTClient Restclient { get; set; }
        public Logger Log { get; set; }

        public Device(DeviceType deviceType, Logger log, RESTClient restclient)
        {
            this.deviceType = deviceType;
            Restclient = restclient;
            Log = log;
        }

        public async Task<bool> UpdateToken(PNType pNType, string token)
        {
            // A null or empty token is refused without any request.
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            // A token equal to the last accepted one counts as success with no post.
            if (token == this.token)
            {
                return true;
            }

            // The token is stored only once the server has taken it, so a later call with the
            // same token after a failed post tries again.
            var res = await Restclient.Post("/device/update", JsonConvert.SerializeObject(new ClassLibrary.Device { DeviceToken = token, DeviceType = deviceType, PNType = pNType }), true, false, true, false);
            if (res.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                this.token = token;
                return true;
            }

            return false;
        }

        public async Task<MessageResponse> GetMessage(int messageid)
        {
            var response = await Restclient.Get(string.Format("/device/message/{0}", messageid), true, false, true);
            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                // Null on any non-OK status; an unreadable OK body throws from JsonConvert.
                return JsonConvert.DeserializeObject<MessageResponse>(response.ResponseData);
            }

            return null;
        }

        public async Task<MessageResponse> GetHtmlMessage(Guid messageid)
        {
            // Looks up an info page by Guid rather than int id, with the same null-on-failure
            // result as GetMessage.
            var response = await Restclient.Get(string.Format("/info/htmlinfo/{0}", messageid), false, false, true);
            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<MessageResponse>(response.ResponseData);
            }

            return null;
        }

        public async Task<bool> SendOpenedPush(string pushId)
        {
            // pushId is appended to the path as given, with no escaping, so a null pushId leaves
            // the path ending in a slash.
            var response = await Restclient.Get("/user/pushopened/" + pushId, true, false, true);
            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }
    }
}
