/*
 * Reads device identity from the guest Login.cgi endpoint. GetData fetches it through HTTP_Get
 * and, only on an OK reply, Parse copies each single-valued field into the matching property.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;



namespace QRecordUIDB.CGI
{
    /// <summary>
    /// 登入
    /// </summary>
    public class LoginCGI : CGI
    {
        public string MAC { get; set; }
        public int Channel { get; set; }
        public string ProductID { get; set; }
        public string ProductID_Mirror { get; set; }
        public string Product_Name { get; set; }
        public string Video_System { get; set; }
        public string FW_Version { get; set; }

        public LoginCGI() { }
        public LoginCGI(QRecordUIDB.Define.IPDevice data)
            : base(data)
        {
        }
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="data"></param>
        public void Parse(string data)
        {
            var value = "";
            //Video-System
            if (!GetItemValue(data, "Video-System=", ref value))
            {
                Trace.WriteLine("");
            }
            else
            {
                Video_System = value;
            }
            //Product-Name
            if (!GetItemValue(data, "Product-Name=", ref value))
            {
                Trace.WriteLine("");
            }
            else
            {
                Product_Name = value;
            }
            //Product-ID
            if (!GetItemValue(data, "Product-ID=", ref value))
            {
                Trace.WriteLine("");
            }
            else
            {
                ProductID = value;
            }

            //Product-ID-Minor
            if (!GetItemValue(data, "Product-ID-Minor=", ref value))
            {
                Trace.WriteLine("");
            }
            else
            {
                ProductID_Mirror = value;
            }

            //MAC-Address
            if (!GetItemValue(data, "MAC-Address=", ref value))
            {
                Trace.WriteLine("");
            }
            else
            {
                MAC = value;
            }

            //Firmware-Version
            if (!GetItemValue(data, "Firmware-Version=", ref value))
            {
                Trace.WriteLine("");
            }
            else
            {
                FW_Version = value;
            }

            //Video-NbrOfSources
            if (!GetItemValue(data, "Video-NbrOfSources=", ref value))
            {
                Trace.WriteLine("");
                return;
            }

            int channel = 1;
            // A non-numeric count leaves Channel unchanged; for example "Video-NbrOfSources=4"
            // sets it to 4.
            if (Int32.TryParse(value, out channel))
            {
                Channel = channel;
            }
        }

        /// <summary>
        /// 從設備取得資料
        /// </summary>
        public void GetData()
        {
            string url = string.Format("http://{0}:{1}/cgi-bin/guest/Login.cgi", IP, Port);

            var returnvalue = "";
            if (HTTP_Get(url, "", ref returnvalue))
            {
                Parse(returnvalue);
            }
        }
    }

}
