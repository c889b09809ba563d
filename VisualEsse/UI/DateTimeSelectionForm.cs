/*
 * Lets the user pick a date and time within the range of an assigned time context. Pressing Apply
 * replaces the picked value with what TimeContextUtils.GetNearestTime returns for that context,
 * then raises DateTimeChanged, which fires even when no context is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
    /// <summary>
    /// Picks a date and time within the time context; Apply snaps it to the context's steps and
    /// raises DateTimeChanged.
    /// </summary>
    public class DateTimeSelectionForm : Form
    {
        private readonly DateTimePicker picker = new DateTimePicker();
        private ITimeContext timeContext;

        public event EventHandler DateTimeChanged;

        public DateTimeSelectionForm()
        {
            Text = "Date and time";
            ClientSize = new Size(240, 72);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = "yyyy-MM-dd HH:mm";
            picker.SetBounds(8, 8, 224, 24);
            Button apply = new Button { Text = "Apply" };
            apply.SetBounds(156, 40, 76, 24);
            apply.Click += delegate { Apply(); };
            Controls.AddRange(new Control[] { picker, apply });
        }

        public DateTime Value
        {
            get { return picker.Value; }
            set { picker.Value = value; }
        }

        public ITimeContext TimeContext
        {
            set
            {
                timeContext = value;
                // The context is stored even when its range lies outside what the picker can show;
                // in that case the picker keeps its previous bounds.
                if (value != null && value.TimeMin >= DateTimePicker.MinimumDateTime && value.TimeMax <= DateTimePicker.MaximumDateTime)
                {
                    // MinDate is dropped to the floor first so that setting MaxDate can never fall
                    // below the old MinDate, which the picker rejects. With old bounds starting at
                    // day 10 and a new range of days 1 to 3, setting MaxDate first would throw.
                    picker.MinDate = DateTimePicker.MinimumDateTime;
                    picker.MaxDate = value.TimeMax;
                    picker.MinDate = value.TimeMin;
                }
            }
        }

        private void Apply()
        {
            if (timeContext != null)
                picker.Value = TimeContextUtils.GetNearestTime(timeContext, picker.Value);
            if (DateTimeChanged != null)
                DateTimeChanged(this, EventArgs.Empty);
        }
    }
}
