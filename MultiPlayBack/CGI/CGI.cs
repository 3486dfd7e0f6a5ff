/*
 * Queries a recorder's HTTP CGI interface for record data and for its clock. CreateHttp builds
 * every request from the shared IP, Port, TimeOut, Account and Password properties and attaches
 * Basic credentials. Each query method fetches one URL, reads the body as Big5 text, and returns
 * OK or Error, keeping the caught exception in CGIError. Set the connection properties before
 * calling a query.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace MultiPlayBack.CGI
{
    public class CGI
    {
        /// <summary>
        /// Holds the exception from the most recent failed query; a later success does not clear
        /// it.
        /// </summary>
        public Exception CGIError { get; set; }

        public String Account { get; set; }

        public String Password { get; set; }

        public int TimeOut { get; set; }

        public String IP { get; set; }

        public int Port { get; set; }

        public int Channel { get; set; }

        #region Enum
        /// <summary>
        /// The query methods in this class return only OK or Error.
        /// </summary>
        public enum Enum_QueryResult
        {
            OK,
            Error,
            NOdata,
            NOeventid
        }
        #endregion Enum
        #region Initial
        public CGI()
        {
            TimeOut = 6000;
            Account = Password = "admin";
            // Setting the process-wide default proxy to null makes requests created through
            // WebRequest.Create connect directly. TimeOut is in milliseconds, so requests wait up
            // to 6 seconds.
            System.Net.WebRequest.DefaultWebProxy = null;
        }
        #endregion 
        #region NetReplay_Record

        public Enum_QueryResult IsDataForMin(DateTime date, out String data)
        {
            data = "";
            Enum_QueryResult result = Enum_QueryResult.OK;
            HttpWebResponse HTTP_Response = null;
            try
            {
                // The format writes literal zeros for minutes and seconds, so a time of 14:37:12
                // is sent as the start of its hour, with "14 00 00" as the last three fields.
                String targetURL = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_min&hdd_num=255&channel=" + Channel
                   + "&start_time=" + date.ToString("yyyy MM dd HH 00 00", DateTimeFormatInfo.InvariantInfo);

                HTTP_Response = (HttpWebResponse)CreateHttp(targetURL).GetResponse();
                TextReader RX = new StreamReader(HTTP_Response.GetResponseStream(), Encoding.GetEncoding("Big5"));
                // data holds the raw response body and stays empty when any step throws.
                data = RX.ReadToEnd();
                RX.Close();
                HTTP_Response.Close();
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                result = Enum_QueryResult.Error;
                CGIError = ec;
            }
            finally
            {
                if (HTTP_Response != null)
                {
                    HTTP_Response.Close();
                }
            }
            return result;
        }

        private HttpWebRequest CreateHttp(String url)
        {
            HttpWebRequest result = (HttpWebRequest)WebRequest.Create(new Uri(url));
            // With KeepAlive off, the connection is closed after each request; a fresh
            // CookieContainer keeps cookies from being shared between requests.
            result.KeepAlive = false;
            result.AllowAutoRedirect = true;
            result.CookieContainer = new CookieContainer();
            result.Timeout = result.ReadWriteTimeout = TimeOut;
            string strUserPass = string.Format("{0}:{1}", Account, Password);
            // The Basic header is built by hand as base64 of "Account:Password" in UTF-8, so the
            // credentials go with the first request instead of waiting for a challenge.
            String AuthorizationBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserPass));
            result.Headers.Add("Authorization", string.Format("Basic {0}", AuthorizationBase64));
            result.Timeout = result.ReadWriteTimeout = TimeOut;
            return result;
        }

        public Enum_QueryResult GetNVRLastRecordTime(out DateTime date)
        {
            date = DateTime.Now;
            Enum_QueryResult result = Enum_QueryResult.OK;
            HttpWebResponse hwr = null;
            try
            {
                String targetURL = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/supervisor/Time.cgi?action=get";
                HttpWebRequest hwq = CreateHttp(targetURL);
                hwr = (HttpWebResponse)hwq.GetResponse();
                TextReader RX = new StreamReader(hwr.GetResponseStream(), Encoding.GetEncoding("Big5"));
                // The body is split on newlines and the third line is parsed as the date. A reply
                // with fewer than three lines throws and is caught, leaving date at DateTime.Now
                // and returning Error.
                String[] st = RX.ReadToEnd().Split('\n');
                date = DateTime.Parse(st[2], DateTimeFormatInfo.InvariantInfo);
                RX.Close();
                hwr.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetNVRLastRecordTime " + ex.Message);
                result = Enum_QueryResult.Error;
                CGIError = ex;
            }
            finally
            {
                if (hwr != null)
                {
                    hwr.Close();
                }
            }
            return result;
        }
        #endregion NetReplay_Record
    }
}
