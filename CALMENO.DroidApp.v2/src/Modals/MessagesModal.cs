/*
 * Lists the user's text messages in a modal, with a button that marks them all as read. Rows come
 * from MessageRowAdapter, which gets the list and a click callback that takes a message Guid.
 * SetMessages can replace the list later: it updates the adapter once the view exists, and before
 * that only the field that OnCreateView reads. The read-all block is shown only while at least one
 * message is unread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Adapters;
using CALMENO.DroidApp.v2.Modals.Base;
using CALMENO.DroidApp.v2.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALMENO.DroidApp.v2.Modals
{
    class MessagesModal : BaseModal
    {
        List<UserTextMessage> messages;
        Action<Guid> messageClickAction;
        Action readAllAction;

        IconButtonView readAllMsgBtn;
        View readAllLineBreak;

        RecyclerView messagesRV;
        MessageRowAdapter messageRowAdapter;

        public MessagesModal(string title, List<UserTextMessage> messages, Action<Guid> messageClickAction, Action readAllAction) : base("MessagesModal", title, true, true, 120)
        {
            this.messages = messages;
            this.messageClickAction = messageClickAction;
            this.readAllAction = readAllAction;
        }

        /// <summary>
        /// Before OnCreateView the adapter is null, so only the field changes, and the new list is
        /// used when the adapter is built.
        /// </summary>
        public void SetMessages(List<UserTextMessage> messages)
        {
            this.messages = messages;

            if (messageRowAdapter != null)
                messageRowAdapter.SetMessages(messages);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            View contentLayout = Inflater.Inflate(Resource.Layout.modal_messages, Container, false);

            messagesRV = contentLayout.FindViewById<RecyclerView>(Resource.Id.cc_messages_rv);
            messagesRV.SetLayoutManager(new LinearLayoutManager(Activity));
            
            messageRowAdapter = new MessageRowAdapter(messages, messageClickAction);
            messagesRV.SetAdapter(messageRowAdapter);

            // Nested scrolling is turned off so the list does not pass its scrolling to an
            // enclosing scrolling parent.
            messagesRV.NestedScrollingEnabled = false;

            readAllMsgBtn = contentLayout.FindViewById<IconButtonView>(Resource.Id.cc_messages_clear_btn);
            readAllLineBreak = contentLayout.FindViewById<View>(Resource.Id.cc_messages_clear_line);

            // With no unread message, the button and its divider are hidden at once. Otherwise a
            // tap hides them first and then calls the read-all callback, so the block is gone
            // before the callback runs.
            if (messages.Any(m => m.Read == false))
            {
                readAllMsgBtn.SetParams("Отметить все как прочитанные", "\xf046", () => 
                { 
                    HideReadAllBlock();
                    readAllAction();
                });
            }
            else
            {
                HideReadAllBlock();
            }

            AddContentView(contentLayout);

            return view;
        }

        /// <summary>
        /// Hides both the button and the line beneath it. It needs OnCreateView to have run, since
        /// both fields are set there.
        /// </summary>
        internal void HideReadAllBlock()
        {
            readAllMsgBtn.Visibility = ViewStates.Gone;
            readAllLineBreak.Visibility = ViewStates.Gone;
        }

        public override void OnResume()
        {
            base.OnResume();
        }
    }
}
