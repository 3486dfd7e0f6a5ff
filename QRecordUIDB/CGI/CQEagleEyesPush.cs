/*
 * Static helpers for a cloud push-notification service. GetKey fetches a key for a MAC address
 * over HTTPS, BuildSessionID hashes the MAC and key into a session ID, and Push2Server chains the
 * two and then sends a message with a timestamp and channel. GetMAC lists the colon-formatted MAC
 * addresses of active, non-virtual network adapters, as a source for the mac arguments. The static
 * constructor runs before any member is first used. It installs a process-wide certificate check
 * and clears the default proxy. The public methods trace exceptions and return false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Net.Security;



namespace QRecordUIDB.CGI
{
    /// <summary>
    /// Cloud Eagle Eyes
    /// </summary>
    public class CQEagleEyesPush
    {
        /// <summary>
        /// Both settings are global to the process, so the certificate callback also decides every
        /// other HTTPS connection made through ServicePointManager-based requests.
        /// </summary>
        static CQEagleEyesPush()
        {
            ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
             //排除proxy需求
            WebRequest.DefaultWebProxy = null;

        }

        /// <summary>
        /// 向Server取得個人Key
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool GetKey(string mac, out string key)
        {
            var ret = true;
            key = "";
            WebResponse response = null;
            try
            {
                string uri = string.Format("https://push.service.example/cgi-bin/GetKey.cgi?MAC={0}",mac);
                Trace.WriteLine(uri);
                var request = WebRequest.Create(uri);
                response = request.GetResponse();
                Stream resStream = response.GetResponseStream();
                var sr = new StreamReader(resStream);
                var msg = sr.ReadToEnd();

                // Empty entries are removed, so blank lines and a trailing newline do not count
                // toward the three lines required below.
                string[] lines = msg.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 3)
                {
                    // Uses the third line only when the reply has exactly three lines. For
                    // example, "a\nb\nKEY=abc" gives "abc". Replace removes every "KEY=" in that
                    // line, not only a leading one.
                    key = lines[2].Replace("KEY=", "");
                }

            }
            catch (Exception ex)
            {
                ret = false;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return ret;
        }
        /// <summary>
        /// 取得MAC
        /// </summary>
        /// <param name="macs"></param>
        /// <returns></returns>
        public static bool GetMAC(out List<string> macs)
        {
            var ret = true;
            macs = new List<string>();
            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up//啟用中
                        && (!(networkInterface.Description.Contains("Virtual") || networkInterface.Description.Contains("Pseudo"))))
                    {
                        string rawMacAddress = networkInterface.GetPhysicalAddress().ToString();
                        if (!string.IsNullOrEmpty(rawMacAddress))
                        {
                            string macAddress = "";
                            // PhysicalAddress.ToString gives two uppercase hex digits per byte
                            // with no separators, so "001122AABBCC" becomes "00:11:22:AA:BB:CC".
                            for (int i = 0; i < rawMacAddress.Length; i = i + 2)
                            {
                                if (i != 0)
                                {
                                    macAddress += ":";
                                }
                                macAddress += rawMacAddress.Substring(i, 2);
                            }
                            macs.Add(macAddress);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return ret;
        }
        /// <summary>
        /// Concatenates mac then key, so the order matters for the result. It encodes them with
        /// Encoding.Default and hashes them with MD5. For ASCII input the bytes are the same under
        /// any default code page.
        /// </summary>
        public static bool BuildSessionID(string key, string mac, out string session_id)
        {
            bool ret = true;
            session_id = "";
            try
            {
                var data = string.Format("{0}{1}", mac, key);
                byte[] textbyte = System.Text.Encoding.Default.GetBytes(data);
                MD5 md5 = MD5.Create();
                byte[] resultbyte = md5.ComputeHash(textbyte);
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < resultbyte.Length; i++)
                {
                    // Only the first 10 of MD5's 16 bytes are used, so the ID is always 20
                    // uppercase hex characters.
                    if (i == 10)
                    {
                        break;
                    }
                    builder.Append(resultbyte[i].ToString("X2"));
                }
                session_id = builder.ToString();

            }
            catch (Exception ex)
            {
                ret = false;
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// 推播資訊至SMN主機
        /// </summary>
        /// <param name="mac">MAC地址</param>
        /// <param name="message">字串</param>
        /// <param name="time"></param>
        /// <param name="channel">頻道</param>
        public static bool Push2Server(string mac, string message, DateTime time, int channel)
        {
            var ret = true;
            // base64message is computed but the URI below sends message URL-encoded.
            var base64message = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(message));
            string key;
            if (!GetKey(mac, out key) || key == "")
                return false;
            string SessionID;
            BuildSessionID(key,mac,out SessionID);
            WebResponse response = null;
            // The message is escaped with Uri.EscapeDataString for the query. ToUniversalTime
            // treats a DateTime of Unspecified kind as local time. For example, a time of
            // 1970-01-01 00:01:00 UTC is sent as ServerTime=60.
            try
            {

                // ServerTime is the time argument in whole seconds since 1970-01-01 UTC.
                string uri = string.Format("https://push.service.example/cgi-bin/Message.cgi?SessionID={0}&Target=Iphone&MAC={1}&String={2}&ServerTime={3}&Channel={4}&PlayMethod=DownloadPlayBack", SessionID, mac, Uri.EscapeDataString(message), (int)(time.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds, channel);

                var request= WebRequest.Create(uri);
                response = request.GetResponse();
                Stream resStream = response.GetResponseStream();
                var sr = new StreamReader(resStream);
                var msg = sr.ReadToEnd();
                Trace.WriteLine(msg);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                ret = false;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return ret;
        }

        /// <summary>
        /// 驗證(SSL)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

    }
}
