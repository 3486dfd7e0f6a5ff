/*
 * Gathers the dashboard's data without touching any window, so MainWindow can call it from
 * background workers. ReadBlocks queries the CMS MySQL tables and groups device rows into
 * recorders. It polls each recorder's and each record server's Status.cgi over HTTP with Basic
 * authentication, then turns the key=value reply into channel cells and an overall status for each
 * block. ReadRecords separately asks one record server, picked by its row index in record_remote,
 * for a week of records per device. Nothing is kept between calls except the constant timeout, so
 * every call runs fresh queries and requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DataAccessLibrary;
using PlayBack;
using QRecordService.Define;
using QSearch_RecordData;

namespace HealthCheck
{
    /// <summary>
    /// Reads what MainWindow shows: a block per recorder of the CMS database and per record server
    /// of record_remote, each with the reply of its Status.cgi, and the records of the last 7 days
    /// of a record server's channels. It touches no window.
    /// </summary>
    public class HealthData
    {
        /// <summary>
        /// Milliseconds, applied to both the response wait and the stream read of each Status.cgi
        /// request, which bounds how long one unreachable host can hold up a read.
        /// </summary>
        const int TimeOut = 6000;

        #region ReadBlocks
        public List<MainBlockData> ReadBlocks()
        {
            List<MainBlockData> listBlock = new List<MainBlockData>();
            MySQL_DataAccess da = new MySQL_DataAccess();

            // The LEFT JOIN keeps devices with no avmediaserver row. Their Source columns come
            // back as DBNull, whose ToString is empty, so all such devices share the group key ":"
            // and, having no "/ch0" row, each becomes its own block.
            string strSql = "SELECT A.device_id, A.device_name, C.SourceIp, C.SourcePort, C.SourceUserId, C.SourceUserPw, C.SourceCh, C.back_id " +
                "FROM privilege_device AS A LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId ORDER BY A.device_id";
            DataTable dt = da.GetInfoData(strSql).Tables[0];

            // The rows on one SourceIp and SourcePort are one recorder, whose "/ch0" row stands for the whole of it.
            foreach (var group in dt.Rows.Cast<DataRow>().GroupBy(r => r["SourceIp"].ToString() + ":" + r["SourcePort"].ToString()))
            {
                // If a recorder has several "/ch0" rows, the first one is the host and any others
                // remain in the channel list.
                DataRow drHost = group.FirstOrDefault(r => r["SourceCh"].ToString() == "/ch0");
                if (drHost != null)
                {
                    // The host row is left out of the channels, so a recorder with rows /ch0, /ch1
                    // and /ch2 gets a block with two cells, channels 1 and 2.
                    ReadDevice(listBlock, drHost, group.Where(r => r != drHost).ToList());
                }
                else
                {
                    // A device without a "/ch0" row is a block with one channel, itself.
                    foreach (DataRow dr in group)
                        ReadDevice(listBlock, dr, new List<DataRow> { dr });
                }
            }

            // Record servers follow all recorders, each with its row index as Id. ReadRecords
            // re-reads this table and looks up the same index, so a given Id names a given server
            // only while the table's row order holds.
            DataTable dtRemote = da.GetInfoData("select * from record_remote").Tables[0];
            for (int i = 0; i < dtRemote.Rows.Count; i++)
                listBlock.Add(ReadRecordServer(i, dtRemote.Rows[i]["ip"].ToString(), Convert.ToInt32(dtRemote.Rows[i]["port"])));

            return listBlock;
        }

        private void ReadDevice(List<MainBlockData> listBlock, DataRow drHost, List<DataRow> listRow)
        {
            MainBlockData data = new MainBlockData();
            data.Id     = Convert.ToInt32(drHost["device_id"]);
            data.Name   = drHost["device_name"].ToString();
            data.Ip     = drHost["SourceIp"].ToString();

            Dictionary<string, string> dicStatus;
            // One Status.cgi reply, fetched with the host row's address and credentials, feeds
            // every channel cell and the block's HDD, power and fan fields.
            bool bOnline = GetStatus(data.Ip, drHost["SourcePort"].ToString(), drHost["SourceUserId"].ToString(), drHost["SourceUserPw"].ToString(), out dicStatus);

            foreach (DataRow dr in listRow)
            {
                int iCh;
                // When the text left after removing "/ch" does not parse, TryParse sets iCh to 0,
                // and the cell then looks up the key CH0.
                int.TryParse(dr["SourceCh"].ToString().Replace("/ch", ""), out iCh);
                data.ListChannel.Add(NewChannel(iCh, dr["device_name"].ToString(), dicStatus));
            }
            // Any row whose back_id is not "0" marks the block Backup, including a null back_id,
            // which reads as empty. In SetStat, Backup outranks Error.
            SetStat(data, bOnline, dicStatus, listRow.Exists(r => r["back_id"].ToString() != "0"));
            listBlock.Add(data);
        }

        private MainBlockData ReadRecordServer(int iId, string strIp, int iPort)
        {
            MainBlockData data = new MainBlockData();
            // Blocks are keyed by IsCMS and Id together, so a record server at row 3 and a
            // recorder with device_id 3 stay apart.
            data.IsCMS  = true;
            data.Id     = iId;
            data.Name   = strIp + ":" + iPort;
            data.Ip     = strIp;

            List<CQRecordDevice> devices;
            // Device i of this list becomes channel i + 1, the same numbering ReadRecords uses,
            // and the Status keys CH1..CHn are matched against that order.
            new QRecordCGI { IP = strIp, Port = iPort }.GetDeviceList(out devices);

            Dictionary<string, string> dicStatus;
            // Record servers are polled with fixed credentials rather than values from the table.
            bool bOnline = GetStatus(strIp, iPort.ToString(), "admin", "admin", out dicStatus);

            for (int i = 0; i < devices.Count; i++)
                data.ListChannel.Add(NewChannel(i + 1, devices[i].Name, dicStatus));
            SetStat(data, bOnline, dicStatus, false);
            return data;
        }

        private MainChannelData NewChannel(int iCh, string strName, Dictionary<string, string> dicStatus)
        {
            MainChannelData chData = new MainChannelData();
            chData.Ch   = iCh;
            chData.Name = strName;
            // A channel missing from the reply counts as Offline. When the host was unreachable
            // the dictionary is empty, so every channel does.
            if (!dicStatus.TryGetValue("CH" + iCh, out chData.Stat)) chData.Stat = "Offline";

            // Only the exact texts "Offline" and "Error" get their own colours; any other reported
            // value gets the third one.
            switch (chData.Stat)
            {
                case "Offline":
                    chData.Light = "#FF808080";
                    break;

                case "Error":
                    chData.Light = "#FFDD0000";
                    break;

                default:
                    chData.Light = "#FF00C000";
                    break;
            }
            return chData;
        }

        private void SetStat(MainBlockData data, bool bOnline, Dictionary<string, string> dicStatus, bool bBackup)
        {
            data.Hdd        = Value(dicStatus, "HDD");
            data.HddStat    = Value(dicStatus, "HDDStat");
            data.PwrStat    = Value(dicStatus, "Power");
            data.FanStat    = Value(dicStatus, "Fan");

            // Precedence runs Offline, then Backup, then Error, then Normal. For example, an
            // online block with no backup row and channels reporting Normal and Error ends up
            // Error, while the same block with a backup row is Backup.
            if (!bOnline) data.Stat = "Offline";
            else if (bBackup) data.Stat = "Backup";
            else if (data.ListChannel.Exists(c => c.Stat == "Error")) data.Stat = "Error";
            else data.Stat = "Normal";
        }
        /// <summary>
        /// A missing key reads as empty text, so the block shows a blank field instead of failing.
        /// </summary>
        private static string Value(Dictionary<string, string> dicStatus, string strKey)
        {
            string strValue;
            return dicStatus.TryGetValue(strKey, out strValue) ? strValue : "";
        }
        #endregion

        #region ReadRecords
        /// <summary>
        /// Today and the 6 days before it, for each device of the record server at row cmsId of
        /// record_remote; the key is the channel number, 1..n in GetDeviceList's order.
        /// </summary>
        public SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> ReadRecords(int cmsId)
        {
            SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> channelRecords = new SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>>();
            DataTable dtRemote = new MySQL_DataAccess().GetInfoData("select * from record_remote").Tables[0];

            QRecordCGI cgi = new QRecordCGI();
            cgi.IP      = dtRemote.Rows[cmsId]["ip"].ToString();
            cgi.Port    = Convert.ToInt32(dtRemote.Rows[cmsId]["port"]);

            List<CQRecordDevice> devices;
            cgi.GetDeviceList(out devices);
            for (int i = 0; i < devices.Count; i++)
            {
                SortedDictionary<DateTime, DailyRecords> days = new SortedDictionary<DateTime, DailyRecords>();
                // Setting Key before the day searches points them at this device; the same cgi
                // object is reused for every device in turn.
                cgi.Key = devices[i].ID;
                // The loop runs seven times, from six days ago through today inclusive, each key
                // at midnight. On the 10th of a month it covers the 4th to the 10th.
                for (DateTime day = DateTime.Today.AddDays(-6); day <= DateTime.Today; day = day.AddDays(1))
                {
                    DailyRecords daily = new DailyRecords(day);
                    CQSearchRecordResult result;
                    cgi.SearchRecordByDay(day, out result);
                    // Only the first result set's records are kept. A day with none still gets an
                    // empty DailyRecords, so every channel carries all seven days.
                    if (result.Datas.Count > 0) daily.Records.AddRange(result.Datas[0].Records);
                    days.Add(day, daily);
                }
                channelRecords.Add(i + 1, days);
            }
            return channelRecords;
        }
        #endregion

        private bool GetStatus(string strIp, string strPort, string strUser, string strPw, out Dictionary<string, string> dicStatus)
        {
            dicStatus = new Dictionary<string, string>();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri("http://" + strIp + ":" + strPort + "/cgi-bin/supervisor/Status.cgi?action=get"));
                request.KeepAlive = false;
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                // The Basic header is built by hand as base64 of "user:password" in UTF-8.
                String AuthorizationBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", strUser, strPw)));
                request.Headers.Add("Authorization", string.Format("Basic {0}", AuthorizationBase64));

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (TextReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("Big5")))
                {
                    // "0", "OK", then key=value lines; the value is all after the first '='.
                    string[] lines = reader.ReadToEnd().Split('\n');
                    // Starting at index 2 skips the two leading lines. Lines without '=' or
                    // beginning with it are ignored, and a repeated key keeps its last value. The
                    // trailing '\r' is trimmed, so "CH1=Normal\r" stores CH1 as "Normal".
                    for (int i = 2; i < lines.Length; i++)
                    {
                        int idx = lines[i].IndexOf('=');
                        if (idx > 0) dicStatus[lines[i].Substring(0, idx)] = lines[i].Substring(idx + 1).TrimEnd('\r');
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // A timeout, a refused connection or an HTTP error status, which GetResponse
                // throws as a WebException, is only traced; the false return makes SetStat mark
                // the block Offline.
                Trace.WriteLine("HealthData Status " + strIp + ":" + strPort + " " + ex.Message);
            }
            return false;
        }
    }
}
