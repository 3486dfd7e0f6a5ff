/*
 * Runs the dashboard window. Once loaded, it reads all blocks on a BackgroundWorker, then again on
 * every 10-second DispatcherTimer tick, skipping a tick while the previous read is still running.
 * Results arrive on the UI thread, where ShowBlocks reuses each Block whose key and channel count
 * still match, builds the rest, and orders panelBlocks as HealthData returned them. A block's
 * record request opens a RecData window, and that window's refresh re-reads the same record server
 * through the same helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using QSearch_RecordData;

namespace HealthCheck
{
    /// <summary>
    /// The dashboard: one Block per recorder and per record server, read again every 10 s and
    /// refreshed in place. The three start arguments are kept; nothing gives them a use.
    /// </summary>
    public partial class MainWindow : Window
    {
        string uData;
        string uTheme;
        string uLang;

        HealthData m_HealthData = new HealthData();
        DispatcherTimer m_Timer;
        bool m_bReading = false;

        // The blocks shown, by IsCMS and Id.
        Dictionary<Tuple<bool, int>, Block> m_Blocks = new Dictionary<Tuple<bool, int>, Block>();

        #region MainWindow Constructor
        public MainWindow(string uData, string uTheme, string uLang)
        {
            InitializeComponent();
            this.uData  = uData;
            this.uTheme = uTheme;
            this.uLang  = uLang;
        }
        #endregion

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReadBlocks();

            m_Timer = new DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromSeconds(10);
            // Ticks arrive on the UI thread, as do the worker's completion events, so the
            // m_bReading flag needs no lock; a slow read makes ticks skip rather than queue.
            m_Timer.Tick += (s, args) => ReadBlocks();
            m_Timer.Start();
        }

        #region Blocks
        private void ReadBlocks()
        {
            if (m_bReading) return;
            m_bReading = true;

            BackgroundWorker worker = new BackgroundWorker();
            // Only HealthData runs on the worker. RunWorkerCompleted is raised on the thread that
            // started the worker, here the UI thread, which is where panelBlocks may be changed.
            worker.DoWork += (s, e) => e.Result = m_HealthData.ReadBlocks();
            worker.RunWorkerCompleted += (s, e) =>
            {
                // The flag is cleared before the error check, so a failed read does not block
                // later ticks.
                m_bReading = false;
                if (e.Error != null)
                {
                    Trace.WriteLine("HealthCheck ReadBlocks " + e.Error.Message);
                    // After an error the shown blocks stay as they were until a later read
                    // succeeds.
                    return;
                }
                ShowBlocks((List<MainBlockData>)e.Result);
            };
            worker.RunWorkerAsync();
        }

        private void ShowBlocks(List<MainBlockData> listData)
        {
            // A new map is filled and swapped in at the end, so blocks that are no longer returned
            // drop out of m_Blocks.
            Dictionary<Tuple<bool, int>, Block> blocks = new Dictionary<Tuple<bool, int>, Block>();

            for (int i = 0; i < listData.Count; i++)
            {
                MainBlockData data = listData[i];
                Tuple<bool, int> key = Tuple.Create(data.IsCMS, data.Id);
                Block block;

                // UpdateBlock rewrites the cells it made, so a block whose channel count changed (or that has none) is made anew.
                if (m_Blocks.TryGetValue(key, out block) && block.Chs == data.ListChannel.Count && block.Chs > 0)
                {
                    block.UpdateBlock(data);
                }
                else
                {
                    block = new Block(data);
                    block.OnClick   += Block_OnClick;
                    block.OnRecData += Block_OnRecData;
                }
                blocks[key] = block;

                // A block is moved only when it is not already at index i. Removing it first keeps
                // it from appearing twice; for example, a block moving from index 3 to 1 is taken
                // out and reinserted at 1.
                if (i >= panelBlocks.Children.Count || panelBlocks.Children[i] != block)
                {
                    panelBlocks.Children.Remove(block);
                    panelBlocks.Children.Insert(i, block);
                }
            }

            // After the loop the first listData.Count children are the current blocks, so anything
            // beyond them, such as blocks that vanished, is removed from the end.
            while (panelBlocks.Children.Count > listData.Count)
                panelBlocks.Children.RemoveAt(panelBlocks.Children.Count - 1);

            m_Blocks = blocks;
        }

        private void Block_OnClick(object sender, object data)
        {
        }

        private void Block_OnRecData(object sender, object data)
        {
            // The casts expect an int id, which HealthData.ReadRecords uses as a record_remote row
            // index, and a string name; other types throw here.
            int iCmsId      = (int)sender;
            string strName  = (string)data;

            ReadRecords(iCmsId, records =>
            {
                // Each request opens a new RecData window owned by the dashboard and wired to the
                // shared refresh handler.
                RecData recData = new RecData(records, iCmsId, strName) { Owner = this };
                recData.OnRefresh += RecData_OnRefresh;
                recData.Show();
            });
        }
        #endregion

        #region RecData
        private void RecData_OnRefresh(object sender, object data)
        {
            RecData recData = (RecData)sender;
            // The button is disabled and the loading panel shown before the read starts;
            // RefreshRecData later receives the result, which is empty on failure.
            recData.btnRefresh.IsEnabled     = false;
            recData.panelLoading.Visibility  = Visibility.Visible;

            ReadRecords((int)data, records => recData.RefreshRecData(records));
        }

        /// <summary>
        /// Reads the record data on a worker and hands it on on the UI thread: an empty one on failure.
        /// </summary>
        private void ReadRecords(int iCmsId, Action<SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>>> done)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = m_HealthData.ReadRecords(iCmsId);
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Trace.WriteLine("HealthCheck ReadRecords " + e.Error.Message);
                    // Even after a failure the callback still runs, so a refresh always reaches
                    // RefreshRecData.
                    done(new SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>>());
                    return;
                }
                done((SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>>)e.Result);
            };
            worker.RunWorkerAsync();
        }
        #endregion
    }
}
