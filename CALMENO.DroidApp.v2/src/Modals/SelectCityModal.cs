/*
 * Lets the user pick a city from the store's available cities in a non-scrollable bottom sheet and
 * reports the chosen id through selectCityAction when the continue button is pressed. The
 * adapter's callback only updates selectedCityId, so nothing is reported before continue, which
 * invokes the callback and closes without running closeAction.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using Button = AndroidX.AppCompat.Widget.AppCompatButton;

namespace CALMENO.DroidApp.v2.Modals
{
    class SelectCityModal : BaseModal
    {
        View contentLayout;
        RecyclerView citysRV;
        CityRowAdapter cityadapter;
        int selectedCityId;

        Action<int> selectCityAction;

        public SelectCityModal(string title, Action<int> selectCityAction) : base("SelectCity", title, false, true, 120)
        {
            this.selectCityAction = selectCityAction;
            // Starts from the store's selected city, falling back to id 2 when that id is 0.
            selectedCityId = App.Store.SelectedCity.Id == 0 ? 2 : App.Store.SelectedCity.Id;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            // The content layout is built here but only added to the base container in OnResume.
            contentLayout = inflater.Inflate(Resource.Layout.selectcity_modal, Container, false);

            citysRV = contentLayout.FindViewById<RecyclerView>(Resource.Id.selectcityRecyclerView);
            citysRV.SetLayoutManager(new LinearLayoutManager(Activity));
            cityadapter = new CityRowAdapter(App.Store.AvailableCitys, selectedCityId, i =>
            {
                selectedCityId = i;
            });
            citysRV.SetAdapter(cityadapter);

            Button continueBtn = contentLayout.FindViewById<Button>(Resource.Id.continuebutton);
            continueBtn.Click += (e, a) =>
            {
                // selectCityAction is invoked without a null check, so the constructor must be
                // given one.
                selectCityAction.Invoke(selectedCityId);
                Close();
            };

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            this.AddContentView(contentLayout);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();
        }

    }
}
