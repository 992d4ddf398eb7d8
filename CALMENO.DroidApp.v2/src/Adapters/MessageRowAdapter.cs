/*
 * Lists the user's text messages. Each row has date, unread-dot, title and text views.
 * MessageViewHolder fills them from the message and is handed the tap callback, which takes a
 * Guid. SetMessages swaps in a new list and rebinds every row.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Android.Content;
using System;
using System.Collections.Generic;
using CALMENO.ClassLibrary;

namespace CALMENO.DroidApp.v2.Adapters
{
    class MessageRowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        List<UserTextMessage> userMessages;
        Action<Guid> messageClickAction;

        /// <summary>
        /// A null or empty list gives zero rows.
        /// </summary>
        public override int ItemCount => userMessages == null || userMessages.Count == 0 ? 0 : userMessages.Count;

        public MessageRowAdapter(List<UserTextMessage> userMessages, Action<Guid> action)
        {
            this.userMessages = userMessages;
            messageClickAction = action;
        }

        /// <summary>
        /// Replaces the list reference and redraws all rows; a null list shows nothing.
        /// </summary>
        public void SetMessages(List<UserTextMessage> userMessages)
        {
            this.userMessages = userMessages;
            NotifyDataSetChanged();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewholder = (MessageViewHolder)holder;
            var message = userMessages[position];
            viewholder.SetMessageInfo(message);
            // The callback is handed to the holder on every bind rather than once at creation.
            viewholder.SetAction(messageClickAction);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.message_row, parent, false);

            var date = itemView.FindViewById<TextView>(Resource.Id.message_date);
            var unread = itemView.FindViewById<ImageView>(Resource.Id.message_dot);
            var title = itemView.FindViewById<TextView>(Resource.Id.message_title);
            var text = itemView.FindViewById<TextView>(Resource.Id.message_text);

            var holder = new MessageViewHolder(itemView)
            {
                messageDate = date,
                messageUnread = unread,
                messageTitle = title,
                messageText = text
            };
            return holder;
        }
    }
}
