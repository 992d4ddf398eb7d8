/*
 * Lists gift choices as radio rows with a name, a thumbnail and, optionally, a bonus price. In
 * price mode, a gift whose BonusPrice exceeds totalSum gets a gray radio and ignores taps; other
 * gifts get the blue tint. A gift counts as selected only when both its Gift Id and its Product
 * SKU match the current selection. A tap forwards the GiftSelection to the caller, then
 * SetSelected stores it and rebinds every row.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Adapters
{
    class GiftRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        

        List<GiftSelection> giftSelections;
        GiftSelection giftSelection;
        Action<GiftSelection> selectionAction;
        bool showPrices;
        /// <summary>
        /// The budget each BonusPrice is compared against. With showPrices on and the default of 0,
        /// every gift with a positive price is disabled.
        /// </summary>
        int totalSum;

        public GiftRowAdapter(List<GiftSelection> giftSelections, GiftSelection giftSelection, Action<GiftSelection> selectionAction, bool showPrices = false, int totalSum = 0) : base()
        {
            this.giftSelections = giftSelections;
            this.selectionAction = selectionAction;
            this.giftSelection = giftSelection;
            this.showPrices = showPrices;
            this.totalSum = totalSum;
        }

        public override int ItemCount
        {
            get
            {
                return giftSelections == null || giftSelections.Count <= 0 ? 0 : giftSelections.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var cell = (GiftViewHolder)holder;
            var gift = this.giftSelections[position];
            cell.gift = gift;
            cell.giftName.Text = gift.Product.Name;
            // The thumbnail is dropped if the holder has been rebound to another gift before the
            // download finishes.
            Task.Run(async () => await GUI.SetAsyncBitmap(cell.giftImage, App.Store.ProductThumbUrl(gift.Product.Page), true, () => cell.gift == gift));


            if (showPrices)
            {
                cell.giftPrice.Visibility = ViewStates.Visible;
                cell.giftPrice.Text = $"{ gift.BonusPrice} Б";
                // The comparison is strict. With totalSum 500, a gift priced 600 is disabled and
                // one priced exactly 500 stays enabled.
                cell.Disabled = gift.BonusPrice > totalSum;
                // A gift that costs more than totalSum is drawn unchecked even when it matches the
                // selection.
                cell.giftRadio.Checked = (gift.BonusPrice <= totalSum 
                    && giftSelection != null 
                    && giftSelection.Gift.Id == gift.Gift.Id
                    && giftSelection.Product.SKU == gift.Product.SKU
                    )
                    ? true : false;

            }
            else
            {
                // Disabled is reset explicitly because a recycled holder may still carry true from
                // an earlier price-mode bind.
                cell.Disabled = false;
                cell.giftPrice.Visibility = ViewStates.Gone;
                cell.giftRadio.Checked = (giftSelection != null
                    && giftSelection.Gift.Id == gift.Gift.Id
                    && giftSelection.Product.SKU == gift.Product.SKU
                    )
                    ? true : false;
            }
        }

        /// <summary>
        /// Replaces the selection and rebinds all rows; passing null leaves every radio unchecked.
        /// </summary>
        public void SetSelected(GiftSelection giftSelection)
        {
            this.giftSelection = giftSelection;

            this.NotifyDataSetChanged();
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.giftrowview, parent, false);

            var radioButton = itemView.FindViewById<AppCompatRadioButton>(Resource.Id.gift_itemradio);
            var image = itemView.FindViewById<ImageView>(Resource.Id.gift_itemimage);
            var name = itemView.FindViewById<EditText>(Resource.Id.gift_itemname);
            var price = itemView.FindViewById<TextView>(Resource.Id.gift_itemprice);
            name.NestedScrollingEnabled = false;

            var holder = new GiftViewHolder(itemView, (GiftSelection selection) =>
            {
                selectionAction(selection);
                this.SetSelected(selection);
            })
            {
                giftRadio = radioButton,
                giftImage = image,
                giftName = name,
                giftPrice = price
            };
            // The name is an EditText that takes taps itself, so it is routed to the same
            // ClickAction as the row.
            holder.giftName.Click += (object e, EventArgs a) => { holder.ClickAction(); };
            return holder;
        }
    }


    public class GiftViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public GiftSelection gift;
        public AppCompatRadioButton giftRadio;
        public ImageView giftImage;
        public EditText giftName;
        public TextView giftPrice;

        Action<GiftSelection> itemclickAction;

        private bool _disabled;

        /// <summary>
        /// Only changes the radio's tint between dark gray and blue; the view stays enabled, and
        /// ClickAction is what rejects taps.
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            set {
                _disabled = value;

                if (value)
                {
                    // The tint list maps a single state, enabled, to one color.
                    giftRadio.SupportButtonTintList = new ColorStateList(
                          new int[][] { new int[] { Android.Resource.Attribute.StateEnabled} },
                          new int[] { GUI.Activity.GetColor(Resource.Color.cc_darkgray) });
                }
                else
                {
                    giftRadio.SupportButtonTintList = new ColorStateList(
                          new int[][] { new int[] { Android.Resource.Attribute.StateEnabled } },
                          new int[] { GUI.Activity.GetColor(Resource.Color.cc_blue) });
                }
            
            }
        }


        public GiftViewHolder(View view, Action<GiftSelection> itemclickAction) : base(view)
        {
            view.Click += (object e, EventArgs a) =>
            {
                ClickAction();
            };

            this.itemclickAction = itemclickAction;
        }

        public void ClickAction()
        {
            // Taps on a disabled row stop here, so the caller never receives a gift over the
            // budget.
            if (this.itemclickAction != null && !Disabled)
                itemclickAction(gift);
        }

        
    }
}
