using System;
using System.Collections.Generic;
using CALMENO.ClassLibrary.Enums;
using Newtonsoft.Json;

namespace CALMENO.ClassLibrary
{
    /// <summary>
    /// The signed-in user as the store keeps it; a new one is the anonymous user. Phone is the
    /// number with its country code and without "+", 0 when unset.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime BirthDay { get; set; }
        public int CityID { get; set; }
        public long Phone { get; set; }
        public string Email { get; set; }
        public int DeliveryID { get; set; }
        public List<UserAddress> DeliveryAdresses { get; set; } = new List<UserAddress>();
        public UserDiscount UserDiscount { get; set; }
        public int SelectedDeliveryAddress { get; set; }
    }

    /// <summary>
    /// The user's profile as the server sends it.
    /// </summary>
    public class UserBase
    {
        public int ID { get; set; }
        public string display_name { get; set; }
        public DateTime user_birthday { get; set; }
        public int user_city { get; set; }
        public long user_phone { get; set; }
        public string user_email { get; set; }
        public int user_last_addresses { get; set; }
    }

    /// <summary>
    /// The user's discount level, bonus points and entered promo codes.
    /// </summary>
    public class UserDiscount
    {
        public DiscountStatus currentDiscount { get; set; }
        public int CurrentBonus { get; set; }
        public List<Promocode> Promocodes { get; set; } = new List<Promocode>();
    }

    /// <summary>
    /// DiscountPercent is the personal discount in percent.
    /// </summary>
    public class DiscountStatus
    {
        public int DiscountPercent { get; set; }
        public string StatusName { get; set; }
    }

    public class UserAddress
    {
        public int Id { get; set; }
        public int cityId { get; set; }
        public Coordinate coordinate { get; set; }
        public string cityaddress { get; set; }
        public string streetaddress { get; set; }
        public string flatoroffice { get; set; }
        public string suggestion { get; set; }

        /// <summary>
        /// The street address with the flat or office, for example "ул. Ленина, 1, кв./офис 5".
        /// </summary>
        [JsonIgnore]
        public string addressstring
        {
            get { return string.IsNullOrEmpty(flatoroffice) ? streetaddress : $"{streetaddress}, кв./офис {flatoroffice}"; }
        }
    }

    /// <summary>
    /// A geocoder answer: suggestion is the full address, streetaddress the street and house,
    /// addressstring the text of the hint row.
    /// </summary>
    public class HintAddress
    {
        public string suggestion { get; set; }
        public Coordinate coordinate { get; set; }
        public string streetaddress { get; set; }
        public string addressstring { get; set; }
    }

    public class UserFavourite
    {
        public string SKU { get; set; }
    }

    /// <summary>
    /// A message of the user's inbox. EntityId is a Guid for HTML messages and an id otherwise.
    /// </summary>
    public class UserTextMessage
    {
        public Guid Id { get; set; }
        public bool Read { get; set; }
        public DateTime DateTime { get; set; }
        public string EntityId { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public MessageType Type { get; set; }
    }

    public class MessageCounters
    {
        public int UnreadMessages { get; set; }
        public int TotalMessages { get; set; }
    }

    /// <summary>
    /// Where a push notification or a deep link leads.
    /// </summary>
    public class PushData
    {
        public string PushId { get; set; }
        public string EntityId { get; set; }
        public NotificationType Type { get; private set; }

        public PushData(string pushId)
        {
            PushId = pushId;
        }

        /// <summary>
        /// Takes "NotificationType" (a name or a number) and "EntityId". Data whose type is not a
        /// known one is left out, so it can lead nowhere.
        /// </summary>
        public void AddUpdateData(Dictionary<string, string> data)
        {
            if (data.TryGetValue("NotificationType", out var typeText)
                && Enum.TryParse(typeText, true, out NotificationType type) && Enum.IsDefined(type))
            {
                Type = type;
                EntityId = data.TryGetValue("EntityId", out var entityId) ? entityId : null;
            }
        }
    }

    /// <summary>
    /// This device's push token, as sent to the server.
    /// </summary>
    public class Device
    {
        public string DeviceToken { get; set; }
        public DeviceType DeviceType { get; set; }
        public PNType PNType { get; set; }
    }

    /// <summary>
    /// Body of an order feedback; nothing fills it yet.
    /// </summary>
    public class Feedback
    {
    }

    /// <summary>
    /// A new review: Ratio is 1..5, Image the photo's bytes or null.
    /// </summary>
    public class MobileProductComment
    {
        public int ProductId { get; set; }
        public string Comment { get; set; }
        public int Ratio { get; set; }
        public byte[] Image { get; set; }
    }

    /// <summary>
    /// The step of the sign-in dialog; ChangeTime is when Type or Data was last set.
    /// </summary>
    public class AuthorizationState
    {
        AuthStateType _type;
        object _data;

        public DateTime ChangeTime { get; private set; } = DateTime.Now;

        public AuthStateType Type
        {
            get { return _type; }
            set { _type = value; ChangeTime = DateTime.Now; }
        }

        public object Data
        {
            get { return _data; }
            set { _data = value; ChangeTime = DateTime.Now; }
        }
    }
}
