using System.Windows.Forms;

namespace WCE.HostAddInViews
{
    /// <summary>
    /// Host view of the live-view add-in: one control showing several channels, each opened and
    /// tuned by channel index. Found and activated through System.AddIn.Hosting.
    /// </summary>
    public interface IAMCCtrlAddIn
    {
        Control GetControl();

        void SetScaleView(int iScale);
        void SetDrag(int iDrag);
        void SetOverlayFlag(int iFlag);
        void SetFocusRectFlag(int iFlag);

        void SetStreamFormat(int iCh, string strFormat);
        void SetResolution(int iCh, string strResolution);
        void SetSingleChannel(int iCh, int iChannel);
        void SetMobilePath(int iCh, int iMobile);
        void SetAutoRelogin(int iCh, int iTimes, int iInterval);
        void SetResizeResolution(int iCh, int iResize);
        void SetChannelTitle(int iCh, string strTitle);
        void SetSwitchResolutionFlag(int iCh, int iFlag);
        void SetSwitchResolution(int iCh, string strResolution);
        void InitDeviceCmd(int iCh, string strCmd);

        void LiveOpen(int iCh, string strIp, int iPort, string strUser, string strPassword);
        void LiveClose(int iCh);
        void AudioOff(int iCh);
        void PTZOn(int iCh);
    }
}
