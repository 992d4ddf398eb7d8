/*
 * Shows categories as tiles with a title and a background image fetched in the background. A tap
 * passes the category's Id to a callback. Each tile is sized at creation to half of GUI.WidthPx,
 * with a height of 0.63 times that width.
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
    public class CategoryRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        public List<Category> categories;
        public Action<int> categorySelectedAction;

        public override int ItemCount { get => categories == null || categories.Count <= 0 ? 0 : categories.Count; }

        public CategoryRowAdapter(List<Category> categories, Action<int> selectedAction) : base()
        {
            this.categories = categories;
            categorySelectedAction = selectedAction;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var category = this.categories[position];
            var categoryHolder = (CategoryRowView)holder;
            categoryHolder.category = category;
            categoryHolder.title.Text = category.Name;

            
            string fileName = category.BackgroundIcon;
            // The icon URL comes from the category's BackgroundIcon file name.
            string url = App.Store.CategoryIconUrl(fileName);
            // The check against categoryHolder.category drops an image that arrives after the tile
            // has been rebound to another category.
            Task.Run(async () => await GUI.SetAsyncBitmap(categoryHolder.image, url, true, () => categoryHolder.category == category));
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.categoryrowview, parent, false);

            // Both sizes are fixed once per created view, not per bind. For example, 1080 gives
            // tiles 540 wide and (int)(540 * 0.63) = 340 tall.
            var width = itemView.LayoutParameters.Width = GUI.WidthPx / 2;
            var height = itemView.LayoutParameters.Height = (int)(width * 0.63f);


            var image = itemView.FindViewById<ImageView>(Resource.Id.category_image);
            var text = itemView.FindViewById<TextView>(Resource.Id.category_title);
            var holder = new CategoryRowView (itemView, categorySelectedAction) { image = image, title = text};
            return holder;
        }
    }
    public class CategoryRowView : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public Category category;
        public ImageView image;
        public TextView title;

        public CategoryRowView(View view, Action<int > categorySelectedAction) : base(view)
        {
            view.Click += (object sender, EventArgs e) => { 
                // Taps before the first bind are ignored; the callback gets the category Id, not
                // the position.
                if (categorySelectedAction != null && category != null)
                {
                    categorySelectedAction.Invoke(category.Id);
                }
            };
        }
    }

}
