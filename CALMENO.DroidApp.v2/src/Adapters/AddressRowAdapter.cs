/*
 * Shows the user's addresses as radio rows. Each row's radio is checked when the address Id equals
 * the stored selected id. OnCreateViewHolder builds an AddressViewHolder and gives it two
 * callbacks. A tap on the row or on its title records the tapped id, forwards it to the caller's
 * selection callback and rebinds every row. The delete callback only forwards the id, so any
 * change to the list is up to the caller.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using CALMENO.DroidApp.v2.Static;
using CALMENO.DroidApp.v2.ViewHolders;

namespace CALMENO.DroidApp.v2.Adapters
{
    class AddressRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        /// <summary>
        /// Holds an address Id rather than a row position; OnBindViewHolder compares it with
        /// UserAddress.Id.
        /// </summary>
        List<UserAddress> userAddresses;
        int selectedAddress;
        Action<int> selectionAction;
        Action<int> deleteAction;
        public AddressRowAdapter(List<UserAddress> userAddresses, int selectedAddress, Action<int> selectionAction, Action<int> deleteAction) : base()
        {
            this.userAddresses = userAddresses;
            this.selectedAddress = selectedAddress; 
            this.selectionAction = selectionAction;
            this.deleteAction = deleteAction;
        }

        public override int ItemCount
        {
            get
            {
                // A null list and an empty list both give zero rows, so OnBindViewHolder is never
                // asked to index into either.
                return userAddresses == null || userAddresses.Count <= 0 ? 0 : userAddresses.Count ;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            UserAddress address = userAddresses[position];
            // The city and a comma-space are prepended only when the city is present. For example,
            // city "A" with address "B" shows "A, B", while an empty city shows just "B".
            string cityaddress = string.IsNullOrEmpty(address.cityaddress) ? string.Empty : address.cityaddress + ", ";

            var viewholder = (AddressViewHolder)holder;
            // The last argument shows the delete button only when more than one address is listed,
            // so a lone address has no remove button.
            viewholder.SetParams(address.Id, address.Id == selectedAddress, cityaddress + address.addressstring, ItemCount > 1);

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.shopping_addressitemview, parent, false);

            var radiobutton = itemView.FindViewById<RadioButton>(Resource.Id.shipping_addressradiobutton);
            var radiotitle = itemView.FindViewById<EditText>(Resource.Id.shipping_addresstitle);
            var removebutton = itemView.FindViewById<IconButtonView>(Resource.Id.shopping_addressremovebutton);

            
            var viewholder = new AddressViewHolder(itemView)
            {
                radio = radiobutton,
                radioTitle = radiotitle,
                removeButton = removebutton
            };
            viewholder.SetActions(
                (int i) =>
                {
                    
                    // The selection is stored before NotifyDataSetChanged, so the full rebind
                    // checks the tapped row and unchecks the one checked before.
                    this.selectedAddress = i;
                    this.selectionAction.Invoke(i);
                    NotifyDataSetChanged();
                },
                (int i) =>
                {
                    this.deleteAction.Invoke(i);
                }
            );
            return viewholder;
        }


        public class AddressViewHolder : RecyclerView.ViewHolder
        {
            public int id;
            public RadioButton radio;
            public EditText radioTitle;
            public IconButtonView removeButton;

            Action<int> itemclickAction;
            Action<int> deleteAction;
            public AddressViewHolder(View view):base(view)
            {
                // Attached once per holder; ClickAction reads the id field at tap time, so it
                // reports whichever address was bound last.
                view.Click += (object e, EventArgs a) =>
                {
                    ClickAction();

                };
            }

            private void ClickAction()
            {
                // Taps that arrive before SetActions has run do nothing.
                if (itemclickAction != null)
                {
                    itemclickAction(id);
                }
            }

            public void SetActions(Action<int> itemclickAction, Action<int> deleteAction)
            {
                this.itemclickAction = itemclickAction;
                this.deleteAction = deleteAction;
                // radioTitle must already be assigned when this runs. The title is an EditText, so
                // it gets its own handler to make taps on it select the row too.
                radioTitle.Click += (object e, EventArgs a) =>
                {
                    ClickAction();

                };
            }
            public void SetParams(int id, bool selected, string title, bool showdelete)
            {
                this.id = id;
                this.radioTitle.Text = title;
                this.radio.Checked = selected;
                if (showdelete)
                {
                    this.removeButton.Visibility = ViewStates.Visible;
                    // The closure captures this call's id parameter, so the button deletes the
                    // address bound here.
                    this.removeButton.SetParams("Удалить адрес", "\uF1F8",
                    () =>
                    {
                        if (this.deleteAction != null)
                            this.deleteAction(id);
                    }, false, "#ED1C24", "#ED1C24", true, 13f);
                }
                else
                    this.removeButton.Visibility = ViewStates.Invisible;


                

            }
        }
    }
}
