/*
 * Drives a multi-view playback screen over a shared dictionary of PlaybackData streams, keyed by
 * view slot and handed to the ui_ocx player. The Open button builds one pending stream per
 * selected device or recorder. A search worker turns each stream's recorded-time query into
 * begin/end ranges on its timeline and then puts it in the dictionary. Play, seek, drag and
 * select-range actions open or reposition streams through OpenCGI, which starts a supervisor
 * worker. Every 30 ms that supervisor closes finished or failed streams, loops a selected range
 * and updates the busy and playing flags. A separate export worker downloads the selected range
 * for each chosen device one at a time, and can convert the result to AVI, while the UI thread
 * reads its progress.
 */
using MultiPlayBack.CGI;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;
using MultiPlayBack.UI;
using MultiPlayBack.DB;
using MultiPlayBackCommon.Define;
using MultiPlayBackCommon.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AVC2AVI_Interop;
using PlayBack;
using QRecordService.Define;
using EagleEyesPlayback_Interop;
using EagleEyesPlayback_Interop.SDK;
using MultiPlayBackCommon;
using EagleEyesPlayback_Interop_Record;

namespace MultiPlayBack.UI
{
    public partial class MultiPlayback : UserControl
    {
        /// <summary>
        /// Chooses where recorded-time ranges and streams come from. MELBETRA_Storage asks each
        /// recorder directly through CGI.CGI, by IP, port and channel. CMS_Record asks a record
        /// server through QRecordCGI, keyed by device ID. Set it before the control loads, because
        /// loading, searching, layout and closing all branch on it.
        /// </summary>
        public enum PlaybackTargets
        {
            MELBETRA_Storage,
            CMS_Record
        }

        /// <summary>
        /// Database helper. UserControl_Loaded initializes it and then reads the device list, the
        /// per-user permissions and the maximum number of simultaneous playbacks from it.
        /// </summary>
        private DB.DataBase m_DB = null;
        /// <summary>
        /// Database host passed to the database's Init during UserControl_Loaded, together with
        /// SQLite. The constructor sets it to the loopback address, so a host set from outside must
        /// be in place before the control loads.
        /// </summary>
        public String MySQLIP { get; set; }

        /// <summary>
        /// User whose permissions UserControl_Loaded looks up for each recorder and channel. A
        /// channel is listed only if that lookup sets CanPlayback. The constructor defaults it to
        /// 1.
        /// </summary>
        public Int32 UserID { get; set; }

        /// <summary>
        /// When true, loading also fills NVRList with one entry per recorder and shows the
        /// channel/NVR mode chooser. When false, only single channels are offered.
        /// </summary>
        public Boolean ShowNVRMode { get; set; }

        /// <summary>
        /// Read by loading, searching, opening, closing and layout. Changing it after load leaves
        /// the lists built for the old target in place.
        /// </summary>
        public PlaybackTargets PlaybackTarget { get; set; }


        /// <summary>
        /// Created in UserControl_Loaded and bound as DataContext. Until then it is null, and the
        /// handlers and workers below dereference it, so the control must be loaded before any of
        /// them run.
        /// </summary>
        private MultiPlayBackUIData m_MultiPlayBackUIData = null;

        /// <summary>
        /// Live streams keyed by view slot. The search worker assigns the keys 0..n-1 in order, and
        /// the supervisor relies on that when it indexes by loop counter. The constructor gives
        /// ui_ocx this same dictionary, so adding or clearing entries here changes what the player
        /// sees.
        /// </summary>
        private Dictionary<int, MultiPlayBack.Define.PlaybackData> m_ManagerPlayback = null;

        /// <summary>
        /// Upper limit on checked channels, read from the database at load. devicelist_select_Click
        /// unchecks a channel that would go past it.
        /// </summary>
        private Int32 m_MaxPlayback_Count = 1;

        /// <summary>
        /// Long-lived worker that polls m_IsFirst and m_IsSeekSearch once a second. It never
        /// returns, so it is started at most once and later requests only set those flags.
        /// </summary>
        private BackgroundWorker m_ThreadSearch = null;
        /// <summary>
        /// Runs one ExportData at a time. Its completion handler starts the next entry in
        /// ExportList that is not yet exported.
        /// </summary>
        private BackgroundWorker m_ThreadExport = null;
        /// <summary>
        /// Supervisor loop over all streams. OpenCGI and OpenCGI_1 start it whenever it is idle.
        /// </summary>
        private BackgroundWorker m_ThreadCGI = null;


        /// <summary>
        /// True while a timeline is dragged or the go-to window is applying a time. While it is
        /// set, the supervisor does not reopen or wrap select-range playback.
        /// </summary>
        private Boolean m_IsMilestoneDrag = false;
        private Window_GotoDateTime m_Window_GotoDateTime = null;
        /// <summary>
        /// Request flag for the search worker: load the day of m_TemplateSeekTime for every stream,
        /// then seek there. SearchNew sets it and the worker clears it when done.
        /// </summary>
        private Boolean m_IsSeekSearch = false;
        /// <summary>
        /// Request flag for the search worker: rebuild m_ManagerPlayback from m_TemplateSearchList.
        /// The Open button sets it. The worker clears it only after a non-empty list has been
        /// processed.
        /// </summary>
        private Boolean m_IsFirst = false;

        /// <summary>
        /// Pending streams built by the Open button. The search worker moves them into
        /// m_ManagerPlayback once their ranges are loaded.
        /// </summary>
        private List<MultiPlayBack.Define.PlaybackData> m_TemplateSearchList = null;
        /// <summary>
        /// Time taken from the dragged timeline. Drag end compares it with the new time to decide
        /// whether to seek. A seek search uses its date as the day to load and its time as the seek
        /// target.
        /// </summary>
        private DateTime m_TemplateSeekTime = DateTime.Now;
        /// <summary>
        /// Current time of the focused stream when Pause was pressed. OpenCGI resumes in place only
        /// if the stream is still within 15 seconds of it.
        /// </summary>
        private DateTime m_TemplateSeekTimePause = DateTime.Now;

        /// <summary>
        /// Tells the supervisor loop to stop. The loop sets it itself once every stream is closed.
        /// Play and playing a select range clear it before they open streams again.
        /// </summary>
        private Boolean m_IsExit = false;

        /// <summary>
        /// True while the seek worker reopens streams. The supervisor uses it to keep IsSearchNVR
        /// set during a seek.
        /// </summary>
        private Boolean m_IsSeeking = false;

        /// <summary>
        /// Export that the worker is processing. The AVI progress callback adds to its Progress,
        /// and the completion handler marks it exported on failure.
        /// </summary>
        private ExportData m_CurrentExportData = null;
        /// <summary>
        /// Created on the first Seek(DateTime) call. If it is still busy, a new seek request is
        /// dropped instead of being queued.
        /// </summary>
        private BackgroundWorker m_Thread_Seek = null;

        /// <summary>
        /// Set by Stop so that the supervisor does not restart select-range playback while streams
        /// close. The supervisor clears it again once every stream is closed.
        /// </summary>
        private Boolean m_IsStoping = false;

        /// <summary>
        /// Shared record-server client. UserControl_Loaded points its IP and Port at each remote in
        /// turn to fetch that server's device list.
        /// </summary>
        private PlayBack.QRecordCGI m_RecordCGI = new QRecordCGI();

        /// <summary>
        /// Registers a process-wide handler that only logs unhandled exceptions, builds the XAML,
        /// sets the defaults and wires the search, export and supervisor workers. The seek worker
        /// is created later, on demand.
        /// </summary>
        public MultiPlayback()
        {
            System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            UserID = 1;

            InitializeComponent();

            m_TemplateSearchList = new List<MultiPlayBack.Define.PlaybackData>();
            m_IsFirst = false;
            m_IsMilestoneDrag = false;

            m_ManagerPlayback = new Dictionary<int, MultiPlayBack.Define.PlaybackData>();
            // Must run after InitializeComponent, because ui_ocx is created by it.
            ui_ocx.ManagerPlayback = m_ManagerPlayback;

            MySQLIP = "127.0.0.1";

            m_DB = new MultiPlayBack.DB.DataBase();


            m_ThreadSearch = new BackgroundWorker();
            m_ThreadSearch.DoWork += new DoWorkEventHandler(m_ThreadSearch_DoWork);

            m_ThreadExport = new BackgroundWorker();
            m_ThreadExport.DoWork += new DoWorkEventHandler(m_ThreadExport_DoWork);
            m_ThreadExport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadExport_RunWorkerCompleted);

            m_ThreadCGI = new BackgroundWorker();
            m_ThreadCGI.DoWork += new DoWorkEventHandler(m_ThreadCGI_DoWork);
            m_ThreadCGI.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadCGI_RunWorkerCompleted);
        }

        /// <summary>
        /// Writes message, inner exception and stack trace to the trace output. An
        /// unhandled-exception handler only observes, so the process still ends after it runs.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.InnerException);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Supervisor pass, repeated every 30 ms. For each slot it closes streams in the Error
        /// state or at the end of their recording, reopens Download streams that still have time
        /// left, and keeps select-range playback looping. It then recomputes the busy and playing
        /// flags. It returns once no stream is open or m_IsExit is set.
        /// </summary>
        void m_ThreadCGI_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!m_IsExit)
            {
                // Index i is used as a dictionary key, which holds only because the search worker
                // keys the streams 0..Count-1 with no gaps.
                for (Int32 i = 0; i < m_ManagerPlayback.Count; i++)
                {
                    var data = m_ManagerPlayback[i];

                    try
                    {
                        // A failed stream is closed and is not reopened here, because OpenCGI acts
                        // only on the Closed, Pause and other non-Error states.
                        if (data.CGIState == MultiPlayBack.Define.PlaybackData.Statess.Error)
                        {
                            ui_ocx.Close(data, false);
                        }
                        else if (IsRecordEnd(data))
                        {
                            // The second argument to Close differs by target: true for CMS_Record,
                            // false for MELBETRA_Storage. Seek and OpenCGI_1 also pass true before
                            // reopening a record stream.
                            switch (PlaybackTarget)
                            {
                                case PlaybackTargets.MELBETRA_Storage:
                                    {
                                        ui_ocx.Close(data, false);
                                        break;
                                    }
                                case PlaybackTargets.CMS_Record:
                                    {
                                        ui_ocx.Close(data, true);
                                        break;
                                    }
                            }

                            //是否有最後時間
                            if (data.Type == MultiPlayBack.Define.PlaybackData.Types.Download)
                            {
                                Boolean hasTimeLeft = false;
                                // A Download stream is reopened at the current time only if its
                                // last known range ends later than that time. With an empty range
                                // list, hasTimeLeft stays false and the stream stays closed.
                                if (data.Timeline.TotalDeviceData[data.Timeline.Index].Count > 0)
                                {
                                    if (data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End > data.Timeline.CurrentDateTime)
                                    {
                                        hasTimeLeft = true;
                                    }
                                    else
                                    {
                                        hasTimeLeft = false;
                                    }
                                }

                                //還有剩餘時間
                                if (hasTimeLeft)
                                {
                                    OpenCGI(data, data.Timeline.CurrentDateTime);
                                }
                            }
                        }

                        // Select-range looping. A closed stream restarts at SelectBegin. An open
                        // one jumps back to the far end of the selection once it passes the near
                        // end, so playback repeats inside the range.
                        if (data.Timeline.IsPlaySelectRange && !m_IsMilestoneDrag && !m_IsStoping)
                        {
                            if (data.CGIState == MultiPlayBack.Define.PlaybackData.Statess.Closed)
                            {
                                OpenCGI(data, data.Timeline.SelectBegin);
                            }
                            else
                            {
                                // Example: with a selection of 10:00–10:05, a rewinding stream
                                // that reaches 10:00 is moved to 10:05 and reopened there by Seek,
                                // while a forward stream that reaches 10:05 goes back to 10:00.
                                if (data.PlayDirection == MultiPlayBack.Define.PlaybackData.PlayDirections.Rewind)
                                {
                                    if (data.Timeline.CurrentDateTime <= data.Timeline.SelectBegin)
                                    {
                                        data.Timeline.CurrentDateTime = data.Timeline.SelectEnd;
                                        Seek(data, data.Timeline.CurrentDateTime);
                                    }
                                }
                                else
                                {
                                    if (data.Timeline.CurrentDateTime >= data.Timeline.SelectEnd)
                                    {
                                        data.Timeline.CurrentDateTime = data.Timeline.SelectBegin;
                                        Seek(data, data.Timeline.CurrentDateTime);
                                    }
                                }

                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.Message);
                        System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
                    }

                    // Status flags, recomputed after each slot. Any Opening stream shows the busy
                    // state. With every stream Closed, playback is reset and the loop is marked to
                    // exit. Otherwise the busy state follows whether a seek is running.
                    if (m_ManagerPlayback.Values.Count(x => x.CGIState == MultiPlayBack.Define.PlaybackData.Statess.Opening) > 0)
                    {
                        m_MultiPlayBackUIData.IsSearchNVR = true;
                    }
                    else
                    {
                        if (m_ManagerPlayback.Values.Count(x => x.CGIState == MultiPlayBack.Define.PlaybackData.Statess.Closed) == m_ManagerPlayback.Values.Count)
                        {
                            m_MultiPlayBackUIData.IsStartPlayback = false;
                            m_IsStoping = false;

                            m_MultiPlayBackUIData.IsSearchNVR = false;
                            // Once everything is closed, the playback flags are reset and the loop
                            // is told to stop. Play and playing a select range clear m_IsExit
                            // again before they reopen streams.
                            m_IsExit = true;
                        }
                        else
                        {
                            if (m_IsSeeking)
                            {
                                m_MultiPlayBackUIData.IsSearchNVR = true;
                            }
                            else
                            {
                                m_MultiPlayBackUIData.IsSearchNVR = false;
                            }
                        }
                    }

                }

                // Ends the worker when nothing is open, even if m_IsExit was never set, so a later
                // OpenCGI can start it again through the IsBusy check.
                if (m_ManagerPlayback.Values.Count(x => x.CGIState != MultiPlayBack.Define.PlaybackData.Statess.Closed) == 0)
                {
                    break;
                }

                // Sets the polling rate of the supervisor. Range ends and selection wraps are
                // noticed up to about 30 ms late.
                Thread.Sleep(30);
            }
        }

        void m_ThreadCGI_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// True if at least one stream is in the Play state. The seek paths use it to seek only
        /// while something is playing.
        /// </summary>
        private Boolean CheckAllPlay()
        {
            return m_ManagerPlayback.Values.Count(x => x.CGIState == MultiPlayBack.Define.PlaybackData.Statess.Play) > 0;
        }

        /// <summary>
        /// Marks the finished export and starts the next one not yet exported. On failure the
        /// Result is an Exception; that entry is marked too, so it is not started again.
        /// </summary>
        void m_ThreadExport_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is ExportData)
            {
                ((ExportData)e.Result).IsExported = true;
            }
            else if (e.Result is Exception)
            {
                System.Diagnostics.Trace.WriteLine(((Exception)e.Result).Message);
                // The failed entry leaves the queue too; its bar stays where it stopped.
                if (m_CurrentExportData != null)
                {
                    m_CurrentExportData.IsExported = true;
                }
            }

            // The finished entry is cleared before the next one is picked, so exports run one
            // after another in list order, each on the same worker.
            m_CurrentExportData = null;
            var data = SearchCanExportData();
            if (data != null)
            {
                m_ThreadExport.RunWorkerAsync(data);
            }


        }

        /// <summary>
        /// Returns the first entry in ExportList that is not exported yet, or null when all are
        /// done. This makes the export list a first-in, first-out queue.
        /// </summary>
        private ExportData SearchCanExportData()
        {
            var query = m_MultiPlayBackUIData.ExportList.Where(x => x.IsExported == false);

            if (query.Count() > 0)
            {
                return query.ElementAt(0);
            }
            return null;
        }

        /// <summary>
        /// Downloads the selected time range of each device in the export to its DownloadFile, one
        /// device after another. For AVI exports it then converts each device's downloaded files
        /// and deletes the intermediates. The finished ExportData, or the exception on failure, is
        /// returned as the worker's Result.
        /// </summary>
        void m_ThreadExport_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                m_CurrentExportData = e.Argument as ExportData;

                if (m_CurrentExportData != null)
                {
                    //estimate progress max
                    if (m_CurrentExportData.ExportFormat == ExportData.ExportFormats.AVC)
                    {
                        // Gives each device 100 progress units for its download and, for AVI,
                        // another 100 for its conversion. Example: 3 devices exported as AVI give
                        // ProgressMax 600.
                        m_CurrentExportData.ProgressMax = m_CurrentExportData.DeviceList.Count * 100;
                    }
                    else if (m_CurrentExportData.ExportFormat == ExportData.ExportFormats.AVI)
                    {
                        m_CurrentExportData.ProgressMax = m_CurrentExportData.DeviceList.Count * 100 * 2;
                    }

                    //Export AVC
                    Int32 w = 0;
                    Int32 h = 0;
                    // Output size passed to the downloader. Any resolution other than FullHD and
                    // HD leaves 0×0.
                    switch (m_CurrentExportData.ExportResolution)
                    {
                        case ExportData.ExportResolutions.FullHD:
                            w = 1920;
                            h = 1080;
                            break;
                        case ExportData.ExportResolutions.HD:
                            w = 720;
                            h = 480;
                            break;
                    }

                    // Devices run strictly one after another. The download object is closed in
                    // finally even when polling throws, and that exception then fails the whole
                    // export.
                    for (Int32 i = 0; i < m_CurrentExportData.DeviceList.Count; i++)
                    {
                        OpenData data = new OpenData();
                        data.ip = m_CurrentExportData.DeviceList[i].IP;
                        data.port = m_CurrentExportData.DeviceList[i].Port;
                        data.account = m_CurrentExportData.DeviceList[i].Account;
                        data.password = m_CurrentExportData.DeviceList[i].Password;
                        data.channel = m_CurrentExportData.DeviceList[i].Channel;
                        data.begin_time = new SYSTEMTIME(m_CurrentExportData.Begin, true);
                        data.end_time = new SYSTEMTIME(m_CurrentExportData.End, true);
                        data.width = w;
                        data.heigh = h;
                        data.download_avc = m_CurrentExportData.DeviceList[i].DownloadFile;

                        CQEagleEyes_Dwonload download = new CQEagleEyes_Dwonload();
                        try
                        {
                            download.Open(data);
                            // Waits one second after Open before polling, then one second between
                            // polls. A download counts as done once it reports 99 or more. One that
                            // reports no new progress for five minutes, such as from a device gone
                            // offline, fails this export.
                            Thread.Sleep(1000);


                            var progress = 0;
                            var moved = DateTime.Now;
                            while (progress < 99)
                            {
                                var current = download.Progress;
                                if (current != progress)
                                {
                                    moved = DateTime.Now;
                                }
                                else if (DateTime.Now - moved > TimeSpan.FromMinutes(5))
                                {
                                    throw new TimeoutException("Download stalled at " + progress + "%: " + data.download_avc);
                                }
                                progress = current;
                                // Progress is offset by finished devices. Example: the second
                                // device (i = 1) at 50 gives 150.
                                m_CurrentExportData.Progress = i * 100 + progress;
                                Thread.Sleep(1000);
                            }
                        }
                        finally
                        {
                            download.Close();
                        }

                    }




                    //Transform AVC to AVI 
                    if (m_CurrentExportData.ExportFormat == ExportData.ExportFormats.AVI)
                    {
                        // Second phase, only for AVI. It runs after every download has finished,
                        // and the progress bar keeps climbing from the download total through the
                        // OnProgress1 callback.
                        for (Int32 i = 0; i < m_CurrentExportData.DeviceList.Count; i++)
                        {
                            String card = "BackupTr.txt";
                            FileInfo file = new FileInfo(m_CurrentExportData.DeviceList[i].DownloadFile);

                            // Builds a wildcard from the download name without its extension. For
                            // a DownloadFile of clip.avc it matches clip*.avc in the same folder,
                            // so every .avc file starting with that name is fed to the converter.
                            var filename = String.Format("{0}*.avc", file.Name.Replace(file.Extension, ""));
                            var files = Directory.GetFiles(file.DirectoryName, filename);

                            CQAVITestODS avc2avi = new CQAVITestODS();
                            foreach (var f in files)
                            {
                                avc2avi.AVCs.Add(f);
                            }

                            avc2avi.OutputAVI = Path.ChangeExtension(m_CurrentExportData.DeviceList[i].DownloadFile, ".avi");


                            var converter = new AVC2AVI_Interop.AVC2AVI();
                            // Each conversion step adds its increment to the current export's
                            // Progress, through avc2avi_OnProgress1.
                            converter.OnProgress1 += avc2avi_OnProgress1;

                            // Converts the collected .avc files into OutputAVI, which is the
                            // download path with an .avi extension. BackupTr.txt and a five-minute
                            // span are passed with the call.
                            converter.TransfomeAVI_NoOSD(avc2avi, card, TimeSpan.FromMinutes(5));

                            // After conversion, the .grp, .idx and .avc files that share each
                            // input's name are deleted, leaving only the AVI.
                            foreach (var f in avc2avi.AVCs)
                            {
                                File.Delete(f.Replace(".avc", ".grp"));
                                File.Delete(f.Replace(".avc", ".idx"));
                                File.Delete(f);
                            }

                        }
                    }


                    // Forces the bar to full at the end, since the estimated maximum and the
                    // converter's increments need not add up to it exactly.
                    m_CurrentExportData.Progress = m_CurrentExportData.ProgressMax;

                    e.Result = m_CurrentExportData;
                }
            }
            catch (Exception ex)
            {
                // The exception itself becomes the Result, so the completion handler can tell a
                // failure from a finished ExportData by type.
                e.Result = ex;
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.Message);
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Conversion progress callback. It adds inc to the current export's Progress and returns
        /// true. It does nothing if no export is current.
        /// </summary>
        private Boolean avc2avi_OnProgress1(Double progress, Double inc)
        {
            if (m_CurrentExportData != null)
            {
                m_CurrentExportData.Progress += inc;
            }
            return true;
        }

        private Boolean avc2avi_OnProgress(Double data)
        {
            return true;
        }

        /// <summary>
        /// Endless polling loop, once a second, that serves the two requests set by the UI: a new
        /// stream set (m_IsFirst) or a day to load before a seek (m_IsSeekSearch). An exception is
        /// logged, and polling goes on with the next pass.
        /// </summary>
        void m_ThreadSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (m_IsFirst)
                    {
                        // The dictionary is emptied before the new streams are built, so the old
                        // slots disappear even if a later step throws.
                        m_ManagerPlayback.Clear();
                        m_MultiPlayBackUIData.Index = -1;
                        //Init Device
                        for (Int32 i = 0; i < m_TemplateSearchList.Count; i++)
                        {
                            MultiPlayBack.Define.PlaybackData data = m_TemplateSearchList[i];

                            if (!m_ManagerPlayback.ContainsKey(i))
                            {
                                // The list position becomes the stream's ID, its dictionary key
                                // and its Timeline.Index. This gives the 0..n-1 keys that the
                                // supervisor and IsRecordEnd depend on.
                                data.uID = i;

                                // Loads the recorded ranges for the day of the timeline's current
                                // time before the stream is added. Type is set after this, and
                                // BuildSearch does not read it.
                                BuildSearch(data.Timeline.CurrentDateTime, data, false);
                                data.Type = (PlaybackTarget == PlaybackTargets.CMS_Record) ? MultiPlayBack.Define.PlaybackData.Types.CGI_Record : MultiPlayBack.Define.PlaybackData.Types.CGI;
                                m_ManagerPlayback.Add(data.uID, data);

                                data.Timeline.Index = i;
                            }

                            // Waits 100 ms between devices, so the recorders are queried one after
                            // another with a short gap.
                            Thread.Sleep(100);
                        }

                        // With an empty list, m_IsFirst stays set, and the clear above runs again
                        // on every pass until streams are added.
                        if (m_TemplateSearchList.Count > 0)
                        {
                            if (PlaybackTarget == PlaybackTargets.MELBETRA_Storage)
                            {
                                CheckNVRLastTime();
                            }

                            m_MultiPlayBackUIData.Index = ui_ocx.GetFocuseArea();
                            m_IsFirst = false;
                        }


                        // For streams whose last range falls on the recorder's last recorded day,
                        // the end of that range is first cut by two minutes. Then every stream's
                        // current time is moved by FindLastPlayTime.
                        foreach (var x in m_ManagerPlayback.Values)
                        {
                            if (x.IsNVRLastTime)
                            {
                                CheckEnd(x);
                            }

                            x.Timeline.CurrentDateTime = FindLastPlayTime(x);
                        }

                        // Search is finished: the busy state clears, slot 0 becomes the selected
                        // index and playback waits for Play.
                        m_MultiPlayBackUIData.IsSearchNVR = false;
                        m_MultiPlayBackUIData.Index = 0;

                        m_MultiPlayBackUIData.IsStartPlayback = false;

                        m_IsStoping = false;


                    }
                    else if (m_IsSeekSearch)
                    {
                        // Appends the ranges of the target day to every stream, because SearchNew
                        // found at least one stream without that day. Each timeline's RefreshFlag
                        // is flipped after its search.
                        foreach (var data in m_ManagerPlayback.Values)
                        {
                            BuildSearch(m_TemplateSeekTime.Date, data);
                            data.Timeline.RefreshFlag = !data.Timeline.RefreshFlag;

                            Thread.Sleep(100);
                        }

                        // Run for either target here, unlike the initial search, which checks
                        // MELBETRA_Storage only.
                        CheckNVRLastTime();

                        // Seeks to the dragged time only if something is playing, so a paused or
                        // stopped view keeps its state and only gets the new ranges.
                        if (CheckAllPlay())
                        {
                            Seek(m_TemplateSeekTime, true);
                        }

                        m_IsSeekSearch = false;
                        m_MultiPlayBackUIData.IsSearchNVR = false;

                    }

                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.Message);
                    System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
                }
            }

        }


        /// <summary>
        /// Shortens the last range of a stream that ends on the recorder's last recorded day by two
        /// minutes. Ranges shorter than two minutes are left as they are. The range list is looked
        /// up by uID.
        /// </summary>
        private void CheckEnd(PlaybackData data)
        {
            if (data.IsNVRLastTime)
            {
                // Example: a last range of 10:00–10:30 lasts 30 minutes and becomes 10:00–10:28. A
                // range of 10:00–10:01 lasts 1 minute and is left unchanged.
                var minutes = (data.Timeline.TotalDeviceData[data.uID].Last().End - data.Timeline.TotalDeviceData[data.uID].Last().Begin).TotalMinutes;

                if (minutes >= 2)
                {
                    data.Timeline.TotalDeviceData[data.uID].Last().End = data.Timeline.TotalDeviceData[data.uID].Last().End.AddMinutes(-2);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("");
                }
            }
        }



        /// <summary>
        /// Flags streams whose latest recorded range starts on the same day as their recorder's
        /// last recorded time. Streams are grouped by IP, and each recorder is queried once through
        /// its first stream's credentials. Any failure is logged and stops the remaining groups.
        /// </summary>
        private void CheckNVRLastTime()
        {

            try
            {
                //取得IP
                var query = m_ManagerPlayback.Values.GroupBy(x => x.IP);

                //用IP取得時間 寫回去
                foreach (var q in query)
                {
                    // Groups whose streams are already flagged are skipped, so repeated calls do
                    // not query those recorders again.
                    if (q.Count(x => x.IsNVRLastTime == false) > 0)
                    {
                        CGI.CGI cgi = new MultiPlayBack.CGI.CGI();
                        cgi.Account = q.First().Account;
                        cgi.Password = q.First().Password;
                        cgi.IP = q.First().IP;
                        cgi.Port = q.First().Port;

                        DateTime nvrlastTime;
                        cgi.GetNVRLastRecordTime(out nvrlastTime);
                        // The queried time is stored only on the first stream of the group. The
                        // other streams are only compared with it.
                        q.First().NVRLastTime = nvrlastTime;

                        foreach (var j in q)
                        {
                            if (j.IsNVRLastTime == false)
                            {
                                if (j.Timeline.TotalDeviceData[j.uID].Count > 0)
                                {
                                    // Only the calendar date is compared. A last range beginning
                                    // at any hour of the recorder's last day counts as a match.
                                    if (j.Timeline.TotalDeviceData[j.uID].Last().Begin.Date == nvrlastTime.Date)
                                    {
                                        j.IsNVRLastTime = true;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Fills data.Timeline.TotalDeviceData with begin/end ranges for the day of time.
        /// MELBETRA_Storage parses the recorder's per-minute map and CMS_Record reads the server's
        /// records for the day. With update set, only ranges that reach beyond the last known end
        /// are merged in. Each list is kept sorted, and the day is recorded with AddSearchDate.
        /// </summary>
        private void BuildSearch(DateTime time, MultiPlayBack.Define.PlaybackData data, Boolean update = false)
        {
            Int32 uid = data.uID;
            Int32 channels = 1;


            CGI.CGI cgi = null;
            PlayBack.QRecordCGI cgi_record = null;
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    {
                        cgi = new MultiPlayBack.CGI.CGI();
                        cgi.IP = data.IP;
                        cgi.Port = data.Port;
                        cgi.Account = data.Account;
                        cgi.Password = data.Password;
                        cgi.Channel = data.Channel;

                        Trace.WriteLine("MultiPlayBack BuildSearch " + data.ToString());

                        // Channel mode queries one channel, stored under the stream's uID. NVR
                        // mode queries channels 1..data.Channel, each under its own key.
                        switch (data.PlaybackMode)
                        {
                            case MultiPlayBackUIData.SelectModes.Channel:
                                channels = 1;
                                break;
                            case MultiPlayBackUIData.SelectModes.NVR:
                                channels = data.Channel;
                                break;
                        }
                        break;
                    }
                case PlaybackTargets.CMS_Record:
                    {
                        cgi_record = new QRecordCGI();
                        cgi_record.IP = data.Record_IP;
                        cgi_record.Port = data.Record_Port;

                        cgi_record.Key = data.DeviceID;

                        cgi_record.Account = data.Account;
                        cgi_record.Password = data.Password;
                        break;
                    }
            }



            // One pass per channel. For CMS_Record and Channel mode this runs once.
            for (Int32 j = 1; j <= channels; j++)
            {
                List<DateTime> times = null;

                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        {
                            if (data.PlaybackMode == MultiPlayBackUIData.SelectModes.NVR)
                            {
                                cgi.Channel = j;
                                // NVR channels are stored under j - 1, so channel 1 uses key 0.
                                // This matches the 1-based channel numbers the export dialog
                                // writes from these keys.
                                uid = j - 1;
                            }


                            String check_macro = "";
                            // In update mode the query starts from the last stored end, if any, so
                            // only newer minutes matter. An empty list falls back to time.
                            if (update)
                            {
                                if (data.Timeline.TotalDeviceData[uid].Count > 0)
                                {
                                    cgi.IsDataForMin(data.Timeline.TotalDeviceData[uid].Last().End, out check_macro);
                                }
                                else
                                {
                                    cgi.IsDataForMin(time, out check_macro);
                                }

                            }
                            else
                            {
                                cgi.IsDataForMin(time, out check_macro);
                            }

                            if (update)
                            {
                                // Converts the recorder's answer into an even-length list: each
                                // begin at an even index is followed by its end.
                                times = BuildRecordDataString(data.Timeline.TotalDeviceData[uid].Last().End, check_macro);
                            }
                            else
                            {
                                times = BuildRecordDataString(time, check_macro);
                            }

                            break;
                        }
                    case PlaybackTargets.CMS_Record:
                        {
                            times = new List<DateTime>();
                            CQSearchRecordResult q_return;
                            // Asks the record server for the records of the whole day. Only the
                            // first result set is used, and each record adds its begin and end as
                            // a pair.
                            cgi_record.SearchRecordByDay(time.Date, out q_return);


                            if (q_return.Datas.Count > 0)
                            {
                                foreach (var record in q_return.Datas[0].Records)
                                {
                                    times.Add(record.Begin);
                                    times.Add(record.End);
                                }
                            }
                            break;
                        }
                }




                // Creates the channel's list on first use, so the indexing below cannot miss.
                if (!data.Timeline.TotalDeviceData.ContainsKey(uid))
                {
                    data.Timeline.TotalDeviceData.Add(uid);
                }

                // A normal search appends every pair. Searching the same day twice therefore adds
                // its ranges twice.
                if (!update)
                {
                    for (Int32 i = 0; i < times.Count; i = i + 2)
                    {
                        data.Timeline.TotalDeviceData[uid].Add(new BufferShowData(times[i + 0], times[i + 1]));
                    }
                }
                else
                {
                    if (data.Timeline.TotalDeviceData[uid].Count > 0)
                    {
                        var temlist = new List<BufferShowData>();
                        for (Int32 i = 0; i < times.Count; i = i + 2)
                        {
                            temlist.Add(new BufferShowData(times[i + 0], times[i + 1]));
                        }

                        // Merging in update mode looks only at new ranges that begin or end after
                        // the last stored end. A range with the same begin, or one that begins
                        // exactly at that end, extends the stored range. A range after a gap is
                        // appended, and an overlap with a different begin is only logged. Example:
                        // stored 08:00–09:00 with new 08:00–09:30 becomes 08:00–09:30, and a new
                        // 10:00–10:30 is then appended.
                        var difs = temlist.Where(oo => oo.Begin > data.Timeline.TotalDeviceData[uid].Last().End | oo.End > data.Timeline.TotalDeviceData[uid].Last().End);
                        foreach (var dif in difs)
                        {                            
                            if (data.Timeline.TotalDeviceData[uid].Last().Begin == dif.Begin)
                            {
                                data.Timeline.TotalDeviceData[uid].Last().End = dif.End;
                            }
                            else if (data.Timeline.TotalDeviceData[uid].Last().End < dif.Begin)
                            {
                                data.Timeline.TotalDeviceData[uid].Add(new BufferShowData(dif.Begin, dif.End));
                            }
                            else if (data.Timeline.TotalDeviceData[uid].Last().End == dif.Begin)
                            {
                                data.Timeline.TotalDeviceData[uid].Last().End = dif.End;
                            }
                            else
                            {
                                Trace.WriteLine("MultiPlayBack update " + dif);
                            }
                        }                       
                    }
                    else
                    {
                        for (Int32 i = 0; i < times.Count; i = i + 2)
                        {
                            data.Timeline.TotalDeviceData[uid].Add(new BufferShowData(times[i + 0], times[i + 1]));
                        }
                    }
                }


                if (data.Timeline.TotalDeviceData[uid].Count > 0)
                {
                    // A range closing at 23:59 is pushed to midnight of the next day, so a
                    // recording that runs to the end of the day covers the whole last minute.
                    // Example: 22:00–23:59 becomes 22:00 to 00:00 of the following day.
                    if (data.Timeline.TotalDeviceData[uid].Last().End.Hour == 23 & data.Timeline.TotalDeviceData[uid].Last().End.Minute == 59)
                    {
                        data.Timeline.TotalDeviceData[uid].Last().End = data.Timeline.TotalDeviceData[uid].Last().End.AddMinutes(1);
                    }
                }



                // Sorting happens only when this pass returned ranges, which keeps Last() the
                // latest range for the end checks elsewhere.
                if (times.Count > 0)
                {
                    data.Timeline.TotalDeviceData[uid].Sort();
                }

            }

            // Records the searched day. SearchNew checks SearchedList by date to decide whether a
            // day must be loaded before seeking.
            data.AddSearchDate(time);
        }

        public String SQLite
        {
            get;
            set;
        }

        /// <summary>
        /// One-time setup when the control loads. It clears the local Multiback folder, creates and
        /// binds the UI data, connects the database, and builds the device lists for the current
        /// target. Any failure is logged and leaves the lists as far as they were filled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Init src
                if (Directory.Exists("Multiback"))
                {
                    try
                    {
                        // The relative folder is deleted with everything in it. A failure here is
                        // logged and loading continues.
                        Directory.Delete("Multiback", true);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
                    }
                }

                m_MultiPlayBackUIData = new MultiPlayBackUIData();

                // Must come after the UI data exists, because UpdateShowDuration reads its
                // ShowTimeSpan table.
                UpdateShowDuration(slider_showduration.Value);

                this.DataContext = m_MultiPlayBackUIData;

                // Needs MySQLIP and SQLite already set, because every database call below uses
                // this connection.
                m_DB.Init(MySQLIP, SQLite);

                m_DB.GetMaxPlaybackCount(out m_MaxPlayback_Count);

                //Init UI
                List<IPDevice> devices = null;
                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        {
                            m_DB.GetAllDevice(out devices);
                            // Only NVR and DVR entries are kept for MELBETRA_Storage. Each
                            // recorder's own entry and its channels are still mixed in this list.
                            devices.RemoveAll(x => !(x.DeviceType == IPDevice.DeviceTypes.NVR
                                     | x.DeviceType == IPDevice.DeviceTypes.DVR
                                     ));
                            break;
                        }
                    case PlaybackTargets.CMS_Record:
                        {
                            devices = new List<IPDevice>();

                            List<IPEndPoint> ends;
                            m_DB.GetRecordRemote(out ends);

                            // Each remote record server is asked for its devices. Every device
                            // becomes a Record-type entry that keeps the server's address, so
                            // later searches and playback go through that server.
                            foreach (var end in ends)
                            {
                                // The shared client is re-pointed for every server, so after
                                // loading it holds the last server's address.
                                m_RecordCGI.IP = end.Address.ToString();
                                m_RecordCGI.Port = end.Port;

                                List<CQRecordDevice> records;
                                m_RecordCGI.GetDeviceList(out records);

                                for (Int32 i = 0; i < records.Count; i++)
                                {
                                    IPDevice d = new IPDevice();
                                    d.Account = d.Password = "admin";
                                    d.Record_IP = m_RecordCGI.IP;
                                    d.Record_Port = m_RecordCGI.Port;
                                    d.IP = records[i].IP;
                                    d.Port = records[i].Port;
                                    d.DeviceName = records[i].Name;
                                    d.DeviceID = records[i].ID;
                                    d.DeviceType = IPDevice.DeviceTypes.Record;

                                    devices.Add(d);
                                }
                            }
                            break;
                        }
                }


                //構造DeviceList
                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        {
                            // Groups channels by recorder address and port and sorts them by
                            // channel number, so the entry at index 0 is taken as the recorder
                            // itself and the rest as its channels.
                            foreach (var recorder in devices.GroupBy(x => new { x.IP, x.Port }))
                            {
                                var filter = recorder.OrderBy(x => x.Channel).ToList();

                                if (ShowNVRMode)
                                {
                                    // The recorder entry is listed for NVR mode after its
                                    // permissions are looked up, without a CanPlayback check.
                                    MultiPlayBack.Define.IPDeviceItem item = new MultiPlayBack.Define.IPDeviceItem(filter[0]);
                                    m_DB.GetPermission(item, UserID);
                                    m_MultiPlayBackUIData.NVRList.Add(item);
                                }

                                filter.RemoveAt(0); //第一個為NVR主機

                                if (ShowNVRMode)
                                {
                                    m_MultiPlayBackUIData.NVRList.Last().Channel = filter.Count; //過濾完後的data count
                                }


                                foreach (var device in filter)
                                {
                                    m_DB.GetPermission(device, UserID);
                                    // A channel is offered only if the user's permissions set
                                    // CanPlayback.
                                    if (device.CanPlayback)
                                    {
                                        m_MultiPlayBackUIData.DeviceList.Add(new MultiPlayBack.Define.IPDeviceItem(device));
                                    }
                                }
                            }
                            break;
                        }
                    case PlaybackTargets.CMS_Record:
                        {
                            foreach (var device in devices)
                            {
                                m_MultiPlayBackUIData.DeviceList.Add(new MultiPlayBack.Define.IPDeviceItem(device));
                            }
                            break;
                        }
                }



                // The channel/NVR mode chooser is shown only when ShowNVRMode is set.
                if (ShowNVRMode)
                {
                    this.grid_selectmode.Visibility = System.Windows.Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.Message);
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
            }
        }


        /// <summary>
        /// Depth-first, pre-order search of the visual tree for the first element whose runtime
        /// type is exactly type. Subclasses do not match. Returns null when element is null or
        /// nothing matches.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }

            Visual result = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            // ApplyTemplate is called first so that templated children exist before they are
            // counted. The first match in any subtree ends the search.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); ++i)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                result = GetDescendantByType(visual, type);

                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses a recorder's per-minute recording map for the day of date into begin/end time
        /// pairs. It merges the min= lines, joins the segments and walks the characters, each
        /// standing for four minutes. On a parse error it returns the pairs found so far, with an
        /// unclosed range removed.
        /// </summary>
        private List<DateTime> BuildRecordDataString(DateTime date, String recorddata)
        {
            var times = new List<DateTime>();

            String[] datas = recorddata.Split('\n');

            String datetime = date.ToString("yyyy/MM/dd");

            try
            {
                recorddata = "";

                // Lines with min= are merged character by character. Where the text so far has
                // '0', the later line's character is taken; any other character is kept. The first
                // such line is used as is.
                foreach (var d in datas)
                {
                    if (d.Contains("min="))
                    {
                        if (string.IsNullOrEmpty(recorddata))
                        {
                            recorddata = d.Remove(0, 4);
                        }
                        else
                        {
                            String temstr = d.Remove(0, 4);

                            String tem = "";
                            for (int i = 0; i < temstr.Length - 1; i++)
                            {
                                if (recorddata[i] == '0')
                                {
                                    tem += temstr[i];
                                }
                                else
                                {
                                    tem += recorddata[i];
                                }
                            }
                            recorddata = tem;
                        }
                    }
                }

                // The merged text is split on ';', and the part after the last separator is
                // dropped. The character at position 15 of each remaining segment is removed
                // before the segments are joined.
                datas = recorddata.Split(';');

                recorddata = "";
                for (int i = 0; i < datas.Length - 1; i++)
                {
                    recorddata += datas[i].Remove(15, 1);
                }

                // min counts minutes from midnight. isBegin tracks whether a range is open, so
                // each switch between recorded and unrecorded adds one time and the list
                // alternates begin, end.
                Boolean isBegin = false;
                int min = 0;
                for (int i = 0; i < recorddata.Length; i++)
                {
                    //record mark
                    if (recorddata[i] == 'f')
                    {
                        // The characters 'f' and '0' are shortcuts for four recorded or four
                        // unrecorded minutes. Example: "f0" from midnight gives begin 0:0 and end
                        // 0:4.
                        if (!isBegin)
                        {
                            times.Add(DateTime.Parse(datetime + " " + (min / 60).ToString() + ":" + (min % 60).ToString()));
                            isBegin = true;
                        }

                        min = min + 4;
                    }
                    else if (recorddata[i] == '0')
                    {
                        if (isBegin)
                        {
                            times.Add(DateTime.Parse(datetime + " " + (min / 60).ToString() + ":" + (min % 60).ToString()));
                            isBegin = false;
                        }

                        min = min + 4;
                    }

                    else
                    {
                        // Any other character is read as a hexadecimal digit and expanded to four
                        // binary digits, left-padded with zeros.
                        String data16 = recorddata[i].ToString();

                        data16 = Convert.ToString(Convert.ToInt64(data16, 16), 2);

                        while (data16.Length < 4)
                        {
                            data16 = data16.Insert(0, "0");
                        }

                        // The bits are read from the last binary digit to the first, one minute
                        // each. Example: from min 4, digit 'c' is 1100. Minutes 4 and 5 are
                        // unrecorded and minute 6 opens a range, so "0c" yields a begin at 0:6.
                        for (int a = 3; a >= 0; a--)
                        {
                            if (data16[a] == '1')
                            {
                                if (!isBegin)
                                {
                                    times.Add(DateTime.Parse(datetime + " " + (min / 60).ToString() + ":" + (min % 60).ToString()));
                                    isBegin = true;
                                }
                            }
                            else
                            {
                                if (isBegin)
                                {
                                    times.Add(DateTime.Parse(datetime + " " + (min / 60).ToString() + ":" + (min % 60).ToString()));
                                    isBegin = false;
                                }
                            }

                            min++;
                        }
                    }

                }

                // A range still open at the end is closed at minute 1439, which is 23:59.
                // BuildSearch then moves such an end to the following midnight.
                if (times.Count % 2 != 0)
                {
                    min = 1439;
                    times.Add(DateTime.Parse(datetime + " " + (min / 60).ToString() + ":" + (min % 60).ToString()));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.Message);
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
                // A range left open by the failed parse is dropped, so the list stays in pairs.
                if (times.Count % 2 != 0)
                {
                    times.RemoveAt(times.Count - 1);
                }
            }

            return times;
        }


        /// <summary>
        /// Called when the player's focused slot changes. Streams whose item is checked are marked
        /// as list selections, and the focused one is marked as the player selection. A slot with
        /// no stream sets Index to -1.
        /// </summary>
        private void ui_ocx_OnSelectChanged(Int32 index)
        {
            if (m_ManagerPlayback.ContainsKey(index))
            {
                m_MultiPlayBackUIData.Index = index;

                foreach (var value in m_ManagerPlayback.Values)
                {
                    value.Item.SelectType = value.Item.IsSelect ? IPDeviceItem.SelectTypes.ListViewSelect : IPDeviceItem.SelectTypes.None;
                }


                if (m_ManagerPlayback[m_MultiPlayBackUIData.Index].Item.IsSelect)
                {
                    m_ManagerPlayback[m_MultiPlayBackUIData.Index].Item.SelectType = IPDeviceItem.SelectTypes.OCXSelect;
                }


            }
            else
            {
                m_MultiPlayBackUIData.Index = -1;
            }

        }

        /// <summary>
        /// Picks where a stream's playhead should sit after a search. If the current time is inside
        /// a recorded range, the result is that range's end. In channel mode, a time after the last
        /// range gives the last range's end. In NVR mode, the result is TotalDeviceData.Max().
        /// Otherwise the current time is kept. Example: ranges 08:00–09:00 and current 10:00 give
        /// 09:00.
        /// </summary>
        private DateTime FindLastPlayTime(MultiPlayBack.Define.PlaybackData data)
        {
            DateTime datetime = data.Timeline.CurrentDateTime;

            var previous = HasData(data);
            if (previous.Count > 0)
            {
                datetime = previous.Last().End;
            }
            else if (data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
            {
                switch (data.PlaybackMode)
                {
                    case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.Channel:
                        {
                            if (data.Timeline.TotalDeviceData[data.Timeline.Index].Count > 0)
                            {
                                if (data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End < data.Timeline.CurrentDateTime)
                                {
                                    datetime = data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End;
                                }
                            }

                            break;
                        }
                    case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.NVR:
                        {
                            // NVR mode uses TotalDeviceData.Max() across all channels, which is
                            // also what IsRecordEnd compares against for this mode.
                            datetime = data.Timeline.TotalDeviceData.Max();

                            break;
                        }
                }
            }

            return datetime;
        }

        /// <summary>
        /// Returns the ranges of one channel that overlap begin–end. Index -1 means the timeline's
        /// own index. Ranges that only touch the interval do not count. Example: a selection of
        /// 10:30–11:00 does not match a range of 10:00–10:30.
        /// </summary>
        private List<BufferShowData> HasData(MultiPlayBack.Define.PlaybackData data, DateTime begin, DateTime end, Int32 index = -1)
        {
            var thisindex = data.Timeline.Index;
            if (index != -1)
            {
                thisindex = index;
            }

            if (data.Timeline.TotalDeviceData.ContainsKey(thisindex))
            {
                var q = data.Timeline.TotalDeviceData[thisindex].Where(oo => oo.Begin < end & begin < oo.End);
                if (q.Count() > 0)
                {
                    return q.ToList();
                }
            }

            return new List<BufferShowData>();
        }

        /// <summary>
        /// Returns the ranges that contain the current time strictly inside them. A time exactly at
        /// a range's Begin or End is outside it. Channel mode checks the timeline's own channel,
        /// and NVR mode collects matches from every channel. The result is empty when nothing
        /// matches.
        /// </summary>
        private List<BufferShowData> HasData(MultiPlayBack.Define.PlaybackData data)
        {
            switch (data.PlaybackMode)
            {
                case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.Channel:
                    {
                        if (data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
                        {
                            var q = data.Timeline.TotalDeviceData[data.Timeline.Index].Where(oo => oo.Begin < data.Timeline.CurrentDateTime & data.Timeline.CurrentDateTime < oo.End);
                            if (q.Count() > 0)
                            {
                                return q.ToList();
                            }
                        }



                        break;
                    }
                case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.NVR:
                    {
                        List<BufferShowData> temlist = new List<BufferShowData>();
                        for (Int32 i = 0; i < data.Timeline.TotalDeviceData.Count; i++)
                        {
                            var q = data.Timeline.TotalDeviceData.ElementAt(i).Value.Where(oo => oo.Begin < data.Timeline.CurrentDateTime & data.Timeline.CurrentDateTime < oo.End);
                            if (q.Count() > 0)
                            {
                                temlist.AddRange(q.ToList());
                            }
                        }

                        return temlist;
                    }
            }
            return new List<BufferShowData>();
        }



        /// <summary>
        /// Keeps the number of checked channels at or below the stored maximum. Checked items are
        /// marked as list selections in order. On passing the limit the scan stops, and the
        /// checkbox just clicked is unchecked and unmarked.
        /// </summary>
        private void devicelist_select_Click(object sender, RoutedEventArgs e)
        {
            var click = sender as CheckBox;
            Int32 max_palyback_count = this.m_MaxPlayback_Count;

            if (click != null)
            {
                Int32 i = 0;
                foreach (MultiPlayBack.Define.IPDeviceItem item in this.m_MultiPlayBackUIData.DeviceList)
                {
                    if (item.IsSelect)
                    {
                        i++;
                        if (i > max_palyback_count)
                        {
                            break;
                        }
                        item.SelectType = IPDeviceItem.SelectTypes.ListViewSelect;
                    }
                    else
                    {
                        item.SelectType = IPDeviceItem.SelectTypes.None;
                    }
                }

                // Example: with a maximum of 4, the fifth checked item makes i 5, so the clicked
                // item is cleared and at most four stay selected.
                if (i > max_palyback_count)
                {
                    MultiPlayBack.Define.IPDeviceItem item = click.DataContext as MultiPlayBack.Define.IPDeviceItem;
                    if (item != null)
                    {
                        item.IsSelect = false;
                        item.SelectType = IPDeviceItem.SelectTypes.None;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new playback set. It closes every open stream, builds one timeline and pending
        /// stream per selected channel, recorder or record device, and picks the view layout. It
        /// then hands the list to the search worker through m_IsFirst. The streams reach
        /// m_ManagerPlayback only after the worker has loaded their ranges.
        /// </summary>
        private void button_openplayback_Click(object sender, RoutedEventArgs e)
        {
            foreach (var data in m_ManagerPlayback.Values)
            {
                ui_ocx.Close(data, false);
            }


            m_TemplateSearchList.Clear();
            m_MultiPlayBackUIData.TimelineList.Clear();


            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    {
                        switch (m_MultiPlayBackUIData.SelectMode)
                        {
                            case MultiPlayBackUIData.SelectModes.Channel:
                                {
                                    foreach (var device in this.m_MultiPlayBackUIData.DeviceList)
                                    {
                                        if (device.IsSelect)
                                        {
                                            MultiPlayBack.Define.TimelineControl control = new MultiPlayBack.Define.TimelineControl();
                                            control.SelectionTitleBeginLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginLeft;
                                            control.SelectionTitleEndLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndLeft;
                                            control.SelectionTitleDurationLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationLeft;
                                            control.SelectionTitleBeginRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginRight;
                                            control.SelectionTitleEndRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndRight;
                                            control.SelectionTitleDurationRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationRight;
                                            control.DeviceName = device.DeviceName;
                                            control.DeviceName1 = m_MultiPlayBackUIData.Lang.MilestoneBar_Device1;
                                            control.IsShowDeviceData = true;

                                            MultiPlayBack.Define.PlaybackData data = new MultiPlayBack.Define.PlaybackData(device);
                                            data.Type = MultiPlayBack.Define.PlaybackData.Types.CGI;
                                            data.Item = device;
                                            data.Timeline = control;
                                            data.PlaybackMode = m_MultiPlayBackUIData.SelectMode;

                                            m_TemplateSearchList.Add(data);

                                            m_MultiPlayBackUIData.TimelineList.Add(control);
                                        }
                                    }

                                    // Layout choice: 1 selected uses Area1, 2–4 use Area4, 5–9
                                    // use Area9 and more than 9 use Area16. With none selected, the
                                    // layout stays as it is.
                                    if (m_TemplateSearchList.Count == 1)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area1, false);
                                    }
                                    else if (m_TemplateSearchList.Count > 9)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area16, false);
                                    }
                                    else if (m_TemplateSearchList.Count > 4)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area9, false);
                                    }
                                    else if (m_TemplateSearchList.Count > 1)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area4, false);
                                    }

                                    break;
                                }
                            // NVR mode gives one stream per checked recorder, with a combined
                            // total-data timeline. The single-area layout is set first and then
                            // replaced according to the count below.
                            case MultiPlayBackUIData.SelectModes.NVR:
                                {
                                    ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area1, false);

                                    foreach (var nvr in this.m_MultiPlayBackUIData.NVRList)
                                    {
                                        if (nvr.IsSelect)
                                        {
                                            MultiPlayBack.Define.TimelineControl control = new MultiPlayBack.Define.TimelineControl();
                                            control.SelectionTitleBeginLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginLeft;
                                            control.SelectionTitleEndLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndLeft;
                                            control.SelectionTitleDurationLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationLeft;
                                            control.SelectionTitleBeginRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginRight;
                                            control.SelectionTitleEndRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndRight;
                                            control.SelectionTitleDurationRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationRight;
                                            control.DeviceName1 = nvr.DeviceName;
                                            control.IsShowTotalData = true;
                                            control.IsShowTimeGrid = true;
                                            control.IsShowDeviceData = false;

                                            MultiPlayBack.Define.PlaybackData data = new MultiPlayBack.Define.PlaybackData(nvr);
                                            data.Item = nvr;
                                            data.Timeline = control;
                                            data.PlaybackMode = m_MultiPlayBackUIData.SelectMode;

                                            m_TemplateSearchList.Add(data);

                                            m_MultiPlayBackUIData.TimelineList.Add(control);
                                        }


                                    }

                                    if (m_TemplateSearchList.Count == 1)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area1, false);
                                    }
                                    else if (m_TemplateSearchList.Count > 9)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area16, false);
                                    }
                                    else if (m_TemplateSearchList.Count > 4)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area9, false);
                                    }
                                    else if (m_TemplateSearchList.Count > 1)
                                    {
                                        ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area4, false);
                                    }

                                    break;
                                }
                        }
                        break;
                    }

                case PlaybackTargets.CMS_Record:
                    {
                        // Record-server devices. The layout rules match channel mode, but
                        // ChangeArea is passed true.
                        foreach (var device in this.m_MultiPlayBackUIData.DeviceList.Where(x => x.IsSelect))
                        {
                            if (device.IsSelect)
                            {
                                MultiPlayBack.Define.TimelineControl control = new MultiPlayBack.Define.TimelineControl();
                                control.SelectionTitleBeginLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginLeft;
                                control.SelectionTitleEndLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndLeft;
                                control.SelectionTitleDurationLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationLeft;
                                control.SelectionTitleBeginRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginRight;
                                control.SelectionTitleEndRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndRight;
                                control.SelectionTitleDurationRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationRight;
                                control.DeviceName = device.DeviceName;
                                control.DeviceName1 = m_MultiPlayBackUIData.Lang.MilestoneBar_Device1;
                                control.IsShowDeviceData = true;

                                MultiPlayBack.Define.PlaybackData data = new MultiPlayBack.Define.PlaybackData(device);
                                data.Type = MultiPlayBack.Define.PlaybackData.Types.CGI_Record;
                                data.Item = device;
                                data.Timeline = control;
                                data.PlaybackMode = m_MultiPlayBackUIData.SelectMode;

                                m_TemplateSearchList.Add(data);

                                m_MultiPlayBackUIData.TimelineList.Add(control);
                            }
                        }

                        if (m_TemplateSearchList.Count == 1)
                        {
                            ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area1, true);
                        }
                        else if (m_TemplateSearchList.Count > 9)
                        {
                            ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area16, true);
                        }
                        else if (m_TemplateSearchList.Count > 4)
                        {
                            ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area9, true);
                        }
                        else if (m_TemplateSearchList.Count > 1)
                        {
                            ui_ocx.ChangeArea(MultiPlayBackControl.AreaTypes.Area4, true);
                        }

                        break;
                    }
            }



            // The search worker is started only if idle. An already running worker sees m_IsFirst
            // on its next pass, within about a second.
            m_MultiPlayBackUIData.IsSearchNVR = true;
            m_IsFirst = true;

            if (!m_ThreadSearch.IsBusy)
            {
                m_ThreadSearch.RunWorkerAsync();
            }

            UpdateShowDuration(slider_showduration.Value);

            m_MultiPlayBackUIData.IsStartPlayback = true;

        }

        /// <summary>
        /// Repositions one stream by closing it, setting its time and opening it again. OpenCGI
        /// opens only from the Closed state, so the close has to come first.
        /// </summary>
        private void Seek(MultiPlayBack.Define.PlaybackData data, DateTime datetime)
        {
            ui_ocx.Close(data, true);
            data.Timeline.CurrentDateTime = datetime;
            OpenCGI(data, datetime);
        }

        /// <summary>
        /// Moves every stream to the requested time and reopens it through OpenCGI_1. m_IsSeeking
        /// is set for the duration so the supervisor keeps the busy flag on.
        /// </summary>
        void M_Thread_Seek_DoWork(object sender, DoWorkEventArgs e)
        {
            m_IsSeeking = true;
            DateTime d = (DateTime)e.Argument;
            foreach (var data in m_ManagerPlayback.Values)
            {
                data.Timeline.CurrentDateTime = d;
                OpenCGI_1(data, d);
            }

            m_IsSeeking = false;
        }

        /// <summary>
        /// Seeks all streams on the lazily created seek worker. With checkplay set, this happens
        /// only if some stream is playing. A request arriving while the worker is busy is ignored.
        /// </summary>
        private void Seek(DateTime datetime, Boolean checkplay = true)
        {
            Boolean isPlaying = false;
            if (checkplay)
            {
                isPlaying = CheckAllPlay();
            }

            if (isPlaying | !checkplay)
            {
                if (m_Thread_Seek == null)
                {
                    m_Thread_Seek = new BackgroundWorker();
                    m_Thread_Seek.DoWork += M_Thread_Seek_DoWork;
                }

                if (!m_Thread_Seek.IsBusy)
                {
                    m_Thread_Seek.RunWorkerAsync(datetime);
                }
            }


        }

        /// <summary>
        /// When a drag ends on a new time, select-range looping is cancelled if the time left the
        /// selection, and SearchNew seeks or loads the day. Then the drag flags are cleared for
        /// every timeline.
        /// </summary>
        void milstonebar_OnDragEnd(object sender)
        {
            MilestoneBar control = sender as MilestoneBar;
            if (control != null)
            {
                TimelineControl data = control.DataContext as TimelineControl;
                if (data != null)
                {
                    if (m_TemplateSeekTime != data.CurrentDateTime)
                    {
                        CheckPlayselectRange();
                        SearchNew();
                    }

                    m_TemplateSeekTime = data.CurrentDateTime; 
                }
            }

            foreach (var data in m_ManagerPlayback.Values)
            {
                data.Timeline.IsSeek = false;
            }

            m_IsMilestoneDrag = false;
        }

        /// <summary>
        /// For each stream it checks whether the target day has been searched. For a searched day
        /// it seeks at once. Otherwise it asks the search worker to load the day and seek
        /// afterwards. Seek(DateTime) covers all streams, so repeated calls while the worker is
        /// busy are dropped.
        /// </summary>
        private void SearchNew()
        {
            Boolean isSearch = false;

            foreach (var data in m_ManagerPlayback.Values)
            {
                if (data.SearchedList.Count(x => x.Date == data.Timeline.CurrentDateTime.Date) == 0)
                {
                    isSearch = true;
                }
                else
                {
                    Seek(data.Timeline.CurrentDateTime);
                }
            }

            if (isSearch)
            {
                m_MultiPlayBackUIData.IsSearchNVR = true;
                m_IsSeekSearch = true;
            }

        }

        /// <summary>
        /// Reopens a stream at datetime without checking its state, for the seek worker. It acts
        /// only if the current time lies inside a recorded range. For CMS_Record the stream is
        /// closed first. It starts the supervisor if the supervisor is idle.
        /// </summary>
        private void OpenCGI_1(MultiPlayBack.Define.PlaybackData data, DateTime datetime)
        {
            var previous = HasData(data);
            if (previous.Count > 0)
            {
                m_MultiPlayBackUIData.IsSearchNVR = true;

                data.Begin = datetime;

                if (data.Type == MultiPlayBack.Define.PlaybackData.Types.CGI)
                {
                    data.End = previous.Last().End;
                }
                else
                {
                    if (data.Timeline.IsShowSelectRange)
                    {
                        data.Begin = data.Timeline.SelectBegin;
                        data.End = data.Timeline.SelectEnd;
                    }
                    else
                    {
                        data.End = data.Begin.AddMinutes(100);
                    }

                    if (data.End > previous.Last().End)
                    {
                        data.End = previous.Last().End;
                    }
                }

                switch (PlaybackTarget)
                {
                    case PlaybackTargets.CMS_Record:
                        {
                            // Only the record target is closed here. The Seek(data, time) path
                            // closes its stream itself before calling OpenCGI.
                            ui_ocx.Close(data, true);
                            break;
                        }
                }
                ui_ocx.Open(data, m_MultiPlayBackUIData.IsNVRMode);

                if (!m_ThreadCGI.IsBusy)
                {
                    m_ThreadCGI.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Opens or resumes one stream. A closed stream opens only if its current time is inside a
        /// recorded range. A paused stream resumes in place when still within 15 seconds of the
        /// pause point, and otherwise all streams are seeked. Other non-error states resume only if
        /// they hold the focused slot.
        /// </summary>
        private void OpenCGI(MultiPlayBack.Define.PlaybackData data, DateTime datetime)
        {
            if (data.CGIState == PlaybackData.Statess.Closed)
            {
                var previous = HasData(data);
                if (previous.Count > 0)
                {
                    m_MultiPlayBackUIData.IsSearchNVR = true;

                    data.Begin = datetime;

                    // A CGI stream plays to the end of the range it starts in. Any other type
                    // plays the selection, or 100 minutes, cut at that range's end. Example: start
                    // 10:00 in range 09:00–11:00 gives 10:00 to 11:40, cut to 11:00.
                    if (data.Type == MultiPlayBack.Define.PlaybackData.Types.CGI)
                    {
                        data.End = previous.Last().End;
                    }
                    else
                    {
                        if (data.Timeline.IsShowSelectRange)
                        {
                            data.Begin = data.Timeline.SelectBegin;
                            data.End = data.Timeline.SelectEnd;
                        }
                        else
                        {
                            data.End = data.Begin.AddMinutes(100);
                        }

                        if (data.End > previous.Last().End)
                        {
                            data.End = previous.Last().End;
                        }
                    }

                    ui_ocx.Open(data, m_MultiPlayBackUIData.IsNVRMode);

                    if (!m_ThreadCGI.IsBusy)
                    {
                        m_ThreadCGI.RunWorkerAsync();
                    }
                }
            }
            else if (data.CGIState == PlaybackData.Statess.Pause)
            {
                // The pause point comes from button_pause_Click, which records only the focused
                // stream's time.
                m_MultiPlayBackUIData.IsSearchNVR = true;

                DateTime latest = data.Timeline.CurrentDateTime.AddSeconds(15);
                DateTime earliest = data.Timeline.CurrentDateTime.AddSeconds(-15);

                // Example: paused at 12:00:00. A current time of 12:00:10 resumes the focused
                // stream, while 12:00:20 seeks every stream to that time.
                if (m_TemplateSeekTimePause > latest || m_TemplateSeekTimePause < earliest)
                {
                    Seek(data.Timeline.CurrentDateTime, false);
                }
                else
                {

                    Int32 index = ui_ocx.GetFocuseArea();
                    if (m_ManagerPlayback.ContainsKey(index))
                    {
                        if (m_ManagerPlayback[index] == data)
                        {
                            ui_ocx.Play(data);
                        }
                    }
                }
            }
            else if (data.CGIState != PlaybackData.Statess.Error)
            {
                // Covers the remaining non-Error states, such as Play or Opening. Only the focused
                // stream is told to play, so the others keep their own state.
                Int32 index = ui_ocx.GetFocuseArea();
                if (m_ManagerPlayback.ContainsKey(index))
                {
                    if (m_ManagerPlayback[index] == data)
                    {
                        ui_ocx.Play(data);
                    }
                }
            }

        }

        /// <summary>
        /// Allows the supervisor to run again, then opens or resumes every stream at its own
        /// current time. The playing flag is raised only if at least one stream ended up not
        /// Closed.
        /// </summary>
        private void button_play_Click(object sender, RoutedEventArgs e)
        {
            m_IsExit = false;
            foreach (var data in m_ManagerPlayback.Values)
            {
                OpenCGI(data, data.Timeline.CurrentDateTime);
            }

            if (m_ManagerPlayback.Values.Count(x => x.CGIState != MultiPlayBack.Define.PlaybackData.Statess.Closed) > 0)
            {
                m_MultiPlayBackUIData.IsStartPlayback = true;
            }
        }

        /// <summary>
        /// Records the focused stream's time for the 15-second resume check in OpenCGI, then pauses
        /// that stream only.
        /// </summary>
        private void button_pause_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                m_TemplateSeekTimePause = m_ManagerPlayback[ui_ocx.GetFocuseArea()].Timeline.CurrentDateTime;
                ui_ocx.Pause(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }

        /// <summary>
        /// Fast, Slow and Rewind act only on the stream in the focused slot. They do nothing when
        /// that slot has no stream.
        /// </summary>
        private void button_fast_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Fast(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }

        private void button_slow_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Slow(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }

        private void button_rewind_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Rewind(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }

        /// <summary>
        /// Stops every stream and restores the list highlights. m_IsStoping keeps the supervisor
        /// from restarting select-range playback until it sees all streams closed and clears the
        /// flag. It does nothing when everything is already closed.
        /// </summary>
        private void button_stop_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.Any(x => x.Value.CGIState != MultiPlayBack.Define.PlaybackData.Statess.Closed))
            {
                m_MultiPlayBackUIData.IsSearchNVR = true;
                m_IsStoping = true;

                foreach (var data in m_ManagerPlayback.Values)
                {
                    ui_ocx.Stop(data);
                }

                foreach (var device in m_MultiPlayBackUIData.DeviceList)
                {
                    device.SelectType = device.IsSelect ? IPDeviceItem.SelectTypes.ListViewSelect : IPDeviceItem.SelectTypes.None;
                }
            }
        }

        /// <summary>
        /// Decides whether a stream has reached the end of its recording. Record and channel
        /// streams are at their end when they have no ranges or no slot, or when their last range
        /// ends at or before the current time. NVR streams compare against the latest end across
        /// channels. Download streams follow their load counters.
        /// </summary>
        public Boolean IsRecordEnd(MultiPlayBack.Define.PlaybackData data)
        {
            Boolean isEnd = true;
            switch (data.Type)
            {
                case MultiPlayBack.Define.PlaybackData.Types.CGI_Record:
                    {
                        if (!data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
                        {
                            isEnd = true;
                        }
                        else if (!m_ManagerPlayback.ContainsKey(data.Timeline.Index))
                        {
                            isEnd = true;
                        }
                        else if (data.Timeline.TotalDeviceData[data.Timeline.Index].Count > 0)
                        {
                            isEnd = data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End <= data.Timeline.CurrentDateTime;
                        }
                        else
                        {
                            isEnd = true;
                        }

                        break;
                    }
                case MultiPlayBack.Define.PlaybackData.Types.CGI:
                    {
                        switch (data.PlaybackMode)
                        {
                            case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.Channel:
                                {
                                    if (!data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
                                    {
                                        isEnd = true;
                                    }
                                    else if (!m_ManagerPlayback.ContainsKey(data.Timeline.Index))
                                    {
                                        isEnd = true;
                                    }
                                    else
                                    {
                                        if (data.Timeline.TotalDeviceData[data.Timeline.Index].Count > 0)
                                        {
                                            isEnd = data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End <= data.Timeline.CurrentDateTime;
                                        }
                                        else
                                        {
                                            isEnd = true;
                                        }
                                    }

                                    break;
                                }
                            case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.NVR:
                                {
                                    // Uses the same TotalDeviceData.Max() as FindLastPlayTime, so
                                    // an NVR stream ends only after its last channel's recording.
                                    isEnd = data.Timeline.TotalDeviceData.Max() <= data.Timeline.CurrentDateTime;

                                    break;
                                }
                        }
                        break;
                    }
                // A Download stream ends only when DataLoad is 100. With PayLoad 100 it ends at
                // once. With PayLoad 99 it ends when the playhead reaches the selection end, or
                // the last range end if no selection is shown. Any other values keep it running.
                case MultiPlayBack.Define.PlaybackData.Types.Download:
                    {
                        isEnd = false;
                        if (data.DataLoad == 100)
                        {
                            if (data.PayLoad == 100)
                            {
                                isEnd = true;
                            }
                            else if (data.PayLoad == 99)
                            {
                                if (data.Timeline.IsShowSelectRange)
                                {
                                    if (data.Timeline.CurrentDateTime >= data.Timeline.SelectEnd)
                                    {
                                        isEnd = true;
                                    }
                                }
                                else
                                {
                                    if (data.Timeline.CurrentDateTime >= data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End)
                                    {
                                        isEnd = true;
                                    }
                                }
                            }
                        }

                        break;
                    }
            }



            return isEnd;
        }



        /// <summary>
        /// Records the drag start time on the timeline and globally, and marks every timeline as
        /// seeking. m_IsMilestoneDrag pauses the supervisor's select-range handling until the drag
        /// ends.
        /// </summary>
        private void milstonebar_OnDragBegin(object sender)
        {
            MilestoneBar control = sender as MilestoneBar;
            if (control != null)
            {
                TimelineControl data = control.DataContext as TimelineControl;
                if (data != null)
                {
                    data.TemplateSeekTime = data.CurrentDateTime;
                    m_TemplateSeekTime = data.CurrentDateTime;
                }
            }

            foreach (var data in m_ManagerPlayback.Values)
            {
                data.Timeline.IsSeek = true;
            }

            m_IsMilestoneDrag = true;
        }

        /// <summary>
        /// The select-range menu features are enabled only when the right-click falls strictly
        /// inside a shown selection. A click on either edge disables them.
        /// </summary>
        private void milstonebar_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MilestoneBar control = sender as MilestoneBar;
            if (control != null)
            {
                TimelineControl data = control.DataContext as TimelineControl;
                if (data != null)
                {
                    if (data.IsShowSelectRange)
                    {
                        Point p = e.GetPosition(control);
                        DateTime datetime = control.GetDateTimeFromPos(p);

                        if (data.SelectBegin < datetime & datetime < data.SelectEnd)
                        {
                            data.IsShowSelectRangeFeature = true;
                        }
                        else
                        {
                            data.IsShowSelectRangeFeature = false;
                        }
                    }
                    else
                    {
                        data.IsShowSelectRangeFeature = false;
                    }
                }

            }
        }


        /// <summary>
        /// Opens the go-to window at the timeline's current time. It is shown without blocking, so
        /// the new time is applied later in its Closed handler. If the menu item has no timeline,
        /// the window is created but never shown.
        /// </summary>
        private void menuitem_gotodatetime_Click(object sender, RoutedEventArgs e)
        {
            m_Window_GotoDateTime = new Window_GotoDateTime();
            m_Window_GotoDateTime.Closed += new EventHandler(m_Window_GotoDateTime_Closed);
            m_Window_GotoDateTime.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            TimelineControl data = (sender as MenuItem).DataContext as TimelineControl;
            if (data != null)
            {
                m_Window_GotoDateTime.CurrentDateTime = data.CurrentDateTime;
                m_Window_GotoDateTime.Show();
            }

        }

        /// <summary>
        /// Moves every timeline to the chosen time and seeks there, if the window reports a change.
        /// The drag flag is held around this so the supervisor does not restart select ranges in
        /// between.
        /// </summary>
        void m_Window_GotoDateTime_Closed(object sender, EventArgs e)
        {
            m_IsMilestoneDrag = true;

            if (m_Window_GotoDateTime.IsChange)
            {
                foreach (var data in m_ManagerPlayback.Values)
                {
                    data.Timeline.CurrentDateTime = m_Window_GotoDateTime.CurrentDateTime;

                }
                CheckPlayselectRange();
                SearchNew();
            }

            m_IsMilestoneDrag = false;
        }

        void m_Window_GotoDateTime_Closing(object sender, CancelEventArgs e)
        {
            m_IsMilestoneDrag = true;
            if (m_Window_GotoDateTime.IsChange)
            {
                foreach (var data in m_ManagerPlayback.Values)
                {
                    data.Timeline.CurrentDateTime = m_Window_GotoDateTime.CurrentDateTime;

                }
                CheckPlayselectRange();
                SearchNew();
            }
            m_IsMilestoneDrag = false;
        }

        /// <summary>
        /// Cancels select-range looping for any stream whose current time has moved outside its
        /// selection. A time exactly on either edge keeps the loop.
        /// </summary>
        private void CheckPlayselectRange()
        {
            foreach (var data in m_ManagerPlayback.Values)
            {
                if (data.Timeline.IsPlaySelectRange && (data.Timeline.SelectEnd < data.Timeline.CurrentDateTime | data.Timeline.SelectBegin > data.Timeline.CurrentDateTime))
                {
                    data.Timeline.IsPlaySelectRange = false;
                }
            }
        }

        /// <summary>
        /// Offers the timeline's selection for export. For each matching stream, or each channel in
        /// NVR mode, it lists the status: OK, NeedSize or no permission. After the dialog, it
        /// queues one ExportData with a target path for each selected OK entry and starts the
        /// export worker if idle.
        /// </summary>
        private void menuitem_exportselectrange_Click(object sender, RoutedEventArgs e)
        {
            // Returns without a dialog when no stream may be backed up. This also happens when
            // there are no streams at all, since 0 equals 0.
            if (m_ManagerPlayback.Values.Count(x => x.CanBackup == false) == m_ManagerPlayback.Values.Count)
            {
                return;
            }

            Window_Export window = new Window_Export();
            Window_ExportUIData data = new Window_ExportUIData(m_MultiPlayBackUIData.Lang);
            data.ExportFormat = ExportData.ExportFormats.AVI;

            TimelineControl timeline = (sender as MenuItem).DataContext as TimelineControl;
            try
            {
                foreach (var d in m_ManagerPlayback.Values)
                {
                    if (d.Timeline == timeline)
                    {
                        switch (d.PlaybackMode)
                        {
                            case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.Channel:
                                {
                                    if (d.CanBackup)
                                    {
                                        var checks = HasData(d, d.Timeline.SelectBegin, d.Timeline.SelectEnd);
                                        data.DeviceList.Add(new MultiPlayBack.Define.IPDeviceItemExport(d, checks.Count > 0 ? IPDeviceItemExport.StateTypes.OK : IPDeviceItemExport.StateTypes.NeedSize));
                                        data.DeviceList.Last().IsSelect = true;
                                    }
                                    else
                                    {
                                        data.DeviceList.Add(new MultiPlayBack.Define.IPDeviceItemExport(d, IPDeviceItemExport.StateTypes.NoPermessionBuckup));
                                    }

                                    data.DeviceList.Last().PlaybackMode = d.PlaybackMode;
                                    break;
                                }
                            case MultiPlayBack.UIData.MultiPlayBackUIData.SelectModes.NVR:
                                {
                                    // In NVR mode each channel list becomes its own export row,
                                    // checked against the selection through that channel's key.
                                    for (Int32 i = 0; i < d.Timeline.TotalDeviceData.Count; i++)
                                    {
                                        if (d.CanBackup)
                                        {
                                            var checks = HasData(d, d.Timeline.SelectBegin, d.Timeline.SelectEnd, d.Timeline.TotalDeviceData.ElementAt(i).Key);
                                            data.DeviceList.Add(new MultiPlayBack.Define.IPDeviceItemExport(d, checks.Count > 0 ? IPDeviceItemExport.StateTypes.OK : IPDeviceItemExport.StateTypes.NeedSize));
                                            data.DeviceList.Last().IsSelect = true;
                                        }
                                        else
                                        {
                                            data.DeviceList.Add(new MultiPlayBack.Define.IPDeviceItemExport(d, IPDeviceItemExport.StateTypes.NoPermessionBuckup));
                                        }

                                        // Rows are numbered from 1 in dictionary order. That
                                        // matches BuildSearch storing channel j under key j - 1.
                                        data.DeviceList.Last().Channel = i + 1;
                                        data.DeviceList.Last().PlaybackMode = d.PlaybackMode;
                                    }
                                    break;
                                }
                        }
                    }
                }

                window.DataContext = data;

                if (window.ShowDialog() == true)
                {
                    ExportData export = new ExportData();
                    export.Begin = timeline.SelectBegin;
                    export.End = timeline.SelectEnd;
                    export.SavePath = data.SavePath;
                    export.ExportFormat = data.ExportFormat;
                    export.ExportResolution = data.ExportResolution;
                    export.FolderName = data.FolderName;

                    // Target layout: SavePath\FolderName\DeviceName\, then the channel number in
                    // NVR mode, then the selection start as yyyyMMdd_HHmmss with an .avc
                    // extension.
                    var new_path = export.SavePath + "\\" + export.FolderName + "\\";

                    foreach (var d in data.DeviceList)
                    {
                        if (d.IsSelect && d.StateType == IPDeviceItemExport.StateTypes.OK)
                        {
                            String path = new_path + d.DeviceName + "\\";
                            if (d.PlaybackMode == MultiPlayBackUIData.SelectModes.NVR)
                            {
                                path += d.Channel + "\\";
                            }

                            path += export.Begin.ToString("yyyyMMdd_HHmmss", DateTimeFormatInfo.InvariantInfo);
                            path += ".avc";

                            export.DeviceList.Add(new MultiPlayBackCommon.Define.IPDeviceExportData(d, path));
                        }
                    }
                    // An export with no OK, selected rows is dropped. Otherwise it joins
                    // ExportList, and the completion chain reaches it even if another export is
                    // running.
                    if (export.DeviceList.Count > 0)
                    {
                        m_MultiPlayBackUIData.ExportList.Add(export);

                        if (!m_ThreadExport.IsBusy)
                        {
                            m_ThreadExport.RunWorkerAsync(export);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine("MultiPlayBack " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Plays a timeline's selection in a loop. It needs a non-empty selection, moves the
        /// playhead to its start, and reopens the streams on this timeline there. Setting
        /// IsPlaySelectRange lets the supervisor wrap at the selection edges.
        /// </summary>
        private void menuitem_playselectrange_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null)
            {
                TimelineControl timeline = menu.DataContext as TimelineControl;
                if (timeline != null)
                {
                    if (timeline.SelectBegin < timeline.SelectEnd)
                    {
                        // As in Play, so that a supervisor started by OpenCGI after a stop runs.
                        m_IsExit = false;
                        if (timeline.CurrentDateTime != timeline.SelectBegin)
                        {
                            timeline.CurrentDateTime = timeline.SelectBegin;
                        }

                        foreach (var data in m_ManagerPlayback.Values)
                        {
                            if (data.Timeline == timeline)
                            {
                                ui_ocx.Close(data, false);
                                OpenCGI(data, timeline.CurrentDateTime);
                            }
                        }

                        timeline.IsPlaySelectRange = true;

                        if (m_ManagerPlayback.Values.Count(x => x.CGIState != MultiPlayBack.Define.PlaybackData.Statess.Closed) > 0)
                        {
                            m_MultiPlayBackUIData.IsStartPlayback = true;
                        }


                    }
                }
            }
        }


        /// <summary>
        /// Shows the device list again, and the mode chooser only if NVR mode is enabled, when the
        /// export view is not checked.
        /// </summary>
        private void radiobutton_device_Click(object sender, RoutedEventArgs e)
        {
            if (radiobuton_export.IsChecked == false)
            {
                listbox_export.Visibility = System.Windows.Visibility.Collapsed;
                grid_device.Visibility = Visibility.Visible;

                if (ShowNVRMode)
                {
                    grid_selectmode.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Switches the side panel to the export queue and hides the device list and mode chooser.
        /// </summary>
        private void radiobuton_export_Click(object sender, RoutedEventArgs e)
        {
            if (radiobuton_export.IsChecked == true)
            {
                listbox_export.Visibility = System.Windows.Visibility.Visible;
                grid_device.Visibility = Visibility.Collapsed;
                grid_selectmode.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void slider_showduration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateShowDuration(e.NewValue);
        }

        /// <summary>
        /// Looks up the slider value in ShowTimeSpan and applies that span to every timeline. The
        /// scale label is updated if MilestoneScales has text for the span. A value not in the
        /// table changes nothing.
        /// </summary>
        private void UpdateShowDuration(double data)
        {

            if (m_MultiPlayBackUIData.ShowTimeSpan.ContainsKey(data))
            {
                TimeSpan ts = m_MultiPlayBackUIData.ShowTimeSpan[data];
                foreach (var timeline in m_MultiPlayBackUIData.TimelineList)
                {
                    timeline.ShowDuration = ts;
                }

                if (m_MultiPlayBackUIData.MilestoneScales.ContainsKey(ts))
                {
                    this.textblock_milestonebarscale.Text = m_MultiPlayBackUIData.MilestoneScales[ts];
                }
            }
        }

        /// <summary>
        /// Shows or hides a timeline's selection to match the menu item's check state.
        /// </summary>
        private void menuitem_showselectrange_Click(object sender, RoutedEventArgs e)
        {
            MenuItem click = sender as MenuItem;
            if (click != null)
            {
                TimelineControl timeline = click.DataContext as TimelineControl;
                if (timeline != null)
                {
                    timeline.IsShowSelectRange = click.IsChecked;
                }
            }
        }

        /// <summary>
        /// Keeps all timelines in step. The time of the one that changed is copied to every
        /// timeline that is not being dragged.
        /// </summary>
        void milestonebar_OnCurrentDateTimeChange(object sender)
        {
            var timeline = GetTimelineControl(sender);

            if (timeline != null)
            {
                foreach (var data in m_ManagerPlayback.Values)
                {
                    if (!data.Timeline.IsDrag)
                    {
                        data.Timeline.CurrentDateTime = timeline.CurrentDateTime;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the TimelineControl bound to a MilestoneBar sender, or null for any other sender
        /// or binding.
        /// </summary>
        private TimelineControl GetTimelineControl(object sender)
        {
            TimelineControl data = null;
            MilestoneBar control = sender as MilestoneBar;
            if (control != null)
            {
                return data = control.DataContext as TimelineControl;
            }
            return data;
        }

        /// <summary>
        /// Switches to the single-channel list. The Open button reads SelectMode to decide which
        /// list to build streams from.
        /// </summary>
        private void radiobutton_channel_Click(object sender, RoutedEventArgs e)
        {
            listview_list_nvr.Visibility = System.Windows.Visibility.Collapsed;
            listview_list.Visibility = System.Windows.Visibility.Visible;
            m_MultiPlayBackUIData.SelectMode = MultiPlayBackUIData.SelectModes.Channel;
        }

        /// <summary>
        /// Switches to the recorder list, so Open builds one combined stream per checked recorder.
        /// </summary>
        private void radiobutton_nvr_Click(object sender, RoutedEventArgs e)
        {
            listview_list_nvr.Visibility = System.Windows.Visibility.Visible;
            listview_list.Visibility = System.Windows.Visibility.Collapsed;
            m_MultiPlayBackUIData.SelectMode = MultiPlayBackUIData.SelectModes.NVR;
        }

        /// <summary>
        /// Supplies the thumbnail path for the time under the mouse on a timeline. It is empty when
        /// no stream on that timeline has one for that second.
        /// </summary>
        private void milestonebar_OnMousePositionDateTime(object sender, DateTime datetime, out string thumbnail)
        {
            thumbnail = "";
            MilestoneBar control = sender as MilestoneBar;
            if (control != null)
            {
                TimelineControl data = control.DataContext as TimelineControl;

                foreach (var playback in m_ManagerPlayback.Values)
                {
                    if (playback.Timeline == data)
                    {

                        // Milliseconds are dropped because Thumbnails is looked up by whole-second
                        // times. If several streams share the timeline, the last match wins.
                        DateTime real = datetime.AddMilliseconds(-datetime.Millisecond);
                        if (playback.Thumbnails.ContainsKey(real))
                        {
                            thumbnail = playback.Thumbnails[real];
                        }

                    }
                }
            }

        }



    }

}
