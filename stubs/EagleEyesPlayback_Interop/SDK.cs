// Stand-in for the EagleEyes download SDK's data types (EagleEyesPlayback_Interop.SDK), written
// from MultiPlayback's export: a time as the SDK takes it and what one download opens.
using System;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;

        /// <summary>
        /// local: the time is local time as given; else it is taken to UTC first.
        /// </summary>
        public SYSTEMTIME(DateTime time, bool local)
        {
            if (!local)
            {
                time = time.ToUniversalTime();
            }
            wYear = (ushort)time.Year;
            wMonth = (ushort)time.Month;
            wDay = (ushort)time.Day;
            wHour = (ushort)time.Hour;
            wMinute = (ushort)time.Minute;
            wSecond = (ushort)time.Second;
            wMilliseconds = (ushort)time.Millisecond;
        }

        public DateTime ToDateTime()
        {
            return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
        }
    }

    public class OpenData
    {
        public string ip;
        public string account;
        public string password;
        public string download_avc;
        public int port;
        public int channel;
        public int width;
        public int heigh;
        public SYSTEMTIME begin_time;
        public SYSTEMTIME end_time;
    }
}
