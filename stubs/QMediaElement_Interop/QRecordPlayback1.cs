// Stand-in for the record service's playback player control (QMediaElement_Interop), written from
// MultiPlayBackControl's calls. It decodes no video: Open1 raises Begin, then an End change per
// second carrying the played time from BeginTime; Pause holds it, Play resumes, Stop raises Closed.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QMediaElement_Interop
{
    public enum Orientations
    {
        i0,
        i90
    }

    public enum PlayStates
    {
        Begin,
        Playback,
        End,
        Closed
    }

    public enum Speeds
    {
        Normal
    }

    public class CQPlaybackSource
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public int Key { get; set; }
        public int Resolution { get; set; }
        public DateTime BeginTime { get; set; }
        public string TempFileFloder { get; set; }
        public Orientations Orientation { get; set; }
    }

    public class CQPlaybackChangeEventArgs : EventArgs
    {
        public PlayStates PlayMode { get; set; }

        public DateTime CurrentTime { get; set; }
    }

    public class QRecordPlayback1 : UserControl
    {
        private Timer m_Timer = null;
        private object m_Lock = new object();
        private DateTime m_CurrentTime;
        private bool m_IsPause = false;
        private TextBlock m_Text = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(4) };

        public event EventHandler<CQPlaybackChangeEventArgs> OnPlaybackChange;

        public QRecordPlayback1()
        {
            Background = Brushes.Black;
            Content = m_Text;
        }

        public object Param { get; set; }
        public CQPlaybackSource Source { get; set; }
        public CQPlaybackSource Source_FOS { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Key { get; set; }
        public int Resolution { get; set; }
        public int ID { get; set; }
        public DateTime BeginTime { get; set; }
        public string TempFileFloder { get; set; }
        public Orientations Orientation { get; set; }

        public void Open1(Speeds speed)
        {
            lock (m_Lock)
            {
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }
                m_CurrentTime = BeginTime;
                m_IsPause = false;
                m_Timer = new Timer(Tick, null, 1000, 1000);
            }
            ThreadPool.QueueUserWorkItem(o => Raise(PlayStates.Begin, BeginTime));
        }

        private void Tick(object state)
        {
            DateTime now;
            lock (m_Lock)
            {
                if (m_Timer == null || m_IsPause)
                {
                    return;
                }
                m_CurrentTime = m_CurrentTime.AddSeconds(1);
                now = m_CurrentTime;
            }
            Raise(PlayStates.End, now);
            Dispatcher.BeginInvoke(new Action(() => m_Text.Text = String.Format("{0}:{1} #{2}\n{3:yyyy/MM/dd HH:mm:ss}", IP, Port, Key, now)));
        }

        private void Raise(PlayStates mode, DateTime time)
        {
            if (OnPlaybackChange != null)
            {
                OnPlaybackChange(this, new CQPlaybackChangeEventArgs { PlayMode = mode, CurrentTime = time });
            }
        }

        public void Play()
        {
            lock (m_Lock) { m_IsPause = false; }
        }

        public void Pause()
        {
            lock (m_Lock) { m_IsPause = true; }
        }

        /// <summary>
        /// Raises Closed on this thread when sync, else on a pool thread.
        /// </summary>
        public void Stop(bool sync)
        {
            lock (m_Lock)
            {
                if (m_Timer == null)
                {
                    return;
                }
                m_Timer.Dispose();
                m_Timer = null;
            }
            if (sync)
            {
                Raise(PlayStates.Closed, m_CurrentTime);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o => Raise(PlayStates.Closed, m_CurrentTime));
            }
        }
    }
}
