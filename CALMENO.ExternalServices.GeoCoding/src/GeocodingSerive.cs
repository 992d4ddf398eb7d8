/*
 * Wraps a REST client for two geocoding lookups: address suggestions for the current city id, and
 * reverse lookup from a coordinate. Each posts a JSON body and deserializes the reply only on HTTP
 * 200; otherwise it logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.Logging;
using System.Net;
using CALMENO.RestLibrary;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace CALMENO.ExternalServices.GeoCoding
{
    public class GeocodingSerive
    {
        #region Declarations

        public RESTClient Restclient { get; set; }
        public Logger Log { get; set; }
        public int SelectedCity { get; set; }

        #endregion
        #region Public Methods

        public GeocodingSerive(Logger log, RESTClient client)
        {
            Log = log;
            Restclient = client;

            // Default city id, sent with every suggestion request until SelectedCity is changed.
            SelectedCity = 2;
        }

        public async Task<List<HintAddress>> Hints(string address)
        {
            var response = await Restclient.Post("geocoding/suggest", JsonConvert.SerializeObject(new AddressRequest() { Address = address, CityId = SelectedCity }));

            if (response.HttpStatusCode == HttpStatusCode.OK)
            {
                // Drops suggestions whose streetaddress is null or empty, so an OK reply can still
                // yield an empty list.
                return JsonConvert.DeserializeObject<List<HintAddress>>(response.ResponseData).Where(h => !String.IsNullOrEmpty(h.streetaddress)).ToList();
            }

            Log.LogError("Error getting suggestions");
            // Null marks a failed request, unlike an empty list, which means nothing usable came
            // back.
            return null;
        }

        public async Task<HintAddress> AddressByCoordinate(Coordinate coordinate)
        {
            // The coordinate object itself is serialized as the request body.
            var response = await Restclient.Post("geocoding/reverse", JsonConvert.SerializeObject(coordinate));

            if (response.HttpStatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<HintAddress>(response.ResponseData);
            }

            Log.LogError("Error getting geocoding");
            return null;
        }

        #endregion
    }
}
