/*
 * Shows banners as image rows and passes the tapped Banner to a callback supplied at construction.
 * The adapter stores the bound banner on the holder. Both the click handler and the image loader
 * read that field, so a recycled row acts on the banner it shows now.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALMENO.DroidApp.v2.Adapters
{
    public class BannerRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        List<Banner> banners;
        Action<Banner> bannerClickAction;

        public BannerRowAdapter(List<Banner> banners, Action<Banner> bannerClickAction) : base()
        {
            this.banners = banners;
            this.bannerClickAction = bannerClickAction;
        }

        public override int ItemCount
        {
            get
            {
                return this.banners == null || this.banners.Count <= 0 ? 0 : this.banners.Count;

            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var banner = this.banners[position];
            var bannerHolder = (BannerRowView)holder;

            bannerHolder.banner = banner;

            // The image loads on a background task. The final lambda lets the loader check that
            // the holder still shows this banner, so a late download is not applied to a row
            // rebound in the meantime.
            Task.Run(async () => await GUI.SetAsyncBitmap(bannerHolder.imageView, banner.imageRediz, true, () => bannerHolder.banner == banner));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.bannerrowview,parent, false);
            var image = itemView.FindViewById<ImageView>(Resource.Id.banner_image);

            var holder = new BannerRowView(itemView, bannerClickAction) { imageView = image };
            return holder;
        }
    }

    public class BannerRowView : RecyclerView.ViewHolder
    {
        public ImageView imageView;
        public Banner banner;
        public BannerRowView(View view, Action<Banner> bannerClickAction) : base(view)
        {
            view.Click += (object sender, EventArgs e) =>
             {
                 // Taps before the first bind, while banner is still null, are ignored.
                 if (bannerClickAction != null && this.banner != null)
                     bannerClickAction(banner);
            };
        }
    }
}
