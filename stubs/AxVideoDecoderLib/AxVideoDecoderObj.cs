// Stand-in for the video decoder ActiveX control (AxVideoDecoderLib.AxVideoDecoderObj), which
// can't be had here. It decodes nothing: every get_ call returns 0 and is recorded in Calls as
// "name(args)"; the control paints its Name and channel title. RaiseLiveInfo fires OnLiveInfo
// as the decoder does when it reports a live status.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnLButtonUpEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e);
    public delegate void _IVideoDecoderObjEvents_OnLiveInfoEventHandler(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e);

    public class _IVideoDecoderObjEvents_OnLButtonUpEvent
    {
    }

    public class _IVideoDecoderObjEvents_OnLiveInfoEvent
    {
        public string theInfo;

        public _IVideoDecoderObjEvents_OnLiveInfoEvent(string theInfo)
        {
            this.theInfo = theInfo;
        }
    }

    /// <summary>
    /// Derives from Control, not from AxHost as aximp-generated ActiveX wrappers do, so no ActiveX
    /// control is ever created behind this class.
    /// </summary>
    public class AxVideoDecoderObj : Control, ISupportInitialize
    {
        /// <summary>
        /// Every get_ call in order, as "name(arg, ...)". Lock it to read while calls come in.
        /// </summary>
        public List<string> Calls = new List<string>();

        private string strTitle_ = "";

        public event _IVideoDecoderObjEvents_OnLButtonUpEventHandler OnLButtonUp;
        public event _IVideoDecoderObjEvents_OnLiveInfoEventHandler OnLiveInfo;

        public AxVideoDecoderObj()
        {
            this.BackColor = Color.Black;
            this.ForeColor = Color.White;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>
        /// Raises OnLiveInfo with the given text, as the decoder does for a status report.
        /// </summary>
        public void RaiseLiveInfo(string strInfo)
        {
            if (OnLiveInfo != null)
                OnLiveInfo(this, new _IVideoDecoderObjEvents_OnLiveInfoEvent(strInfo));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left && OnLButtonUp != null)
                OnLButtonUp(this, new _IVideoDecoderObjEvents_OnLButtonUpEvent());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, this.Name + "\n" + strTitle_, this.Font, this.ClientRectangle, this.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        private int Record(string strName, params object[] args)
        {
            lock (Calls)
            {
                Calls.Add(strName + "(" + string.Join(",", args) + ")");
            }
            return 0;
        }

        /// <summary>
        /// An aximp wrapper method throws AxHost.InvalidActiveXStateException when its ActiveX
        /// control has not been created; each get_ method here can be called at any time, even
        /// before the window handle exists, and passes nothing on to a decoder.
        /// </summary>
        public int get_SetIPPort(int iCh, int iType, string strIp, int iPort) { return Record("get_SetIPPort", iCh, iType, strIp, iPort); }
        public int get_SetTransferMethod(int iCh, string strMethod) { return Record("get_SetTransferMethod", iCh, strMethod); }
        public int get_SetReceiveBufferSize(int iCh, int iType, int iSize) { return Record("get_SetReceiveBufferSize", iCh, iType, iSize); }
        public int get_SetTimeout(int iCh, int iType, int iMilliseconds) { return Record("get_SetTimeout", iCh, iType, iMilliseconds); }
        public int get_SetStreamFormat(int iCh, string strFormat) { return Record("get_SetStreamFormat", iCh, strFormat); }
        public int get_SetMobilePath(int iCh, int iMobile) { return Record("get_SetMobilePath", iCh, iMobile); }
        public int get_SetCacheTime(int iCh, int iTime) { return Record("get_SetCacheTime", iCh, iTime); }
        public int get_SetAutoRelogin(int iCh, int iTimes, int iInterval) { return Record("get_SetAutoRelogin", iCh, iTimes, iInterval); }
        public int get_ShowErrorMsg(int iCh, int iType, int iShow) { return Record("get_ShowErrorMsg", iCh, iType, iShow); }
        public int get_SetResolution(int iCh, string strResolution) { return Record("get_SetResolution", iCh, strResolution); }
        public int get_SetRtspPath(int iCh, string strPath) { return Record("get_SetRtspPath", iCh, strPath); }
        public int get_SetSingleChannel(int iCh, int iChannel) { return Record("get_SetSingleChannel", iCh, iChannel); }
        public int get_SetLiveConfig(int iCh, int iItem, int iValue1, int iValue2, int iValue3) { return Record("get_SetLiveConfig", iCh, iItem, iValue1, iValue2, iValue3); }
        public int get_SetRGBColor(int iCh, int iItem, int iR, int iG, int iB) { return Record("get_SetRGBColor", iCh, iItem, iR, iG, iB); }
        public int get_LiveOpen(int iCh, string strIp, int iPort, string strUser, string strPassword) { return Record("get_LiveOpen", iCh, strIp, iPort, strUser, strPassword); }
        public int get_LiveClose(int iCh) { return Record("get_LiveClose", iCh); }
        public int get_Release(int iCh) { return Record("get_Release", iCh); }
        public int get_SaveCurrentImage(int iCh, string strFile, int iType) { return Record("get_SaveCurrentImage", iCh, strFile, iType); }

        public int get_SetChannelTitle(int iCh, string strChannelTitle)
        {
            strTitle_ = strChannelTitle;
            return Record("get_SetChannelTitle", iCh, strChannelTitle);
        }
    }
}
