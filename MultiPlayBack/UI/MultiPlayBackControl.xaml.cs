/*
 * Drives a panel of video playback cells. ChangeArea builds 1, 4, 9 or 16 cells of one kind:
 * EagleEyes players serve CGI and Download sources, and QRecordPlayback1 players serve CGI_Record.
 * Callers then pass PlaybackData objects whose uID is a cell index to Open, Play, Pause, Rewind,
 * Fast, Slow, Stop and Close. In NVR mode the CGI paths call AmcControl keyed by that uID;
 * otherwise they drive the cell's player. Player events and AmcControl info events come back
 * through the handlers, which write state, current time, thumbnails and load percentages into
 * ManagerPlayback, so that dictionary must hold an entry per uID, and ChangeArea must run before
 * Open.
 */
using MultiPlayBack.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MultiPlayBack.UI
{
    /// <summary>
    /// MultiPlayBackControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiPlayBackControl : UserControl
    {
        public delegate void SelectChangedDelegate(int index);
        /// <summary>
        /// Raised by ax_OnLButtonUp with the zero-based focused cell that GetFocuseArea reports.
        /// </summary>
        public event SelectChangedDelegate OnSelectChanged;
        /// <summary>
        /// Cell players for CGI and Download playback. A player's list position equals its cell
        /// index and the uID of the PlaybackData played in it, so a uID must be below the cell
        /// count ChangeArea created.
        /// </summary>
        List<EagleEyesPlayback_Interop.UserControl2> m_Egxs = new List<EagleEyesPlayback_Interop.UserControl2>();
        /// <summary>
        /// Cell players for CGI_Record playback, indexed the same way; ChangeArea fills either this
        /// list or m_Egxs, never both in one layout.
        /// </summary>
        List<QMediaElement_Interop.QRecordPlayback1> m_Qrps = new List<QMediaElement_Interop.QRecordPlayback1>();
        /// <summary>
        /// One selection border per cell, in creation order, whatever the player kind, so a cell
        /// index from a Tag or a uID picks the matching border.
        /// </summary>
        List<Border> m_Borders = new List<Border>();
        /// <summary>
        /// Per-uID binding of a cell player to its PlaybackData, created on the first Internal_Open
        /// for that uID and reused after that; ChangeArea clears it because the bound players are
        /// discarded with the old layout.
        /// </summary>
        Dictionary<int, CQPlaybackUnit> m_PlaybackUnits = new Dictionary<int, CQPlaybackUnit>();
        /// <summary>
        /// Taken by ax_OnPlaybackInfo for its whole body, so overlapping info events update
        /// ManagerPlayback one at a time.
        /// </summary>
        object m_ManagerPlaybackLock;
        /// <summary>
        /// Zero-based index of the highlighted cell: set by a click, reset to 0 by Internal_Close
        /// and not adjusted when the layout shrinks, which is why Internal_Open checks it against
        /// m_Borders.Count before use.
        /// </summary>
        int m_SelectChannel = 0;
        /// <summary>
        /// Set on every Open call; the playback methods read it to choose between AmcControl calls
        /// and the per-cell players.
        /// </summary>
        bool m_NVRMode;
        /// <summary>
        /// Base for FileSaved info values in ax_OnPlaybackInfo: the number after the first
        /// underscore is added to it as seconds.
        /// </summary>
        DateTime m_FilSavedDateTime = new DateTime(1970, 1, 1);
        public MultiPlayBackControl()
        {
            InitializeComponent();
            // Created here, before any info event can reach ax_OnPlaybackInfo and lock on it.
            m_ManagerPlaybackLock = new object();
            TimeOut_ms = int.MinValue;

        }

        #region Methods
        /// <summary>
        /// Splits the text at each '\n' and writes every piece with Trace.Write, which adds no line
        /// break of its own; a '\r' before a '\n' stays at the end of its piece.
        /// </summary>
        private void ExportStackTrace(String data)
        {
            foreach (var item in data.Split(new char[] { '\n' }))
            {
                Trace.Write(item);
            }
        }
        /// <summary>
        /// Because res is set to 1, the zero branch is never taken: time leaves as defaulttime and
        /// the method returns true for any index.
        /// </summary>
        public bool GetSystemDateTime(int index, out DateTime time,
            DateTime defaulttime)
        {
            bool success = false;
            int res = 1;
            time = defaulttime;
            if (res == 0)
            {
                time = defaulttime;
            }
            success = (res != 0);
            return success;
        }
        /// <summary>
        /// Builds one CGI_Record cell: a QRecordPlayback1 tagged with its cell index, placed in a
        /// black Grid together with a 2-pixel border. The border is added after the player, so it
        /// is drawn over it. Player and border are appended to m_Qrps and m_Borders, so cells must
        /// be created in index order for list positions to match the tags.
        /// </summary>
        private FrameworkElement CreateQrp(int index, bool download = false)
        {
            QMediaElement_Interop.QRecordPlayback1 player = null;
            CQTagData tagdata = new CQTagData();
            tagdata.Index = index;
            tagdata.Type = PlaybackData.Types.CGI_Record;

            player = new QMediaElement_Interop.QRecordPlayback1();
            // The tag carries the cell index that the shared click handler reads back from the
            // sender.
            player.Tag = tagdata;
            player.MouseLeftButtonDown += Egx_MouseLeftButtonDown;
            // Position and state changes of this player reach Qrp_OnPlaybackChange, which finds
            // its PlaybackData through the player's Param.
            player.OnPlaybackChange += Qrp_OnPlaybackChange;
            m_Qrps.Add(player);
            Grid grid = new Grid { Children = { player }, 
                Background = Brushes.Black 
            };

            Border border = new Border();
            border.BorderThickness = new Thickness(2);
            m_Borders.Add(border);


            grid.Children.Add(border);
            return grid;
        }
        /// <summary>
        /// Fills a CQPlaybackSource for a remote recording. First it deletes the whole
        /// remoteplaybackfolder tree, tracing and ignoring any failure. It then names a subfolder
        /// after the current tick count, so each call gets its own temp path; the subfolder is only
        /// named here, not created. source_fos is always returned as null.
        /// </summary>
        private void BuildRecordSource(out QMediaElement_Interop.CQPlaybackSource source,
            out QMediaElement_Interop.CQPlaybackSource source_fos, PlaybackData pd,
            DateTime begin, bool hd = false,
            string remoteplaybackfolder = "Remoteplaybacktemp/")
        {
            if (Directory.Exists(remoteplaybackfolder))
            {
                try
                {
                    Directory.Delete(remoteplaybackfolder, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                }
            }
            // With the default folder, a call made at tick count N yields "Remoteplaybacktemp/N/".
            var remoteplaybackfolder_sub = string.Format("{0}{1}/", remoteplaybackfolder, DateTime.Now.Ticks);

            source = new QMediaElement_Interop.CQPlaybackSource();
            source_fos = null;
            source.IP = pd.IP;
            source.Port = pd.Port;
            source.Key = pd.DeviceID;
            source.Resolution = hd ? 0 : int.MaxValue;
            source.BeginTime = begin;
            source.TempFileFloder = remoteplaybackfolder_sub;
            source.Orientation = QMediaElement_Interop.Orientations.i90;
        }
        /// <summary>
        /// Builds one CGI or Download cell the same way as CreateQrp, with zoom turned off and
        /// handlers wired for open, close, error and position change. Only when download is true
        /// does it also listen for download messages, which feed the thumbnail table. No background
        /// brush is set on this cell's grid.
        /// </summary>
        private FrameworkElement CreateEgx(int index, bool download = false)
        {
            EagleEyesPlayback_Interop.UserControl2 egx = null;
            CQTagData tagdata = new CQTagData();
            tagdata.Index = index;
            tagdata.Type = PlaybackData.Types.CGI;
            egx = new EagleEyesPlayback_Interop.UserControl2();
            egx.IsEnableZoomFunction = false;
            egx.Tag = tagdata;
            egx.MouseLeftButtonDown += Egx_MouseLeftButtonDown;
            egx.OnPlaybackOpened += Egx_OnPlaybackOpened;
            egx.OnPlaybackClosed += egx_OnPlaybackClosed;
            egx.OnPlaybackError += egx_OnPlaybackError;
            egx.OnPlaybackChange += egx_OnPlaybackChange;
            if (download) { egx.OnDownloadMessage += egx_OnDownloadMessage; }
            m_Egxs.Add(egx);
            Grid grid = new Grid { Children = { egx } };

            Border border = new Border();
            border.BorderThickness = new Thickness(2);
            m_Borders.Add(border);


            grid.Children.Add(border);
            return grid;
        }
        /// <summary>
        /// Handles CGI_Record player events. Begin and Closed update the PlaybackData that
        /// Internal_Open stored in the player's Param. End relayouts the cells, then copies the
        /// event time into the timeline of the ManagerPlayback entry with the same uID. Playback is
        /// ignored, and any other mode is only traced.
        /// </summary>
        private void Qrp_OnPlaybackChange(object sender, QMediaElement_Interop.CQPlaybackChangeEventArgs e)
        {
            switch (e.PlayMode)
            {
                case QMediaElement_Interop.PlayStates.Begin:
                    var qrp1 = (sender as QMediaElement_Interop.QRecordPlayback1);
                    if (qrp1 == null) { break; }
                    var pd = (qrp1.Param as PlaybackData);
                    if (pd == null) { break; }
                    pd.CGIState = PlaybackData.Statess.Play;
                    break;
                case QMediaElement_Interop.PlayStates.End:
                    // Dispatcher.Invoke runs the relayout on the UI thread and waits for it to
                    // finish, so this handler may be raised from a non-UI thread; every cell gets
                    // a new arrange pass.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        for (int i = 0; i < uniformgrid_egx.Children.Count; i++)
                        {
                            uniformgrid_egx.Children[i].InvalidateArrange();
                        }
                    }), new Object[] { });
                    var qrp2 = (sender as QMediaElement_Interop.QRecordPlayback1);
                    if (qrp2 == null) { break; }
                    var pd2 = (qrp2.Param as PlaybackData);
                    // While the timeline reports IsSeek, the event time is dropped and the
                    // timeline keeps the value being sought.
                    if (pd2 == null || pd2.Timeline.IsSeek) { break; }
                    // Indexing ManagerPlayback throws KeyNotFoundException when it has no entry
                    // for this uID, so every uID opened in a cell needs an entry there.
                    this.ManagerPlayback[pd2.uID].Timeline.CurrentDateTime = e.CurrentTime;
                    break;
                case QMediaElement_Interop.PlayStates.Closed:
                    var qrp4 = (sender as QMediaElement_Interop.QRecordPlayback1);
                    if (qrp4 == null) { break; }
                    var pd4 = (qrp4.Param as PlaybackData);
                    if (pd4 == null) { break; }
                    pd4.CGIState = PlaybackData.Statess.Closed;
                    break;
                case QMediaElement_Interop.PlayStates.Playback:
                    break;
                default:
                    Trace.WriteLine(e.PlayMode);
                    break;
            }
        }
        /// <summary>
        /// Marks the bound PlaybackData as playing when the player reports it has opened; until
        /// Internal_Open sets Param, the cast yields null and nothing changes.
        /// </summary>
        private void Egx_OnPlaybackOpened(object sender, RoutedEventArgs e)
        {
            var egx = (sender as EagleEyesPlayback_Interop.UserControl2);
            if (egx != null)
            {
                var pd = (egx.Param as PlaybackData);
                if (pd != null)
                {
                    pd.CGIState = PlaybackData.Statess.Play;
                }
            }
        }
        /// <summary>
        /// Selects a cell: clears every border, then paints the clicked cell's border red and
        /// records its index. Both player kinds share this handler. The Tag index goes straight
        /// into m_Borders, which matches because ChangeArea creates cells 0..n-1 in order.
        /// </summary>
        private void Egx_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tagdata = (sender as FrameworkElement).Tag as CQTagData;
            foreach (var item in m_Borders)
            {
                item.BorderBrush = null;
            }
            if (tagdata != null)
            {
                m_SelectChannel = tagdata.Index;
                m_Borders[tagdata.Index].BorderBrush = Brushes.Red;
            }

        }
        /// <summary>
        /// Records Closed for the bound PlaybackData. A Close without sync depends on this event to
        /// reach the Closed state, since Internal_Close only sets that state itself when sync is
        /// true.
        /// </summary>
        private void egx_OnPlaybackClosed(object sender, RoutedEventArgs e)
        {
            var egx = (sender as EagleEyesPlayback_Interop.UserControl2);
            if (egx != null)
            {
                var pd = (egx.Param as PlaybackData);
                if (pd != null)
                {
                    pd.CGIState = PlaybackData.Statess.Closed;
                }
            }
        }
        /// <summary>
        /// A player error only moves the bound PlaybackData to Error; no Error code is set here,
        /// unlike the AmcControl path in ax_OnPlaybackInfo.
        /// </summary>
        private void egx_OnPlaybackError(object sender, EagleEyesPlayback_Interop.CQPlaybackErrorArgs e)
        {
            var egx = (sender as EagleEyesPlayback_Interop.UserControl2);
            if (egx != null)
            {
                var pd = (egx.Param as PlaybackData);
                if (pd != null)
                {
                    pd.CGIState = PlaybackData.Statess.Error;
                }
            }
        }
        /// <summary>
        /// Adds a download snapshot to the thumbnail table of the first ManagerPlayback entry,
        /// keyed by snapshot time. The value is ThumbnailPath joined directly to the file name, so
        /// ThumbnailPath must end with its own separator. A snapshot with a time already present
        /// replaces the older path. First() throws when ManagerPlayback is empty.
        /// </summary>
        private void egx_OnDownloadMessage(object sender, EagleEyesPlayback_Interop.CQDownloadMessageEventArgs e)
        {
            if (!this.ManagerPlayback.First().Value.Thumbnails.ContainsKey(e.SnapshotFileTime))
            {
                this.ManagerPlayback.First().Value.Thumbnails.Add(e.SnapshotFileTime, this.ManagerPlayback.First().Value.ThumbnailPath + e.SnapshotFile);
            }
            else
            {
                this.ManagerPlayback.First().Value.Thumbnails[e.SnapshotFileTime] = this.ManagerPlayback.First().Value.ThumbnailPath + e.SnapshotFile;//所謂的重output，用來改變縮圖
            }
        }
        /// <summary>
        /// EagleEyes counterpart of the End case in Qrp_OnPlaybackChange, run on every position
        /// change: relayout on the UI thread, then copy the current time into the ManagerPlayback
        /// entry for this uID unless that timeline is seeking.
        /// </summary>
        private void egx_OnPlaybackChange(object sender, EagleEyesPlayback_Interop.CQPlaybackChangeEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < uniformgrid_egx.Children.Count; i++)
                {
                    uniformgrid_egx.Children[i].InvalidateArrange();
                }
            }), new Object[] { });
            var egx = (sender as EagleEyesPlayback_Interop.UserControl2);
            if (egx != null)
            {
                var pd = (egx.Param as PlaybackData);
                if (pd != null && !pd.Timeline.IsSeek)
                {
                    this.ManagerPlayback[pd.uID].Timeline.CurrentDateTime = e.CurrentTime;
                }
            }
        }
        /// <summary>
        /// Rebuilds the layout. It closes and drops every existing player, border, grid child and
        /// playback unit, then creates the requested number of cells, all of one kind: record
        /// chooses QRecordPlayback1 cells, otherwise EagleEyes cells. For example, Area9 with
        /// record false leaves 9 entries in m_Egxs and m_Borders and none in m_Qrps. An unlisted
        /// type leaves the grid empty. The method returns 0, and every PlaybackData must be opened
        /// again afterwards.
        /// </summary>
        public int ChangeArea(AreaTypes type, bool record = false)
        {
            int code = 0;
            //分割畫面
            for (int i = 0; i < m_Egxs.Count; i++)
            {
                // Each old player is told to close or stop before its list is cleared, since the
                // lists are the only record of them here.
                m_Egxs[i].Close(true);
            }
            m_Egxs.Clear();
            for (int i = 0; i < m_Qrps.Count; i++)
            {
                m_Qrps[i].Stop(true);
            }
            m_Qrps.Clear();
            m_Borders.Clear();
            uniformgrid_egx.Children.Clear();
            // Cleared so the next Internal_Open binds new units to the new players instead of the
            // closed ones.
            m_PlaybackUnits.Clear();
            switch (type)
            {
                case AreaTypes.Area1:
                    if (record) { var fw = CreateQrp(0); uniformgrid_egx.Children.Add(fw); }
                    else { var fw = CreateEgx(0); uniformgrid_egx.Children.Add(fw); }
                    break;
                case AreaTypes.Area4:
                    for (int i = 0; i < 4; i++)
                    {
                        if (record) { var fw = CreateQrp(i); uniformgrid_egx.Children.Add(fw); }
                        else { var fw = CreateEgx(i); uniformgrid_egx.Children.Add(fw); }
                    }
                    break;
                case AreaTypes.Area9:
                    for (int i = 0; i < 9; i++)
                    {
                        if (record) { var fw = CreateQrp(i); uniformgrid_egx.Children.Add(fw); }
                        else { var fw = CreateEgx(i); uniformgrid_egx.Children.Add(fw); }
                    }
                    break;
                case AreaTypes.Area16:
                    for (int i = 0; i < 16; i++)
                    {
                        if (record) { var fw = CreateQrp(i); uniformgrid_egx.Children.Add(fw); }
                        else { var fw = CreateEgx(i); uniformgrid_egx.Children.Add(fw); }
                    }
                    break;
                default:
                    break;
            }
            return code;
        }
        /// <summary>
        /// Makes the same state change as Egx_OnPlaybackOpened.
        /// </summary>
        private void egx_OnPlaybackOpened(object sender, RoutedEventArgs e)
        {
            var egx = (sender as EagleEyesPlayback_Interop.UserControl2);
            if (egx != null)
            {
                var pd = (egx.Param as PlaybackData);
                if (pd != null)
                {
                    pd.CGIState = PlaybackData.Statess.Play;
                }
            }
        }
        /// <summary>
        /// Returns the zero-based focused cell. In NVR mode it comes from AmcControl's focus
        /// channel minus one, so channel 1 gives cell 0. Otherwise it is the last clicked cell, or
        /// 0 after a close.
        /// </summary>
        public int GetFocuseArea()
        {
            int code = m_SelectChannel;
            if (m_NVRMode)
            {
                code = AmcControl.GetFocusChannel - 1;
            }
            return code;
        }
        /// <summary>
        /// Pauses by type. CGI in NVR mode marks the data Paused and calls AmcControl for its uID;
        /// CGI otherwise pauses the cell's EagleEyes player, and CGI_Record pauses the cell's
        /// record player. Download and other types do nothing. The non-NVR paths index the player
        /// lists without a bounds check, so uID must lie within the current layout. The result is
        /// AmcControl's code in NVR mode, else 0.
        /// </summary>
        public int Pause(PlaybackData data)
        {
            int code = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (m_NVRMode)
                    {
                        switch (data.Type)
                        {
                            case PlaybackData.Types.CGI:
                                Trace.WriteLine("MultiPlayBack CGI Pause uID:" + data.uID);
                                data.CGIState = PlaybackData.Statess.Pause;
                                code = AmcControl.get_CGIDownloadPBControl(data.uID, 1, 0, 0);
                                break;
                            case PlaybackData.Types.Download:
                                AmcControl.get_DownloadPBControl(1, 0, 0);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        m_Egxs[data.uID].Pause();
                    }
                    break;
                case PlaybackData.Types.CGI_Record:
                    m_Qrps[data.uID].Pause();
                    break;
            }
            return code;
        }
        /// <summary>
        /// Stores the mode used by every later call, shows winformhost only in NVR mode, then opens
        /// the stream. Hidden, unlike Collapsed, keeps the host's layout space in non-NVR mode.
        /// </summary>
        public int Open(PlaybackData data, bool nvrmode = false)
        {
            int code = 0;
            m_NVRMode = nvrmode;
            Dispatcher.Invoke(new Action(() =>
            {
                winformhost.Visibility = m_NVRMode ?
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }), new Object[] { });

            Internal_Open(data);
            return 0;
        }
        /// <summary>
        /// In NVR mode only a CGI stream in the Open or Pause state is resumed; it is then marked
        /// Play and Forward, and in any other state no call is made. Without NVR mode the cell
        /// player is told to play with no state check, and CGIState follows from the player's
        /// events.
        /// </summary>
        public int Play(PlaybackData data)
        {
            int code = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (m_NVRMode)
                    {
                        switch (data.Type)
                        {
                            case PlaybackData.Types.CGI:
                                if (data.CGIState == PlaybackData.Statess.Open ||
                                data.CGIState == PlaybackData.Statess.Pause)
                                {
                                    Trace.WriteLine("MultiPlayBack CGI Play uID:" + data.uID);
                                    code = AmcControl.get_CGIDownloadPBControl(data.uID, 0, 0, 0);
                                    data.CGIState = PlaybackData.Statess.Play;
                                    data.PlayDirection = PlaybackData.PlayDirections.Forward;
                                }
                                break;
                            case PlaybackData.Types.Download:
                                AmcControl.get_DownloadPBControl(0, 0, 0);

                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        m_Egxs[data.uID].Play();
                    }
                    break;
                case PlaybackData.Types.CGI_Record:
                    m_Qrps[data.uID].Play();
                    break;
            }
            return code;
        }
        /// <summary>
        /// With sync true, Internal_Close resets the state and load counters at once; without it
        /// they wait for the player's closed event.
        /// </summary>
        public int Close(PlaybackData data, bool sync = false)
        {
            return Internal_Close(data, sync);
        }
        /// <summary>
        /// Direction goes back to Forward first, so a later "Playback success" status in
        /// ax_OnPlaybackInfo does not call Rewind again; the close is never synchronous.
        /// </summary>
        public int Stop(PlaybackData data)
        {
            data.PlayDirection = PlaybackData.PlayDirections.Forward;
            return Internal_Close(data);
        }
        /// <summary>
        /// Only a CGI stream in the Play state is stepped backward through its cell player and
        /// marked Rewind. ax_OnPlaybackInfo calls this again on each "Playback success" status
        /// while the direction is still Rewind, so the step is applied again after each such
        /// status. Other types are ignored, and the result is always 0.
        /// </summary>
        public int Rewind(PlaybackData data)
        {
            int code = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (data.CGIState == PlaybackData.Statess.Play)
                    {
                        Trace.WriteLine("MultiPlayBack CGI Rewind uID:" + data.uID);
                        m_Egxs[data.uID].StepB();
                        data.PlayDirection = PlaybackData.PlayDirections.Rewind;
                    }
                    break;
                case PlaybackData.Types.Download:
                    break;
                default:
                    break;
            }

            return code;
        }
        /// <summary>
        /// Only records the Slow direction on the data; no player or AmcControl call is made.
        /// </summary>
        public int Slow(PlaybackData data)
        {
            int code = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    Trace.WriteLine("MultiPlayBack CGI Slow uID:" + data.uID);
                    data.PlayDirection = PlaybackData.PlayDirections.Slow;
                    break;
                case PlaybackData.Types.Download:
                    break;
                default:
                    break;
            }

            return code;
        }
        /// <summary>
        /// Unlike Rewind, steps the CGI cell player forward without checking CGIState, then sets
        /// the direction to Forward.
        /// </summary>
        public int Fast(PlaybackData data)
        {
            int code = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    Trace.WriteLine("MultiPlayBack CGI Fast uID:" + data.uID);
                    m_Egxs[data.uID].StepF();
                    data.PlayDirection = PlaybackData.PlayDirections.Forward;
                    break;
                case PlaybackData.Types.Download:
                    break;
                default:
                    break;
            }

            return code;
        }

        /// <summary>
        /// Opens a stream in cell uID. It marks the data Opening, then binds or reuses the
        /// CQPlaybackUnit for that uID. It then starts playback by type: a record player at normal
        /// speed, a CGI stream through AmcControl or the EagleEyes player, or a download to a file
        /// with snapshots. The returned code is the last AmcControl result in NVR CGI mode, else 0.
        /// </summary>
        private int Internal_Open(PlaybackData data)
        {
            int code = 0;
            data.CGIState = PlaybackData.Statess.Opening;
            CQPlaybackUnit unit = null;
            // First open of this uID since the last ChangeArea: the unit is bound to the cell's
            // player and gets the connection settings.
            if (!m_PlaybackUnits.ContainsKey(data.uID))
            {
                unit = new CQPlaybackUnit();
                switch (data.Type)
                {
                    // A Download plays through the same EagleEyes player as CGI.
                    case PlaybackData.Types.Download:
                    case PlaybackData.Types.CGI:
                        unit.EagleEyesControl = m_Egxs[data.uID];
                        unit.EagleEyesControl.Account = data.Account;
                        unit.EagleEyesControl.Password = data.Password;
                        unit.EagleEyesControl.IP = data.IP;
                        unit.EagleEyesControl.Port = data.Port;
                        unit.EagleEyesControl.Channel = data.Channel;
                        unit.EagleEyesControl.BeginTime = data.Begin;
                        unit.EagleEyesControl.EndTime = data.End;
                        // Param links the player back to this PlaybackData, which every player
                        // event handler reads to find the data to update.
                        unit.EagleEyesControl.Param = data;
                        break;
                    case PlaybackData.Types.CGI_Record:
                        unit.RecordControl = m_Qrps[data.uID];
                        unit.RecordControl.Source = new QMediaElement_Interop.CQPlaybackSource();
                        unit.RecordControl.Source_FOS = null;
                        unit.RecordControl.IP = unit.RecordControl.Source.IP = data.Record_IP;
                        unit.RecordControl.Port = unit.RecordControl.Source.Port = data.Record_Port;
                        unit.RecordControl.Key = unit.RecordControl.Source.Key = data.DeviceID;
                        unit.RecordControl.Resolution = unit.RecordControl.Source.Resolution = int.MaxValue;
                        // Each device gets its own temp folder, named from its DeviceID.
                        unit.RecordControl.TempFileFloder = unit.RecordControl.Source.TempFileFloder = string.Format("C:\\123_{0}\\", data.DeviceID);
                        unit.RecordControl.BeginTime = unit.RecordControl.Source.BeginTime = data.Begin;
                        unit.RecordControl.Orientation = unit.RecordControl.Source.Orientation = QMediaElement_Interop.Orientations.i90;
                        unit.RecordControl.Param = data;
                        unit.RecordControl.ID = data.uID;
                        break;
                    default:
                        break;
                }
                m_PlaybackUnits.Add(data.uID, unit);
            }
            else
            {
                // A repeat open changes only the time range. Account, address, channel and the
                // record settings from the first open stay until ChangeArea clears the units.
                unit = m_PlaybackUnits[data.uID];
                switch (data.Type)
                {
                    case PlaybackData.Types.Download:
                    case PlaybackData.Types.CGI:
                        unit.EagleEyesControl.BeginTime = data.Begin;
                        unit.EagleEyesControl.EndTime = data.End;
                        break;
                    case PlaybackData.Types.CGI_Record:
                        unit.RecordControl.BeginTime = unit.RecordControl.Source.BeginTime = data.Begin;
                        break;
                    default:
                        break;
                }

            }
            // Refreshed on every open, so the unit always refers to the latest data passed in for
            // this uID.
            unit.Playback = data;


            switch (data.Type)
            {
                case PlaybackData.Types.CGI_Record:
                    unit.RecordControl.Open1(QMediaElement_Interop.Speeds.Normal);
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Checked because m_SelectChannel can exceed the cell count after
                            // ChangeArea has shrunk the layout.
                            if (m_SelectChannel < m_Borders.Count)
                                m_Borders[m_SelectChannel].BorderBrush = Brushes.Red;
                        }), new Object[] { });
                break;
                case PlaybackData.Types.CGI:
                    if (m_NVRMode)
                    {
                        Trace.WriteLine("MultiPlayBack Internal_Open CGI " + data, this.ToString());
                        // The uID's config and mode are set through AmcControl before
                        // get_CGIDownloadPBOpen starts the stream.
                        code = AmcControl.get_SetDownloadPBConfig(data.uID, 0, 1, 0, 0);
                        code = AmcControl.get_SetDownloadPBConfig(data.uID, 2, 8, 0, 0);

                        // In NVR selection mode the data's channel is passed; any other mode
                        // passes fixed values.
                        if (data.PlaybackMode == UIData.MultiPlayBackUIData.SelectModes.NVR)
                        {
                            code = AmcControl.get_SetDownloadPBMode(data.uID, 1, data.Channel);
                        }
                        else
                        {
                            code = AmcControl.get_SetDownloadPBMode(data.uID, 0, 1);
                        }
                        code = AmcControl.get_CGIDownloadPBOpen(data.uID, data.Account, data.Password, data.IP, data.Port, data.Channel,
                            0xff/*對所有的通道App Allow Remote Playback解鎖*/,
                            data.BeginTime(),
                            data.EndTime(), 0x1);
                    }
                    else
                    {
                        unit.EagleEyesControl.OpenCGI();
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (m_SelectChannel < m_Borders.Count)
                                m_Borders[m_SelectChannel].BorderBrush = Brushes.Red;
                        }), new Object[] { });
                    }
                    // Blocks the calling thread for one second after each CGI open, in either
                    // mode, before returning.
                    System.Threading.Thread.Sleep(1000);
                    break;
                case PlaybackData.Types.Download:
                    // The output file is DownloadOpenSavePath, a backslash, Begin written as a
                    // 14-digit yyyyMMddHHmmss string, and ".avc"; the invariant culture keeps the
                    // digits independent of the current culture.
                    unit.EagleEyesControl.DownalodAVC = string.Format("{0}\\{1}.avc", data.DownloadOpenSavePath, data.Begin.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo));
                    unit.EagleEyesControl.Display = true;
                    unit.EagleEyesControl.SnapEnable = true;
                    unit.EagleEyesControl.SnapFolder = data.ThumbnailPath;
                    // Snapshots of 64 by 64 pixels are written to ThumbnailPath with the given
                    // prefix; egx_OnDownloadMessage turns each one into a thumbnail entry.
                    unit.EagleEyesControl.SnapWidth = unit.EagleEyesControl.SnapHeight = 64;
                    unit.EagleEyesControl.SnapPrefix = "SNAPSHOT";
                    unit.EagleEyesControl.SnapInterval = 1;
                    unit.EagleEyesControl.OpenDownload();
                    break;
                default:
                    break;
            }
            return code;
        }
        /// <summary>
        /// Closes the stream in cell uID by type and clears that cell's highlight. For CGI and
        /// CGI_Record it does nothing when the data is already Closed. The state and
        /// PayLoad/DataLoad are reset here only in the NVR path or when sync is true. Returns
        /// AmcControl's code in NVR mode, else 0.
        /// </summary>
        private int Internal_Close(PlaybackData data, bool sync = false)
        {
            int code = 0;
            Trace.WriteLine("MultiPlayBack Internal_Close 1 CGI uID:" + data.uID);
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (data.CGIState != PlaybackData.Statess.Closed)
                    {
                        Trace.WriteLine("MultiPlayBack Internal_Close 2 CGI uID:" + data.uID);
                        if (m_NVRMode)
                        {
                            // In NVR mode the data is marked Closed as soon as the close call
                            // returns, with no wait for an event.
                            code = AmcControl.get_CGIDownloadPBClose(data.uID);
                            data.CGIState = PlaybackData.Statess.Closed;
                        }
                        else
                        {
                            // Guards a uID beyond the current layout, for example after ChangeArea
                            // shrank the grid below it.
                            if (m_Egxs.Count > data.uID)
                            {
                                m_Egxs[data.uID].Close(sync);
                                if (sync)
                                {
                                    data.CGIState = PlaybackData.Statess.Closed;
                                    data.PayLoad = data.DataLoad = 0;
                                }
                            }

                            if (m_Egxs.Count > data.uID)
                            {
                                // The border is cleared on the UI thread, and the selection falls
                                // back to cell 0.
                                this.Dispatcher.Invoke(new Action(() => { m_Borders[data.uID].BorderBrush = null; }), new Object[] { });
                            }
                            m_SelectChannel = 0;
                        }
                    }
                    break;
                case PlaybackData.Types.CGI_Record:
                    if (data.CGIState != PlaybackData.Statess.Closed)
                    {
                        Trace.WriteLine("MultiPlayBack Internal_Close 2 CGI_Reocrd uID:" + data.uID);
                        if (m_Qrps.Count > data.uID)
                        {
                            m_Qrps[data.uID].Stop(sync);
                            if (sync)
                            {
                                data.CGIState = PlaybackData.Statess.Closed;
                                data.PayLoad = data.DataLoad = 0;
                            }
                        }

                        if (m_Qrps.Count > data.uID)
                        {
                            this.Dispatcher.Invoke(new Action(() => { m_Borders[data.uID].BorderBrush = null; }), new Object[] { });
                        }
                        m_SelectChannel = 0;
                    }
                    break;
                // Download has no Closed-state check. With sync true, it also deletes the
                // thumbnail and download folders recursively. Each folder has its own try, so a
                // failure on one is traced and the other is still attempted.
                case PlaybackData.Types.Download:
                    if (m_Egxs.Count > data.uID)
                    {
                        m_Egxs[data.uID].Close(sync);
                    }
                    if (sync)
                    {
                        data.CGIState = PlaybackData.Statess.Closed;
                        data.PayLoad = data.DataLoad = 0;
                        try
                        {
                            if (Directory.Exists(data.ThumbnailPath))
                            {
                                Directory.Delete(data.ThumbnailPath, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            Trace.WriteLine(ex.StackTrace);
                        }
                        try
                        {
                            if (Directory.Exists(data.DownloadOpenSavePath))
                            {
                                Directory.Delete(data.DownloadOpenSavePath, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            Trace.WriteLine(ex.StackTrace);
                        }
                    }
                    break;
                default:
                    break;
            }
            return code;
        }
        #endregion Methods
        #region Nested Types
        /// <summary>
        /// Binds one cell's player to the data opened in it; per unit, only the control matching
        /// the data's type is set, and Playback is the last data passed to Internal_Open.
        /// </summary>
        public class CQPlaybackUnit
        {
            public EagleEyesPlayback_Interop.UserControl2 EagleEyesControl { get; set; }
            public QMediaElement_Interop.QRecordPlayback1 RecordControl { get; set; }
            public PlaybackData Playback { get; set; }
        }
        /// <summary>
        /// Each name gives the number of cells ChangeArea creates: 1, 4, 9 or 16.
        /// </summary>
        public enum AreaTypes
        {
            Area1,
            Area4,
            Area9,
            Area16
        }
        #endregion Nested Types
        #region Properties
        /// <summary>
        /// Keyed by uID. The handlers index it directly and use its first entry for thumbnails and
        /// load percentages, so it must be assigned and non-empty before any playback event
        /// arrives.
        /// </summary>
        public Dictionary<int, PlaybackData> ManagerPlayback { get; set; }
        public int TimeOut_ms { get; set; }
        #endregion Properties

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reports the focus on each left-button release; nothing is raised when no one has
        /// subscribed.
        /// </summary>
        private void ax_OnLButtonUp(object sender, AxMelbetraMediaControlLib._IAMCCtrlEvents_OnLButtonUpEvent e)
        {
            if (OnSelectChanged != null)
            {
                OnSelectChanged(GetFocuseArea());
            }
        }

        /// <summary>
        /// Parses an AmcControl playback status line. FileSaved entries become thumbnails on the
        /// first ManagerPlayback entry, and the status text then sets the state, error, current
        /// time or play percentage of the entry for this uid. Every exception is traced and
        /// swallowed, and the lock is released in finally.
        /// </summary>
        private void ax_OnPlaybackInfo(object sender, AxMelbetraMediaControlLib._IAMCCtrlEvents_OnPlaybackInfoEvent e)
        {
            try
            {
                System.Threading.Monitor.Enter(m_ManagerPlaybackLock);
                // Event uids are one-based and ManagerPlayback keys are zero-based: e.uid 3
                // updates key 2.
                int uid = e.uid - 1;

                Dictionary<string, string> dicInfo = new Dictionary<string, string>();
                // "Status=Normal; Time=T;" splits into "Status=Normal", "Time=T" and an empty
                // piece, which is skipped. A piece with no '=' or with more than one is dropped,
                // and for a repeated key the last value wins.
                foreach (var info in e.info.Split(new string[] { "; ", ";", "\n" }, StringSplitOptions.None))
                {
                    if (!string.IsNullOrEmpty(info))
                    {
                        var keyandvalue = info.Split(new string[] { "=" }, StringSplitOptions.None);
                        if (keyandvalue.Length == 2)
                        {
                            if (!dicInfo.ContainsKey(keyandvalue[0]))
                            {
                                dicInfo.Add(keyandvalue[0], keyandvalue[1]);
                            }
                            else
                            {
                                dicInfo[keyandvalue[0]] = keyandvalue[1];
                            }
                        }
                    }
                }
                // For a value "a_120_b", the second underscore part 120 gives a time two minutes
                // after m_FilSavedDateTime; a value whose second part is not an integer adds no
                // thumbnail.
                if (dicInfo.ContainsKey("FileSaved"))
                {
                    var times = dicInfo["FileSaved"].Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    int timeSec;
                    if (times.Length > 1 && int.TryParse(times[1], out timeSec))
                    {
                        var dt = m_FilSavedDateTime.AddSeconds(timeSec);
                        if (!this.ManagerPlayback.First().Value.Thumbnails.ContainsKey(dt))
                        {
                            this.ManagerPlayback.First().Value.Thumbnails.Add(dt, this.ManagerPlayback.First().Value.ThumbnailPath + dicInfo["FileSaved"]);
                        }
                        else
                        {
                            this.ManagerPlayback.First().Value.Thumbnails[dt] = this.ManagerPlayback.First().Value.ThumbnailPath + dicInfo["FileSaved"];//所謂的重output，用來改變縮圖
                        }
                    }
                }
                // The status tests run on the raw string in this order, and the first match wins;
                // the parsed fields are used only in the Download case.
                if (ManagerPlayback.ContainsKey(uid))
                {
                    if (e.info.Contains("Status=Playback success;"))
                    {
                        ManagerPlayback[uid].CGIState = PlaybackData.Statess.Play;
                        if (ManagerPlayback[uid].PlayDirection == PlaybackData.PlayDirections.Rewind)
                        {
                            // Rewind acts only in the Play state, which was set just above, so the
                            // backward step is sent again.
                            Rewind(ManagerPlayback[uid]);
                        }
                    }
                    else if (e.info.Contains("Status=No record data;"))
                    {
                        ManagerPlayback[uid].CGIState = PlaybackData.Statess.Error;
                        ManagerPlayback[uid].Error = PlaybackData.Errors.NoRecordData;
                    }
                    else if (e.info.Contains("Playback fail"))
                    {
                        ManagerPlayback[uid].CGIState = PlaybackData.Statess.Error;
                        ManagerPlayback[uid].Error = PlaybackData.Errors.PlaybackFail;
                    }
                    else
                    {
                        switch (ManagerPlayback[uid].Type)
                        {
                            case PlaybackData.Types.CGI:
                                if (ManagerPlayback[uid].CGIState == PlaybackData.Statess.Play)
                                {
                                    if (!ManagerPlayback[uid].Timeline.IsSeek)
                                    {
                                        // Everything after the first "Time=" is parsed as one
                                        // date, so this succeeds only when that remainder is a
                                        // date alone, for example when Time is the last field.
                                        int i = e.info.IndexOf("Time=");

                                        DateTime d;
                                        if (i > -1 && DateTime.TryParse(e.info.Substring(i + ("Time=").Length),
                                            DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
                                        {
                                            ManagerPlayback[uid].Timeline.CurrentDateTime = d;
                                        }
                                        int s = e.info.IndexOf("Status=");
                                        if (s > -1)
                                        {
                                            // Likewise the whole remainder after the first
                                            // "Status=" must be an integer for the play state to
                                            // be stored.
                                            var state = e.info.Substring(s + ("Status=").Length);
                                            int state1 = -1;
                                            if (int.TryParse(state, out state1))
                                            {
                                                ManagerPlayback[uid].OCX_PlaySate = (PlaybackData.OCX_PlaySates)state1;
                                            }
                                        }
                                    }

                                }
                                break;
                            case PlaybackData.Types.Download:
                                if (!ManagerPlayback[uid].Timeline.IsSeek)
                                {
                                    DateTime d;
                                    if (dicInfo.ContainsKey("Time") && DateTime.TryParse(dicInfo["Time"],
                                   DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out d))
                                    {
                                        ManagerPlayback[uid].Timeline.CurrentDateTime = d;
                                    }
                                    if (dicInfo.ContainsKey("Status") && dicInfo["Status"] == "Normal")
                                    {
                                        ManagerPlayback[uid].OCX_PlaySate = PlaybackData.OCX_PlaySates.PLAY;
                                    }
                                    int percent;
                                    // A "Playback.Percent" of "37%" loses its sign and stores 37
                                    // as the PayLoad of the first ManagerPlayback entry, not of
                                    // the entry for uid.
                                    if (dicInfo.ContainsKey("Playback.Percent") && int.TryParse(dicInfo["Playback.Percent"].Replace("%", ""), out percent))
                                    {
                                        this.ManagerPlayback.First().Value.PayLoad = percent;
                                    }

                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                System.Threading.Monitor.Exit(m_ManagerPlaybackLock);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Parses download progress the same way as ax_OnPlaybackInfo, without taking its lock: a
        /// "Data.Percent" of "45%" stores 45 as the DataLoad of the first ManagerPlayback entry.
        /// First() throws when that dictionary is empty.
        /// </summary>
        private void ax_OnDownloadInfo(object sender, AxMelbetraMediaControlLib._IAMCCtrlEvents_OnDownloadInfoEvent e)
        {
            Dictionary<string, string> dicInfo = new Dictionary<string, string>();
            foreach (var info in e.info.Split(new string[] { "; ", ";", "\n" }, StringSplitOptions.None))
            {
                if (!string.IsNullOrEmpty(info))
                {
                    var keyandvalue = info.Split(new string[] { "=" }, StringSplitOptions.None);
                    if (keyandvalue.Length == 2)
                    {
                        if (!dicInfo.ContainsKey(keyandvalue[0]))
                        {
                            dicInfo.Add(keyandvalue[0], keyandvalue[1]);
                        }
                        else
                        {
                            dicInfo[keyandvalue[0]] = keyandvalue[1];
                        }
                    }
                }
            }
            int percent;
            if (dicInfo.ContainsKey("Data.Percent") && int.TryParse(dicInfo["Data.Percent"].Replace("%", ""), out percent))
            {
                this.ManagerPlayback.First().Value.DataLoad = percent;
            }
        }
    }
}
