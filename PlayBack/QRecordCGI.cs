/*
 * Asks a record service over HTTP for the devices it records and for one device's recorded ranges
 * on a day, and turns each UTF-8 XML reply into objects. Both public calls build a URL from IP and
 * Port (the search adds Key and the day) and pass it to Get, which sends Basic credentials made
 * from Account and Password. If Get throws, the caller traces the message and returns false with
 * the empty object it created first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using QRecordService.Define;

namespace PlayBack
{
    /// <summary>
    /// Asks a record service (HTTP GET, Basic auth, UTF-8 XML replies) for the devices it records
    /// and for the ranges one of them recorded on a day. On any failure the calls return false and
    /// an empty result, never null.
    /// </summary>
    public class QRecordCGI
    {
        /// <summary>
        /// Milliseconds, used for both Timeout and ReadWriteTimeout, so a server that accepts the
        /// connection but stays silent fails the call after about six seconds.
        /// </summary>
        private const int TimeOut = 6000;

        public String Account { get; set; }

        public String Password { get; set; }

        public String IP { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// The record key of the device searched, its DeviceID.
        /// </summary>
        public int Key { get; set; }

        #region Initial
        public QRecordCGI()
        {
            Account = Password = "admin";
        }
        #endregion

        #region Record
        public bool GetDeviceList(out List<CQRecordDevice> devices)
        {
            devices = new List<CQRecordDevice>();
            try
            {
                String targetURL = "http://" + IP + ":" + Port.ToString() + "/QRecordService/GetDeviceList";
                // The reply must have a RecordDevices root holding RecordDevice items; any other
                // root makes Deserialize throw InvalidOperationException, and the call returns
                // false.
                devices = (List<CQRecordDevice>)Get(targetURL, new XmlSerializer(typeof(List<CQRecordDevice>), new XmlRootAttribute("RecordDevices")));
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("QRecordCGI GetDeviceList " + ex.Message);
            }
            return false;
        }

        public bool SearchRecordByDay(DateTime day, out CQSearchRecordResult result)
        {
            result = new CQSearchRecordResult();
            try
            {
                // With the invariant culture the day is always written as four-digit year, month
                // and day joined by hyphens, whatever calendar the thread culture uses.
                String targetURL = "http://" + IP + ":" + Port.ToString() + "/QRecordService/SearchRecordByDay?Key=" + Key
                    + "&Day=" + day.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                result = (CQSearchRecordResult)Get(targetURL, new XmlSerializer(typeof(CQSearchRecordResult)));
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("QRecordCGI SearchRecordByDay " + ex.Message);
            }
            return false;
        }
        #endregion

        private object Get(String url, XmlSerializer serializer)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.KeepAlive = false;
            request.Proxy = null;
            request.Timeout = request.ReadWriteTimeout = TimeOut;
            // The header is added by hand, so the credentials go with the first request instead of
            // waiting for a 401 challenge as the Credentials property would.
            String AuthorizationBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", Account, Password)));
            request.Headers.Add("Authorization", string.Format("Basic {0}", AuthorizationBase64));

            // GetResponse throws WebException on an error status or a timeout; the using blocks
            // close the response and reader even when Deserialize throws.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (TextReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}
