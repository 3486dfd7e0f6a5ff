// Stand-in for the MELBETRA media ActiveX control (AxMelbetraMediaControlLib.AxAMCCtrl), a plain
// WinForms control written from MultiPlayBackControl's calls. It decodes no video: an opened
// playback (uid) runs a clock from its begin to its end time and reports through OnPlaybackInfo as
// the control parses it: "Status=Playback success;" first, then "Time=yyyy/MM/dd HH:mm:ss" each
// second. The panes of the open playbacks are drawn in a grid; a click focuses one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AxMelbetraMediaControlLib
{
    public class _IAMCCtrlEvents_OnLButtonUpEvent
    {
    }

    public class _IAMCCtrlEvents_OnPlaybackInfoEvent
    {
        public _IAMCCtrlEvents_OnPlaybackInfoEvent(int uid, string info)
        {
            this.uid = uid;
            this.info = info;
        }

        public int uid;
        public string info;
    }

    public class _IAMCCtrlEvents_OnDownloadInfoEvent
    {
        public string info;
    }

    public delegate void _IAMCCtrlEvents_OnLButtonUpEventHandler(object sender, _IAMCCtrlEvents_OnLButtonUpEvent e);
    public delegate void _IAMCCtrlEvents_OnPlaybackInfoEventHandler(object sender, _IAMCCtrlEvents_OnPlaybackInfoEvent e);
    public delegate void _IAMCCtrlEvents_OnDownloadInfoEventHandler(object sender, _IAMCCtrlEvents_OnDownloadInfoEvent e);

    /// <summary>
    /// Derives from Control and answers every call at once, even before the control is created or
    /// shown. A wrapper generated by aximp derives from AxHost instead, and its methods throw
    /// AxHost.InvalidActiveXStateException until the hosted ActiveX control exists.
    /// </summary>
    public class AxAMCCtrl : Control
    {
        private class CQSession
        {
            public string Title;
            public DateTime Current;
            public DateTime End;
            public bool IsPause;
            public System.Threading.Timer Timer;
        }

        private Dictionary<int, CQSession> m_Sessions = new Dictionary<int, CQSession>();
        private int m_FocusChannel = 1;

        public event _IAMCCtrlEvents_OnLButtonUpEventHandler OnLButtonUp;
        public event _IAMCCtrlEvents_OnPlaybackInfoEventHandler OnPlaybackInfo;
        public event _IAMCCtrlEvents_OnDownloadInfoEventHandler OnDownloadInfo;

        public AxAMCCtrl()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        /// <summary>
        /// The focused pane, counted from 1.
        /// </summary>
        public int GetFocusChannel
        {
            get { return m_FocusChannel; }
        }

        public int get_SetDownloadPBConfig(int uid, int key, int value, int reserve1, int reserve2)
        {
            return 0;
        }

        public int get_SetDownloadPBMode(int uid, int mode, int channel)
        {
            return 0;
        }

        /// <summary>
        /// begin and end as "yyyy MM dd HH mm ss". Returns -1 when they do not parse.
        /// </summary>
        public int get_CGIDownloadPBOpen(int uid, string account, string password, string ip, int port, int channel,
            int mask, string begin, string end, int flag)
        {
            DateTime b, e;
            if (!DateTime.TryParseExact(begin, "yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out b)
                || !DateTime.TryParseExact(end, "yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out e))
            {
                return -1;
            }

            get_CGIDownloadPBClose(uid);
            var session = new CQSession { Title = String.Format("{0}:{1} CH{2}", ip, port, channel), Current = b, End = e };
            lock (m_Sessions)
            {
                m_Sessions[uid] = session;
            }
            // The control numbers its messages from 1 (uid + 1).
            session.Timer = new System.Threading.Timer(o =>
            {
                string info;
                lock (m_Sessions)
                {
                    if (session.IsPause || session.Current > session.End)
                    {
                        return;
                    }
                    info = "Time=" + session.Current.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    session.Current = session.Current.AddSeconds(1);
                }
                RaisePlaybackInfo(uid + 1, info);
                BeginInvalidate();
            }, null, 1000, 1000);
            ThreadPool.QueueUserWorkItem(o => RaisePlaybackInfo(uid + 1, "Status=Playback success;"));
            BeginInvalidate();
            return 0;
        }

        /// <summary>
        /// command 0 plays, 1 pauses.
        /// </summary>
        public int get_CGIDownloadPBControl(int uid, int command, int param1, int param2)
        {
            lock (m_Sessions)
            {
                if (!m_Sessions.ContainsKey(uid))
                {
                    return -1;
                }
                m_Sessions[uid].IsPause = command == 1;
            }
            return 0;
        }

        public int get_DownloadPBControl(int command, int param1, int param2)
        {
            return 0;
        }

        public int get_CGIDownloadPBClose(int uid)
        {
            lock (m_Sessions)
            {
                if (m_Sessions.ContainsKey(uid))
                {
                    m_Sessions[uid].Timer.Dispose();
                    m_Sessions.Remove(uid);
                }
            }
            BeginInvalidate();
            return 0;
        }

        private void RaisePlaybackInfo(int uid, string info)
        {
            if (OnPlaybackInfo != null)
            {
                OnPlaybackInfo(this, new _IAMCCtrlEvents_OnPlaybackInfoEvent(uid, info));
            }
        }

        private void BeginInvalidate()
        {
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(Invalidate));
            }
        }

        private int Columns(int count)
        {
            return Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            KeyValuePair<int, CQSession>[] sessions;
            lock (m_Sessions)
            {
                sessions = m_Sessions.OrderBy(x => x.Key).ToArray();
            }
            int columns = Columns(sessions.Length);
            int w = Width / columns, h = Height / columns;
            for (int i = 0; i < sessions.Length; i++)
            {
                var rect = new Rectangle(i % columns * w, i / columns * h, w - 1, h - 1);
                e.Graphics.DrawRectangle(i + 1 == m_FocusChannel ? Pens.Red : Pens.Gray, rect);
                e.Graphics.DrawString(sessions[i].Value.Title + "\n" + sessions[i].Value.Current.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo),
                    Font, Brushes.White, rect.X + 4, rect.Y + 4);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left)
            {
                int count;
                lock (m_Sessions)
                {
                    count = m_Sessions.Count;
                }
                int columns = Columns(count);
                m_FocusChannel = Math.Min(e.Y * columns / Math.Max(1, Height), columns - 1) * columns + Math.Min(e.X * columns / Math.Max(1, Width), columns - 1) + 1;
                Invalidate();
                if (OnLButtonUp != null)
                {
                    OnLButtonUp(this, new _IAMCCtrlEvents_OnLButtonUpEvent());
                }
            }
        }
    }
}
