/*
 * Lists personal promo codes, each with its code, discount percent and an apply button. The button
 * hands the code shown in its row to the caller's action.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary;

namespace CALMENO.DroidApp.v2.Adapters
{
    class PersonalPromocodeAdapter : RecyclerView.Adapter
    {
        List<Promocode> promocodes;
        Action<string> clickAction;

        public PersonalPromocodeAdapter(List<Promocode> promocodes, Action<string> clickAction)
        {
            this.promocodes = promocodes;
            this.clickAction = clickAction;
        }

        public override int ItemCount
        {
            get
            {
                // A null list reports zero rows.
                return promocodes != null && promocodes.Count > 0 ? promocodes.Count : 0;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var promocode = promocodes[position];
            var ppholder = holder as PersonalPromocodeHolder;
            // This TextView is also the source of the code passed to clickAction when the button
            // is tapped.
            ppholder.promo.Text = promocode.Promo;
            // The discount is shown negated with a percent sign, so 15 becomes "-15%".
            ppholder.value.Text = $"-{promocode.Discount}%";
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.promocodeRow, parent, false);
            var promo = itemView.FindViewById<TextView>(Resource.Id.promocode_tv);
            var value = itemView.FindViewById<TextView>(Resource.Id.discount_value_tv);
            var button = itemView.FindViewById<Views.IconButtonView>(Resource.Id.viewBasketButton);
            var pch = new PersonalPromocodeHolder(itemView) { promo = promo, value = value, button = button };
            // The button is set up once per holder. Its action reads the promo text at tap time,
            // so a recycled row applies the code it shows now, not the one it showed when created.
            pch.button.SetParams("Применить", "\uf05d", () => { clickAction(pch.promo.Text); }, false, "#ED1C24", "#ED1C24", false, 14f);

            return pch;
        }
    }
    public class PersonalPromocodeHolder : RecyclerView.ViewHolder
    {
        internal TextView promo;
        internal TextView value;
        internal Views.IconButtonView button;

        public PersonalPromocodeHolder(View view) : base(view) { }
    }
}
