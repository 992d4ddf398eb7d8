/*
 * Lists delivery cities as radio rows using the shared RadioViewHolder. The row whose Id equals
 * selectedCityId is checked. A tap calls the caller's selectCity first and then SetSelected.
 * SetSelected stores the id and rebinds all rows, so only the tapped city's radio is checked.
 * Other code can also call SetSelected to change the checked city.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.ClassLibrary.Api;
using System;
using System.Collections.Generic;

namespace CALMENO.DroidApp.v2.Adapters
{
    class CityRowAdapter : RecyclerView.Adapter
    {
        List<DeliveryCityBase> cities;
        Action<int> selectCity;
        /// <summary>
        /// A city Id, compared against DeliveryCityBase.Id on each bind.
        /// </summary>
        int selectedCityId;

        public CityRowAdapter(List<DeliveryCityBase> cities, int selectedCityId, Action<int> selectCity)
        {
            this.cities = cities;
            this.selectedCityId = selectedCityId;
            this.selectCity = selectCity;
        }

        public override int ItemCount
        {
            get
            {
                return cities == null || cities.Count <= 0 ? 0 : cities.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var city = cities[position];

            var viewholder = (ViewHolders.RadioViewHolder)holder;
            viewholder.SetParams(city.Id, city.Id == selectedCityId, city.Name);
            
        }

        public void SetSelected(int selectedCityId)
        {
            this.selectedCityId = selectedCityId;
            this.NotifyDataSetChanged();
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.radiorowview, parent, false);

            var radiobutton = itemView.FindViewById<AppCompatRadioButton>(Resource.Id.shop_radiobutton);
            var radiotitle = itemView.FindViewById<TextView>(Resource.Id.shop_radiotitle);
            var radiotext = itemView.FindViewById<EditText>(Resource.Id.shop_radiotext);
            // Keeps the row's EditText out of nested scrolling, so it does not take part in the
            // list's scrolling.
            radiotext.NestedScrollingEnabled = false;

            var viewholder = new ViewHolders.RadioViewHolder(itemView, (int i) => 
            {
                selectCity(i);
                // The caller's callback runs before the adapter updates its own selection.
                this.SetSelected(i);
            })
            {
                radio = radiobutton,
                radioTitle = radiotitle,
                radioText = radiotext
            };

            // Runs after the initializer above has assigned the radio, title and text views.
            viewholder.SetEvents();
            return viewholder;
        }
    }
}
