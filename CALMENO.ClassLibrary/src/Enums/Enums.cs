using System;
using System.ComponentModel;
using System.Reflection;
using CALMENO.ClassLibrary.Extentions;

// Enums travel as numbers in JSON, so the values below are the wire codes.
namespace CALMENO.ClassLibrary.Enums
{
    /// <summary>
    /// Sort orders of a category. The values run 0..n-1 because the sort list maps a row position
    /// to a value; 0 is the order of categories where the user chose none.
    /// </summary>
    public enum CatalogOrder
    {
        [Description("По популярности"), StringValue("Сначала популярные товары")]
        ByPopuparity = 0,
        [Description("Сначала дешевле"), StringValue("По возрастанию цены")]
        ByPriceAsc = 1,
        [Description("Сначала дороже"), StringValue("По убыванию цены")]
        ByPriceDesc = 2,
        [Description("По рейтингу"), StringValue("Сначала товары с высокой оценкой")]
        ByRatio = 3,
        [Description("По новизне"), StringValue("Сначала новые товары")]
        ByDate = 4
    }

    /// <summary>
    /// Answer of the delivery and order checks. OK and Available are one value.
    /// </summary>
    public enum DeliveryAvailability
    {
        OK = 0,
        Available = OK,
        Conditions = 1,
        DateNotAvailable = 2,
        ZoneNotAvailable = 3,
        IntervalNotAvailable = 4,
        DeliveryNotAvailable = 5
    }

    public enum DeviceType
    {
        Android = 0
    }

    public enum EntityType
    {
        Delivery = 0,
        DelivertyZone = 1,
        Address = 2,
        Mix = 3
    }

    public enum EventType
    {
        DeliveryCheck = 0,
        DeliveryCostCheck = 1
    }

    public enum PNType
    {
        Fcm = 0,
        Hms = 1
    }

    public enum ActionType
    {
        GoToAuth = 0,
        ResetSelections = 1,
        ChangeDeliveryToPickup = 2,
        ChangeDeliveryToDelivery = 3,
        ChangeDeliveryToExpress = 4
    }

    public enum AuthStateType
    {
        Unknown = 0,
        Login = 1,
        WaitingSMSPassPhase1 = 2,
        WaitingSMSPassPhase2 = 3,
        Authorized = 4
    }

    public enum MessageType
    {
        AdminHTMLMessage = 0,
        Order = 1,
        Category = 2,
        Product = 3
    }

    public enum NotificationType
    {
        Product = 0,
        Category = 1,
        User = 2,
        Cart = 3,
        Massage = 4,
        HTMLMessage = 5
    }

    /// <summary>
    /// The order badge shows the description of the status.
    /// </summary>
    public enum OrderStatus
    {
        [Description("Без статуса")]
        None = 0,
        [Description("Оформляется")]
        Insert = 1,
        [Description("В резерве")]
        Reserve = 2,
        [Description("Отменён")]
        Canceled = 3,
        [Description("Ошибка цены")]
        ErrorNoPrice = 4,
        [Description("Ошибка суммы")]
        AmoutError = 5,
        [Description("Выполнен")]
        Complete = 6,
        [Description("Новый")]
        New = 7,
        [Description("В работе")]
        InProcess = 8,
        [Description("Готов к выдаче")]
        Ready = 9,
        [Description("Не выполнен")]
        NotCompleted = 10,
        [Description("Ожидает")]
        Waiting = 11,
        [Description("Ожидает оплаты")]
        NeedPayment = 12
    }

    public enum PaymentProvider
    {
        MariaBank = 0,
        NSPK = 1
    }

    /// <summary>
    /// Payment state of an order's pay links; anything but PENDING and NOT_PAYED counts as paid.
    /// </summary>
    public enum PaymentStatus
    {
        PENDING = 0,
        NOT_PAYED = 1,
        PAYED = 2
    }

    /// <summary>
    /// Payment methods by DeliveryPayment.Id; id 1 is the online payment.
    /// </summary>
    public enum PaymentType : byte
    {
        [Description("Онлайн"), StringValue("Банковской картой на странице платёжной системы")]
        Online = 1,
        [Description("Наличными"), StringValue("Наличными при получении заказа")]
        Cash = 2,
        [Description("Картой при получении"), StringValue("Банковской картой курьеру или в пункте выдачи")]
        CardOnDelivery = 3,
        [Description("СБП"), StringValue("Через Систему быстрых платежей")]
        SBP = 4
    }

    /// <summary>
    /// Kind of a delivery, shown under its name. 0 is the electronic delivery of certificates,
    /// which the store builds without a type.
    /// </summary>
    public enum DeliveryType
    {
        [Description("Электронная"), StringValue("Доставка на электронную почту")]
        Electronic = 0,
        [Description("Курьером"), StringValue("Курьер привезёт заказ по адресу")]
        Courier = 1,
        [Description("Самовывоз"), StringValue("Заберите заказ в пункте выдачи")]
        Pickup = 2,
        [Description("Экспресс"), StringValue("Быстрая доставка курьером")]
        Express = 3
    }

    /// <summary>
    /// Who runs a pickup point; its string is the name shown on the map.
    /// </summary>
    public enum PickUpCompany
    {
        [Description("Магазин"), StringValue("Пункт выдачи магазина")]
        Shop = 0,
        [Description("Партнёр"), StringValue("Пункт выдачи партнёра")]
        Partner = 1,
        [Description("Постамат"), StringValue("Постамат")]
        Postamat = 2
    }

    public static class Enumerations
    {
        /// <summary>
        /// The [Description] text of the value, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}
