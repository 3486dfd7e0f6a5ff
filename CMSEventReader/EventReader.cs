using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

using Newtonsoft.Json;
using WelviMex.Define;

namespace CMSEventReader
{
    /// <summary>
    /// Asks a CMS host for the events of the requested devices and time range.
    /// No WPF type is used here.
    /// </summary>
    public static class EventReader
    {
        #region Read
        /// <summary>
        /// POST http://IP:Port/events with the request as JSON and Basic auth from Account/Password.
        /// The host answers 200 with a JSON array of CQEventData. Anything else throws.
        /// </summary>
        public static List<CQEventData> Read(CQRequest request)
        {
            String targetURL = "http://" + request.IP + ":" + request.Port + "/events";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));

            HttpWebRequest hwq = (HttpWebRequest)WebRequest.Create(new Uri(targetURL));
            hwq.Proxy = null;
            hwq.Method = "POST";
            hwq.KeepAlive = false;
            hwq.ContentType = "application/json; charset=utf-8";
            hwq.Timeout = hwq.ReadWriteTimeout = 6000;
            string strUserPass = string.Format("{0}:{1}", request.Account, request.Password);
            String AuthorizationBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(strUserPass));
            hwq.Headers.Add("Authorization", string.Format("Basic {0}", AuthorizationBase64));
            hwq.ContentLength = body.Length;
            using (Stream TX = hwq.GetRequestStream())
            {
                TX.Write(body, 0, body.Length);
            }

            using (HttpWebResponse hwr = (HttpWebResponse)hwq.GetResponse())
            {
                if (hwr.StatusCode != HttpStatusCode.OK)
                    throw new WebException("CMS host answered " + (int)hwr.StatusCode + " " + hwr.StatusDescription);
                using (TextReader RX = new StreamReader(hwr.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject<List<CQEventData>>(RX.ReadToEnd());
                }
            }
        }
        #endregion Read
    }
}
