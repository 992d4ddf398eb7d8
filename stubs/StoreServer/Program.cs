// Stands in for the shop's backend, which can't be had here: the API routes that the geocoding
// client and the store call, on http://127.0.0.1:5080 unless --urls says otherwise. SMS codes are
// written to the console in place of an SMS gateway; orders are never paid, the pay links lead to
// a page of this server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ClassLibrary.Static;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CALMENO.StoreServer
{
    public static class Program
    {
        const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// Newtonsoft's defaults, but dates go without a zone: the app compares them with its own
        /// DateTime.Today.
        /// </summary>
        static readonly JsonSerializerSettings Output = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };

        /// <summary>
        /// A blank 1×1 PNG, the answer to every content image.
        /// </summary>
        static readonly byte[] Placeholder = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR42mNgAAIAAAUAAen63NgAAAAASUVORK5CYII=");

        public static async Task Main(string[] args)
        {
            var (app, _) = Build(args);
            await app.StartAsync();
            Console.WriteLine("Сервер магазина слушает " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// Builds and starts a server with a fresh state from seed.json. With port 0 in the URL it
        /// takes a free port, which App.Urls then gives.
        /// </summary>
        public static async Task<(WebApplication App, ServerState State)> StartAsync(string url)
        {
            var server = Build(new[] { "--urls", url });
            await server.App.StartAsync();
            return server;
        }

        static (WebApplication App, ServerState State) Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var state = ServerState.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            // One request at a time, so the state needs no locks.
            var gate = new SemaphoreSlim(1);
            app.Use(async (context, next) =>
            {
                await gate.WaitAsync();
                try
                {
                    await next(context);
                }
                finally
                {
                    gate.Release();
                }
            });
            MapRoutes(app, state);
            return (app, state);
        }

        static IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value, Output), "application/json", Encoding.UTF8);
        }

        static async Task<T> Read<T>(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body))
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        /// <summary>
        /// The rest of the request after the prefix, decoded: the app puts search queries,
        /// certificate codes and push ids into the path as they are.
        /// </summary>
        static string Tail(HttpContext context, string prefix)
        {
            var target = context.Features.Get<IHttpRequestFeature>().RawTarget;
            return Uri.UnescapeDataString(target.Substring(target.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) + prefix.Length));
        }

        static string BaseUrl(HttpContext context)
        {
            return $"{context.Request.Scheme}://{context.Request.Host}";
        }

        static void MapRoutes(WebApplication app, ServerState s)
        {
            // Routes in this group need a signed-in user: the token of the request header.
            var my = app.MapGroup("").AddEndpointFilter(async (context, next) => s.UserOf(context.HttpContext) == null ? Results.Unauthorized() : await next(context));
            Account Me(HttpContext context) => s.UserOf(context);
            async Task<Product> Sku(HttpContext context) => s.ProductBySku(Tools.DecodeFrom64((await Read<B64StringRequest>(context)).B64String));
            ShopOrder Order(HttpContext context, int id) => Me(context).Orders.FirstOrDefault(o => o.Id == id);

            // Catalogue
            app.MapGet("/categorys/get", () => Json(s.Categories));
            app.MapGet("/products/get", () => Json(s.Products));
            app.MapGet("/products/search/{**query}", (HttpContext c) => Json(s.Search(Tail(c, "/products/search/"))));
            app.MapPost("/products/reviews", async (HttpContext c) =>
            {
                var product = await Sku(c);
                return product == null ? Results.NotFound() : Json(s.Reviews.GetValueOrDefault(product.SKU, new List<Comment>()).OrderByDescending(r => r.Date));
            });
            app.MapPost("/products/details", async (HttpContext c) =>
            {
                var product = await Sku(c);
                if (product == null)
                    return Results.NotFound();
                var html = s.Description(product);
                return Json(new { Description = html, B64String = Tools.EncodeTo64(html) });
            });
            app.MapPost("/products/images", async (HttpContext c) =>
            {
                var product = await Sku(c);
                return product == null ? Results.NotFound() : Json(new ProductAdditionalImagesResponse { Images = s.Images.GetValueOrDefault(product.SKU, new List<string>()) });
            });
            my.MapPost("/user/addreview", async (HttpContext c) =>
            {
                var review = await Read<MobileProductComment>(c);
                var product = s.Products.FirstOrDefault(p => p.Id == review.ProductId);
                if (product == null)
                    return Results.NotFound();
                // Kept for the moderator; only approved reviews are listed.
                if (!s.PendingReviews.ContainsKey(product.SKU))
                    s.PendingReviews[product.SKU] = new List<Comment>();
                string image = null;
                if (review.Image != null)
                    s.ReviewImages[image = Guid.NewGuid().ToString("N") + ".jpg"] = review.Image;
                s.PendingReviews[product.SKU].Add(new Comment { Author = Me(c).Name, Content = review.Comment, Rating = review.Ratio, Date = DateTime.Now, Image = image });
                return Results.Ok();
            });
            app.MapGet("/products/giftforpointsforcity/{city:int}", (int city) => Json(new GiftsForPointsResponse
            {
                GiftForPointsProducts = s.Products.Where(p => p.PointsPrice > 0 && p.AvaliableForCity(city) && p.InStockForCity(city)).ToList(),
                MinimailCartSum = s.MinimalCartSumForGifts
            }));
            app.MapGet("/discounts/banners/{city:int}", (int city) => Json(s.Banners.GetValueOrDefault(city, new List<Banner>())));
            app.MapGet("/discounts/banners", () => Json(new BannersResponse()));
            app.MapGet("/info/company", () => Json(s.Company));

            // Delivery
            app.MapGet("/delivery/getcitys", () => Json(s.Cities.Select(c => new DeliveryCityBase
            {
                Id = c.Id, Name = c.Name, PriceIncrement = c.PriceIncrement, ExpressEnabled = c.ExpressEnabled, CertificatesEnabled = c.CertificatesEnabled, PackEnabled = c.PackEnabled
            })));
            app.MapGet("/delivery/getregionic/{city:int}", (int city) =>
            {
                var found = s.Cities.FirstOrDefault(c => c.Id == city);
                return found == null ? Results.NotFound() : Json(found);
            });
            app.MapPost("/delivery/checkdeliveryavailable", async (HttpContext c) =>
            {
                var request = await Read<DeliveryRequest>(c);
                var result = s.Check(request.CityId, d => d.Id == request.DeliveryId, request.ZoneId, request.Date, i => i.Id == request.IntervalId);
                return Json(new OperationResultResponse { ResultCode = (int)result });
            });
            app.MapGet("/delivery/conditions/{city:int}", (int city) =>
                s.Conditions.TryGetValue(city, out var text) ? Json(new DeliveryConditionsResponse { Conditions = Tools.EncodeTo64(text) }) : Results.NotFound());
            app.MapPost("/errormessages/getbyid", async (HttpContext c) =>
                s.ErrorMessages.TryGetValue((int)(await Read<ErrorMessageActionRequest>(c)).EventType, out var message) ? Json(message) : Results.NotFound());

            // Bonuses, promo codes, certificates and the saved cart
            app.MapGet("/delivery/getdiscounts", () => Json(s.Bonuses));
            my.MapPost("/user/checkpromocode", async (HttpContext c) =>
            {
                var request = await Read<PromocodeRequest>(c);
                var promocode = s.FindPromocode(request.Promocode, request.CityId, Me(c));
                if (promocode == null)
                    return Results.NotFound();
                if (!Me(c).Promocodes.Contains(promocode.Promo))
                    Me(c).Promocodes.Add(promocode.Promo);
                return Json(promocode);
            });
            app.MapGet("/user/checkcertificate/{**code}", (HttpContext c) =>
            {
                var certificate = s.FindCertificate(Tail(c, "/user/checkcertificate/"));
                return certificate == null ? Results.NotFound() : Json(certificate);
            });
            my.MapGet("/user/getcart", (HttpContext c) => Json(Me(c).Cart));
            my.MapPost("/user/savecart", async (HttpContext c) =>
            {
                var rows = await Read<List<IdQuantity>>(c);
                Me(c).Cart = rows.Where(r => r.Quantity > 0 && s.Products.Any(p => p.Id == r.Id)).ToList();
                return Results.Ok();
            });

            // Sign-in and registration
            app.MapPost("/auth/smspasswordwithregister", async (HttpContext c) =>
            {
                var phone = ServerState.Phone((await Read<SMSRequest>(c)).Phone);
                var code = Random.Shared.Next(1000000).ToString("D6");
                s.SmsCodes[phone] = code;
                Console.WriteLine($"SMS на +{phone}: код {code}");
                return Results.Ok();
            });
            app.MapPost("/auth/gettokenbysms", async (HttpContext c) =>
            {
                var request = await Read<SMSTokenRequest>(c);
                var phone = ServerState.Phone(request.Phone);
                if (string.IsNullOrEmpty(request.SMSPass) || !s.SmsCodes.TryGetValue(phone, out var code) || code != request.SMSPass)
                    return Results.Unauthorized();
                s.SmsCodes.Remove(phone);
                // A phone not known yet signs up.
                var user = s.Users.FirstOrDefault(u => u.Phone == phone) ?? s.AddUser(phone);
                return Json(new TokenResponse { Token = s.NewToken(user) });
            });
            app.MapPost("/auth/gettokenbypassword", async (HttpContext c) =>
            {
                var request = await Read<PasswordTokenRequest>(c);
                var user = s.Users.FirstOrDefault(u => string.Equals(u.Login, request.Login, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, request.Login, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                    return Results.NotFound();
                return user.Password == request.Password ? Json(new TokenResponse { Token = s.NewToken(user) }) : Results.Unauthorized();
            });
            app.MapPost("/auth/register", async (HttpContext c) =>
            {
                var request = await Read<RegisterRequest>(c);
                var phone = ServerState.Phone(request.Phone);
                if (s.Users.Any(u => string.Equals(u.Login, request.Login, StringComparison.OrdinalIgnoreCase) || u.Phone == phone || string.Equals(u.Email, request.Email, StringComparison.OrdinalIgnoreCase)))
                    return Results.Conflict();
                return Json(new TokenResponse { Token = s.NewToken(s.AddUser(phone, request.Login, request.Password, request.DisplayName, request.Email)) });
            });
            app.MapPost("/auth/phoneavailable", async (HttpContext c) =>
            {
                var phone = ServerState.Phone((await Read<PhoneRequest>(c)).Phone);
                return s.Users.Any(u => u.Phone == phone) ? Results.Conflict() : Results.Ok();
            });
            app.MapPost("/auth/emailavailable", async (HttpContext c) =>
            {
                var email = (await Read<EmailRequest>(c)).Email;
                return s.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) ? Results.Conflict() : Results.Ok();
            });
            app.MapPost("/auth/loginavailable", async (HttpContext c) =>
            {
                var login = (await Read<StringRequest>(c)).RequestString;
                return s.Users.Any(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase)) ? Results.Conflict() : Results.Ok();
            });
            app.MapPost("/auth/resetpassword", async (HttpContext c) =>
            {
                // Always OK, so the answer does not tell which addresses are known; the console
                // stands in for the e-mail.
                var email = (await Read<EmailRequest>(c)).Email;
                if (s.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                    Console.WriteLine($"Письмо для сброса пароля на {email}");
                return Results.Ok();
            });

            // Profile, addresses, favourites
            my.MapGet("/user/get", (HttpContext c) =>
            {
                var u = Me(c);
                return Json(new UserBase { ID = u.Id, display_name = u.Name, user_birthday = u.BirthDay, user_city = u.CityId, user_phone = u.Phone, user_email = u.Email, user_last_addresses = u.LastAddressId });
            });
            my.MapPost("/user/update", async (HttpContext c) =>
            {
                var request = await Read<UserUpdateRequest>(c);
                var u = Me(c);
                u.Name = request.display_name;
                u.BirthDay = request.user_birthday;
                u.Email = request.user_email;
                u.Phone = request.user_phone;
                return Results.Ok();
            });
            my.MapGet("/user/setcity/{id:int}", (HttpContext c, int id) =>
            {
                if (s.Cities.All(city => city.Id != id))
                    return Results.NotFound();
                Me(c).CityId = id;
                return Results.Ok();
            });
            my.MapGet("/user/removeuserprofile", (HttpContext c) =>
            {
                s.RemoveUser(Me(c));
                return Results.Ok();
            });
            my.MapGet("/user/getaddresses", (HttpContext c) => Json(Me(c).Addresses));
            my.MapPost("/user/addaddress", async (HttpContext c) =>
            {
                var address = await Read<UserAddress>(c);
                return Json(new IndexResponse { Index = s.AddAddress(Me(c), address) });
            });
            my.MapGet("/user/removeaddress/{id:int}", (HttpContext c, int id) => Me(c).Addresses.RemoveAll(a => a.Id == id) > 0 ? Results.Ok() : Results.NotFound());
            my.MapGet("/user/getdiscounts", (HttpContext c) => Json(s.Discounts(Me(c))));
            my.MapGet("/user/favourites", (HttpContext c) => Json(Me(c).Favourites.Select(sku => new UserFavourite { SKU = sku })));
            my.MapPost("/user/addfavourite", async (HttpContext c) =>
            {
                var sku = (await Read<StringRequest>(c)).RequestString;
                if (s.ProductBySku(sku) == null)
                    return Results.NotFound();
                if (!Me(c).Favourites.Contains(sku))
                    Me(c).Favourites.Add(sku);
                return Results.Ok();
            });
            my.MapPost("/user/removefavourite", async (HttpContext c) =>
            {
                Me(c).Favourites.Remove((await Read<StringRequest>(c)).RequestString);
                return Results.Ok();
            });

            // Messages and push
            my.MapGet("/user/messagecounters", (HttpContext c) => Json(s.Counters(Me(c))));
            my.MapGet("/user/messages", (HttpContext c) => Json(Me(c).Messages));
            my.MapGet("/user/setmessageread/{id:guid}", (HttpContext c, Guid id) =>
            {
                var message = Me(c).Messages.FirstOrDefault(m => m.Id == id);
                if (message == null)
                    return Results.NotFound();
                message.Read = true;
                return Json(s.Counters(Me(c)));
            });
            my.MapGet("/user/setallmessagesread", (HttpContext c) =>
            {
                Me(c).Messages.ForEach(m => m.Read = true);
                return Json(s.Counters(Me(c)));
            });
            my.MapPost("/device/update", async (HttpContext c) =>
            {
                var device = await Read<ClassLibrary.Device>(c);
                Me(c).Devices.RemoveAll(d => d.DeviceToken == device.DeviceToken);
                Me(c).Devices.Add(device);
                return Results.Ok();
            });
            app.MapGet("/device/message/{id:int}", (int id) => s.PushMessages.TryGetValue(id, out var message) ? Json(message) : Results.NotFound());
            app.MapGet("/info/htmlinfo/{id:guid}", (Guid id) => s.HtmlPages.TryGetValue(id, out var page) ? Json(page) : Results.NotFound());
            my.MapGet("/user/pushopened/{**id}", (HttpContext c) =>
            {
                // A push about a message opens it, so the message counts as read.
                var id = Tail(c, "/user/pushopened/");
                Me(c).OpenedPushes.Add(id);
                if (Guid.TryParse(id, out var guid))
                    Me(c).Messages.Where(m => m.Id == guid).ToList().ForEach(m => m.Read = true);
                return Results.Ok();
            });

            // Orders
            my.MapPost("/orders/createordercompatible", async (HttpContext c) =>
            {
                var order = await Read<Order>(c);
                var availability = order.DeliveryId == 9999 ? DeliveryAvailability.Available
                    : s.Check(order.cityId, ServerState.Kind(order.DeliveryId), order.ZoneId, order.dateselected, i => i.TZ == order.intervalId);
                return Json(s.PlaceOrder(Me(c), order, availability, BaseUrl(c)));
            });
            my.MapPost("/orders/createorderregular", async (HttpContext c) =>
            {
                var request = await Read<CreateOrderRequest>(c);
                var delivery = request.Delivery;
                var availability = request.Digital ? DeliveryAvailability.Available
                    : s.Check(delivery.CityId, d => d.Id == delivery.DeliveryId, delivery.ZoneId, delivery.Date, i => i.Id == delivery.IntervalId);
                return Json(s.PlaceOrder(Me(c), s.OrderOf(request), availability, BaseUrl(c)));
            });
            my.MapGet("/orders/getlastorders", (HttpContext c) => Json(Me(c).Orders.Select(s.Info)));
            my.MapGet("/orders/details/{id:int}", (HttpContext c, int id) =>
            {
                var order = Order(c, id);
                return order == null ? Results.NotFound() : Json(s.Details(order));
            });
            // Nothing is ever paid here.
            my.MapGet("/orders/orderpayed/{id:int}", () => Json(new Paystatus { Payed = false }));
            my.MapGet("/orders/orderpaylinks/{id:int}", (HttpContext c, int id) => Json(s.Paylinks(Order(c, id), BaseUrl(c))));
            my.MapGet("/orders/cancelorder/{id:int}", (HttpContext c, int id) =>
            {
                var order = Order(c, id);
                if (order == null)
                    return Results.NotFound();
                return s.Cancel(Me(c), order) ? Results.Ok() : Results.Conflict();
            });
            // The feedback body is not read and nothing is kept; the answer is always OK.
            my.MapPost("/orders/createfeedback", () => Results.Ok());
            app.MapGet("/pay/{id:int}", (int id) =>
            {
                if (!s.Users.Any(u => u.Orders.Any(o => o.Id == id)))
                    return Results.NotFound();
                var html = $"<html><body><h1>Заказ №{id}</h1><p>Оплата здесь не принимается: это заменитель сервера магазина, деньги не списываются, заказ остаётся неоплаченным.</p></body></html>";
                return Results.Content(html, "text/html", Encoding.UTF8);
            });

            // Geocoding
            app.MapPost("/geocoding/suggest", async (HttpContext c) =>
            {
                var request = await Read<AddressRequest>(c);
                return Json(s.Suggest(request.Address, request.CityId));
            });
            app.MapPost("/geocoding/reverse", async (HttpContext c) =>
            {
                var hint = s.Reverse(await Read<Coordinate>(c));
                return hint == null ? Results.NotFound() : Json(hint);
            });

            // Content images (/DesertThumb/…, /DesertImg/…, /img/bannerCategory/…, /ReviewImg/…, banners)
            app.MapGet("/{**path}", () => Results.File(Placeholder, "image/png"));
        }
    }
}
