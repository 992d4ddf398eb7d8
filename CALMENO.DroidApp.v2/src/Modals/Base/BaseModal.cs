/*
 * Provides a shared bottom-sheet frame for modals: a header with a title, an optional divider line
 * and a close button, plus one content area that is either a ScrollView or a LinearLayout, chosen
 * at construction. Subclasses call base OnCreateView first, then inflate their own layout with
 * Inflater and Container and hand it to AddContentView. OnStart sizes the sheet to nearly the full
 * screen and uses verticalOffset both for the peek height and for the content's bottom margin.
 * CloseWithAction runs the optional closeAction before dismissing, while Close only disposes the
 * active container and dismisses.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Static;
using Button = AndroidX.AppCompat.Widget.AppCompatButton;

namespace CALMENO.DroidApp.v2.Modals.Base
{
    public class BaseModal : Google.Android.Material.BottomSheet.BottomSheetDialogFragment
    {
        /// <summary>
        /// Set from the fragment's Dialog in OnStart and read again in OnPause to dismiss the
        /// sheet.
        /// </summary>
        private Android.App.Dialog dialog;
        private LayoutInflater inflater;
        private ViewGroup container;

        /// <summary>
        /// Tag passed by the subclass constructor and exposed read-only through ModalTag.
        /// </summary>
        private string tag;

        public string ModalTag
        {
            get
            {
                return tag;
            }
        }

        private string title;
        private bool showLine;



        /// <summary>
        /// Distance in dp, subtracted from the screen height to get the peek height and also used
        /// as the content's bottom margin in OnStart.
        /// </summary>
        private int verticalOffset;

        private TextView titletextView;
        private View headerLine;


        /// <summary>
        /// Chooses which of the two content containers receives views and margins; the other
        /// container is hidden.
        /// </summary>
        private bool scrollable;

        /// <summary>
        /// Inflater and Container are captured in OnCreateView, so they are only set once the base
        /// view has been created.
        /// </summary>
        public LayoutInflater Inflater
        {
            get
            {
                return inflater;
            }
        }

        public ViewGroup Container
        {
            get
            {
                return container;
            }
        }

        private ScrollView scrollContainer;
        private LinearLayout linearContainer;

        /// <summary>
        /// Optional callback run by CloseWithAction, which the close button and the header
        /// swipe-down use, before the modal is dismissed.
        /// </summary>
        public Action closeAction;

        public BaseModal(string tag, string title, bool scrollable= true, bool showLine = true, int verticalOffset = 120)
        {
            this.tag = tag;
            this.title = title;
            this.showLine = showLine;
            this.verticalOffset = verticalOffset;
            this.scrollable = scrollable;
        }

        public string Title
        {
            // Only changes the stored title; the header text is read from it in OnCreateView, so
            // setting it later does not update a view already shown.
            set{ title = value; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            this.inflater = inflater;
            this.container = container;

            View view = inflater.Inflate(Resource.Layout.base_modal_layout, container, false);

            // A swipe down on the header closes the modal the same way the close button does,
            // running closeAction first.
            SwipeDownListener onSwipeTouchListener = new SwipeDownListener(() =>
            { 
                CloseWithAction(); 
            }, Activity);

            RelativeLayout header = view.FindViewById<RelativeLayout>(Resource.Id.headercontainer);
            header.SetOnTouchListener(onSwipeTouchListener);

            ImageButton closeButton = view.FindViewById<ImageButton>(Resource.Id.closebutton);
            closeButton.Click += (e, a) =>
            {
               CloseWithAction();
            };

            titletextView = view.FindViewById<TextView>(Resource.Id.headertext);
            titletextView.Text = this.title;

            headerLine = view.FindViewById<View>(Resource.Id.headerline);
            headerLine.Visibility = showLine ? ViewStates.Visible : ViewStates.Gone;

            // Both containers are looked up here, and AddContentView and OnStart depend on these
            // fields, so those calls must come after OnCreateView.
            scrollContainer = view.FindViewById<ScrollView>(Resource.Id.contentScrollView);
            linearContainer = view.FindViewById<LinearLayout>(Resource.Id.contentLinearLayout);

            return view;
        }

        public void AddContentView(View view)
        {
            // A null view is ignored. With scrollable set, the view goes into the ScrollView and
            // the LinearLayout is hidden; otherwise the reverse happens. A ScrollView accepts a
            // single direct child, so a scrollable modal should add one view.
            if (view!=null)
            {
                if (scrollable)
                {
                    linearContainer.Visibility = ViewStates.Gone;
                    scrollContainer.AddView(view);
                }
                else
                {
                    scrollContainer.Visibility = ViewStates.Gone;
                    linearContainer.AddView(view);
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            dialog = Dialog;


            // Sizing is skipped when there is no dialog.
            if (dialog!=null)
            {
                var bottomSheet = dialog.FindViewById(Resource.Id.design_bottom_sheet);
                // MatchParent lets the sheet fill the screen.
                bottomSheet.LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;

                // Peek height is the screen height minus verticalOffset: for a 2000 px screen
                // where 120 dp converts to 360 px, the sheet first shows 1640 px. Width is capped
                // at 96% of the screen (1080 px gives 1036), and dragging is turned off, so the
                // header listener and the close button are the ways to close the sheet.
                Google.Android.Material.BottomSheet.BottomSheetBehavior behavior = (dialog as Google.Android.Material.BottomSheet.BottomSheetDialog).Behavior;
                behavior.PeekHeight = GUI.HeightPx - GUI.ConvertDpToPixels(verticalOffset);
                behavior.MaxWidth = (int)(GUI.WidthPx * 0.96f);
                behavior.Draggable = false;

                RelativeLayout.LayoutParams llparams = null;
                if (scrollable)
                {
                    llparams = (RelativeLayout.LayoutParams)scrollContainer.LayoutParameters;
                }
                else
                {
                    llparams = (RelativeLayout.LayoutParams)linearContainer.LayoutParameters;
                }
                // Margins go only on the active container; the bottom margin equals
                // verticalOffset, so the content ends within the visible peek rather than in the
                // part of the sheet below the screen.
                llparams.SetMargins(GUI.ConvertDpToPixels(5),GUI.ConvertDpToPixels(5),GUI.ConvertDpToPixels(8),GUI.ConvertDpToPixels(verticalOffset));
            }
        }

        

        /// <summary>
        /// Runs closeAction if set, then Close; subclasses call Close directly after a selection,
        /// so closeAction is not run in that case.
        /// </summary>
        public void CloseWithAction()
        {
            if(closeAction!=null)
            {
                closeAction.Invoke();
            }
            Close();
        }

        public void Close()
        {
            // Disposes only the container in use (the linear one when not scrollable) before
            // dismissing the fragment.
            if (scrollable && scrollContainer != null)
            {
                scrollContainer.Dispose();
            }
            else if(linearContainer != null)
            {
                linearContainer.Dispose();
            }
            this.Dismiss();
        }

        public override void OnPause()
        {
            // Dismisses the sheet whenever the fragment pauses, so the modal does not stay open
            // after the screen is left.
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Dismiss();
            }
            base.OnPause();
        }

    }
}
