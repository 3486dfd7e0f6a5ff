/*
 * Lets the user pick a date and a time of day, and hands the combined value back through
 * CurrentDateTime, with IsChange telling the caller whether OK succeeded. Setting CurrentDateTime
 * fills both controls, so it needs the controls the constructor builds.
 */
using System;
using System.Globalization;
using System.Windows;

namespace MultiPlayBack.UI
{
    /// <summary>
    /// Picks a date and an HH:mm:ss time. OK takes them into CurrentDateTime and sets IsChange; a
    /// time that does not parse keeps the window open.
    /// </summary>
    public partial class Window_GotoDateTime : Window
    {
        private DateTime m_CurrentDateTime;

        public Window_GotoDateTime()
        {
            InitializeComponent();
            IsChange = false;
        }

        public DateTime CurrentDateTime
        {
            get { return m_CurrentDateTime; }
            set
            {
                m_CurrentDateTime = value;
                datepicker_date.SelectedDate = value.Date;
                textbox_time.Text = value.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
            }
        }

        public bool IsChange { get; private set; }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DateTime time;
            if (datepicker_date.SelectedDate.HasValue
                && DateTime.TryParseExact(textbox_time.Text, "HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out time))
            {
                // The picked day at midnight plus the parsed time of day: "07:30:00" gives that
                // day at 07:30:00, while "7:30:00" fails the two-digit HH and keeps the window
                // open.
                m_CurrentDateTime = datepicker_date.SelectedDate.Value.Date.Add(time.TimeOfDay);
                IsChange = true;
                Close();
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves IsChange false and CurrentDateTime as last set.
            Close();
        }
    }
}
