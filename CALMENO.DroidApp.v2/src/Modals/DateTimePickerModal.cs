/*
 * Lets the user pick a date and then one of that date's time intervals, using two wheel pickers in
 * an AlertDialog, and writes the pair to App.Store when apply is tapped. A caller first loads the
 * dates and the starting selection with SetIntervals or SetIntervalsAndSelections, then calls
 * ShowDialog, which reads those fields directly. The handlers share two pieces of state: the
 * selected date object and the selected interval Id. Turning the date wheel rebuilds the interval
 * wheel for the new date. It keeps the interval Id if that date has an interval with the same Id,
 * and otherwise falls back to the date's first interval.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using CALMENO.ClassLibrary;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Static;
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace CALMENO.DroidApp.v2.Modals
{
    public class DateTimePickerModal
    {
        private Activity act;
        private List<DateIntervals> dateIntervals;
        private DateIntervals selecteddate;
        /// <summary>
        /// The interval is tracked by Id, not by wheel index, so a choice can carry across dates
        /// whose lists differ in order and length.
        /// </summary>
        private int selectedintervalId;

        private NumberPicker datepicker, intervalpicker;

        private Action aftersetaction;

        public DateTimePickerModal(Activity act)
        {
            this.act = act;
        }

        /// <summary>
        /// Starts on the first date and its first interval, so it needs a non-empty list whose
        /// first date has intervals. This path sets no after-apply callback.
        /// </summary>
        public void SetIntervals (List<DateIntervals> di)
        {
            dateIntervals = di;
            selecteddate = dateIntervals.First();
            selectedintervalId = selecteddate.Intervals.First().Id;
        }

        /// <summary>
        /// Restores an earlier choice. The date is matched by exact DateTime equality and falls
        /// back to the first date. The interval is matched by Id within that date and falls back to
        /// the date's default interval; for example, a saved Id 7 that the matched date lacks
        /// yields DefaultInterval's Id.
        /// </summary>
        public void SetIntervalsAndSelections(List<DateIntervals> di, DateTime date, Interval interval, Action afteraction)
        {
            dateIntervals = di;
            selecteddate = dateIntervals.Where(d => d.Date == date).FirstOrDefault();
            if (selecteddate == null)
                selecteddate = dateIntervals.First();

            var selint = selecteddate.Intervals.Where(i => i.Id == interval.Id).FirstOrDefault();
            if (selint != null)
                selectedintervalId = selint.Id;
            else
                selectedintervalId = selecteddate.DefaultInterval.Id;

            aftersetaction = afteraction;
        }

        public void ShowDialog()
        {
            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(act);
            View layout = act.LayoutInflater.Inflate(Resource.Layout.modal_datetimepicker, null);

            datepicker = layout.FindViewById<NumberPicker>(Resource.Id.cc_modal_datepicker);
            // Picker values are indexes into dateIntervals, so 5 dates give the range 0 to 4, and
            // the formatter turns each index into that date's label.
            datepicker.MaxValue = dateIntervals.Count() - 1;
            datepicker.MinValue = 0;
            string[] datestrings = dateIntervals.Select(di => di.DateString).ToArray();
            datepicker.SetFormatter(new DateTimeFormatter(datestrings));
            datepicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            datepicker.FocusableInTouchMode = false;
            datepicker.Pressed = true;
            // With no displayed values set, the labels come from the formatter.
            datepicker.SetDisplayedValues(null);
            datepicker.WrapSelectorWheel = true;
            // Styles the picker's inner text fields. A child that can't be styled is logged, and
            // the loop moves on to the next one.
            for (int i = 0; i < datepicker.ChildCount; i++)
            {
                try
                {
                    Android.Views.View child = datepicker.GetChildAt(i);
                    EditText editText = child as EditText;
                    editText.SetTextColor (Color.ParseColor("#212121"));
                    editText.SetFilters(new IInputFilter[0]);
                    editText.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
                    datepicker.Invalidate();
                }
                catch (System.Exception)
                {
                    App.Log.LogError("Error setting style to edittext");
                }
            }
            // IndexOf matches the reference held in selecteddate, which was taken from this same
            // list, so the wheel opens on the chosen date.
            datepicker.Value = dateIntervals.IndexOf(selecteddate);
            datepicker.ValueChanged += datepicker_ValueChanged;

            intervalpicker = layout.FindViewById<NumberPicker>(Resource.Id.cc_modal_intervalpicker);
            SetIntervalPicker();
            intervalpicker.ValueChanged += intervalpicker_ValueChanged;

            AppCompatButton applyBtn = layout.FindViewById<AppCompatButton>(Resource.Id.cc_modal_datetimepicker_btn_apply); 
            
            dialogBuilder.SetTitle(string.Empty);
            dialogBuilder.SetView(layout);
            AlertDialog alert = dialogBuilder.Create();
            alert.Show();
            // The background is set after Show, once the dialog's window exists.
            alert.Window.SetBackgroundDrawableResource(Resource.Drawable.cc_form_input_background);

            applyBtn.Click += (e, a) =>
            {
                // The interval is looked up by the tracked Id within the date shown now, so the
                // store gets the pair the two wheels display. The callback runs after the store is
                // set and before the dialog is dismissed.
                App.Store.SetDateInterval(selecteddate.Date, selecteddate.Intervals.Where(i => i.Id == selectedintervalId).FirstOrDefault());

                aftersetaction?.Invoke();

                alert.Dismiss();
            };
        }

        /// <summary>
        /// Rebuilds the interval wheel for selecteddate. Its range is reset to 0..0 before the new
        /// labels and range are applied, because the wheel may still hold the previous date's list.
        /// </summary>
        private void SetIntervalPicker()
        {
            intervalpicker.MaxValue = 0;
            intervalpicker.MinValue = 0;

            // A date without intervals gets them from the store by date. If the store has none
            // either, the list stays as it was.
            if (selecteddate.Intervals == null || selecteddate.Intervals.Count() == 0)
                GetDateIntervals();


            string[] intervalstrings = selecteddate.Intervals.Select(dint => dint.Name).ToArray();
            intervalpicker.SetFormatter(new DateTimeFormatter(intervalstrings));
            intervalpicker.MaxValue = selecteddate.Intervals.Count() - 1;
            intervalpicker.MinValue = 0;
            intervalpicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            intervalpicker.FocusableInTouchMode = false;
            intervalpicker.Pressed = true;
            intervalpicker.SetDisplayedValues(null);
            intervalpicker.WrapSelectorWheel = true;
            for (int i = 0; i < intervalpicker.ChildCount; i++)
            {
                try
                {
                    Android.Views.View child = intervalpicker.GetChildAt(i);
                    EditText editText = child as EditText;
                    editText.SetTextColor(Color.ParseColor("#212121"));
                    editText.SetFilters(new IInputFilter[0]);
                    editText.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
                    intervalpicker.Invalidate();
                }
                catch (System.Exception)
                {
                    App.Log.LogError("Error setting style to edittext");
                }
            }


            // Keeps the current Id when this date has it; otherwise the wheel goes to index 0. For
            // example, moving at Id 4 to a date with Ids 2,4 lands on index 1 with Id 4, while a
            // date with Ids 6,8 lands on index 0 with Id 6.
            var selectedInt = selecteddate.Intervals.Where(i => i.Id == selectedintervalId).FirstOrDefault();
            if (selectedInt == null)
            { 
                intervalpicker.Value = 0;
                selectedintervalId = selecteddate.Intervals.First().Id;
            }
            else
            {
                intervalpicker.Value = selecteddate.Intervals.IndexOf(selectedInt);
                selectedintervalId = selectedInt.Id;
            }
        }

        private void GetDateIntervals()
        {
            // The fetched intervals and default time zone value are copied into the selected date
            // object itself, so later rebuilds for that date find them without asking the store
            // again.
            DateIntervals di = App.Store.DateIntervalsByDate(selecteddate.Date);
            if (di != null && di.Intervals.Any())
            {
                selecteddate.Intervals = di.Intervals;
                selecteddate.DefaultIntervalTZ = di.DefaultIntervalTZ;
            }
        }

        private void datepicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // NewVal is an index into dateIntervals, matching the range that ShowDialog set on the
            // date wheel.
            selecteddate = dateIntervals[e.NewVal];
            SetIntervalPicker();
        }

        private void intervalpicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            selectedintervalId = selecteddate.Intervals[e.NewVal].Id;
        }
    }
}
