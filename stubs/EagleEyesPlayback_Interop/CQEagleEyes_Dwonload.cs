// Stand-in for the EagleEyes SDK's recording download (EagleEyesPlayback_Interop_Record), written
// from MultiPlayback's export. It fetches no video: Open writes the .avc file named in OpenData
// (and its folder) with the request it stands for, and Progress runs up to 100 meanwhile.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using EagleEyesPlayback_Interop.SDK;

namespace EagleEyesPlayback_Interop_Record
{
    public class CQEagleEyes_Dwonload
    {
        private Thread m_Thread = null;
        private volatile bool m_IsClose = false;

        public int Progress { get; private set; }

        public void Open(OpenData data)
        {
            Progress = 0;
            m_IsClose = false;
            m_Thread = new Thread(() =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(data.download_avc)));
                    using (var writer = new StreamWriter(data.download_avc))
                    {
                        writer.WriteLine("{0}:{1} ch{2} {3} {4:yyyy/MM/dd HH:mm:ss} - {5:yyyy/MM/dd HH:mm:ss} {6}x{7}", data.ip, data.port, data.channel, data.account,
                            data.begin_time.ToDateTime(), data.end_time.ToDateTime(), data.width, data.heigh);
                    }
                    for (int i = 1; i <= 4 && !m_IsClose; i++)
                    {
                        Thread.Sleep(250);
                        Progress = i * 25;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("CQEagleEyes_Dwonload " + ex.Message);
                    Progress = 100;
                }
            });
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        public void Close()
        {
            m_IsClose = true;
        }
    }
}
