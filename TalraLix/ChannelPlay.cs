/*
 * Holds the state of one cell in the live MJPEG grid. LiveMonitor sets and reads the cell's
 * button, its decoder, its grid position and the device it plays, and reuses the same objects
 * across layouts.
 */
using System;
using System.Windows.Forms;

namespace TalraLix
{
    public class ChannelPlay
    {

        /// <summary>
        /// An empty string marks a cell with no device. LiveMonitor matches selected devices
        /// against this value.
        /// </summary>
        public string strDeviceId { get; set; }
        public string strDeviceName { get; set; }
        public bool isChangeToOffline { get; set; }
        public PictureBox pbMJPEG { get; set; }
        public Button btnMJPEG { get; set; }  
        public MjpegProcessor.MjpegDecoder mDecoder { get; set; }
        public int iTableX { get; set; }
        public int iTableY { get; set; }

        public string strStreamSource { get; set; }
        public string strBestResolution { get; set; }
        public string strMiddleResolution { get; set; }
        public string strLowResolution { get; set; }
        public string strStreamUrl { get; set; }
        public Uri uMJpegPath { get; set; }
        public string strUserId { get; set; }
        public string strUserPw { get; set; }
        public int iCheckFrame { get; set; }
        public int iReceiveFrame { get; set; }
        public bool bIsPause { get; set; }
    }
}
