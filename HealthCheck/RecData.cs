/*
 * Shows a window of record data for one device, with one Bar per channel taken from a map of
 * channel number to per-date daily records. Bars are built when the window loads. The refresh
 * button raises OnRefresh with the device id, and new data comes back through RefreshRecData,
 * which rebuilds every bar and re-enables the button.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using DataAccessLibrary;
using QSearch_RecordData;

namespace HealthCheck
{
    public partial class RecData : Window
    {
        public delegate void RecDataEventHandler(object sender, object data);
        public event RecDataEventHandler OnRefresh;

        int IDeviceID;
        SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> ChannelRecords;

        #region RecData

        #region RecData Constructor
        public RecData(SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> channelRecords, int iDeviceID, string strDeviceName)
        {
            InitializeComponent();
            IDeviceID = iDeviceID;
            Title = strDeviceName + " Record Data";
            ChannelRecords = channelRecords;
        }
        #endregion

        private void RecData_Loaded(object sender, RoutedEventArgs e)
        {
            // SortedDictionary enumerates in key order, so bars appear by ascending channel
            // number.
            foreach (var chData in ChannelRecords)
            {
                Bar br = new Bar(chData.Key, chData.Value);
                panel.Children.Add(br);
            }

            panelLoading.Visibility = Visibility.Collapsed;
        }

        private void RecData_Closing(object sender, CancelEventArgs e)
        {
            // The window cannot be closed while the refresh button is disabled; RefreshRecData
            // enables it again.
            if (!btnRefresh.IsEnabled) e.Cancel = true;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            OnRefresh(this, IDeviceID);
        }
        #endregion

        #region Public

        public void RefreshRecData(SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> channelRecords)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            ChannelRecords = channelRecords;
            // Old bars are removed first so a refresh replaces the list instead of appending to
            // it.
            panel.Children.Clear();

            foreach (var chData in ChannelRecords)
            {
                Bar br = new Bar(chData.Key, chData.Value);
                panel.Children.Add(br);
            }

            btnRefresh.IsEnabled = true;
        }
        #endregion
    }
}
