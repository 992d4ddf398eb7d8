/*
 * Lets the user pick one of their saved addresses, add one or delete one, and reports the pick
 * through the caller's action. selectedAddress holds the chosen address id, with 0 meaning none.
 * The adapter's select callback updates it, and its remove callback goes through RemoveAddress,
 * which asks for confirmation, calls the store and then updates the list and adapter. The final
 * button passes selectedAddress on only when the list is non-empty and an address is chosen.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Modals
{
    internal class SelectAddressModal : BaseModal
    {
        /// <summary>
        /// Public and rewritten by the row adapter's select callback; the final button treats 0 as
        /// no selection.
        /// </summary>
        public int selectedAddress;
        private AddressRowAdapter addressAdapter;
        private List<UserAddress> userAddresses;
        private Action<int> action;
        private Action addaddressAction;
        private Action addressRemoveAfterAction;

        public SelectAddressModal(string tag, string title, List<UserAddress> userAddresses, int selectedAddress, Action<int> action, Action addaddressAction, Action addressRemovedAction) : base(tag, title, false, true, 120)
        {
            this.selectedAddress = selectedAddress;
            this.userAddresses = userAddresses;
            this.action = action;
            this.addaddressAction = addaddressAction;
            addressRemoveAfterAction = addressRemovedAction;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            View inflatedView = Inflater.Inflate(Resource.Layout.modalselectaddress, Container, false);

            RecyclerView addresslist = inflatedView.FindViewById<RecyclerView>(Resource.Id.selectaddressaddress_RV);
            addresslist.SetLayoutManager(new LinearLayoutManager(Activity));
            // Removal is wired only when the caller supplied addressRemovedAction; without it, the
            // remove callback does nothing.
            addressAdapter = new AddressRowAdapter(userAddresses, selectedAddress, (aid) =>
            {
                selectedAddress = aid;
            }, (aid) =>
            {
                if (addressRemoveAfterAction != null)
                    RemoveAddress(aid, addressRemoveAfterAction);
            });
            addresslist.SetAdapter(addressAdapter);
            addresslist.NestedScrollingEnabled = false;

            IconButtonView addaddress = inflatedView.FindViewById<IconButtonView>(Resource.Id.selectadresdesaveaddress);
            // Tapping only calls addaddressAction if one was given; this modal does not refresh
            // its list afterwards.
            addaddress.SetParams("Добавить адрес", "\uF067", () =>
            {
                if (addaddressAction != null)
                    addaddressAction();
            },
            false, "#ED1C24", "#ED1C24", false,16);

            Button selectaddress = inflatedView.FindViewById<Button>(Resource.Id.selectadrfinalbtn);
            selectaddress.Click += (object sender, EventArgs e) =>
            {
                // With no addresses, an error is shown and the modal stays open. If addresses
                // exist but selectedAddress is 0, the error returns before Close. Otherwise the
                // action, if any, gets the id and the modal closes.
                if (userAddresses.Any())
                {
                    if (selectedAddress == 0)
                    {
                        Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Адрес не выбран");
                        return;
                    }
                    else
                    {
                        if (action != null)
                            action(selectedAddress);
                    }

                    Close();
                }
                else
                    Alerts.ShowInfoMessage(GUI.Activity, "Ошибка", "Нет доабвленных адресов для выбора");
            };

            AddContentView(inflatedView);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        private void RemoveAddress(int id, Action actionOnSuccessDelete)
        {
            Alerts.ShowDialogMessage(GUI.Activity, "Удаление адреса", "Действительно удалить адрес?", "Удалить", () =>
            {
                bool result = false;
                
                // The address and its position are captured before the async call, because the
                // index is needed for NotifyItemRemoved after the item has left the list.
                var address = userAddresses.First(a => a.Id == id);
                int index = userAddresses.IndexOf(address);

                Task.Run(async () =>
                {
                    // The first callback sets result from the store call. The second updates the
                    // local list and adapter without checking result; only the follow-up action
                    // depends on result being true.
                    await GUI.OperationPWFunc(null, async () =>
                    {
                        result = await App.Store.Profile.RemoveAddress(id);
                    }, () =>
                    {
                        userAddresses.Remove(address);
                        // A removed address can no longer be the one passed on by the final button.
                        if (selectedAddress == id)
                            selectedAddress = 0;

                        // Uses the captured index; for example, removing the third of five
                        // addresses notifies position 2.
                        addressAdapter.NotifyItemRemoved(index);

                        if (result && actionOnSuccessDelete != null)
                            actionOnSuccessDelete();
                    });
                });
            });
        }
    }
}
