// Stand-in for the live-view add-in behind WCE.HostAddInViews.IAMCCtrlAddIn, which wraps an
// ActiveX viewer control that can't be had here. It shows no video: every call is recorded in
// Calls as "name(args)" and its control paints the scale view and the opened channels.
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using WCE.HostAddInViews;

namespace AMCCtrlAddIn
{
    public class AMCCtrl : IAMCCtrlAddIn
    {
        /// <summary>
        /// Every call in order, as "name(arg, ...)". Lock it to read while calls come in.
        /// </summary>
        public List<string> Calls = new List<string>();

        private Panel pView_;
        private int iScaleView_ = 0;
        private SortedDictionary<int, string> dictOpened_ = new SortedDictionary<int, string>();
        private Dictionary<int, string> dictTitle_ = new Dictionary<int, string>();

        public AMCCtrl()
        {
            pView_ = new Panel();
            pView_.BackColor = Color.Black;
            pView_.ForeColor = Color.White;
            pView_.Paint += new PaintEventHandler(pView_Paint);
        }

        public Control GetControl()
        {
            Record("GetControl");
            return pView_;
        }

        private void pView_Paint(object sender, PaintEventArgs e)
        {
            StringBuilder sb = new StringBuilder("Scale view " + iScaleView_);
            lock (Calls)
            {
                foreach (KeyValuePair<int, string> kv in dictOpened_)
                    sb.Append("\n" + kv.Key + ": " + (dictTitle_.ContainsKey(kv.Key) ? dictTitle_[kv.Key] + " " : "") + kv.Value);
            }
            TextRenderer.DrawText(e.Graphics, sb.ToString(), pView_.Font, pView_.ClientRectangle, pView_.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        private void Record(string strName, params object[] args)
        {
            lock (Calls)
            {
                Calls.Add(strName + "(" + string.Join(",", args) + ")");
            }
            if (pView_.IsHandleCreated)
                pView_.BeginInvoke((MethodInvoker)delegate() { pView_.Invalidate(); });
        }

        public void SetScaleView(int iScale) { iScaleView_ = iScale; Record("SetScaleView", iScale); }
        public void SetDrag(int iDrag) { Record("SetDrag", iDrag); }
        public void SetOverlayFlag(int iFlag) { Record("SetOverlayFlag", iFlag); }
        public void SetFocusRectFlag(int iFlag) { Record("SetFocusRectFlag", iFlag); }
        public void SetStreamFormat(int iCh, string strFormat) { Record("SetStreamFormat", iCh, strFormat); }
        public void SetResolution(int iCh, string strResolution) { Record("SetResolution", iCh, strResolution); }
        public void SetSingleChannel(int iCh, int iChannel) { Record("SetSingleChannel", iCh, iChannel); }
        public void SetMobilePath(int iCh, int iMobile) { Record("SetMobilePath", iCh, iMobile); }
        public void SetAutoRelogin(int iCh, int iTimes, int iInterval) { Record("SetAutoRelogin", iCh, iTimes, iInterval); }
        public void SetResizeResolution(int iCh, int iResize) { Record("SetResizeResolution", iCh, iResize); }
        public void SetSwitchResolutionFlag(int iCh, int iFlag) { Record("SetSwitchResolutionFlag", iCh, iFlag); }
        public void SetSwitchResolution(int iCh, string strResolution) { Record("SetSwitchResolution", iCh, strResolution); }
        public void InitDeviceCmd(int iCh, string strCmd) { Record("InitDeviceCmd", iCh, strCmd); }
        public void AudioOff(int iCh) { Record("AudioOff", iCh); }
        public void PTZOn(int iCh) { Record("PTZOn", iCh); }

        public void SetChannelTitle(int iCh, string strTitle)
        {
            lock (Calls) { dictTitle_[iCh] = strTitle; }
            Record("SetChannelTitle", iCh, strTitle);
        }

        public void LiveOpen(int iCh, string strIp, int iPort, string strUser, string strPassword)
        {
            lock (Calls) { dictOpened_[iCh] = strIp + ":" + iPort; }
            Record("LiveOpen", iCh, strIp, iPort, strUser, strPassword);
        }

        public void LiveClose(int iCh)
        {
            lock (Calls) { dictOpened_.Remove(iCh); }
            Record("LiveClose", iCh);
        }
    }
}
