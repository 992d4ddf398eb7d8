/*
 * Shows a list of gift options in a modal and hands the chosen one to a callback when apply is
 * tapped. The row adapter receives the options, the current choice, the price flag and the total.
 * It reports each row tap back through a lambda that replaces the held choice, and apply passes
 * that choice on and closes the modal. The content is built once in OnCreateView but attached in
 * OnResume.
 */
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace CALMENO.DroidApp.v2.Modals
{
    class GiftModal : BaseModal
    {
        View contentLayout;

        RecyclerView giftsRV;
        GiftRowAdapter giftAdapter;

        List<GiftSelection> giftSelections;
        /// <summary>
        /// Current choice. It starts as the constructor's value and is replaced by each row tap, so
        /// applying without a tap returns the initial choice.
        /// </summary>
        GiftSelection giftSelection;

        Action<GiftSelection> action;

        bool showprices;
        int totalsum;

        public GiftModal(string title, List<GiftSelection> giftSelections, GiftSelection giftSelection, Action<GiftSelection> action, bool showprices = false, int totalsum = 0) : base("GiftModal", title, true, true, 120)
        {
            this.giftSelections = giftSelections;
            this.action = action;

            this.giftSelection = giftSelection;

            this.showprices = showprices;
            this.totalsum = totalsum;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            contentLayout = inflater.Inflate(Resource.Layout.modal_gifts, Container, false);

            giftsRV = contentLayout.FindViewById<RecyclerView>(Resource.Id.cc_modal_gifts_rv);

            giftsRV.SetLayoutManager(new LinearLayoutManager(Activity));

            giftAdapter = new GiftRowAdapter(giftSelections, giftSelection, (g) => { giftSelection = g; }, showprices, totalsum);
            giftsRV.SetAdapter(giftAdapter);


            AppCompatButton applyBtn = contentLayout.FindViewById<AppCompatButton>(Resource.Id.cc_modal_gifts_btn_apply);
            applyBtn.Click += (e, a) =>
            {
                // The modal closes either way. The callback runs only when both a choice and a
                // callback exist, so a null choice closes without notifying anyone.
                if (giftSelection != null && action != null)
                    action(giftSelection);

                Close();
            };

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Attaches the layout built in OnCreateView; this runs on every resume, not only the
            // first.
            AddContentView(contentLayout);
        }
    }

}
