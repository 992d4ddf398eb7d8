/*
 * Shows a birth-date picker made of three wheels for day, month and year inside an alert dialog,
 * and reports the chosen date through dateSelected when the confirm button is pressed.
 * selectedDate is the shared state: each wheel change rebuilds it from the new value and the other
 * two parts. Month and year changes also clamp the day to the new month's length and rebuild the
 * day wheel. ShowDialog must assign the pickers before any Set method configures them.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using CALMENO.DroidApp.v2.Classes;
using CALMENO.DroidApp.v2.Static;

namespace CALMENO.DroidApp.v2.Modals
{
    public class BirthDayPickerModal
    {
        Activity act;
        DateTime selectedDate;

        /// <summary>
        /// Rebuilt by SetDayPicker for the current month, so it holds between 28 and 31 entries.
        /// </summary>
        Dictionary<int, string> days;
        NumberPicker dayPicker;

        /// <summary>
        /// Keys 1 to 12 match DateTime.Month and serve as the month wheel's values, while the names
        /// are what the wheel displays.
        /// </summary>
        Dictionary<int, string> months;
        NumberPicker monthPicker;

        /// <summary>
        /// Year keys are the wheel values, and each year is shown as its plain number.
        /// </summary>
        Dictionary<int, string> years;
        NumberPicker yearPicker;

        Action<DateTime> dateSelected;

        public BirthDayPickerModal(Activity act, DateTime? selectedDate, Action<DateTime> dateSelected)
        {
            months = new Dictionary<int, string>()
            {
                {1, "Январь" },
                {2, "Февраль" },
                {3, "Март" },
                {4, "Апрель" },
                {5, "Май" },
                {6, "Июнь" },
                {7, "Июль" },
                {8, "Август" },
                {9, "Сентябрь" },
                {10, "Октябрь" },
                {11, "Ноябрь" },
                {12, "Декабрь" },
            };

            this.act = act;
            // Without a given date, the picker starts 18 years before now.
            this.selectedDate = selectedDate == null ? DateTime.Now.AddYears(-18) : selectedDate.Value;

            years = new Dictionary<int, string>();

            // Covers the year 80 years before now up to, but not including, the year 12 years
            // before now; with a current year N, that is N-80 through N-13.
            for (int year = DateTime.Now.AddYears(-80).Year; year < DateTime.Now.AddYears(-12).Year; year++)
            {
                years.Add(year, year.ToString());
            }

            this.dateSelected = dateSelected;
        }

        
        public void ShowDialog()
        {
            var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(act);

            View view = act.LayoutInflater.Inflate(Resource.Layout.BirthDayPicker, null);

            dayPicker = view.FindViewById<NumberPicker>(Resource.Id.birth_day_picker_day);

            SetDayPicker();

            dayPicker.ValueChanged += (e, num) =>
            {
                var selectedDay = num.NewVal;
                // The day wheel only offers days of the current month, so combining the new day
                // with the current month and year into ddMMyyyy gives a real date.
                selectedDate = DateTime.ParseExact($"{selectedDay:00}{selectedDate.Month:00}{selectedDate.Year}", "ddMMyyyy", CultureInfo.InvariantCulture);
            };

            monthPicker = view.FindViewById<NumberPicker>(Resource.Id.birth_day_picker_month);

            SetMonthPicker();

            monthPicker.ValueChanged += (e, num) =>
            {
                var selectedMonth = num.NewVal;
                var daysInMonth = DateTime.DaysInMonth(selectedDate.Year, selectedMonth);
                string date = string.Empty;
                // Clamps the day when the new month is shorter; for example, day 31 moved to a
                // 30-day month becomes day 30.
                if (daysInMonth < selectedDate.Day)
                {
                    date = $"{daysInMonth:00}{selectedMonth:00}{selectedDate.Year}";
                }
                else
                {
                    date = $"{selectedDate.Day:00}{selectedMonth:00}{selectedDate.Year}";
                }

                selectedDate = DateTime.ParseExact(date, "ddMMyyyy", CultureInfo.InvariantCulture);

                // The day wheel is rebuilt because the month's length may have changed.
                SetDayPicker();
            };

            yearPicker = view.FindViewById<NumberPicker>(Resource.Id.birth_day_picker_year);

            SetYearPicker();

            yearPicker.ValueChanged += (e, num) =>
            {
                var selectedYear = num.NewVal;
                var daysInMonth = DateTime.DaysInMonth(selectedYear, selectedDate.Month);
                string date = string.Empty;
                // A year change matters for February: day 29 in a leap year, moved to a non-leap
                // year, becomes day 28.
                if (daysInMonth < selectedDate.Day)
                {
                    date = $"{daysInMonth:00}{selectedDate.Month:00}{selectedYear}";
                }
                else
                {
                    date = $"{selectedDate.Day:00}{selectedDate.Month:00}{selectedYear}";
                }
                selectedDate = DateTime.ParseExact(date, "ddMMyyyy", CultureInfo.InvariantCulture);

                SetDayPicker();
            };

            var confirmButton = view.FindViewById<AppCompatButton>(Resource.Id.birth_day_picker_button);

            builder.SetTitle(string.Empty);
            builder.SetView(view);

            var alert = builder.Create();
            alert.Show();

            alert.Window.SetBackgroundDrawableResource(Resource.Drawable.corner_drawable);

            // Confirming passes the date as the wheels last rebuilt it, and this is the only place
            // that calls dateSelected.
            confirmButton.Click += (e, a) =>
            {
                dateSelected?.Invoke(selectedDate);
                alert.Dismiss();
            };
        }

        private void SetYearPicker()
        {
            // The range comes from the year keys, and the formatter maps each value to its text
            // through the dictionary.
            yearPicker.MaxValue = years.Keys.Max();
            yearPicker.MinValue = years.Keys.Min();
            yearPicker.SetFormatter(new DictionaryFormatter(years));
            yearPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            yearPicker.FocusableInTouchMode = false;
            yearPicker.Pressed = true;

            yearPicker.SetDisplayedValues(null);
            yearPicker.WrapSelectorWheel = true;

            // Each EditText child gets a text color, a size and an empty filter list. A child that
            // is not an EditText throws on the null cast result; the exception is only logged, and
            // styling goes on with the remaining children.
            for (int i = 0; i < yearPicker.ChildCount; i++)
            {
                try
                {
                    var child = yearPicker.GetChildAt(i);
                    var etYearPicker = child as EditText;
                    etYearPicker.SetTextColor(Color.ParseColor("#212121"));
                    etYearPicker.SetFilters(new IInputFilter[0]);
                    etYearPicker.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
                    yearPicker.Invalidate();
                }
                catch (Exception)
                {
                    App.Log.LogError("Error setting style to edittext");
                }
            }

            yearPicker.Value = selectedDate.Year;
            // A year outside the wheel's span is shown as the wheel moved it, so the date takes
            // that year too.
            selectedDate = selectedDate.AddYears(yearPicker.Value - selectedDate.Year);
        }

        private void SetMonthPicker()
        {
            monthPicker.MaxValue = months.Keys.Max();
            monthPicker.MinValue = 1;
            monthPicker.SetFormatter(new DictionaryFormatter(months));
            monthPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            monthPicker.FocusableInTouchMode = false;
            monthPicker.Pressed = true;

            monthPicker.SetDisplayedValues(null);
            monthPicker.WrapSelectorWheel = true;

            for (int i = 0; i < monthPicker.ChildCount; i++)
            {
                try
                {
                    var child = monthPicker.GetChildAt(i);
                    var etMonthPicker = child as EditText;
                    etMonthPicker.SetTextColor(Color.ParseColor("#212121"));
                    etMonthPicker.SetFilters(new IInputFilter[0]);
                    etMonthPicker.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
                    monthPicker.Invalidate();
                }
                catch (Exception)
                {
                    App.Log.LogError("Error setting style to edittext");
                }
            }

            monthPicker.Value = selectedDate.Month;
        }

        private void SetDayPicker()
        {
            // Narrows the range to day 1 while the days map and formatter are replaced; the real
            // maximum is set after the formatter.
            dayPicker.MinValue = 1;
            dayPicker.MaxValue = 1;
            days = new Dictionary<int, string>();

            // Builds one entry per day of selectedDate's month; for example, February of a leap
            // year gets 29 entries.
            for (int day = 1; day <= DateTime.DaysInMonth(selectedDate.Year, selectedDate.Month); day++)
            {
                days.Add(day, day.ToString());
            }

            dayPicker.SetFormatter(new DictionaryFormatter(days));

            dayPicker.MaxValue = days.Keys.Max(); ;

            dayPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
            dayPicker.FocusableInTouchMode = false;
            dayPicker.Pressed = true;

            dayPicker.SetDisplayedValues(null);
            dayPicker.WrapSelectorWheel = true;

            for (int i = 0; i < dayPicker.ChildCount; i++)
            {
                try
                {
                    var child = dayPicker.GetChildAt(i);
                    var etdayPicker = child as EditText;
                    etdayPicker.SetTextColor(Color.ParseColor("#212121"));
                    etdayPicker.SetFilters(new IInputFilter[0]);
                    etdayPicker.SetTextSize(Android.Util.ComplexUnitType.Dip, 18);
                    dayPicker.Invalidate();
                }
                catch (Exception)
                {
                    App.Log.LogError("Error setting style to edittext");
                }
            }

            // The callers have already clamped the day to the month's length, so it falls inside
            // the new range.
            dayPicker.Value = selectedDate.Day;
        }
    }
}
