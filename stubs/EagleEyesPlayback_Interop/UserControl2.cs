// Stand-in for the EagleEyes playback player control (EagleEyesPlayback_Interop.UserControl2),
// which plays a device's recording over its CGI. Written from MultiPlayBackControl's calls: it
// decodes no video; it runs a clock from BeginTime to EndTime, one tick a second, and raises the
// events the control waits for (Opened, a Change per tick, Closed at EndTime or on Close).
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EagleEyesPlayback_Interop
{
    public class CQPlaybackErrorArgs : EventArgs
    {
    }

    public class CQPlaybackChangeEventArgs : EventArgs
    {
        public DateTime CurrentTime { get; set; }
    }

    public class CQDownloadMessageEventArgs : EventArgs
    {
        public DateTime SnapshotFileTime { get; set; }

        public string SnapshotFile { get; set; }
    }

    public class UserControl2 : UserControl
    {
        private Timer m_Timer = null;
        private object m_Lock = new object();
        private DateTime m_CurrentTime;
        // Seconds of record played per tick: 1 plays, 0 pauses, 2..16 fast, -1 rewinds.
        private int m_Step = 0;
        private TextBlock m_Text = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(4) };

        public event RoutedEventHandler OnPlaybackOpened;
        public event RoutedEventHandler OnPlaybackClosed;
        public event EventHandler<CQPlaybackErrorArgs> OnPlaybackError;
        public event EventHandler<CQPlaybackChangeEventArgs> OnPlaybackChange;
        public event EventHandler<CQDownloadMessageEventArgs> OnDownloadMessage;

        public UserControl2()
        {
            Background = Brushes.Black;
            Content = m_Text;
        }

        public bool IsEnableZoomFunction { get; set; }
        public object Param { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public string DownalodAVC { get; set; }
        public bool Display { get; set; }
        public bool SnapEnable { get; set; }
        public string SnapFolder { get; set; }
        public int SnapWidth { get; set; }
        public int SnapHeight { get; set; }
        public string SnapPrefix { get; set; }
        public int SnapInterval { get; set; }

        public void OpenCGI()
        {
            Start();
        }

        public void OpenDownload()
        {
            Start();
        }

        private void Start()
        {
            lock (m_Lock)
            {
                StopTimer();
                if (String.IsNullOrEmpty(IP) || EndTime <= BeginTime)
                {
                    ThreadPool.QueueUserWorkItem(o => Raise(OnPlaybackError, new CQPlaybackErrorArgs()));
                    return;
                }
                m_CurrentTime = BeginTime;
                m_Step = 1;
                m_Timer = new Timer(Tick, null, 0, 1000);
            }
            ThreadPool.QueueUserWorkItem(o => { if (OnPlaybackOpened != null) OnPlaybackOpened(this, new RoutedEventArgs()); });
        }

        private void Tick(object state)
        {
            DateTime now;
            bool end = false;
            lock (m_Lock)
            {
                if (m_Timer == null || m_Step == 0)
                {
                    return;
                }
                now = m_CurrentTime;
                m_CurrentTime = m_CurrentTime.AddSeconds(m_Step);
                if (now >= EndTime || now < BeginTime)
                {
                    end = true;
                    StopTimer();
                }
            }
            if (end)
            {
                RaiseClosed();
                return;
            }
            Raise(OnPlaybackChange, new CQPlaybackChangeEventArgs { CurrentTime = now });
            if (SnapEnable && OnDownloadMessage != null)
            {
                Raise(OnDownloadMessage, new CQDownloadMessageEventArgs { SnapshotFileTime = now, SnapshotFile = String.Format("{0}_{1:yyyyMMddHHmmss}.jpg", SnapPrefix, now) });
            }
            Dispatcher.BeginInvoke(new Action(() => m_Text.Text = String.Format("{0}:{1} CH{2}\n{3:yyyy/MM/dd HH:mm:ss}", IP, Port, Channel, now)));
        }

        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaiseClosed()
        {
            if (OnPlaybackClosed != null)
            {
                OnPlaybackClosed(this, new RoutedEventArgs());
            }
        }

        private void StopTimer()
        {
            if (m_Timer != null)
            {
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        public void Play()
        {
            lock (m_Lock) { m_Step = 1; }
        }

        public void Pause()
        {
            lock (m_Lock) { m_Step = 0; }
        }

        public void StepF()
        {
            lock (m_Lock) { m_Step = m_Step > 0 ? Math.Min(m_Step * 2, 16) : 1; }
        }

        public void StepB()
        {
            lock (m_Lock) { m_Step = -1; }
        }

        /// <summary>
        /// Stops the clock and raises Closed, on this thread when sync, else on a pool thread.
        /// </summary>
        public void Close(bool sync)
        {
            lock (m_Lock)
            {
                if (m_Timer == null)
                {
                    return;
                }
                StopTimer();
            }
            if (sync)
            {
                RaiseClosed();
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o => RaiseClosed());
            }
        }
    }
}
