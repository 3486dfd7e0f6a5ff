/*
 * Sends authenticated CGI requests to a device over HTTP and picks values out of the plain-text
 * "key=value" replies. HTTP_Post and HTTP_Get add a Basic Authorization header built from Account
 * and Password, send the request, and return the reply through a ref string. They then pass it to
 * CheckCGIResultIsOK, which accepts a reply only when its first two lines are "0" and "OK". Both
 * return false on a non-OK reply or on an exception, and the exception is stored in Error.
 * Subclasses call them and then read fields out of the reply with ItemHasValue and the two
 * GetItemValue overloads.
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
    /// Base for the device CGI classes. An instance carries one device's address and credentials,
    /// and Error and Conent are overwritten by each request.
    /// </summary>
    public class CGI
    {

        /// <summary>
        /// 取得或設定錯誤訊息
        /// </summary>
        public Exception Error { get; set; }
        /// <summary>
        /// 取得或設定CGI要求用的帳號
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 取得或設定CGI要求用的密碼
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 取得或設定CGI要求用的IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 取得或設定CGI要求用的Port
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 取得或設定CGI要求後，回傳的內容
        /// </summary>
        public string ResultContent { get; set; }
        /// <summary>
        /// 取得或設定CGI Connection Time out 時間
        /// </summary>
        public int TimeOut { get; set; }
        /// <summary>
        /// 舊的LIB
        /// </summary>
        public string Conent { get; set; }


        /// <summary>
        /// Clearing WebRequest.DefaultWebProxy is a process-wide setting, so it affects every
        /// WebRequest created afterwards, not only this instance's.
        /// </summary>
        public CGI()
        {
            // In milliseconds. HTTP_Get applies it to both Timeout and ReadWriteTimeout. HTTP_Post
            // does not set a timeout.
            TimeOut = 3000;
            //排除proxy需求
            WebRequest.DefaultWebProxy = null;
        }
        /// <summary>
        /// Chains to this() first, so the timeout default and proxy setting are applied before the
        /// device's connection fields are copied.
        /// </summary>
        public CGI(QRecordUIDB.Define.IPDevice data)
            : this()
        {
            IP = data.IP;
            Port = data.Port;
            Account = data.Account;
            Password = data.Password;
        }
        /// <summary>
        /// Sends parameter as an x-www-form-urlencoded body and fills returncontent with the
        /// trimmed reply. It returns true only when the request succeeds and the reply passes
        /// CheckCGIResultIsOK. When a WebException is thrown, returncontent keeps whatever the
        /// caller passed in.
        /// </summary>
        protected bool HTTP_Post(string uri, string parameter, ref string returncontent)
        {

            var ret = true;
            try
            {

                // 建構一個Http網路要求.
                System.Net.WebRequest req = System.Net.WebRequest.Create(uri);

                // 設置格式型態為FORM格式.
                req.ContentType = "application/x-www-form-urlencoded";

                // 設置為POST方式傳送
                req.Method = "POST";


                // 加上認證的 Request Header 才能存取 IP Cam

                string plainText = String.Format("{0}:{1}", Account, Password);
                byte[] plainb = System.Text.Encoding.UTF8.GetBytes(plainText);
                // The header value is "Account:Password" in UTF-8, Base64-encoded; for example
                // "admin:1234" becomes "YWRtaW46MTIzNA==".
                string authorization = System.Convert.ToBase64String(plainb);
                req.Headers.Add("Authorization", String.Format("Basic {0}", authorization));

                // 指定編碼方式.
                byte[] b = System.Text.Encoding.ASCII.GetBytes(parameter);

                Stream stream = null;
                try
                {
                    // The length is the byte count of the ASCII-encoded body. ASCII encoding turns
                    // each non-ASCII character into a single '?' byte, so the count matches what
                    // is written.
                    req.ContentLength = b.Length;

                    stream = req.GetRequestStream();

                    // 送出資料.
                    stream.Write(b, 0, b.Length);
                }
                catch (WebException we)
                {
                    // A WebException while sending the body is only traced here. The method still
                    // goes on to GetResponse, and a failure there is caught and returned below.
                    Trace.WriteLine(we.Message);
                }
                finally
                {
                    // Closing the request stream ends the body, which has to happen before
                    // GetResponse is called.
                    if (stream != null)
                        stream.Close();
                }
                System.IO.StreamReader sr = null;
                try
                {

                    // 取得回傳值
                    sr = new System.IO.StreamReader(req.GetResponse().GetResponseStream());

                    // The reply is trimmed before the check, so surrounding whitespace such as a
                    // trailing newline does not affect it. It is stored in returncontent even when
                    // the check then fails.
                    returncontent = sr.ReadToEnd().Trim();
                    if (!CheckCGIResultIsOK(returncontent))
                    {
                        // For a non-OK reply, the reply text itself becomes the Error message, and
                        // the method returns at once with false.
                        Error = new Exception(returncontent);
                        return false;
                    }
                }
                catch (WebException we)
                {
                    // GetResponse throws WebException for error HTTP statuses as well as for
                    // connection failures, so both end up here with ret false.
                    Error = we;
                    Trace.WriteLine(we.Message);
                    ret = false;
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }




            }
            catch (Exception ex)
            {
                // Catches failures outside the inner blocks, such as WebRequest.Create rejecting a
                // malformed uri.
                Trace.WriteLine(ex.Message);
                Error = ex;
                ret = false;

            }

            return ret;

        }
        /// <summary>
        /// 送http get
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="parameter"></param>
        protected bool HTTP_Get(string uri, string parameter, ref string returnstr)
        {
            // Sends a GET to uri with Basic authentication and the TimeOut limits. It reads the
            // whole reply as Big5 text into returnstr. The reply is copied to Conent only when
            // CheckCGIResultIsOK accepts it. The parameter argument is not added to the request,
            // so callers put any query in uri itself.
            bool ret = true;
            HttpWebResponse httpresponse = null;
            try
            {
                // Reset first, so after a failed or non-OK call Conent is empty rather than
                // holding an earlier reply.
                Conent = "";
                var request = (HttpWebRequest)WebRequest.Create(new Uri(uri));

                // 加上認證的 Request Header 才能存取 IP Cam
                string plainText = String.Format("{0}:{1}", Account, Password);
                byte[] plainb = System.Text.Encoding.UTF8.GetBytes(plainText);
                string authorization = System.Convert.ToBase64String(plainb);
                request.Headers.Add("Authorization", String.Format("Basic {0}", authorization));

                Trace.WriteLine(uri);
                request.ReadWriteTimeout = request.Timeout = TimeOut;
                // 送出資料.
                httpresponse = (HttpWebResponse)request.GetResponse();
                // Decoded as Big5, whereas HTTP_Post reads with StreamReader's default UTF-8.
                // Replies to the two methods can therefore differ for non-ASCII text.
                TextReader reader = new StreamReader(httpresponse.GetResponseStream(), System.Text.Encoding.GetEncoding("Big5"));
                // Assigned before the OK check and not trimmed, so callers see the raw reply even
                // when the method returns false.
                returnstr = reader.ReadToEnd();
                reader.Close();
                httpresponse.Close();

                // A non-OK reply makes the method return false without setting Error; only
                // exceptions reach Error here.
                ret = CheckCGIResultIsOK(returnstr);
                if (ret)
                {
                    Conent = returnstr;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written through ErrorLog rather than Trace, and then stored in
                // Error.
                QCommon.Log.ErrorLog.WriteErrorLog(ex, "CGI-HTTP_Get");
                Error = ex;
                ret = false;
            }
            finally
            {
                if (httpresponse != null)
                    httpresponse.Close();
            }

            return ret;
        }
        /// <summary>
        /// 檢查CGI回傳值
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        bool CheckCGIResultIsOK(string src)
        {
            var ret = false;

            string[] lines = src.Split(new string[] { "\n" }, StringSplitOptions.None);

            if ((lines.Length >= 2) && (lines[0] == "0") && (lines[1] == "OK"))
            {
                ret = true;
            }


            return ret;
        }
        /// <summary>
        /// 判斷是否符合
        /// </summary>
        /// <param name="src"></param>
        /// <param name="item"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected bool ItemHasValue(string src, string item, string value)
        {
            bool ret = false;
            if (src.Contains(item))
            {
                var data = src.Remove(0, src.IndexOf(item) + (item).Length + 1);
                int enterpos = data.IndexOf("\n");
                // When enterpos is 0 (an empty value directly followed by a newline), neither
                // branch runs and the result stays false.
                if (enterpos > 0)
                {
                    data = data.Remove(enterpos, data.Length - enterpos);

                    ret = data.Contains(value);
                }
                else if (enterpos < 0)
                {
                    ret = data.Contains(value);
                }
            }


            return ret;
        }
        /// <summary>
        /// 取值
        /// </summary>
        /// <param name="src"></param>
        /// <param name="item"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        protected bool GetItemValue(string src, string item, ref string dst)
        {
            bool ret = false;
            var values = GetItemValue(src,item);
            if (values.Count() == 1)
            {
                ret = true;
                dst = values[0];
            }
            return ret;
        }
        /// <summary>
        /// 取值
        /// </summary>
        /// <param name="src"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        protected string[] GetItemValue(string src, string item)
        {
            if (src.Contains(item))
            {
                var data = src.Remove(0, src.IndexOf(item) + item.Length);
                int end = data.IndexOf("\n");
                if (end >= 0)
                {
                    data = data.Remove(end);
                }
                return data.Split(new string[] { "," }, StringSplitOptions.None);
            }
            return new string[0];

        }

    }
}
