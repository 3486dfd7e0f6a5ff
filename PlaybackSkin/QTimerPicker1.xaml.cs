/*
 * A time-of-day picker that shows CurrentTime in hour, minute and optional second text boxes and
 * lets the user edit it by typing or with the mouse wheel. Every change to CurrentTime goes
 * through CurrentTimePropertyChange, which refreshes the boxes and raises OnTimeChanged. When
 * Enter set m_IsEnter beforehand, it also raises OnEnter and clears the flag. Key handling lets a
 * digit through only if the resulting text stays within two characters and within the field's
 * range. Return runs Enter, which rebuilds a DateTime from CurrentTime's date and the box texts
 * and clamps it to MinDateTime and MaxDateTime. Changing either bound pulls CurrentTime back into
 * range, and the Loaded handler does the first fill of the boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Globalization;

namespace PlaybackSkin
{
    public partial class QTimerPicker1:UserControl
    {


        /// <summary>
        /// Upper bound for CurrentTime; the DateTime.MaxValue default leaves the top open. Its
        /// callback only lowers CurrentTime and never raises it.
        /// </summary>
        public static readonly DependencyProperty MaxDateTimeProperty =
    DependencyProperty.Register("MaxDateTime", typeof(DateTime), typeof(QTimerPicker1),
    new FrameworkPropertyMetadata(DateTime.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(MaxDateTimePropertyChange)));

        /// <summary>
        /// Lower bound for CurrentTime; the DateTime.MinValue default leaves the bottom open. Its
        /// callback only raises CurrentTime.
        /// </summary>
        public static readonly DependencyProperty MinDateTimeProperty =
DependencyProperty.Register("MinDateTime", typeof(DateTime), typeof(QTimerPicker1),
new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(MinDateTimePropertyChange)));

        /// <summary>
        /// The DateTime.Now default is evaluated once, when the property is registered, so every
        /// picker not given a value starts at that same moment. No change callback runs for a
        /// default.
        /// </summary>
        public static DependencyProperty CurrentTimeProperty =
            DependencyProperty.Register("CurrentTime", typeof(DateTime), typeof(QTimerPicker1),
            new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(CurrentTimePropertyChange)));


        /// <summary>
        /// Seconds are hidden by default, but textbox_sec still holds CurrentTime's seconds, so
        /// Enter keeps them when it rebuilds the time.
        /// </summary>
        public static DependencyProperty IsShowSecondProperty =
 DependencyProperty.Register("IsShowSecond", typeof(bool), typeof(QTimerPicker1),
 new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsShowSecondPropertyChange)));

        /// <summary>
        /// Read at the moment Return is pressed; its change callback has no effect of its own.
        /// </summary>
        public static DependencyProperty IsEnableEnterProperty =
         DependencyProperty.Register("IsEnableEnter", typeof(bool), typeof(QTimerPicker1),
         new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IsEnableEnterPropertyChange)));
        /// <summary>
        /// CLR wrapper over the bubbling TimeChangedEvent.
        /// </summary>
        public event RoutedEventHandler OnTimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }

/// <summary>
/// 按确定时
/// 时间值改变时
/// 2010-9-19增加
/// </summary>
        public event RoutedEventHandler OnEnter
        {
            add { AddHandler(EnterEvent, value); }
            remove { RemoveHandler(EnterEvent, value); }
        }
        /// <summary>
        /// Raised once per actual CurrentTime change, after the boxes already show the new value.
        /// </summary>
        public static readonly RoutedEvent TimeChangedEvent = EventManager.RegisterRoutedEvent
    ("OnTimeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QTimerPicker1));


        /// <summary>
        /// Raised once per Enter call, either from the CurrentTime callback or from Enter itself.
        /// </summary>
        public static readonly RoutedEvent EnterEvent = EventManager.RegisterRoutedEvent
        ("OnEnter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QTimerPicker1));


        /// <summary>
        /// Only the time of day is edited here; the date part is kept by Enter, while the mouse
        /// wheel can carry it across midnight.
        /// </summary>
        [System.ComponentModel.CategoryAttribute("QTimerPicker1")]
        public DateTime CurrentTime
        {
            get
            {
                return (DateTime)GetValue(CurrentTimeProperty);
            }
            set
            {
                SetValue(CurrentTimeProperty, value);
            }
        }
        [System.ComponentModel.CategoryAttribute("QTimerPicker1")]
        public DateTime MaxDateTime
        {
            get { return (DateTime)GetValue(MaxDateTimeProperty); }
            set { SetValue(MaxDateTimeProperty, value); }
        }
        [System.ComponentModel.CategoryAttribute("QTimerPicker1")]
        public DateTime MinDateTime
        {
            get { return (DateTime)GetValue(MinDateTimeProperty); }
            set { SetValue(MinDateTimeProperty, value); }
        }
        [System.ComponentModel.CategoryAttribute("QTimerPicker1")]
        public bool IsShowSecond
        {
            get
            {
                return (bool)GetValue(IsShowSecondProperty);
            }
            set
            {
                SetValue(IsShowSecondProperty, value);
            }
        }
        [System.ComponentModel.CategoryAttribute("QTimerPicker1")]
        public bool IsEnableEnter
        {
            get
            {
                return (bool)GetValue(IsEnableEnterProperty);
            }
            set
            {
                SetValue(IsEnableEnterProperty, value);
            }
        }


        /// <summary>
        /// 进入按钮消息值改变时
        /// </summary>
        /// <param name="org"></param>
        /// <param name="args"></param>
        private static void IsEnableEnterPropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            (org as QTimerPicker1).UpdateIsEnableEnter();
        }


        /// <summary>
        /// Order matters: the boxes are refreshed before OnTimeChanged, so handlers read matching
        /// text, and OnEnter follows OnTimeChanged only for changes started by Enter.
        /// </summary>
        private static void CurrentTimePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 picker = (org as QTimerPicker1);
            picker.UpdateCurrentTime();
            RoutedEventArgs e = new RoutedEventArgs(TimeChangedEvent);
            picker.RaiseEvent(e);

            // Clearing the flag here tells Enter not to raise OnEnter a second time.
            if (picker.m_IsEnter)
            {
                RoutedEventArgs e2 = new RoutedEventArgs(EnterEvent);
                picker.RaiseEvent(e2);
                picker.m_IsEnter = false;
            }

        }

        /// <summary>
        /// Assigning CurrentTime here re-enters CurrentTimePropertyChange, so the boxes update and
        /// OnTimeChanged is raised for the clamp.
        /// </summary>
        private static void MaxDateTimePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 picker = (org as QTimerPicker1);
            if (picker.CurrentTime > picker.MaxDateTime)
            {
                picker.CurrentTime = picker.MaxDateTime;
            }
        }

        /// <summary>
        /// Mirrors MaxDateTimePropertyChange for the lower bound.
        /// </summary>
        private static void MinDateTimePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 picker = (org as QTimerPicker1);
            if (picker.CurrentTime < picker.MinDateTime)
            {
                picker.CurrentTime = picker.MinDateTime;
            }
        }

        /// <summary>
        /// Shows or collapses the seconds box and its separator.
        /// </summary>
        private static void IsShowSecondPropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            (org as QTimerPicker1).UpdateIsShowSecond();
        }

        /// <summary>
        /// InitializeComponent creates the named boxes, but they stay empty until uu_Loaded fills
        /// them.
        /// </summary>
        public QTimerPicker1()
        {
            this.InitializeComponent();
        }
        private void UpdateIsEnableEnter()
        {
        }
        /// <summary>
        /// Collapsed rather than Hidden, so the second separator and box give up their layout
        /// space.
        /// </summary>
        private void UpdateIsShowSecond()
        {
            if (IsShowSecond)
            {
                textblock_split2.Visibility = Visibility.Visible;
                textbox_sec.Visibility = Visibility.Visible;
            }
            else
            {
                textblock_split2.Visibility = Visibility.Collapsed;
                textbox_sec.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// "HH" gives 24-hour, two-digit text in the invariant culture, so 9:05:07 becomes "09",
        /// "05" and "07".
        /// </summary>
        private void UpdateCurrentTime()
        {
            this.textbox_hour.Text = CurrentTime.ToString("HH", DateTimeFormatInfo.InvariantInfo);
            this.textbox_min.Text = CurrentTime.ToString("mm", DateTimeFormatInfo.InvariantInfo);
            this.textbox_sec.Text = CurrentTime.ToString("ss", DateTimeFormatInfo.InvariantInfo);
        }

        private void textbox_hour_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Simulates the box text after the key: it removes any selection, inserts the digit at the
        /// caret, then checks the field's range from Tag and a two-character limit. Example: in an
        /// hour box holding "2" with the caret at the end, key 4 gives "24" &gt; 23 and is refused,
        /// while key 3 gives "23" and passes. With "12" fully selected, key 5 gives "5" and passes.
        /// </summary>
        private bool Check(int data, TextBox textbox)
        {
            bool is_access = true;

            string h = textbox_hour.Text;
            string m = textbox_min.Text;
            string s = textbox_sec.Text;

            string text = textbox.Text;
            // Typing replaces selected text, so the selection is removed before the digit is
            // inserted.
            if (textbox.SelectionLength > 0)
            {
                text = text.Remove(textbox.SelectionStart, textbox.SelectionLength);
            }
            text = text.Insert(textbox.CaretIndex, data.ToString());
            // Tag values are matched case-insensitively; any other tag only gets the length check
            // below.
            switch (textbox.Tag.ToString().ToUpperInvariant())
            {
                case "HOUR":
                    if (int.Parse(text) > 23)
                    {
                        is_access = false;
                    }
                    break;
                case "MIN":
                    if (int.Parse(text) > 59)
                    {
                        is_access = false;
                    }
                    break;
                case "SEC":
                    if (int.Parse(text) > 59)
                    {
                        is_access = false;
                    }
                    break;
                default:
                    break;
            }
            // Applies to every field. Example: "12" with the caret at the end plus key 5 gives
            // "125" and is refused.
            if (text.Length > 2)
            {
                is_access = false;
            }
            return is_access;
        }

        /// <summary>
        /// Marking a key handled in this preview stage keeps it from reaching the TextBox. The
        /// handler takes the box from sender and its field from Tag, so it can serve all three
        /// boxes.
        /// </summary>
        private void textbox_hour_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    {
                        TextBox textbox = sender as TextBox;
                        // The digit keys are consecutive in the Key enum, so Key.D7 minus Key.D0
                        // gives 7. The numpad case below works the same way.
                        int data = (int)e.Key;
                        if (!Check(data - (int)Key.D0, textbox))
                        {
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    {
                        TextBox textbox = sender as TextBox;
                        int data = (int)e.Key;
                        if (!Check(data - (int)Key.NumPad0, textbox))
                        {
                            e.Handled = true;
                        }
                        break;
                    }
                // Return is always swallowed, even when IsEnableEnter is false and no commit
                // happens.
                case Key.Return:
                    if (IsEnableEnter)
                        Enter();
                    e.Handled = true;
                    break;
                // Back, Left, Right and Delete pass to the TextBox unchecked, so deleting can
                // leave a box empty or one digit long.
                case Key.Back:

                    break;
                case Key.Left:

                    break;
                case Key.Right:

                    break;
                case Key.Delete:

                    break;
                // Any other key, including Tab and letters, is swallowed.
                default:
                    e.Handled = true;
                    break;
            }


        }

        /// <summary>
        /// Joins CurrentTime's date with the box texts into one string for DateTime.TryParse.
        /// Example: boxes "7", "30" and "15" give 07:30:15 on the same date, then the result is
        /// clamped. Because the parsed value has whole seconds, a CurrentTime with fractional
        /// seconds changes on the first Enter even with untouched boxes.
        /// </summary>
        public  void Enter()
        {
            string ymd = CurrentTime.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
            // Set before the assignment below, so CurrentTimePropertyChange knows to raise
            // OnEnter.
            m_IsEnter = true;

            DateTime dt;
            if (DateTime.TryParse(string.Format("{0} {1}:{2}:{3}", ymd, textbox_hour.Text, textbox_min.Text, textbox_sec.Text), out dt))
            {
                // Clamps instead of rejecting, so an out-of-range entry commits the nearest bound.
                if (dt > MaxDateTime)
                {
                    dt = MaxDateTime;
                }
                else if (dt < MinDateTime)
                {
                    dt = MinDateTime;
                }
            }
            else
            {
                // When the text does not parse, the boxes are restored from CurrentTime and the
                // same value is assigned, which raises no change.
                UpdateCurrentTime();
                dt = CurrentTime;
            }
            this.CurrentTime = dt;
            // An unchanged time raises no property change, so OnEnter is raised and the flag cleared here.
            if (m_IsEnter)
            {
                RaiseEvent(new RoutedEventArgs(EnterEvent));
                m_IsEnter = false;
            }

        }

        /// <summary>
        /// A positive Delta subtracts one unit and a negative Delta adds one. Add* carries across
        /// fields and days, so 23:10 plus one hour becomes 00:10 on the next date. A step that
        /// would leave [MinDateTime, MaxDateTime] is dropped rather than clamped, and an unknown
        /// Tag leaves dt unchanged.
        /// </summary>
        private void textbox_hour_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            textbox.Focus();
            int delta = -1;
            if (e.Delta < 0)
            {
                delta = 1;

            }
            DateTime dt = CurrentTime;
            switch (textbox.Tag.ToString().ToUpperInvariant())
            {
                case "HOUR":
                    dt = this.CurrentTime.AddHours(delta);
                    break;
                case "MIN":
                    dt = this.CurrentTime.AddMinutes(delta);
                    break;
                case "SEC":
                    dt = this.CurrentTime.AddSeconds(delta);
                    break;
                default:
                    break;
            }
            if (MinDateTime <= dt && dt <= MaxDateTime)
            {
                this.CurrentTime = dt;
            }
        }

        /// <summary>
        /// Needed because the default CurrentTime and IsShowSecond never run their change
        /// callbacks, so nothing else fills the boxes or sets second visibility at startup.
        /// </summary>
        private void uu_Loaded(object sender, RoutedEventArgs e)
        {

            UpdateCurrentTime();

            UpdateIsShowSecond();

        }
         
        /// <summary>
        /// True only between Enter setting it and the point where OnEnter is raised; it ties an
        /// Enter call to exactly one OnEnter.
        /// </summary>
        private bool  m_IsEnter = false;
    }
}
