/*
 * Edits a DateTimeItem with a date picker, a time picker or both, depending on the item's Date and
 * Time switches. The read flag guards the two-way binding. It is cleared while CreateImpl, Refresh
 * or a change handler writes to a picker, so the change events raised by those writes are not
 * pushed back into the model. User edits go to SetDate or SetTime, and when the model rejects one,
 * the picker is reset to the model's current value.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters
{
    public class DateTimeAdapter : InputAdapter
    {
        DateTimeItem model;
        DralavanDatePicker datePicker;
        DralavanTimePicker timePicker;
        /// <summary>
        /// True while picker events should be forwarded to the model.
        /// </summary>
        bool read = true;

        public DateTimeAdapter(DateTimeItem item) : base(item)
        {
            model = item;
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            read = false;
            IList<View> result = new List<View>();

            View eh = CreateLabel(res);
            if (eh != null)
            {
                result.Add(eh);
            }

            if (model.Date)
            {
                datePicker = new DralavanDatePicker()
                {
                    Style = (Style)res["DatePickerStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Format = "D",
                    IsEnabled = (model.InputFlags & DateTimeItem.Flags.READONLY) == 0,
                    Image = "view_date"
                };

                // NoFuture caps the date at the current moment and takes precedence. NoPast sets
                // the current moment as the minimum only when NoFuture is absent. Both bounds use
                // DateTime.Now as of when the views are built.
                if ((model.InputFlags & DateTimeItem.Flags.NoFuture) != 0)
                {
                    datePicker.MaximumDate = DateTime.Now;
                }
                else if ((model.InputFlags & DateTimeItem.Flags.NoPast) != 0)
                {
                    datePicker.MinimumDate = DateTime.Now;
                }

                datePicker.DateSelected += OnDateChanged;
                result.Add(datePicker);
            }

            if (model.Time)
            {
                // When both pickers are shown, a bottom margin separates the date picker from the
                // time picker below it.
                if (datePicker != null)
                {
                    datePicker.Margin = new Thickness(0, 0, 0, LibStyles.Dims[11]);
                }

                timePicker = new DralavanTimePicker {
                    Style = (Style)res["TimePickerStyle"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsEnabled = (model.InputFlags & DateTimeItem.Flags.READONLY) == 0,
                    Format = "t"
                };
                // The time picker is observed through PropertyChanged, which OnPropertyChanged
                // filters down to the Time property.
                timePicker.PropertyChanged += OnPropertyChanged;
                result.Add(timePicker);
            }
            read = true;
            return result;
        }

        protected override void RemoveImpl()
        {
            datePicker = null;
            timePicker = null;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            read = false;
            if (datePicker != null)
            {
                datePicker.Date = model.GetDateTime();
                datePicker.IsEnabled = model.HasState(UIFlags.Enabled);
            }

            if (timePicker != null)
            {
                timePicker.Time = model.GetDateTime().TimeOfDay;
                timePicker.IsEnabled = model.HasState(UIFlags.Enabled);
            }

            base.Refresh(flag);
            read = true;
        }

        public void OnDateChanged(object sender, DateChangedEventArgs e)
        {
            if (read)
            {
                read = false;
                // A rejected date is undone by writing the model's value back. read stays false
                // meanwhile, so that write is not handled again here.
                if (!model.SetDate(e.NewDate))
                {
                    datePicker.Date = model.GetDateTime();
                }
                read = true;
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (read && e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                // A Time equal to TimeSpan.MinValue is not passed to the model.
                if (timePicker.Time != TimeSpan.MinValue)
                {
                    read = false;
                    if (!model.SetTime(timePicker.Time))
                    {
                        timePicker.Time = model.GetDateTime().TimeOfDay;
                    }
                    read = true;
                }
            }
        }
    }
}
