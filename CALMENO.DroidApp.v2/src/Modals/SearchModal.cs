/*
 * Product search modal: the user types a query, or dictates one through the microphone button
 * (which this view hides), and starts the search with the search button or an Enter key.
 * ShowSearch runs the store search on a background task while the shared please-wait dialog is
 * shown, then builds the result adapter on the UI thread. Tapping a result passes the adapter's
 * value to showProduct and closes the modal. The clear button empties the query and hides the
 * results, and CheckForClearBtn keeps that button visible only while the input has text.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using static Android.Views.View;

namespace CALMENO.DroidApp.v2.Modals
{
    internal class SearchModal : BaseModal, IOnKeyListener
    {
        private Action<int> showProduct;
        private EditText searchinput;
        private RecyclerView searchresults;
        private TextView clearsearchbtn;
        /// <summary>
        /// Starts empty and is replaced by each search's result.
        /// </summary>
        private List<Product> results;

        public SearchModal(string title, Action<int> showProduct) : base("SearchModal", title, true, true, 120)
        {
            this.showProduct = showProduct;
            results = new List<Product>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            View inflatedView = Inflater.Inflate(Resource.Layout.modalsearch, Container, false);

            clearsearchbtn = inflatedView.FindViewById<TextView>(Resource.Id.clearsearchbtn);
            // Emptying the text fires TextChanged, which hides the clear button again through
            // CheckForClearBtn.
            clearsearchbtn.Click += (object sender, EventArgs e) =>
            {
                searchresults.Visibility = ViewStates.Gone;
                searchinput.Text = string.Empty;
            };

            TextView searchbtn = inflatedView.FindViewById<TextView>(Resource.Id.searchbtn);
            TextView micbtn = inflatedView.FindViewById<TextView>(Resource.Id.micbtn);
            searchinput = inflatedView.FindViewById<EditText>(Resource.Id.searcheditext);

            searchbtn.Click += (object sender, EventArgs e) =>
            {
                ShowSearch();
                Resign();
            };

            micbtn.Click += (object sender, EventArgs e) =>
            {
                string mic = Android.Content.PM.PackageManager.FeatureMicrophone;

                if (mic == Android.Content.PM.PackageManager.FeatureMicrophone)
                {
                    try
                    {
                        // The callback is stored before recognition starts, so it is in place when
                        // the result comes back. A non-empty result fills the input and hides the
                        // keyboard but does not start a search.
                        App.VoceToTextCompleteAction = () =>
                        {
                            if (!string.IsNullOrEmpty(App.VoiceToTextLastResult))
                            {
                                searchinput.Text = App.VoiceToTextLastResult;
                                Resign();
                            }
                        };

                        StartSpeechToText();
                    }
                    catch (Exception ex)
                    {
                        App.Log.LogError("Smth wrong with voice services w exception " + ex.Message + " " + ex.StackTrace);
                    }
                }
            };
            micbtn.Visibility = ViewStates.Gone;

            searchinput.InputType = Android.Text.InputTypes.ClassText;

            // Routes the input's key events to OnKey, which starts a search on Enter.
            searchinput.SetOnKeyListener(this);

            searchinput.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                CheckForClearBtn();
            };

            searchresults = inflatedView.FindViewById<RecyclerView>(Resource.Id.searchresults);
            searchresults.SetLayoutManager(new LinearLayoutManager(Activity));

            AddContentView(inflatedView);

            return view;
        }

        /// <summary>
        /// Shows the clear button only while the input holds at least one character; null or empty
        /// text hides it.
        /// </summary>
        private void CheckForClearBtn()
        {
            if (searchinput.Text != null && searchinput.Text.Length > 0)
                clearsearchbtn.Visibility = ViewStates.Visible;
            else
                clearsearchbtn.Visibility = ViewStates.Gone;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Brings the clear button in line with whatever text the input holds when the modal
            // resumes.
            CheckForClearBtn();
        }

        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            // Only key-down events count, so one Enter press starts one search. Returning true
            // consumes Enter; every other key returns false and keeps its default handling.
            if (e.Action == KeyEventActions.Down)
            {
                switch (keyCode)
                {
                    case Keycode.Enter:
                    case Keycode.NumpadEnter:
                        {
                            ShowSearch();
                            Resign();
                            return true;
                        }
                    default:
                        break;
                }
            }

            return false;
        }

        private void ShowSearch()
        {
            string searchtext = searchinput.Text.Trim();

            // A blank query starts no search; it only makes the list visible again with whatever
            // adapter it already had.
            if (!string.IsNullOrWhiteSpace(searchtext))
            {
                Task.Run(async () =>
                {
                    // The wait dialog is shown and hidden through RunOnUiThread because this code
                    // runs on a thread-pool task.
                    Activity.RunOnUiThread(() => GUI.PWModal.Show());

                    results = await App.Store.SearchProducts(searchtext);

                    if (results != null && results.Count > 0)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            searchresults.Visibility = ViewStates.Visible;

                            SearchRowAdapter searchadapter = new SearchRowAdapter(results, new Action<int>((i) =>
                            {
                                showProduct(i);
                                Close();
                            }));

                            searchresults.SetAdapter(searchadapter);

                            GUI.PWModal.Hide();
                        });
                    }
                    else
                        Activity.RunOnUiThread(() =>
                        {
                            searchresults.Visibility = ViewStates.Visible;
                            // A null or empty result still replaces the adapter, but the new one
                            // gets a null click action.
                            searchresults.SetAdapter(new SearchRowAdapter(results, null));
                            GUI.PWModal.Hide();
                        });
                });
            }
            else
                searchresults.Visibility = ViewStates.Visible;
        }

        private void StartSpeechToText()
        {
            try
            {
                Intent voiceIntent = new Intent(Android.Speech.RecognizerIntent.ActionRecognizeSpeech);
                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguageModel, Android.Speech.RecognizerIntent.LanguageModelFreeForm);
                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraPrompt, Android.App.Application.Context.GetString(Resource.String.messageSpeakNow));
                // A 1500 ms pause counts as the end of speech for both the complete and
                // possibly-complete thresholds. The minimum input length is 15000 ms, only one
                // result is requested, and the language tag is "ru".
                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1500);
                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputMinimumLengthMillis, 15000);
                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraMaxResults, 1);

                Java.Util.Locale locale = new Java.Util.Locale("ru");

                voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguage, locale.ToString());

                // The result for request code VOICE is handled outside this class, which is
                // expected to fill App.VoiceToTextLastResult and call the stored action.
                Activity.StartActivityForResult(voiceIntent, Constants.VOICE);
            }
            catch (Exception ex)
            {
                App.Log.LogError("Smth wrong while starting speech recognition w exception " + ex.Message + " " + ex.StackTrace);
            }
        }

        public void Resign()
        {
            // Hides the soft keyboard for the input and drops its focus; both the search paths and
            // the dictation callback use this after setting text.
            GUI.HideKeyboard(searchinput);
            searchinput.ClearFocus();
        }
    }
}
