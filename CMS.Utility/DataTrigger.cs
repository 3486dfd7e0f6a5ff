using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace CMS.Utility
{
    /// <summary>
    /// Sends configuration CGI requests to a device.
    /// </summary>
    public class DataTrigger
    {
        /// <summary>
        /// Request timeout in milliseconds.
        /// </summary>
        private int iTimeOut = 10000;

        public DataTrigger()
        {
        }

        /// <summary>
        /// GetResultFromConfigCGI : GET http://ip:port/cgiPath?action=action&amp;data with Basic
        /// credentials. Returns the response body, or "" when the request fails (never throws,
        /// so it can run on a pool thread).
        /// </summary>
        public string GetResultFromConfigCGI(string ip, string port, string user, string password, string cgiPath, string action, string data)
        {
            string strResult = "";
            try
            {
                string strUri = String.Format("http://{0}:{1}/{2}?action={3}", ip, port, cgiPath.TrimStart('/'), action);
                if (!String.IsNullOrEmpty(data))
                    strUri += "&" + data;

                var request = (HttpWebRequest)WebRequest.Create(new Uri(strUri));
                string plainText = String.Format("{0}:{1}", user, password);
                request.Headers.Add("Authorization", String.Format("Basic {0}", Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText))));
                request.ReadWriteTimeout = request.Timeout = iTimeOut;

                Trace.WriteLine(strUri);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    strResult = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                strResult = "";
            }
            return strResult;
        }
    }
}
