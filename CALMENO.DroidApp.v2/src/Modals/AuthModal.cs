/*
 * Drives a sign-in dialog with two flows: a phone flow that requests an SMS code and then trades
 * the number and code for a token, and a login flow that trades a login and password for a token.
 * OnResume builds the views and picks the starting step from the saved authorization state. Each
 * step rewrites the shared fields, title, button text and sendAction, so the one Click handler
 * runs whichever step is current. GetTokenAndEnter runs off the UI thread and passes its outcome
 * to InitLoginOrShowError, which stores the token, syncs and closes. The current state goes back
 * to the owner on dismiss, so a new dialog can resume at code entry.
 */
using System;
using System.Threading.Tasks;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using CALMENO.ClassLibrary.Enums;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using static CALMENO.Logging.Log;
using CALMENO.ClassLibrary.Static;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Newtonsoft.Json;
using CALMENO.DroidApp.v2.Modals.Base;

namespace CALMENO.DroidApp.v2.Modals
{
    public class AuthModal : BaseModal
    {
        /// <summary>
        /// Tabs for the phone flow and the login flow; each Init method marks one of them active
        /// and the other inactive.
        /// </summary>
        LoginSelectorView phoneSelector;
        LoginSelectorView passSelector;

        /// <summary>
        /// Two inputs reused by every step: form1 holds the phone number, login or code, and form2
        /// holds the password and is made visible only by the login flow.
        /// </summary>
        FormInputView form1;
        FormInputView form2;

        AppCompatButton sendForm;
        /// <summary>
        /// Replaced by each step so that the single button click runs the current step; while it is
        /// null, a click does nothing.
        /// </summary>
        Action sendAction;

        Action afterAuthAction;

        /// <summary>
        /// The step the dialog is on; in the code-entry step, Data carries the phone number text.
        /// </summary>
        AuthorizationState authState;
        Action<AuthorizationState> stateChangeAction;

        public AuthModal(string title, Action afterAuthAction, AuthorizationState authState, Action<AuthorizationState> stateChangeAction) : base("Auth", title, true, false, verticalOffset: 120)
        {
            this.afterAuthAction = afterAuthAction;
            this.stateChangeAction = stateChangeAction;
            // A missing state, or one whose ChangeTime is more than 20 minutes old, is replaced by
            // Unknown. For example, a state changed 25 minutes ago opens the phone flow instead of
            // the code step.
            this.authState = authState == null || (DateTime.Now - authState.ChangeTime).TotalMinutes > 20 ? new AuthorizationState() { Type = AuthStateType.Unknown, Data = null } : authState;
            // Resets the state to Unknown, which OnResume maps to the phone flow.
            this.closeAction = () => { this.authState = new AuthorizationState() { Type = AuthStateType.Unknown, Data = null }; };
        }

        public override void OnResume()
        {
            
            base.OnResume();

            // The views are found on each resume and must be assigned before any Init method runs,
            // because every step writes to form1, form2 and sendForm.
            View view = Inflater.Inflate(Resource.Layout.AuthModal, Container, false);

            phoneSelector = view.FindViewById<LoginSelectorView>(Resource.Id.modal_auth_phone_login);
            passSelector = view.FindViewById<LoginSelectorView>(Resource.Id.modal_auth_pass_login);

            phoneSelector.SetParams("по номеру телефона", true, () => { InitPhoneFlow(); });
            passSelector.SetParams("по логину и паролю", false, () => { InitLoginFlow(); });

            form1 = view.FindViewById<FormInputView>(Resource.Id.modal_auth_input1);
            form2 = view.FindViewById<FormInputView>(Resource.Id.modal_auth_input2);

            sendForm = view.FindViewById<AppCompatButton>(Resource.Id.modal_auth_send);

            sendForm.Click += (e, a) =>
            {
                sendAction?.Invoke();
            };

            // A pending SMS code resumes with the stored number, a Login state reopens the login
            // flow, and anything else starts the phone flow; this includes Unknown and
            // WaitingSMSPassPhase1.
            switch (authState.Type)
            {
                case AuthStateType.WaitingSMSPassPhase2:
                    SMSPassRequestPhase2((string) authState.Data);
                    break;
                case AuthStateType.Login:
                    InitLoginFlow();
                    break;
                default:
                    InitPhoneFlow();
                    break;
            }


            AddContentView(view);
        }

        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Reports the step the dialog ended on, so the owner can pass it into a later
            // AuthModal.
            stateChangeAction?.Invoke(authState);
        }

        private void InitLoginFlow()
        {
            phoneSelector.Active = false;
            passSelector.Active = true;

            authState = new AuthorizationState() { Type = AuthStateType.Login, Data = null };

            this.Title = "Вход";
            // Both fields cap input at 40 characters: InputChanged undoes any edit that makes the
            // text longer than that.
            form1.SetParams("Логин", "Имя пользователя(логин)", 0, 3, 40, "Логин");
            form1.InputChanged = (i) =>
            {
                if (i.Length > 40) form1.ResetToPrevious();
            };

            form2.SetParams("Пароль", "Ваш пароль", 1, 3, 40, "Пароль");
            form2.InputChanged = (i) =>
            {
                if (i.Length > 40) form2.ResetToPrevious();
            };

            form2.Visibility = ViewStates.Visible;

            sendForm.Text = "Войти";

            // Validates first, then reads the values into locals on the UI thread before fetching
            // the token on a background task.
            sendAction = () =>
            {
                var error = GetFormError();

                if (error == null)
                {
                    string login = form1.Value;
                    string pass = form2.Value;

                    //Sending for token
                    Task.Run(async () =>
                    {
                        await GetTokenAndEnter(login, pass, false);
                    });
                }
                else
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка заполнения", error);
                }
            };
        }

        private void InitPhoneFlow()
        {
            passSelector.Active = false;
            phoneSelector.Active = true;

            authState = new AuthorizationState() { Type = AuthStateType.WaitingSMSPassPhase1, Data = null };

            this.Title = "Вход или регистрация";
            // Keeps a phone number between 2 and 12 characters: text shorter than 2 is reset to
            // the field's prefix, and an edit past 12 is rolled back.
            form1.SetParams("Номер телефона", "Номер телефона", 2, 12, 12, "Номер телефона");
            form1.InputChanged = (i) =>
            {
                if (i.Length < 2)
                {
                    form1.ResetToPrefix();
                    return;
                }

                if (i.Length > 12) form1.ResetToPrevious();
            };

            // Because form2 is Invisible rather than Visible, GetFormError skips it.
            form2.Visibility = ViewStates.Invisible;

            sendForm.Text = "Отправить код";

            sendAction = () =>
            {
                var error = GetFormError();

                if (error == null)
                {
                    form1.Resign();
                    var number = Tools.GetPhoneNumberFromString(form1.Value);

                    // Declared outside both delegates so the request delegate can store the
                    // response and the completion delegate can read it.
                    RESTResponse rr = null;

                    //Sending for SMS password
                    Task.Run(async () =>
                    {
                        await GUI.OperationPWFunc(null, 
                            async () => {
                                rr = await App.Store.Profile.RequestSMSPassword(number);
                            },
                             () => {
                                 // OK and PreconditionFailed both move on to the code step.
                                 // MethodNotAllowed is reported as too many requests, NotFound as
                                 // an unregistered number, and any other status as a generic
                                 // error; in each of those cases the dialog stays on the phone
                                 // step.
                                 if (rr.HttpStatusCode != System.Net.HttpStatusCode.OK &&
                                     rr.HttpStatusCode != System.Net.HttpStatusCode.PreconditionFailed)
                                 {
                                     if (rr.HttpStatusCode == System.Net.HttpStatusCode.MethodNotAllowed)
                                     {
                                         Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Превышено количество запросов. Выполните запрос позднеее");
                                         return;
                                     }

                                     if (rr.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
                                     {
                                         Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Номер не зарегистрирован. Проверьте правильность номера или пройдите процедуру регистрации.");
                                         return;
                                     }

                                     Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Произошла ошибка.Выполните запрос позднеее");
                                     return;

                                 }

                                 // Stores the raw field text, not the parsed number, as the state
                                 // data; GetTokenAndEnter parses it again before requesting the
                                 // token.
                                 SMSPassRequestPhase2(form1.Value);
                             });

                    });
                }
                else
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка заполнения", error);
                }
                
            };
        }

        private void SMSPassRequestPhase2(string number)
        {
            // Recording the number in the state lets a dialog reopened within 20 minutes return
            // straight to this step.
            authState = new AuthorizationState { Type = AuthStateType.WaitingSMSPassPhase2, Data = number };

            form1.SetParams("Код подтверждения", null, 3, 6, 10, "Код подтверждения");
            form2.Visibility = ViewStates.Invisible;
            // InputChanged rolls back any edit that makes the code longer than 8 characters.
            form1.InputChanged = (i) =>
            {
                if (i.Length > 8) form1.ResetToPrevious();
            };

            sendForm.Text = "Вход";

            sendAction = () =>
            {
                var error = GetFormError();

                if (error == null)
                {
                    string code = form1.Value;

                    //Sending for token
                    Task.Run(async () =>
                    {
                        await GetTokenAndEnter(number, code, true);
                    }
                    );
                }
                else
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка заполнения", error);
                }
            };

            form1.SetInputFirstRespontder();
        }

        

        /// <summary>
        /// loginOrNumber and passOrCode are the phone number and code when sms is true, and the
        /// login and password otherwise. The progress modal is shown here and hidden in
        /// InitLoginOrShowError.
        /// </summary>
        private async Task GetTokenAndEnter(string loginOrNumber, string passOrCode, bool sms)
        {
            // Both branches record their outcome here so that one call to InitLoginOrShowError
            // reports it; token stays empty whenever error is set.
            bool error = false;
            string errortext = string.Empty;

            string token = string.Empty;

            // UI work is posted to the UI thread because this method runs inside Task.Run; the
            // Show here is paired with the Hide in InitLoginOrShowError.
            GUI.Activity.RunOnUiThread(() =>
            {
                GUI.PWModal.Show();
            });

            if (sms)
            {
                RESTResponse rr = await App.Store.Profile.RequestTokenBySMS(Tools.GetPhoneNumberFromString(loginOrNumber), passOrCode);

                // Only the SMS branch catches exceptions, including a response body that fails to
                // deserialize. Any status other than OK is reported as a wrong or expired code.
                try
                {
                    if (rr.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                        TokenResponse resp = JsonConvert.DeserializeObject<TokenResponse>(rr.ResponseData);

                        if (resp != null && !string.IsNullOrEmpty(resp.Token))
                        {
                            token = resp.Token;
                        }
                        else
                        {
                            error = true;
                            errortext = "Ошибка проверки кода.\nПовторите позднее.";
                        }
                    }
                    else
                    {
                        error = true;
                        errortext = "Неверный код или код устарел.\nПроверьте правильность ввода кода или запросите новый.";                       
                    }
                }
                catch (Exception e)
                {
                    error = true;
                    errortext = "Что-то пошло не так.\nПовторите позднее.";
                    App.Log.LogError("Error " + e.Message);
                }
            }
            else
            {
                RESTResponse rr = await App.Store.Profile.RequestTokenByLogin(loginOrNumber, passOrCode);

                // For a login, OK with a non-empty token succeeds, NotFound means an unknown user
                // and Unauthorized means a wrong login or password. Anything else, including OK
                // without a token, gets a generic try-later message.
                if (rr.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    TokenResponse resp = JsonConvert.DeserializeObject<TokenResponse>(rr.ResponseData);

                    if (resp != null && !string.IsNullOrEmpty(resp.Token))
                    {
                        token = resp.Token;
                    }
                    else
                    {
                        error = true;
                        errortext = "Ошибка проверки логина и пароля. Попробуйте позже";
                    }
                }
                else
                if (rr.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    error = true;
                    errortext = "Нет пользователя с таким логином";
                }
                else
                if (rr.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    error = true;
                    errortext = "Неверный логин или пароль";
                }
                else
                {
                    error = true;
                    errortext = "Ошибка проверки логина и пароля. Попробуйте позже";
                }
                
            }

            InitLoginOrShowError(token, error, errortext);
        }

        internal void InitLoginOrShowError(string token, bool error, string errortext)
        {
            // Hides the progress modal on both outcomes. On error it only shows the message and
            // leaves the dialog open for another attempt.
            GUI.Activity.RunOnUiThread(() =>
            {
                GUI.PWModal.Hide();
            });

            if (error)
            {
                GUI.Activity.RunOnUiThread(() =>
                {
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", errortext);
                });

                return;
            }
            else
            {
                // The token is saved in preferences under UserToken and set on the REST client,
                // and demo mode is turned off, all before the full sync starts.
                Xamarin.Essentials.Preferences.Set("UserToken", token);
                App.REST.Token = token;
                App.DemoMode = false;

                //Enter to App
                Task.Run(async () =>
                {
                    // FullSync runs under the progress wrapper. After it, the app switches to the
                    // catalog, refreshes the badge, runs the caller's follow-up action and closes
                    // this dialog.
                    await GUI.OperationPWAction(null,
                        () => {
                            GUI.FullSync();
                        },
                        () => {
                            GUI.Activity.SwitchToNavigationItem(Classes.FragmentType.Catalog);
                            GUI.UpdateBadge();

                            afterAuthAction?.Invoke();
                    
                            Close();
                        });
                });
            }
        }

        private string GetFormError()
        {
            // Checks form1 first, so when both fields are invalid only form1's error is shown;
            // returns null when every visible field is valid.
            if (!form1.Valid) return form1.Error;

            if (form2.Visibility == ViewStates.Visible && !form2.Valid) return form2.Error;

            return null;
        }
    }
}
