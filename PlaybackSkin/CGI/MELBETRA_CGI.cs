/*
 * Reads a device's time over HTTP from a CGI endpoint using network credentials and returns a
 * status code. Any exception is kept in CGIError. The constructor gives a 300 ms timeout and
 * default credentials, and IP must be set before calling.
 */
using System;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Ink;
using System.IO;
using System.Diagnostics;

namespace PlaybackSkin.CGI
{
    public class MELBETRA_CGI
    {
        #region 列舉
        /// <summary>
        /// 列舉 - 查詢狀態碼
        /// </summary>
        public enum Enum_QueryResult
        {
            // 查詢成功
            OK = 0,
            // 發生錯誤
            Error = 1,
            // 沒有資料
            NOdata = 2,
            // 沒有事件編號
            NOeventid = 3,
        } 
        #endregion

        // 錯誤發生時保留錯誤紀錄
        public  Exception CGIError { get; set; }

        /// <summary>
        /// 密碼
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 使用者名稱
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 伺服器網路位置
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 連線逾時時間（毫秒）
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// 預設資訊設置
        /// </summary>
        public MELBETRA_CGI()
        {
            // 初始化
            TimeOut = 300;

            // 帳號資訊
            UserName = Password = "admin";
        }

        /// <summary>
        /// 獲取尾端時間
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public Enum_QueryResult GetNVRLastRecordTime(out DateTime date)
        {
            // The out value defaults to the current time, so callers get a usable date even when
            // the request fails.
            date = DateTime.Now.ToLocalTime();

            Enum_QueryResult eResult = Enum_QueryResult.OK;
            HttpWebResponse response = null;
            try
            {
                System.Uri uri = new Uri("http://" + IP + "/cgi-bin/supervisor/Time.cgi?action=get");
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
                // The same millisecond value bounds both getting the response and reading its
                // stream; with the default of 300, a slow device falls into the catch.
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                request.Credentials = new NetworkCredential(UserName, Password);

                response = (HttpWebResponse)request.GetResponse();

                // The reply body is decoded as Big5.
                TextReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("Big5"));

                // The reply is split on newlines and the third line (index 2) is parsed as the
                // date. A reply with fewer lines, or text DateTime cannot parse, throws and ends
                // up in the catch.
                string[] datas = readStream.ReadToEnd().Split(new char[] {'\n' });
                date = DateTime.Parse(datas[2]);
                readStream.Close();
                response.Close();
            }
            catch (Exception err)
            {
                Trace.WriteLine("GetNVRLastRecordTime " + err.Message);
                // This method only returns OK or Error; the other status codes are not produced
                // here.
                eResult = Enum_QueryResult.Error;
                CGIError = err;
                // A reply that could not be read is closed here, so that its connection is freed.
                if (response != null) response.Close();
            }


            return eResult;
        }
    }
}
