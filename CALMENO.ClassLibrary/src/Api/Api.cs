using System;
using System.Collections.Generic;
using System.Net;
using CALMENO.ClassLibrary.Enums;

// Request bodies and replies of the shop's API. The property names are the wire names.
namespace CALMENO.ClassLibrary.Api
{
    /// <summary>
    /// Status and body text of one API call; status 0 when no HTTP answer came.
    /// </summary>
    public class RESTResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public string ResponseData { get; set; }
    }

    public class AddressRequest
    {
        public string Address { get; set; }
        public int CityId { get; set; }
    }

    public class B64StringRequest
    {
        public string B64String { get; set; }
    }

    public class B64StringResponse
    {
        public string B64String { get; set; }
    }

    /// <summary>
    /// Reply of the old banner call; nothing reads its content.
    /// </summary>
    public class BannersResponse
    {
    }

    public class CreateOrderRequest
    {
        public UserAddress Address { get; set; }
        public List<CartLine> CartLines { get; set; } = new List<CartLine>();
        public Certificate Certificate { get; set; }
        public DeliveryRequest Delivery { get; set; }
        public bool Digital { get; set; }
        public Promocode Promocode { get; set; }
    }

    /// <summary>
    /// An order was created when Id is above 0 and Availability is OK.
    /// </summary>
    public class CreateOrderResponse
    {
        public DeliveryAvailability Availability { get; set; }
        public int Id { get; set; }
        public bool ForcePayment { get; set; }
        public string PayLink { get; set; }
        public string SBPPayload { get; set; }
    }

    /// <summary>
    /// Conditions is Base64 of the conditions text.
    /// </summary>
    public class DeliveryConditionsResponse
    {
        public string Conditions { get; set; }
    }

    /// <summary>
    /// ZoneId is the pickup point's id for self delivery and the zone's id otherwise; IntervalId
    /// is Interval.Id.
    /// </summary>
    public class DeliveryRequest
    {
        public int CityId { get; set; }
        public DateTime Date { get; set; }
        public int DeliveryId { get; set; }
        public int IntervalId { get; set; }
        public int ZoneId { get; set; }
    }

    /// <summary>
    /// Bonus percents as integer text, and the country codes counted as local.
    /// </summary>
    public class DiscountParamsResponse
    {
        public string BonusLocal { get; set; }
        public string BonusImport { get; set; }
        public List<int> LocalCountrys { get; set; } = new List<int>();
    }

    public class EmailRequest
    {
        public string Email { get; set; }
    }

    public class ErrorMessageActionRequest
    {
        public EventType EventType { get; set; }
        public EntityType Type { get; set; }
        public int Entityid { get; set; }
    }

    public class GiftsForPointsResponse
    {
        public List<Product> GiftForPointsProducts { get; set; } = new List<Product>();
        public int MinimailCartSum { get; set; }
    }

    public class IndexResponse
    {
        public int Index { get; set; }
    }

    /// <summary>
    /// A push or HTML message; CopyData, when set, goes to the clipboard.
    /// </summary>
    public class MessageResponse
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string CopyData { get; set; }
    }

    /// <summary>
    /// ResultCode is a DeliveryAvailability value.
    /// </summary>
    public class OperationResultResponse
    {
        public int ResultCode { get; set; }
    }

    public class PasswordTokenRequest
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class PhoneRequest
    {
        public long Phone { get; set; }
    }

    public class ProductAdditionalImagesResponse
    {
        public List<string> Images { get; set; } = new List<string>();
    }

    public class PromocodeRequest
    {
        public int CityId { get; set; }
        public string Promocode { get; set; }
    }

    public class RegisterRequest
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public long Phone { get; set; }
    }

    public class SMSRequest
    {
        public long Phone { get; set; }
    }

    public class SMSTokenRequest
    {
        public long Phone { get; set; }
        public string SMSPass { get; set; }
    }

    public class StringRequest
    {
        public string RequestString { get; set; }
    }

    public class TokenResponse
    {
        public string Token { get; set; }
    }

    public class UserUpdateRequest
    {
        public string display_name { get; set; }
        public DateTime user_birthday { get; set; }
        public string user_email { get; set; }
        public long user_phone { get; set; }
    }
}
