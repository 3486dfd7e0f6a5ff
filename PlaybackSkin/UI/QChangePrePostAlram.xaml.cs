/*
 * Control for editing a ChangePrePostAlramUI taken from its DataContext. Two sliders set the
 * seconds before and after Time, and two buttons shift Time by one second. Each change recomputes
 * PreTime and PostTime from Time and both sliders. The slider handlers do nothing until a
 * DataContext of that type arrives. The whole window is capped at 60 seconds by lowering the other
 * slider.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PlaybackSkin.UI
{
    /// <summary>
    /// QChangePrePostAlram.xaml 的互動邏輯
    /// </summary>
    public partial class QChangePrePostAlram : UserControl
    {
        ChangePrePostAlramUI m_ChangePrePostAlramUI;
        public QChangePrePostAlram()
        {
            InitializeComponent();
        }

        private void slider_pre_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_ChangePrePostAlramUI != null)
            {
                m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
                m_ChangePrePostAlramUI.PostTime =m_ChangePrePostAlramUI.Time.AddSeconds(slider_post .Value);

                TimeSpan span = m_ChangePrePostAlramUI.PostTime - m_ChangePrePostAlramUI.PreTime;
                // Only a span strictly over 60 seconds is corrected.
                if (span.TotalMinutes > 1)
                {
                    // For example, pre 40 and post 30 give 70 seconds, so post drops by 10 to 20.
                    // That raises the post handler, which recomputes with a span of 60 and stops.
                    slider_post.Value -= (span.TotalSeconds - 60);

                }
            }
        }

        private void slider_post_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_ChangePrePostAlramUI != null)
            {
                m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
                m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);

                TimeSpan span = m_ChangePrePostAlramUI.PostTime - m_ChangePrePostAlramUI.PreTime;
                if (span.TotalMinutes > 1)
                {
                    // The mirror of the pre-slider case: the pre slider absorbs the excess over 60
                    // seconds.
                    slider_pre.Value -= (span.TotalSeconds - 60 );
                    
                }
            }
        }

        private void button_dec_Click(object sender, RoutedEventArgs e)
        {
            ChangeTime(-1);
        }

        private void button_inc_Click(object sender, RoutedEventArgs e)
        {
            ChangeTime(1);
        }

        private void ChangeTime(int sec)
        {
            m_ChangePrePostAlramUI.Time = m_ChangePrePostAlramUI.Time.AddSeconds(sec);
            // The window is rebuilt around the shifted Time so it keeps its slider offsets.
            m_ChangePrePostAlramUI.PreTime = m_ChangePrePostAlramUI.Time.AddSeconds(-slider_pre.Value);
            m_ChangePrePostAlramUI.PostTime = m_ChangePrePostAlramUI.Time.AddSeconds(slider_post.Value);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ChangePrePostAlramUI)
            {
                // A DataContext of any other type leaves the previously captured model in place.
                m_ChangePrePostAlramUI = e.NewValue as ChangePrePostAlramUI;
            }        
        }
    }
}
