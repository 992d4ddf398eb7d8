using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CALMENO.Logging;
using CALMENO.ClassLibrary;
using CALMENO.RestLibrary;
using CALMENO.ClassLibrary.Api;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;

// Пользователь: профиль, адреса доставки, бонусы, счетчики сообщений
namespace CALMENO.StoreRepository
{
    /// <summary>
    /// Holds the signed-in customer's state in memory and mirrors it to the server. Local
    /// collections are changed only after the matching server call returns OK, so a failed request
    /// leaves memory as it was.
    /// </summary>
    public class Profile
    {
        public RESTClient Restclient { get; set; }
        public Logger Log { get; set; }

        internal User User { get; set; }

        public List<UserFavourite> UserFavourites { get; set; }
        internal List<OrderInfo> UserLastOrders { get; set; }

        internal MessageCounters _messageCounters { get; set; }
        internal List<UserTextMessage> userTextMessages { get; set; }

        private int _selectedCity { get; set; }
        private int _selectedAddress { get; set; }

        internal bool _callneed { get; set; } = false;
        internal bool _smsneed { get; set; } = false;

        /// <summary>
        /// True when the name is not set.
        /// </summary>
        public bool UserNameIsNotSet { get { return string.IsNullOrEmpty(User.Name) ? true : false; } }

        public string UserName
        {
            get
            {
                if (!UserNameIsNotSet)
                {
                    return User.Name;
                }
                return "Аноним";
            }
            set
            {
                if (value != null)
                {
                    User.Name = value;
                }
            }
        }

        /// <summary>
        /// Stricter than UserNameIsNotSet: whitespace-only names and names shorter than 3 characters
        /// also count as empty. For example, "Ян" is empty here but set for UserNameIsNotSet.
        /// </summary>
        public bool UserNameEmpty { get { return string.IsNullOrWhiteSpace(User.Name) || User.Name.Length < 3 ? true : false; } }

        public string UserPhone
        {
            get
            {
                if (User.Phone != 0)
                {
                    // Phone is held as a number without the plus sign, and 0 means unset. For
                    // example, 79001234567 is shown as "+79001234567".
                    return "+" + User.Phone.ToString();
                }
                return "Не задан";
            }
        }

        public bool UserEmailIsNotSet { get { return string.IsNullOrEmpty(User.Email) ? true : false; } }

        public string UserEmail
        {
            get
            {
                if (!UserEmailIsNotSet)
                {
                    return User.Email;
                }
                return "Не задан";
            }
            set
            {
                if (value != null)
                {
                    User.Email = value;
                }
            }
        }

        /// <summary>
        /// A birthday more than 80 years before now counts as unset, which covers DateTime.MinValue
        /// from a default User. The cutoff moves with the current date.
        /// </summary>
        public bool UserBDayIsNotSet { get { return User.BirthDay < DateTime.Now.AddYears(-80) ? true : false; } }

        public DateTime? UserBirthDay
        {
            get
            {
                if (UserBDayIsNotSet)
                {
                    return null;
                }
                return User.BirthDay;
            }
            set
            {
                if (value != null)
                {
                    // A null value is ignored, so the birthday cannot be cleared through this
                    // setter.
                    User.BirthDay = (DateTime)value;
                }
            }
        }

        public string UserBDayString
        {
            get
            {
                if (!UserBDayIsNotSet)
                {
                    // The culture is fixed to ru-RU so month names come out in Russian whatever
                    // the device locale is.
                    return User.BirthDay.ToString("dd MMMM yyyy", CultureInfo.GetCultureInfo("ru-RU"));
                }
                return "Не задан";
            }
        }

        /// <summary>
        /// Возвращает процент общей скидки 
        /// </summary>
        public int UserDiscount
        {
            get
            {
                // The null-conditional chain yields a null int?, and comparing null with 0 gives
                // false, so a missing discount or status returns 0.
                if (User.UserDiscount?.currentDiscount?.DiscountPercent > 0)
                {
                    return User.UserDiscount.currentDiscount.DiscountPercent;
                }
                return 0;
            }
        }

        /// <summary>
        /// Возвращает бонусные баллы
        /// </summary>
        public int UserBonus
        {
            get
            {
                if (User.UserDiscount != null && User.UserDiscount.CurrentBonus > 0)
                {
                    return User.UserDiscount.CurrentBonus;
                }
                return 0;
            }
            internal set
            {
                // Throws if UserDiscount has not been synced yet, unlike the getter, which checks
                // for null.
                User.UserDiscount.CurrentBonus = value;
            }
        }

        /// <summary>
        /// Возвращает счетчики непрочитанных сообщений
        /// </summary>
        public MessageCounters MessageCounters
        {
            get
            {
                // Created lazily so callers never get null before SyncMessageCounters has run. The
                // sync methods replace the whole object rather than changing this instance.
                if (_messageCounters == null)
                {
                    _messageCounters = new MessageCounters();
                }
                return _messageCounters;
            }
        }

        /// <summary>
        /// Возвращает имя текущего статуса скидки
        /// </summary>
        public string UserStatusName
        {
            // Not null-guarded: this throws until SyncDiscounts has set a discount with a current
            // status.
            get { return User.UserDiscount.currentDiscount.StatusName; }
        }

        /// <summary>
        /// Возвращает true, если есть персональные скидки
        /// </summary>
        public bool UserHasPersonalDisount
        {
            get { return User.UserDiscount?.currentDiscount != null && UserDiscount > 0 ? true : false; }
        }

        /// <summary>
        /// Возвращает true, если пользователь ввел промокоды
        /// </summary>
        public bool UserHasPersonalPromocodes
        {
            get { return User.UserDiscount?.Promocodes != null && User.UserDiscount.Promocodes.Count > 0 ? true : false; }
        }

        /// <summary>
        /// Возвращает список введенных промокодов
        /// </summary>
        public List<Promocode> UserPromocodes
        {
            get
            {
                if (User.UserDiscount?.Promocodes == null)
                {
                    return new List<Promocode>();
                }
                return User.UserDiscount.Promocodes;
            }
        }

        public int City
        {
            get { return _selectedCity; }
            set
            {
                _selectedCity = value;
                // Also written into User so that a later UpdateUser or SyncUser round trip sees
                // the same city.
                if (User != null)
                    User.CityID = value;
            }
        }

        public Profile(RESTClient restclient, Logger logger)
        {
            Restclient = restclient;
            Log = logger;

            User = new User();
            UserFavourites = new List<UserFavourite>();
        }

        public string GetFavSymbol(string sku)
        {
            // Returns a solid or outline heart glyph from an icon font, depending on whether the
            // SKU is in favourites.
            return UserFavourites.Any(uf => uf.SKU == sku) ? "\uf004" : "\uf08a";
        }

        internal void ResetUser()
        {
            // Replaces the objects instead of clearing them, so lists that callers already hold
            // keep the old data.
            User = new User();
            UserFavourites = new List<UserFavourite>();
            Log.LogInfo("User reset");
        }

        /// <summary>
        /// Возвращает список адресов пользователя для текущего выбранного города доставки
        /// </summary>
        public List<UserAddress> UserAddresses
        {
            get
            {
                // Returns null, not an empty list, when the city has no addresses; callers must
                // check for null.
                if (User.DeliveryAdresses != null
                    && User.DeliveryAdresses.Any(ua => ua.cityId == _selectedCity))
                    return User.DeliveryAdresses.Where(ua => ua.cityId == _selectedCity).ToList();
                return null;
            }
        }

        /// <summary>
        /// Возвращает текущий адрес доставки для текущего выбранного города доставки
        /// </summary>
        public UserAddress SelectedAddress
        {
            get
            {
                if (UserAddresses != null && UserAddresses.Count > 0)
                {
                    // Falls back to the first address of the city when the stored id belongs to
                    // another city or has been removed.
                    if (UserAddresses.Any(a => a.Id == _selectedAddress))
                        return UserAddresses.First(a => a.Id == _selectedAddress);
                    return UserAddresses.First();
                }
                return null;
            }
        }

        /// <summary>
        /// Устанавливает город доставки
        /// </summary>
        /// <param name="id">id города</param>
        internal async Task SetCity(int id)
        {
            City = id;
            await UpdateUserCity(id);
        }

        /// <summary>
        /// Устанавливает адрес доставки для текущего города доставки (внутренний код адреса)
        /// </summary>
        /// <param name="id">код внутреннего адреса</param>
        public void SetAddress(int id)
        {
            // Throws when the current city has no addresses, because UserAddresses returns null
            // then. Ids from other cities are ignored silently.
            if(UserAddresses.Any(a => a.Id == id))
            {
                _selectedAddress = id;
            }

        }


        /// <summary>
        /// Удаляет выбранный адрес
        /// </summary>
        public async Task<bool> RemoveSelectedAddress()
        {
            // The address shown, which is the first one of the city when the stored id is 0 or
            // belongs to another city or to a removed address.
            int id = SelectedAddress?.Id ?? 0;
            if (await RemoveAddressFromServer(id))
            {
                User.DeliveryAdresses.Remove(User.DeliveryAdresses.FirstOrDefault(ua => ua.Id == id));
                return true;
            }
            return false;
        }


        /// <summary>
        /// Удаляет выборанный адрес с сервера и из памяти
        /// </summary>
        /// <param name="id">Код внутреннего адреса</param>
        public async Task<bool> RemoveAddress(int id)
        {
            // Checking locally first saves a server round trip for ids that are not in memory.
            // All() is true on an empty list, so that case also returns false.
            if (User.DeliveryAdresses.All(a => a.Id != id))
                return false;

            if (await RemoveAddressFromServer(id))
            {
                User.DeliveryAdresses.Remove(User.DeliveryAdresses.FirstOrDefault(ua => ua.Id == id));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Возвращает сообщение по его Guid
        /// </summary>
        internal UserTextMessage GetMessageById(Guid id)
        {
            // First() throws when no message has this id, and also throws when SyncMessages has
            // not loaded the list yet.
            return userTextMessages.First(m => m.Id == id);
        }

        /// <summary>
        /// Устанавливает признак прочитано для сообщения по его Guid
        /// </summary>
        internal void SetMessageRead(Guid id)
        {
            // Only a message not yet read lowers the counter.
            if (!GetMessageById(id).Read)
                MessageCounters.UnreadMessages--;
            GetMessageById(id).Read = true;
        }

        /// <summary>
        /// Устанавливает признак прочитано для всех сообщений
        /// </summary>
        internal void SetAllMessagesRead()
        {
            foreach (UserTextMessage message in userTextMessages.Where(m => !m.Read))
            {
                message.Read = true;
            }
            // Set to 0 directly rather than counting down, so the counter agrees with the list
            // whatever it was before.
            MessageCounters.UnreadMessages = 0;
        }
        #region Работа с сервером

        /// <summary>
        /// Запрашивает СМС с паролем для указанного телефона
        /// </summary>
        /// <param name="phone">10-значный номер телефона</param>
        public async Task<RESTResponse> RequestSMSPassword(long phone)
        {
            // The four false flags are the same on all auth calls made before sign-in. The calls
            // that need a signed-in user pass true as the first flag instead.
            return await Restclient.Post(
                "auth/smspasswordwithregister",
                JsonConvert.SerializeObject(new SMSRequest()
                {
                    Phone = phone,

                }),
                false, false, false, false);
        }

        public async Task<RESTResponse> RequestTokenBySMS(long phone, string code)
        {
            return await Restclient.Post(
                "auth/gettokenbysms",
                JsonConvert.SerializeObject(new SMSTokenRequest()
                {
                    Phone = phone,
                    SMSPass = code
                }),
                false, false, false, false);
        }
        public async Task<RESTResponse> RequestTokenByLogin(string login, string password)
        {
            return await Restclient.Post(
                "auth/gettokenbypassword",
                JsonConvert.SerializeObject(new PasswordTokenRequest()
                {
                    Login = login,
                    Password = password
                }),
                false, false, false, false);
        }

        public async Task<RESTResponse> RegisterUser(string newUserLogin, string newUserpassword,string name, long phpne, string email)
        {
            return await Restclient.Post(
                "auth/register",
                JsonConvert.SerializeObject(new RegisterRequest()
                {
                     Login = newUserLogin,
                     Password = newUserpassword,
                     DisplayName = name,
                     Email = email,
                     Phone = phpne
                }),
                false, false, false, false);
        }

        /// <summary>
        /// Синхронизирует с сервером информацию о пользователе
        /// </summary>
        public async Task<HttpStatusCode> SyncUser()
        {
            // Errors are not thrown. A non-OK status is handed to the caller, and memory stays
            // unchanged.
            RESTResponse res = await Restclient.Get("user/get", true, false);
            if (res != null && res.HttpStatusCode == HttpStatusCode.OK)
            {
                UserBase ub = JsonConvert.DeserializeObject<UserBase>(res.ResponseData);
                if(ub != null)
                {
                    User.Name = ub.display_name;
                    User.Id = ub.ID;
                    User.BirthDay = ub.user_birthday;
                    // Going through City also writes User.CityID. The next line writes the backing
                    // field again with the same value.
                    City = ub.user_city;
                    User.Phone = ub.user_phone;
                    User.Email = ub.user_email;
                    _selectedAddress = User.SelectedDeliveryAddress = ub.user_last_addresses;
                    _selectedCity = ub.user_city;
                }
            }
            Log.LogInfo("Sync base user completed");
            // A null response counts as a failure without an HTTP answer, status 0.
            return res != null ? res.HttpStatusCode : 0;
        }

        /// <summary>
        /// Синхронизирует с сервером адреса доставки пользователя
        /// </summary>
        public async Task SyncAddresses()
        {
            RESTResponse res = await Restclient.Get("user/getaddresses", true, false);
            if (res.HttpStatusCode == HttpStatusCode.OK)
            {
                // Replaces the whole list. If the body deserializes to null, later Add and Remove
                // calls on DeliveryAdresses will throw.
                User.DeliveryAdresses = JsonConvert.DeserializeObject<List<UserAddress>>(res.ResponseData);
            }
        }

        /// <summary>
        /// Синхронизирует с сервером скидки пользователя
        /// </summary>
        internal async Task SyncDiscounts()
        {
            RESTResponse r = await Restclient.Get("user/getdiscounts", true, false);
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                User.UserDiscount = JsonConvert.DeserializeObject<UserDiscount>(r.ResponseData);
            }
        }

        /// <summary>
        /// Отправляет информацию об изменениях на сервер для текущего пользователя
        /// </summary>
        public async Task<bool> UpdateUser()
        {
            UserUpdateRequest userRequest = new UserUpdateRequest()
            {
                display_name = User.Name,
                user_birthday = User.BirthDay,
                user_email = User.Email,
                user_phone = User.Phone
            };

            RESTResponse r = await Restclient.Post("user/update", JsonConvert.SerializeObject(userRequest), true, false, false);
            return r.HttpStatusCode == HttpStatusCode.OK;

        }

        /// <summary>
        /// Удаляет информацию о пользователе с сервера и из памяти
        /// </summary>
        public async Task<bool> DeleteUserProfile()
        {
            // Only the server record is removed. The caller must call ResetUser to clear the local
            // state.
            RESTResponse r = await Restclient.Get("/user/removeuserprofile", true, false);
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет на сервере доступность телефона для регистрации пользователя
        /// </summary>
        /// <param name="phoneentered">Телефонный номер для проверки</param>
        public async Task<bool> CheckPhoneAvailable(long phoneentered)
        {
            RESTResponse r = await Restclient.Post(
                "auth/phoneavailable",
                JsonConvert.SerializeObject(new PhoneRequest()
                {
                    Phone = phoneentered
                }), false, false, false, false);
            // Any non-OK status reads as "not available", including network and server errors.
            return r.HttpStatusCode == HttpStatusCode.OK ? true : false;
        }

        /// <summary>
        /// Проверяет на сервере доступность адреса электронной почты для регистрации пользователя
        /// </summary>
        /// <param name="email">Адрес электронной почты для проверки</param>
        public async Task<bool> CheckEmailAvailable(string email)
        {
            RESTResponse r = await Restclient.Post(
                "auth/emailavailable",
                JsonConvert.SerializeObject(new EmailRequest()
                {
                    Email = email
                }), false, false, false, false);
            return r.HttpStatusCode == HttpStatusCode.OK ? true : false;
        }

        /// <summary>
        /// Проверяет на сервере доступность логина для регистрации пользователя
        /// </summary>
        /// <param name="login">Логин для проверки</param>
        public async Task<bool> CheckLoginAvailable(string login)
        {
            RESTResponse r = await Restclient.Post(
                "auth/loginavailable", 
                JsonConvert.SerializeObject(
                    new StringRequest()
                    {
                        RequestString = login
                    }), false, false, false, false);

            return r.HttpStatusCode == HttpStatusCode.OK ? true : false;
        }

        /// <summary>
        /// Отправляет на сервер новый адрес и возвращает внутренний код нового адреса
        /// </summary>
        /// <param name="userAddress">Объект адреса</param>
        public async Task<int> AddAddress(UserAddress userAddress)
        {
            RESTResponse r = await Restclient.Post("user/addaddress", JsonConvert.SerializeObject(userAddress), true, false, false);
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                // The server-assigned id is written back into the caller's object, which is then
                // added to memory. A return of 0 means failure.
                int id = JsonConvert.DeserializeObject<IndexResponse>(r.ResponseData).Index;
                userAddress.Id = id;
                User.DeliveryAdresses.Add(userAddress);
                return id;
            }
            return 0;
        }

        /// <summary>
        /// Удаляет адрес на сервере
        /// </summary>
        /// <param name="id">Внутренний код адреса</param>
        public async Task<bool> RemoveAddressFromServer(int id)
        {
            RESTResponse r = await Restclient.Get($"user/removeaddress/{id}", true, false);
            return r.HttpStatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Устанавливает город доставки на сервере
        /// </summary>
        /// <param name="id">код города</param>
        public async Task<bool> UpdateUserCity(int id)
        {
            // Uses the client's default flags, not the explicit true, false used by the other user
            // calls.
            RESTResponse r = await Restclient.Get($"user/setcity/{id}");
            return r.HttpStatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Синхронизирует с сервером счетчики сообщений
        /// </summary>
        internal async Task<bool> SyncMessageCounters()
        {
            RESTResponse r = await Restclient.Get("user/messagecounters");
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                // On failure the old counters are kept rather than reset.
                _messageCounters = JsonConvert.DeserializeObject<MessageCounters>(r.ResponseData);
            }
            return r.HttpStatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Синхронизирует с сервером текстовые сообщения для пользователя
        /// </summary>
        internal async Task<bool> SyncMessages()
        {
            RESTResponse r = await Restclient.Get("user/messages");
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                userTextMessages = JsonConvert.DeserializeObject<List<UserTextMessage>>(r.ResponseData);
            }
            return r.HttpStatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Устанавливает на сервере признак прочитано для всех сообщений
        /// </summary>
        internal async Task<bool> RequestAllMessagesRead()
        {
            RESTResponse r = await Restclient.Get("user/setallmessagesread");
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                // The server returns updated counters, so they are taken from the response instead
                // of being zeroed locally.
                _messageCounters = JsonConvert.DeserializeObject<MessageCounters>(r.ResponseData);
            }
            return r.HttpStatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Устанавливает на сервере признак прочитано для сообщения по его Guid
        /// </summary>
        internal async Task<bool> RequestMessageRead(Guid id)
        {
            RESTResponse r = await Restclient.Get($"user/setmessageread/{id}" );
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                _messageCounters = JsonConvert.DeserializeObject<MessageCounters>(r.ResponseData);
            }
            return r.HttpStatusCode == HttpStatusCode.OK;
        }



        /// <summary>
        /// Синхронизирует с сервером пользовательский список избранного
        /// </summary>
        public async Task<bool> GetFavourites()
        {
            RESTResponse r = await Restclient.Get("user/favourites", true, false);
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                UserFavourites = JsonConvert.DeserializeObject<List<UserFavourite>>(r.ResponseData);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Отправляет информацию на сервер о добавлении или удалении товара из избранного
        /// </summary>
        /// <param name="sku">SKU товара, который добавляется/удаляется</param>
        public async Task<bool> AddRemoveFavourite(string sku)
        {
            var skudata = JsonConvert.SerializeObject(new StringRequest()
            {
                RequestString = sku
            });

            // Toggle: an SKU already in favourites is removed, otherwise it is added.
            if (UserFavourites.Any(uf => uf.SKU == sku))
            {
                RESTResponse r = await Restclient.Post("user/removefavourite", skudata);
                if (r.HttpStatusCode == HttpStatusCode.OK)
                {
                    // On removal memory is changed directly, but on adding the whole list is
                    // reloaded from the server below.
                    UserFavourites.Remove(UserFavourites.FirstOrDefault(uf => uf.SKU == sku));
                    return true;
                }
                return false;
            }

            RESTResponse r1 = await Restclient.Post("user/addfavourite", skudata);
            if (r1.HttpStatusCode == HttpStatusCode.OK)
            {
                // Add reports success only if the reload succeeds too. If the reload fails, the
                // server holds the item while memory does not.
                if (await GetFavourites())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Синхронизирует с сервером последние заказы пользователя
        /// </summary>
        internal async Task SyncOrders()
        {
            RESTResponse r = await Restclient.Get("/orders/getlastorders");
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                UserLastOrders = JsonConvert.DeserializeObject<List<OrderInfo>>(r.ResponseData);
            }
        }

        /// <summary>
        /// Возвращает детали заказа с сервера по его id
        /// </summary>
        /// <param name="orderid">id заказа</param>
        internal async Task<OrderDetails> GetOrderDetails(int orderid)
        {
            RESTResponse r = await Restclient.Get($"/orders/details/{orderid}");
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                OrderDetails od = JsonConvert.DeserializeObject<OrderDetails>(r.ResponseData);
                if (od != null)
                {
                    // The payment flag can lag behind the order, so the server is asked again.
                    // Only an order that is still unpaid gets payment links.
                    if(!od.payed)
                    {
                        RESTResponse r1 = await Restclient.Get($"/orders/orderpayed/{orderid}"); //Проверяем, не оплачен ли заказ
                        // A failed follow-up call or an empty body leaves the order unpaid, and
                        // without payment links when those cannot be had.
                        Paystatus ps = r1.HttpStatusCode == HttpStatusCode.OK ? JsonConvert.DeserializeObject<Paystatus>(r1.ResponseData) : null;
                        if (ps != null && ps.Payed)
                        {
                            od.payed = true;
                        }
                        else
                        {
                            RESTResponse r2 = await Restclient.Get($"/orders/orderpaylinks/{orderid}");
                            if (r2.HttpStatusCode == HttpStatusCode.OK)
                                od.Paylinks = JsonConvert.DeserializeObject<OrderPaylinks>(r2.ResponseData);
                        }
                    }
                    return od;
                }
            }
            return null;
        }

        /// <summary>
        /// Запрашивает с сервера ссылку для восстановления пароля
        /// </summary>
        /// <param name="email">e-mail пользователя</param>
        internal async Task<bool> RequestPassword(string email)
        {
            RESTResponse r = await Restclient.Post("auth/resetpassword", JsonConvert.SerializeObject(new EmailRequest()
            {
                Email = email
            }), false, false, false, false);

            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Отправляет на сервер запрос на отмену заказа
        /// </summary>
        /// <param name="oid">id заказа в CRM</param>
        internal async Task<bool> CancelOrder(int oid)
        {
            RESTResponse r = await Restclient.Get($"/orders/cancelorder/{oid}");
            if (r.HttpStatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the server answers OK.
        /// </summary>
        internal async Task<bool> SendFeedBack(Feedback feedback)
        {
            RESTResponse r;
            r = await Restclient.Post("/orders/createfeedback", JsonConvert.SerializeObject(feedback));
            if(r.HttpStatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            return false;
        }
        #endregion

    }
}
