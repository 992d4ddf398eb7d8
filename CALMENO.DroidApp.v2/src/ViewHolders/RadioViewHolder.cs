/*
 * Holds one radio row of a list and routes clicks on the row, its title or its description to the
 * callback with the row's current id. The caller assigns the public view fields before calling
 * SetEvents and SetParams, which read them without checks.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace CALMENO.DroidApp.v2.ViewHolders
{
    public class RadioViewHolder : RecyclerView.ViewHolder
    {
        public int id;
        public AppCompatRadioButton radio;
        public TextView radioTitle;
        public EditText radioText;
        Action<int> itemclickAction;
        public RadioViewHolder(View view, Action<int> itemclickAction) : base(view)
        {
            view.Click += (e, a) =>
            {
                ClickAction();
            };
            this.itemclickAction = itemclickAction;
        }

        private void ClickAction()
        {
            if (itemclickAction != null)
            {
                itemclickAction.Invoke(id);
            }
        }

        /// <summary>
        /// Call once per holder: each call adds another pair of handlers, so a second call makes
        /// one click on the title or description invoke the callback twice.
        /// </summary>
        public void SetEvents()
        {
            radioTitle.Click += (e, a) =>
            {
                ClickAction();
            };
            radioText.Click += (e, a) =>
            {
                ClickAction();
            };
        }

        public void SetParams(int id, bool selected, string title, string desc)
        {
            // The id is read at click time, so rebinding the holder sends its later clicks with
            // the new item's id.
            this.id = id;
            radioTitle.Text = title;
            radioText.Visibility = ViewStates.Visible;
            radioText.Text = desc;
            radio.Checked = selected;
        }

        internal void SetParams(int id, bool selected, string title)
        {
            this.id = id;
            radioTitle.Text = title;
            radioText.Visibility = ViewStates.Gone;
            radio.Checked = selected;
        }
    }
}
