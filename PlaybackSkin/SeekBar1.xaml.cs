/*
 * A templated seek bar that maps Value in [Minimum, Maximum] to a thumb position along a
 * horizontal or vertical bar. OnApplyTemplate looks up the named template parts and wires mouse
 * handlers to the thumb and the bar. Pressing either part raises OnDragBegin, turns the pointer
 * position into Value through Caulate and captures the mouse. Moving with the left button held
 * keeps updating Value, and release hides the tip and raises OnDragEnd. Each Value change and each
 * size change runs UpdateThumb, which moves the thumb with a TranslateTransform and sizes the
 * first progress part to end at the thumb's centre. Changing Maximum or Minimum rescales Value so
 * it keeps its fraction of the range. An optional adorner holding a Button can show a tip during
 * drags, and derived classes fill it through UpdateThumbTip.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Input;

namespace PlaybackSkin 
{
    /// <summary>
    /// Draws nothing itself; everything visible comes from the template parts found in
    /// OnApplyTemplate.
    /// </summary>
    public class SeekBar1 : Control
    {
        static SeekBar1()
        {

            
            // Makes WPF look up a style keyed by the SeekBar1 type in theme resources; the
            // template parts come from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SeekBar1), new FrameworkPropertyMetadata(typeof(SeekBar1)));
        }



        /// <summary>
        /// Raised on left-button press on the bar or thumb, before Value jumps to the pointer.
        /// </summary>
        public static readonly RoutedEvent OnDragBeginEvent = EventManager.RegisterRoutedEvent
("OnDragBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeekBar1));

        /// <summary>
        /// Raised on left-button release on the bar or thumb, after the last Value update of the
        /// drag.
        /// </summary>
        public static readonly RoutedEvent OnDragEndEvent = EventManager.RegisterRoutedEvent
("OnDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeekBar1));



        /// <summary>
        /// Not two-way by default, unlike Value; its callback rescales Value into the new range.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(SeekBar1),
            new PropertyMetadata(100.0, new PropertyChangedCallback(MaximumPropertyChange)));

        /// <summary>
        /// Its callback keeps Value's fraction of the range when the lower end moves.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
DependencyProperty.Register("Minimum", typeof(double), typeof(SeekBar1),
new PropertyMetadata(0.0, new PropertyChangedCallback(MinimumPropertyChange)));

        /// <summary>
        /// Two-way by default so a bound source follows drags. Values set from code are not
        /// clamped; only Caulate keeps pointer input within the range.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
    DependencyProperty.Register("Value", typeof(double), typeof(SeekBar1),
    new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ValuePropertyChange)));


        /// <summary>
        /// Selects which axis UpdateThumb and Caulate use; Horizontal by default.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
    DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(SeekBar1),
    new PropertyMetadata(System.Windows.Controls.Orientation.Horizontal, new PropertyChangedCallback(OrientationPropertyChange)));



        /// <summary>
        /// Controls whether a tip adorner exists on the thumb; false by default.
        /// </summary>
        public static readonly DependencyProperty IsShowThumbTipProperty =
       DependencyProperty.Register("IsShowThumbTip", typeof(bool), typeof(SeekBar1),
       new PropertyMetadata(false, new PropertyChangedCallback(ShowThumbTipPropertyChange)));

        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public bool IsShowThumbTip
        {
            get { return (bool)GetValue(IsShowThumbTipProperty); }
            set { SetValue(IsShowThumbTipProperty, value); }
        }
        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public Orientation Orientation
        {
            get
            {
                return (System.Windows.Controls.Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }
        /// <summary>
        /// 开始拖动
        /// </summary>
        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public event RoutedEventHandler OnDragBegin
        {
            add { AddHandler(OnDragBeginEvent, value); }
            remove { RemoveHandler(OnDragBeginEvent, value); }
        }

        /// <summary>
        /// 结束拖动
        /// </summary>
        [System.ComponentModel.CategoryAttribute("SeekBar1")]
        public event RoutedEventHandler OnDragEnd
        {
            add { AddHandler(OnDragEndEvent, value); }
            remove { RemoveHandler(OnDragEndEvent, value); }
        }

        /// <summary>
        /// Before the template is applied the thumb part is null and the update does nothing;
        /// OnApplyTemplate calls it again later.
        /// </summary>
        private static void ShowThumbTipPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 item = obj as SeekBar1;
            if (item != null)
            {
                item.UpdateIsShowThumbTip();
            }
        }

        /// <summary>
        /// Runs for every Value change, including each one Caulate makes while dragging, so the
        /// thumb follows the pointer.
        /// </summary>
        private static void ValuePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 item = obj as SeekBar1;
            if (item != null)
            {
                item.UpdateThumb();
            }
        }

        /// <summary>
        /// Template parts are looked up by these exact names. If the thumb or bar part is missing,
        /// the exception from wiring its handlers is caught and written to Trace, and the handlers
        /// after it stay unattached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.SizeChanged += new SizeChangedEventHandler(SeekBar1_SizeChanged);
            try
            {
                m_Border_Progress1 = GetTemplateChild("PART_Border_Prgoress1") as FrameworkElement;
                m_Border_Progress2 = GetTemplateChild("PART_Border_Prgoress2") as FrameworkElement;
                m_Border_SeekThumb = GetTemplateChild("PART_Border_SeekThumb") as FrameworkElement;
                m_Border_SeekBar = GetTemplateChild("PART_Border_SeekBar") as FrameworkElement;
                // Tip and orientation are applied here because their earlier callbacks had no
                // parts to act on.
                UpdateIsShowThumbTip();
                UpdateOrientation();

                m_Border_SeekThumb.MouseLeftButtonDown += new MouseButtonEventHandler(m_Border_SeekThumb_MouseLeftButtonDown);
                m_Border_SeekThumb.MouseLeftButtonUp += new MouseButtonEventHandler(m_Border_SeekThumb_MouseLeftButtonUp);
                m_Border_SeekThumb.MouseMove += new MouseEventHandler(m_Border_SeekThumb_MouseMove);

                m_Border_SeekBar.MouseLeftButtonDown += new MouseButtonEventHandler(m_Border_SeekBar_MouseLeftButtonDown);
                m_Border_SeekBar.MouseMove += new MouseEventHandler(m_Border_SeekBar_MouseMove);
                m_Border_SeekBar.MouseLeftButtonUp += new MouseButtonEventHandler(m_Border_SeekBar_MouseLeftButtonUp);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }


        }

        /// <summary>
        /// The thumb offset is in pixels computed from ActualWidth or ActualHeight, so it is
        /// recomputed whenever the control resizes.
        /// </summary>
        void SeekBar1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumb();
        }
        /// <summary>
        /// 更新拖动提示状态
        /// </summary>
        private void UpdateIsShowThumbTip()
        {
            // When the tip is on, it creates a TooltipAdorner around a new Button, kept collapsed
            // until a press shows it. When the tip is off, it removes every adorner on the thumb,
            // not just this one, and drops the reference so the handlers skip the tip.
            if (m_Border_SeekThumb != null)
            {
                if (IsShowThumbTip == true)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(m_Border_SeekThumb);
                    myAdorner = new TooltipAdorner(m_Border_SeekThumb, new Button());
                   
                    myAdorner.Visibility = Visibility.Collapsed;
                layer.Add(myAdorner);
                }
                else
                {
                    AdornerLayer tempLayer = AdornerLayer.GetAdornerLayer(m_Border_SeekThumb);
                    Adorner[] adorners = tempLayer.GetAdorners(m_Border_SeekThumb);

                    if (adorners != null)
                    {
                        foreach (Adorner myadorner in adorners)
                        {
                            tempLayer.Remove(myadorner);
                        }

                    }
                    myAdorner = null;
                }

            }
        }
        /// <summary>
        /// 更新控件方向
        /// </summary>
        private void UpdateOrientation()
        {
            // Pins the thumb to the start of the active axis and stretches it across the other.
            // Example: a horizontal offset of X 40 becomes Y 40, X 0 after a switch to Vertical.
            // The offset is recomputed from Value at the next UpdateThumb.
            if (m_Border_SeekBar != null && m_Border_SeekThumb != null)
            {
                switch (Orientation)
                {
                    case System.Windows.Controls.Orientation.Horizontal:
                        m_Border_SeekThumb.HorizontalAlignment = HorizontalAlignment.Left;
                        m_Border_SeekThumb.VerticalAlignment = VerticalAlignment.Stretch;
                        TranslateTransform transform =  m_Border_SeekThumb.RenderTransform as TranslateTransform;
                        if (transform != null)
                        {
                            transform.X = transform.Y;
                            transform.Y = 0;
                        }
                        break;
                    case System.Windows.Controls.Orientation.Vertical:

                        m_Border_SeekThumb.HorizontalAlignment = HorizontalAlignment.Stretch;
                        m_Border_SeekThumb.VerticalAlignment = VerticalAlignment.Top;
                        TranslateTransform transform1 = m_Border_SeekThumb.RenderTransform as TranslateTransform;
                        if (transform1 != null)
                        {
                            transform1.Y = transform1.X;
                            transform1.X = 0;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rescales Value so it keeps the same fraction of the range. Example: Min 0, Max 100,
        /// Value 25, and Max changed to 200 gives Value 50. When the old Maximum equals Minimum,
        /// the range has no fraction to keep and Value becomes Minimum.
        /// </summary>
        private static void MaximumPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 item = obj as SeekBar1;
            if (item != null)
            {
                // Assigning Value below re-enters ValuePropertyChange, so the thumb moves to match
                // the rescaled value.
                double new_max = (double)args.NewValue - item.Minimum;
                double old_max = (double)args.OldValue - item.Minimum;
                double new_value = item.Value - item.Minimum;
                new_value = old_max == 0 ? 0 : new_value / old_max;
                new_value *= new_max;
                item.Value = new_value + item.Minimum;
            }
        }
        /// <summary>
        /// Keeps Value's fraction of the range when Minimum moves. Example: Min 0, Max 100, Value
        /// 25, and Min changed to 50: old span 100, new span 50, fraction 0.25, so Value becomes
        /// 0.25 × 50 + 50 = 62.5. When the old Minimum equalled Maximum, Value becomes the new
        /// Minimum.
        /// </summary>
        private static void MinimumPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 item = obj as SeekBar1;
            if (item != null)
            {
                double new_min = item.Maximum - (double)args.NewValue;
                double old_min = item.Maximum - (double)args.OldValue;
                double new_value = item.Value - (double)args.OldValue;
                new_value = old_min == 0 ? 0 : new_value / old_min;
                new_value *= new_min;
                item.Value = new_value + (double)args.NewValue;
            }
        }
        private static void OrientationPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 item = obj as SeekBar1;
            if (item != null)
            {
                item.UpdateOrientation();
            }
        }

        /// <summary>
        /// 更新滑块位置
        /// </summary>
        private void UpdateThumb()
        {
            // Replaces any non-translate RenderTransform on the thumb with a TranslateTransform so
            // both axes can be driven from here.
            if (m_Border_SeekBar != null && m_Border_SeekThumb != null)
            {

                TranslateTransform translate = m_Border_SeekThumb.RenderTransform as TranslateTransform;
                if (translate == null)
                {
                    m_Border_SeekThumb.RenderTransform = translate = new TranslateTransform();
                }
                switch (Orientation)
                {
                    case System.Windows.Controls.Orientation.Horizontal:
                        {
                            // Scales Value to a pixel offset and centres the thumb on it, then
                            // keeps it inside the bar. Example: bar 200 wide, thumb 20, range 0 to
                            // 100. Value 25 gives 50 − 10 = 40, so X is 40 and the progress part
                            // is 50 wide. Value 0 gives −10, so X is 0 and the progress part is 10
                            // wide. Value 100 gives 190, which overflows, so X is 180 and the
                            // progress part is 190 wide. An empty range puts the thumb at the
                            // start.
                            double new_left = Maximum == Minimum ? 0 : m_Border_SeekBar.ActualWidth / (Maximum - Minimum) * (Value - Minimum);
                            new_left -= m_Border_SeekThumb.ActualWidth / 2;
                            if (new_left < 0)
                            {
                                m_Border_Progress1.Width = m_Border_SeekThumb.ActualWidth / 2;
                                translate.X = 0;
                            }
                            else if (m_Border_SeekThumb.ActualWidth + new_left > m_Border_SeekBar.ActualWidth)
                            {
                                m_Border_Progress1.Width = m_Border_SeekBar.ActualWidth - m_Border_SeekThumb.ActualWidth / 2;
                                translate.X = m_Border_SeekBar.ActualWidth - m_Border_SeekThumb.ActualWidth;
                            }
                            else
                            {
                                m_Border_Progress1.Width = new_left + m_Border_SeekThumb.ActualWidth / 2;
                                translate.X = new_left;
                            }
                        }
                        break;
                    case System.Windows.Controls.Orientation.Vertical:
                        {
                            // Same as the horizontal case on the vertical axis; offsets grow
                            // downward from the top, so Minimum sits at the top.
                            double new_top = Maximum == Minimum ? 0 : m_Border_SeekBar.ActualHeight / (Maximum - Minimum) * (Value - Minimum);
                            new_top -= m_Border_SeekThumb.ActualHeight / 2;
                            if (new_top < 0)
                            {
                                m_Border_Progress1.Height = m_Border_SeekThumb.ActualHeight / 2;
                                translate.Y = 0;
                            }
                            else if (m_Border_SeekThumb.ActualHeight + new_top > m_Border_SeekBar.ActualHeight)
                            {
                                m_Border_Progress1.Height = m_Border_SeekBar.ActualHeight - m_Border_SeekThumb.ActualHeight / 2;
                                translate.Y = m_Border_SeekBar.ActualHeight - m_Border_SeekThumb.ActualHeight;
                            }
                            else
                            {
                                m_Border_Progress1.Height = new_top + m_Border_SeekThumb.ActualHeight / 2;
                                translate.Y = new_top;
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Passes the current axis to the tip adorner on each reposition.
                if (myAdorner != null)
                {
                    myAdorner.Orientation = Orientation;
                }
            }
        }

        /// <summary>
        /// 根据一个鼠标在滑动条的位置计算滑块应该在的位置，并且设置滑块位置，
        /// </summary>
        /// <param name="data"></param>
        protected virtual void Caulate(Point data)
        {
            // Measures the pointer from the bar's left or top edge with no thumb-half offset and
            // clamps the result to [Minimum, Maximum]. Example: a bar 200 wide with range 0 to 100
            // gives 0.5 per pixel, so X 80 becomes 40 and X −5 becomes Minimum. An empty range
            // always gives Minimum. Being virtual, a derived class can change the mapping and call
            // UpdateThumbTip.
            switch (Orientation)
            {
                case System.Windows.Controls.Orientation.Horizontal:
                    {
                        double unit = (Maximum - Minimum) / m_Border_SeekBar.ActualWidth;
                        double v =   data.X * unit+Minimum;
                        if (v <= Minimum)
                        {
                            Value = Minimum;
                        }
                        else if (v >= Maximum)
                        {
                            Value = Maximum;
                        }
                        else
                        {
                            Value = v;
                        }
                    }
                    break;
                case System.Windows.Controls.Orientation.Vertical:

                    {
                        double unit = (Maximum - Minimum) / m_Border_SeekBar.ActualHeight;
                        double v =   data.Y * unit+Minimum;
                        if (v <= Minimum)
                        {
                            Value = Minimum;
                        }
                        else if (v >= Maximum)
                        {
                            Value = Maximum;
                        }
                        else
                        {
                            Value = v;
                        }
                    }
                    break;
                default:
                        break;
            }
        }

        /// <summary>
        /// Clicking anywhere on the bar jumps Value to that point. Capturing the mouse keeps move
        /// and release events coming when the pointer leaves the bar, and marking the press handled
        /// stops it bubbling further.
        /// </summary>
        private void m_Border_SeekBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                myAdorner.Visibility = Visibility.Visible;  
            }
            this.RaiseEvent(new RoutedEventArgs(SeekBar1.OnDragBeginEvent, this));
            Caulate(e.GetPosition(m_Border_SeekBar));
            m_Border_SeekBar.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Moves without the left button held, such as plain hovering, leave Value unchanged.
        /// </summary>
        private void m_Border_SeekBar_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton== MouseButtonState.Pressed)
            {
                Caulate(e.GetPosition(m_Border_SeekBar));
            }
        }

        /// <summary>
        /// The capture taken on press is released before OnDragEnd, so listeners see the bar no
        /// longer holding the mouse.
        /// </summary>
        private void m_Border_SeekBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                myAdorner.Visibility = Visibility.Hidden;
            }
            m_Border_SeekBar.ReleaseMouseCapture();
            this.RaiseEvent(new RoutedEventArgs(SeekBar1.OnDragEndEvent, this));
        }

        /// <summary>
        /// The position is taken relative to the bar, not the thumb, so both drag paths share one
        /// mapping in Caulate.
        /// </summary>
        private void m_Border_SeekThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Caulate(e.GetPosition(m_Border_SeekBar));
                
            }
        }
        /// <summary>
        /// 更新拖动提示
        /// </summary>
        /// <param name="data"></param>
        protected void UpdateThumbTip(object data)
        {
            // Sets the tip's text or object by placing it as Content on the adorner's Child as a
            // Button; it does nothing when the tip is off.
            if (myAdorner != null)
            {
                (myAdorner.Child as Button).Content = data;
            }
        }

        /// <summary>
        /// Ends a drag that started on the thumb, mirroring the bar's release handler.
        /// </summary>
        private void m_Border_SeekThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                myAdorner.Visibility = Visibility.Hidden;
            }
            m_Border_SeekThumb.ReleaseMouseCapture();
            this.RaiseEvent(new RoutedEventArgs(SeekBar1.OnDragEndEvent, this));
        }

        /// <summary>
        /// Same sequence as the bar's press handler. Marking the press handled keeps it from
        /// bubbling further up the tree.
        /// </summary>
        private void m_Border_SeekThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
               
                myAdorner.Visibility = Visibility.Visible;  
            }

            this.RaiseEvent(new RoutedEventArgs(SeekBar1.OnDragBeginEvent,this));
            Caulate(e.GetPosition(m_Border_SeekBar));
            m_Border_SeekThumb.CaptureMouse();
            e.Handled = true;
        }

        
        /// <summary>
        /// Template parts, null until OnApplyTemplate finds them; the update methods check the
        /// thumb and bar before using them.
        /// </summary>
        FrameworkElement m_Border_SeekThumb;
        FrameworkElement m_Border_SeekBar;
        FrameworkElement m_Border_Progress1;
        FrameworkElement m_Border_Progress2;
        /// <summary>
        /// Non-null only while IsShowThumbTip is true after the template is applied; every show,
        /// hide and content update checks it first.
        /// </summary>
        TooltipAdorner myAdorner;

 

    }

}
