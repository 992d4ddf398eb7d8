/*
 * Shows address suggestions as text rows and passes the tapped HintAddress to a callback. Both the
 * row view and its EditText respond to taps. The holder keeps the hint bound last, so either
 * handler reports the suggestion shown at tap time.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;

namespace CALMENO.DroidApp.v2.Adapters
{
    class HintRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        public List<HintAddress> hints;
        Action<HintAddress> hintclickAction;

        public override int ItemCount { get => hints == null || hints.Count <= 0 ? 0 : hints.Count; }

        public HintRowAdapter(List<HintAddress> hints, Action<HintAddress> hintclickAction)
        {
            this.hints = hints;
            this.hintclickAction = hintclickAction;
        }
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            HintAddress hint = hints[position];
            var hintholder = (HintRowView)holder;
            hintholder.hint = hint;
            // A null address string is shown as empty text.
            hintholder.hintET.Text = hint.addressstring ?? "";
            hintholder.itemclickAction = this.hintclickAction;

        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.irregular_order_hintrowview, parent, false);

            var edittext = itemView.FindViewById<EditText>(Resource.Id.shipping_hintaddress);

            var holder = new HintRowView(itemView, hintclickAction) { hintET = edittext };


            // The EditText takes taps itself, so it gets a handler that reads holder.hint at tap
            // time and calls the adapter's callback.
            holder.hintET.Click += (object e, EventArgs a) => { hintclickAction(holder.hint); } ;
            return holder;
        }

    }

    class HintRowView : RecyclerView.ViewHolder
    {

        public HintAddress hint;
        public EditText hintET;
        public Action<HintAddress> itemclickAction;

        public HintRowView(View view, Action<HintAddress> itemclickAction) : base(view)
        {
            // Row taps before any bind, while hint is null, are ignored.
            view.Click += (object sender, EventArgs e) => { if (itemclickAction != null && this.hint != null)
                    itemclickAction(hint); };
        }
    }
}
