/*
 * Drives the account screens of the Android app against the test store server held by the shared
 * AppFixture, and checks each result both on screen and in the server's own state, _app.State.
 * Most steps follow one pattern: record the length of Runtime.Lines, act through AppFixture
 * helpers, then wait for a logged line after that mark, such as an alert text, a "fragment ..." or
 * "sheet ..." name or an "intent ..." entry. Sessions come either from the sign-in sheet itself or
 * from tokens that _app.SignIn and _app.SignInBySms obtain before _app.Start(token) launches the
 * app. Tests that change shared server state or device settings put them back in finally blocks,
 * because one fixture instance serves the whole class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2;
using CALMENO.DroidApp.v2.Static;
using CALMENO.StoreServer;
using StandIn;
using Xamarin.Essentials;
using Xunit;
using static CALMENO.Tests.AppFixture;

namespace CALMENO.Tests
{
    /// <summary>
    /// The account side of the app, driven from its own screens against the server: sign-in,
    /// profile, contacts, addresses, orders, messages, sign-out, the about screen and the reminder
    /// about notifications.
    /// </summary>
    [Collection("Store server")]
    public class AppAccountTests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// xUnit hands one fixture instance to every test of the class, so the app, the server and
        /// its State persist between tests, and changes made by one test are seen by later ones.
        /// </summary>
        readonly AppFixture _app;

        public AppAccountTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Looks a seeded account up by login in the server state; First throws if no account has
        /// that login, which fails the test early.
        /// </summary>
        Account User(string login)
        {
            return _app.State.Users.First(u => u.Login == login);
        }

        /// <summary>
        /// The value shown inside the profile button with this id, read from its valueTV child.
        /// </summary>
        static string Value(int id)
        {
            return Text(id, Resource.Id.valueTV);
        }

        /// <summary>
        /// Starts the app with the token and opens the profile tab once it has synced.
        /// </summary>
        void OpenProfile(string token)
        {
            _app.Start(token);
            // The log length before the tab switch, so the wait below counts only a fragment line
            // logged after it.
            var mark = Runtime.Lines.Count;
            AppFixture.Tab(Resource.Id.navigation_profile);
            AppFixture.WaitForLine(mark, "fragment ProfileFragment");
            // The orders counter stays empty until the account's data arrives, so a non-empty
            // value marks the profile as filled in.
            AppFixture.WaitFor(() => !string.IsNullOrEmpty(Value(Resource.Id.ordersButton)));
        }

        /// <summary>
        /// The sign-in sheet, opened from the profile tab in demo mode.
        /// </summary>
        void OpenAuth()
        {
            // Starting without a token runs the app as a guest in demo mode, which is why the
            // profile tab offers the button that opens the sign-in sheet.
            _app.Start();
            AppFixture.Tab(Resource.Id.navigation_profile);
            AppFixture.WaitFor(() => AppFixture.Find<View>(Resource.Id.addnewbButton) != null);
            AppFixture.Click(Resource.Id.addnewbButton);
            // The sheet's first input field appearing means the sheet is open and ready for
            // typing.
            AppFixture.WaitFor(() => AppFixture.Find<View>(Resource.Id.modal_auth_input1) != null);
        }

        /// <summary>
        /// Taps the send button of the sign-in sheet and waits for the alert with the text.
        /// </summary>
        static void SendAndExpect(string text)
        {
            // Marked before the tap, so an identical alert from an earlier attempt on the same
            // sheet can't satisfy the wait.
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.modal_auth_send);
            AppFixture.WaitForLine(mark, text);
            // Dismissing the alert with its positive button leaves the sheet open for the next
            // attempt.
            AppFixture.Press(DialogButtonType.Positive);
        }

        void RequestCode(long phone)
        {
            AppFixture.Type(Resource.Id.modal_auth_input1, "+" + phone);
            AppFixture.Click(Resource.Id.modal_auth_send);
            // Once the code has been sent, the send button reads "Вход"; waiting for that text
            // keeps the next typed value from landing in the phone step.
            AppFixture.WaitFor(() => Text(Resource.Id.modal_auth_send) == "Вход");
        }

        void AssertSignedInAs(Account user)
        {
            // Sign-in has finished once demo mode is off and no dialog is left open.
            AppFixture.WaitFor(() => !App.DemoMode && Runtime.Dialogs.Count == 0);
            // The token the app stored under UserToken must map, in the server's token table, to
            // this user's id, which ties the session to the expected account.
            Assert.Equal(user.Id, _app.State.Tokens[Preferences.Get("UserToken", null)]);
            // After sign-in the app must land on the catalog: the latest fragment line is checked,
            // not merely any earlier one.
            Assert.Equal("fragment CatalogFragment", Runtime.Lines.Last(l => l.StartsWith("fragment ")));
        }

        [Fact]
        public void SignInByPhoneAndSmsCodeSyncsAsTheUser()
        {
            var ivan = User("ivan");
            OpenAuth();

            // "+7900000000" is 11 characters, one short of the 12 the sheet requires, so the phone
            // is refused before any code is sent.
            AppFixture.Type(Resource.Id.modal_auth_input1, "+7900000000");
            SendAndExpect("Номер телефона не может быть меньше 12 символов");
            RequestCode(ivan.Phone);
            // Five digits, one under the six a code needs, are refused on the same sheet.
            AppFixture.Type(Resource.Id.modal_auth_input1, "12345");
            SendAndExpect("Код подтверждения не может быть меньше 6 символов");
            // The code the server generated for this phone is read from its state and typed as the
            // user would type it.
            AppFixture.Type(Resource.Id.modal_auth_input1, _app.State.SmsCodes[ivan.Phone]);
            AppFixture.Click(Resource.Id.modal_auth_send);

            AssertSignedInAs(ivan);
            // The app's cart count must reach the total quantity of the server-side cart, e.g.
            // rows of 2 and 1 give 3, showing that the cart synced after sign-in.
            AppFixture.WaitFor(() => App.Store.CartIemsCount == ivan.Cart.Sum(r => r.Quantity));
        }

        [Fact]
        public void WrongSmsCodeIsRefused()
        {
            var anna = User("anna");
            OpenAuth();
            RequestCode(anna.Phone);

            // Any code other than the real one is typed: if the server's code happens to be
            // 000000, then 111111 is used, otherwise 000000.
            AppFixture.Type(Resource.Id.modal_auth_input1, _app.State.SmsCodes[anna.Phone] == "000000" ? "111111" : "000000");
            SendAndExpect("Неверный код или код устарел");

            // A refused code keeps the app in demo mode and the sheet on its code step.
            Assert.True(App.DemoMode);
            Assert.Equal("Вход", Text(Resource.Id.modal_auth_send));
        }

        [Fact]
        public void SignInByLoginAndPassword()
        {
            var anna = User("anna");
            OpenAuth();
            // Switches the sheet to login and password, which uses both input fields.
            AppFixture.Click(Resource.Id.modal_auth_pass_login);

            AppFixture.Type(Resource.Id.modal_auth_input1, "nobody");
            AppFixture.Type(Resource.Id.modal_auth_input2, "sweet123");
            // An unknown login and a wrong password give different alerts, and each alert is
            // dismissed before the next try.
            SendAndExpect("Нет пользователя с таким логином");
            AppFixture.Type(Resource.Id.modal_auth_input1, anna.Login);
            AppFixture.Type(Resource.Id.modal_auth_input2, "sweet12");
            SendAndExpect("Неверный логин или пароль");
            AppFixture.Type(Resource.Id.modal_auth_input2, anna.Password);
            // A server error while it looks the user up signs nobody in.
            _app.State.Users.Insert(0, null);
            // The finally block removes the null entry even when the wait fails, so later tests
            // that share this state see the list unchanged.
            try
            {
                SendAndExpect("Ошибка проверки логина и пароля");
            }
            finally
            {
                _app.State.Users.RemoveAt(0);
            }
            // The failed lookup left the app a guest; the same credentials then go out again with
            // the state restored.
            Assert.True(App.DemoMode);
            AppFixture.Click(Resource.Id.modal_auth_send);

            AssertSignedInAs(anna);
            // The first favourite stored on the server shows as a favourite in the app, so the
            // favourites synced too.
            AppFixture.WaitFor(() => App.Store.ProductInFavourite(anna.Favourites[0]));
        }

        [Fact]
        public async Task ProfileTabShowsTheUsersAccount()
        {
            var anna = User("anna");
            // SignIn gets a token from the server directly, so the profile opens already signed in
            // without going through the sheet.
            OpenProfile(await _app.SignIn("anna", "sweet123"));

            Assert.Equal(anna.Name, Text(Resource.Id.big_title));
            Assert.Equal("+" + anna.Phone, Text(Resource.Id.phone));
            Assert.Equal(anna.Email, Text(Resource.Id.email));
            // The orders counter shows open orders over all orders, where open means neither
            // complete nor canceled: with 3 orders of which 1 is complete, it reads "2 / 3".
            Assert.Equal($"{anna.Orders.Count(o => o.Status != OrderStatus.Complete && o.Status != OrderStatus.Canceled)} / {anna.Orders.Count}", Value(Resource.Id.ordersButton));
            Assert.Equal(anna.Addresses.Count.ToString(), Value(Resource.Id.addressesButton));
            // Messages read as unread over total, and discounts as the percent followed by the
            // number of promo codes, e.g. "5% / 2".
            Assert.Equal($"{anna.Messages.Count(m => !m.Read)} / {anna.Messages.Count}", Value(Resource.Id.messagesButton));
            Assert.Equal(anna.Bonus.ToString(), Value(Resource.Id.bonusesButton));
            Assert.Equal($"{anna.Discount.DiscountPercent}% / {anna.Promocodes.Count}", Value(Resource.Id.discountsButton));
            Assert.Equal(anna.Discount.StatusName, Text(Resource.Id.statusName));

            // A personal promo code applies only to a cart with goods.
            var apply = Runtime.Invoke(() => AppFixture.Row(Resource.Id.promocodesRV, 0).FindViewById(Resource.Id.viewBasketButton));
            var mark = Runtime.Lines.Count;
            Runtime.Invoke(() => apply.PerformClick());
            // With an empty cart the tap only raises an alert; the cart's promo code is checked
            // only after the second tap.
            AppFixture.WaitForLine(mark, "В корзине нет товаров");
            AppFixture.Press(DialogButtonType.Positive);
            // Runs on the UI thread and puts goods into the app's cart through the store, so the
            // next tap has something to apply the code to.
            Runtime.Invoke(() => App.Store.AddToCartById(1, 1));
            Runtime.Invoke(() => apply.PerformClick());
            // The same mark still serves, because the earlier empty-cart alert has a different
            // text and only the success alert matches.
            AppFixture.WaitForLine(mark, "Применен промокод " + anna.Promocodes[0]);
            Assert.Equal(anna.Promocodes[0], App.Store.Cart.Promocode.Promo);
        }

        [Fact]
        public async Task ContactsAndBirthdaySaveToTheServer()
        {
            // Signs in by SMS for a phone whose account starts with no name, as the check after
            // the refused save confirms.
            var token = await _app.SignInBySms(79000000020);
            var user = _app.State.Users.First(u => u.Phone == 79000000020);
            OpenProfile(token);

            AppFixture.Click(Resource.Id.editprofile);
            // Two characters are under the three the name needs, so saving is refused and the
            // server record keeps no name.
            AppFixture.Type(Resource.Id.cc_modal_changecontacts_name, "Ян");
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.cc_modal_changecontacts_btn_save);
            AppFixture.WaitForLine(mark, "Введено меньше 3 символов");
            AppFixture.Press(DialogButtonType.Positive);
            Assert.Null(user.Name);

            // The form stays open with what was typed, to be put right.
            Assert.Equal("Ян", Text(Resource.Id.cc_modal_changecontacts_name, Resource.Id.EditText));
            AppFixture.Type(Resource.Id.cc_modal_changecontacts_name, "Ян Новиков");
            AppFixture.Type(Resource.Id.cc_modal_changecontacts_email, "jan@mail.example");
            // The birthday is chosen in a picker dialog: its three pickers are set on the UI
            // thread, then its button confirms the date.
            AppFixture.Click(Resource.Id.cc_modal_changecontacts_bday);
            Runtime.Invoke(() =>
            {
                AppFixture.Find<NumberPicker>(Resource.Id.birth_day_picker_year).ScrollToValue(1995);
                AppFixture.Find<NumberPicker>(Resource.Id.birth_day_picker_month).ScrollToValue(3);
                AppFixture.Find<NumberPicker>(Resource.Id.birth_day_picker_day).ScrollToValue(8);
            });
            AppFixture.Click(Resource.Id.birth_day_picker_button);
            AppFixture.Click(Resource.Id.cc_modal_changecontacts_btn_save);

            // The profile title changing to the new name shows that the save came back; the server
            // record must then hold all three values.
            AppFixture.WaitFor(() => Text(Resource.Id.big_title) == "Ян Новиков");
            // The three fields are compared as one tuple, so a mismatch shows all of them
            // together.
            Assert.Equal(("Ян Новиков", "jan@mail.example", new DateTime(1995, 3, 8)), (user.Name, user.Email, user.BirthDay));
        }

        [Fact]
        public async Task AddressesAreListedAddedAndDeleted()
        {
            var anna = User("anna");
            OpenProfile(await _app.SignIn("anna", "sweet123"));
            // The address count before any change, used to expect count - 1 after the delete and
            // count again after the add.
            var count = anna.Addresses.Count;

            AppFixture.Click(Resource.Id.addressesButton);
            // The ?. operator yields null while the list isn't on screen, which makes the
            // comparison false, so the wait keeps polling until the list exists and holds every
            // address.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.selectaddressaddress_RV)?.ChildCount == count);
            // Tapping the second row makes it the chosen address, which matters after the delete
            // below.
            AppFixture.Tap(Resource.Id.selectaddressaddress_RV, 1);
            var row = AppFixture.Row(Resource.Id.selectaddressaddress_RV, 1);
            // The row's title is kept, so that after deletion no server address may end with it.
            var street = Runtime.Invoke(() => row.FindViewById<TextView>(Resource.Id.shipping_addresstitle).Text);
            var mark = Runtime.Lines.Count;
            Runtime.Invoke(() => row.FindViewById(Resource.Id.shopping_addressremovebutton).PerformClick());
            AppFixture.WaitForLine(mark, "Действительно удалить адрес?");
            AppFixture.Press(DialogButtonType.Positive);
            // The profile counter dropping by one shows that the delete reached the app, e.g. 3
            // addresses become "2".
            AppFixture.WaitFor(() => Value(Resource.Id.addressesButton) == (count - 1).ToString());
            Assert.DoesNotContain(anna.Addresses, a => street.EndsWith(a.streetaddress));
            // The deleted address was the chosen one, so none is chosen now.
            mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.selectadrfinalbtn);
            AppFixture.WaitForLine(mark, "Адрес не выбран");
            AppFixture.Press(DialogButtonType.Positive);

            // Added as in checkout: a hint of the geocoder, then the flat.
            AppFixture.Click(Resource.Id.selectadresdesaveaddress);
            AppFixture.Type(Resource.Id.streetinput, "Речная");
            // The hints list filling shows that geocoder hints have arrived; the first one is
            // taken.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.hintsRV)?.ChildCount > 0);
            Runtime.Invoke(() => AppFixture.Row(Resource.Id.hintsRV, 0).PerformClick());
            AppFixture.Type(Resource.Id.flatinput, "9");
            AppFixture.Click(Resource.Id.submitbutton);

            // The new server address must carry the street of the hint taken and the flat typed;
            // the counter then returns to its old value.
            AppFixture.WaitFor(() => anna.Addresses.Any(a => a.streetaddress.EndsWith("ул. Речная, 18") && a.flatoroffice == "9"));
            AppFixture.WaitFor(() => Value(Resource.Id.addressesButton) == count.ToString());

            // Another one, and the catalog tab tapped at once while it is being saved.
            AppFixture.Click(Resource.Id.addressesButton);
            AppFixture.WaitFor(() => AppFixture.Find<View>(Resource.Id.selectadresdesaveaddress) != null);
            AppFixture.Click(Resource.Id.selectadresdesaveaddress);
            AppFixture.Type(Resource.Id.streetinput, "Речная");
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.hintsRV)?.ChildCount > 0);
            Runtime.Invoke(() => AppFixture.Row(Resource.Id.hintsRV, 0).PerformClick());
            AppFixture.Type(Resource.Id.flatinput, "10");
            mark = Runtime.Lines.Count;
            // Both taps run in one UI-thread call, so the screen is left before the save can
            // answer.
            Runtime.Invoke(() =>
            {
                AppFixture.Click(Resource.Id.submitbutton);
                AppFixture.Tab(Resource.Id.navigation_catalog);
            });
            AppFixture.WaitFor(() => anna.Addresses.Any(a => a.flatoroffice == "10"));
            // The save must still complete on the server, every please-wait dialog must close, and
            // no line logged since the mark may start with "error ".
            AppFixture.WaitFor(() => Runtime.Dialogs.All(d => d.FindViewById(Resource.Id.dialog_pleasewait_message) == null));
            Assert.DoesNotContain(Runtime.Lines.Skip(mark), l => l.StartsWith("error "));
        }

        /// <summary>
        /// Opens the order list from the profile and the details of its first order; gives the
        /// number that the list shows.
        /// </summary>
        static string OpenFirstOrder()
        {
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.ordersButton);
            // Waits for at least one order row; the first row's number is read before the row is
            // tapped.
            AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.ordersmodal_list)?.ChildCount > 0);
            var row = AppFixture.Row(Resource.Id.ordersmodal_list, 0);
            var number = Runtime.Invoke(() => row.FindViewById<TextView>(Resource.Id.orderno).Text);
            Runtime.Invoke(() => row.PerformClick());
            // The details sheet is known to be open once its sheet line is logged after the tap.
            AppFixture.WaitForLine(mark, "sheet OrderDetailsModal");
            return number;
        }

        [Fact]
        public async Task OrdersArePaidByLinkCancelledAndRepeated()
        {
            var ivan = User("ivan");
            // The account's first server order is expected as the first row and still awaiting
            // payment.
            var order = ivan.Orders[0];
            OpenProfile(await _app.SignIn("ivan", "cake456"));

            // The list number reads № followed by the order id.
            Assert.Equal($"№{order.Id}", OpenFirstOrder());
            Assert.Equal("Ожидает оплаты", Text(Resource.Id.manageorderstatus, Resource.Id.orderStatusText));
            Assert.Equal("Оплатить онлайн", Text(Resource.Id.voption1text));
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.voption1);
            // Online payment first asks for confirmation; after it the app opens the server's pay
            // page for this order in a view intent, and the order stays awaiting payment.
            AppFixture.WaitForLine(mark, $"оплаты заказа №{order.Id}");
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitForLine(mark, $"intent android.intent.action.VIEW {_app.Url}/pay/{order.Id}");
            Assert.Equal(OrderStatus.NeedPayment, order.Status);

            // The details are opened again before each action on the order.
            OpenFirstOrder();
            mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.voption3);
            AppFixture.WaitForLine(mark, $"Вы действительно хотите отменить заказ №{order.Id}?");
            AppFixture.Press(DialogButtonType.Positive);
            // By the time the app reports the cancel request as sent, the server order is already
            // canceled.
            AppFixture.WaitForLine(mark, $"Запрос на отмену заказа №{order.Id} отправлен");
            Assert.Equal(OrderStatus.Canceled, order.Status);
            AppFixture.Press(DialogButtonType.Positive);

            // The server cart's total quantity before the repeat; repeating must add each item
            // quantity of the order, e.g. 2 plus items of 1 and 3 gives 6.
            var cart = ivan.Cart.Sum(r => r.Quantity);
            OpenFirstOrder();
            // A canceled order offers a repeat in place of payment on the same first option
            // button.
            Assert.Equal("Отменён", Text(Resource.Id.manageorderstatus, Resource.Id.orderStatusText));
            Assert.Equal("Повторить заказ", Text(Resource.Id.voption1text));
            AppFixture.Click(Resource.Id.voption1);
            AppFixture.WaitFor(() => ivan.Cart.Sum(r => r.Quantity) == cart + order.Order.orderItems.Sum(i => i.Quantity));
        }

        [Fact]
        public async Task MessagesOpenTheirTargetsAndAreMarkedReadOnTheServer()
        {
            var anna = User("anna");
            var token = await _app.SignIn("anna", "sweet123");
            // Each message type is paired with the log line of the screen its message must open.
            var targets = new[] { (MessageType.AdminHTMLMessage, "sheet HtmlContentModal"), (MessageType.Order, "sheet OrderDetailsModal"),
                (MessageType.Category, "fragment CategoryFragment"), (MessageType.Product, "fragment ProductFragment") };
            foreach (var (type, shows) in targets)
            {
                var message = anna.Messages.First(m => m.Type == type);
                // Each round restarts the app with the same token, so every message is opened from
                // a newly loaded profile.
                OpenProfile(token);
                AppFixture.Click(Resource.Id.messagesButton);
                AppFixture.WaitFor(() => AppFixture.Find<RecyclerView>(Resource.Id.cc_messages_rv)?.ChildCount == anna.Messages.Count);
                // Counts rows whose unread dot is visible; the count must equal the server's
                // unread count, which falls as earlier rounds mark their messages read.
                var dots = Enumerable.Range(0, anna.Messages.Count).Count(i => Runtime.Invoke(() => AppFixture.Row(Resource.Id.cc_messages_rv, i).FindViewById(Resource.Id.message_dot).Visibility == ViewStates.Visible));
                Assert.Equal(anna.Messages.Count(m => !m.Read), dots);
                // The order message of 18:00 shows its time on the 24-hour clock.
                Assert.Contains("21 января 2025, 18:00", AppFixture.Texts(Resource.Id.cc_messages_rv, Resource.Id.message_date));
                // Product is the last type in the list, so clearing happens only in the final
                // round, after the other three messages were opened.
                if (type == MessageType.Product)
                {
                    // The last unread ones are marked read all at once.
                    AppFixture.Click(Resource.Id.cc_messages_clear_btn);
                    AppFixture.WaitFor(() => anna.Messages.All(m => m.Read));
                }
                var mark = Runtime.Lines.Count;
                // The row is found by the message's title, because its position in the list isn't
                // assumed.
                Runtime.Invoke(() => Enumerable.Range(0, anna.Messages.Count).Select(i => AppFixture.Row(Resource.Id.cc_messages_rv, i))
                    .First(r => r.FindViewById<TextView>(Resource.Id.message_title).Text == message.Title).PerformClick());
                AppFixture.WaitForLine(mark, shows);
                // Opening a message must mark it read on the server.
                AppFixture.WaitFor(() => message.Read);
            }
        }

        [Fact]
        public async Task SignOutAndProfileDeletionReturnToTheCatalogInDemoMode()
        {
            OpenProfile(await _app.SignIn("anna", "sweet123"));
            // The sign-out button sits in the action bar and asks for confirmation first.
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.action_right);
            AppFixture.WaitForLine(mark, "Действительно выйти?");
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitForLine(mark, "fragment CatalogFragment");
            Assert.True(App.DemoMode);
            // Sign-out must drop the stored token, not only switch the app to demo mode.
            Assert.False(Preferences.ContainsKey("UserToken"));

            // Deletion uses a separate account signed in by SMS, so the seeded accounts that other
            // tests rely on stay in place.
            OpenProfile(await _app.SignInBySms(79000000024));
            mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.deleteprofile);
            AppFixture.WaitForLine(mark, "Удаление профиля");
            AppFixture.Press(DialogButtonType.Positive);
            AppFixture.WaitForLine(mark, "fragment CatalogFragment");
            Assert.True(App.DemoMode);
            // The deleted account must be gone from the server's user list.
            Assert.DoesNotContain(_app.State.Users, u => u.Phone == 79000000024);
        }

        [Fact]
        public void AboutShowsTheCompanyAndHandsOfferAndCallToOtherApps()
        {
            var company = _app.State.Company;
            // Starts as a guest, whose profile tab offers the skip button that opens the contacts
            // screen.
            _app.Start();
            AppFixture.Tab(Resource.Id.navigation_profile);
            AppFixture.WaitFor(() => AppFixture.Find<View>(Resource.Id.skipbButton) != null);
            var mark = Runtime.Lines.Count;
            AppFixture.Click(Resource.Id.skipbButton);
            AppFixture.WaitForLine(mark, "fragment ContactsFragment");

            // The company text joins the name, the tax numbers and the actual address from the
            // server, one per line.
            Assert.Equal($"{company.Name}\nИНН: {company.Inn}\nОГРН: {company.Ogrn}\nФактический адрес: {company.FactAddress}", Text(Resource.Id.contactscompanytext));
            AppFixture.Click(Resource.Id.contactspublicoferbtn);
            // The public offer opens as a view intent with the link from the server.
            AppFixture.WaitForLine(mark, "intent android.intent.action.VIEW " + company.PublicOfferLink);
            AppFixture.Click(Resource.Id.contactsphonebtn);
            AppFixture.WaitForLine(mark, "Позвонить нам?");
            AppFixture.Press(DialogButtonType.Positive);
            // Calling asks first; after the positive answer, a dial intent with the company phone
            // is sent.
            AppFixture.WaitForLine(mark, "intent android.intent.action.DIAL tel:" + company.Phone);
        }

        [Fact]
        public async Task NotificationsOffAreRemindedAtMostEvery72Hours()
        {
            var token = await _app.SignIn("ivan", "cake456");
            // Notifications are reported disabled for this test; the finally block turns them back
            // on, so other tests don't meet the reminder.
            NotificationManagerCompat.Enabled = false;
            try
            {
                // With no stored time of the last reminder, the first start must show the
                // reminder.
                Preferences.Remove("UserNotificationAskDT");
                var mark = Runtime.Lines.Count;
                _app.Start(token);
                AppFixture.WaitForLine(mark, "Отключены уведомления");
                AppFixture.Press(DialogButtonType.Positive);
                // The reminder's positive button opens this app's settings screen.
                AppFixture.WaitForLine(mark, "intent android.settings.APPLICATION_DETAILS_SETTINGS package:");

                mark = Runtime.Lines.Count;
                _app.Start(token);
                // A second start right away must not remind again, because the last reminder is
                // within the interval.
                Assert.DoesNotContain(Runtime.Lines.Skip(mark), l => l.Contains("Отключены уведомления"));

                // A last reminder 73 hours back is past the 72-hour interval, so the next start
                // reminds again; mark is still the one from before the second start, whose lines
                // held no reminder, so only the new reminder can match.
                Preferences.Set("UserNotificationAskDT", DateTime.Now.AddHours(-73).ToString());
                _app.Start(token);
                AppFixture.WaitForLine(mark, "Отключены уведомления");
            }
            finally
            {
                NotificationManagerCompat.Enabled = true;
            }
        }
    }
}
