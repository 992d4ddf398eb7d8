/*
 * Holds one message row's views together with the message's id, entity id and type, all filled by
 * SetMessageInfo. Tapping the row calls the action given to SetAction with the message id; when no
 * action is set, taps do nothing. A read message hides the unread marker and uses one text color,
 * while an unread message shows the marker and uses another.
 */
using System;
using System.Globalization;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.DroidApp.v2.Static;
using CALMENO.ClassLibrary.Enums;
using CALMENO.ClassLibrary;

namespace CALMENO.DroidApp.v2.Adapters
{
	public class MessageViewHolder : RecyclerView.ViewHolder
	{
		public Guid messageId;
		public string entityId;
		public MessageType messageType;
		public Action<Guid> clickAction;

		public TextView messageDate;
		public ImageView messageUnread;
		public TextView messageTitle;
		public TextView messageText;
        
		public MessageViewHolder(View view) : base(view)
		{
			// The handler reads clickAction at tap time, so an action set later through SetAction
			// still takes effect.
			view.Click += (e, a) => { ClickAction(); };       
		}

		public void ClickAction()
		{
			if (this.clickAction != null)
				this.clickAction.Invoke(messageId);
		}
		public void SetAction(Action<Guid> clickaction)
		{
			this.clickAction = clickaction;
		}

		public void SetMessageInfo(UserTextMessage message)
		{
			messageId = message.Id;
			entityId = message.EntityId;
			messageType = message.Type;
			// The ru-RU culture gives Russian month names whatever the device locale is.
			messageDate.Text = message.DateTime.ToString("dd MMMM yyyy, HH:mm", CultureInfo.GetCultureInfo("ru-Ru"));
			
			// Both branches set visibility and color, because a recycled holder keeps whatever the
			// previous message left.
			if(message.Read)
			{
				messageUnread.Visibility = ViewStates.Gone;
				messageText.SetTextColor(Color.ParseColor("#646464"));
			}
			else
			{
				messageText.SetTextColor(Color.ParseColor("#212121"));
				messageUnread.Visibility = ViewStates.Visible;
			}

			// A null or empty title hides the title view, and a non-empty one shows it again after
			// trimming.
			if (string.IsNullOrEmpty(message.Title))
				messageTitle.Visibility = ViewStates.Gone;
			else
			{
				messageTitle.Text = message.Title.Trim();
				messageTitle.Visibility = ViewStates.Visible;
			}

			messageText.Text = message.Text.Trim();
		}
	}
}
