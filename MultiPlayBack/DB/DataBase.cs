/*
 * Wraps a SQLite or MySQL adapter behind one lock and turns query rows into endpoints, device
 * records, permissions and a playback count. Init must run first: it picks the adapter, remembers
 * the remote IP and, for MySQL, adds a missing column to system_config. Every public method takes
 * m_Lock through Monitor, catches any exception and reports failure by returning false. Device and
 * permission queries go to the remote IP on port 3306 through GetRemoteInfoData, while the other
 * queries use GetInfoData without an address.
 */
using System;
using System.Net;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using MultiPlayBackCommon.Define;

using DB.Adapter;
using System.Data;
using System.Net.NetworkInformation;

namespace MultiPlayBack.DB
{
    public class DataBase
    {
        /// <summary>
        /// Serializes every public query, since the adapter in m_DB is shared by all of them.
        /// </summary>
        private object m_Lock = null;
        private IQDB m_DB = null;
        /// <summary>
        /// Address of the server that the device and permission queries are sent to, always on port
        /// 3306.
        /// </summary>
        private string m_RemoteIP = null;
        public Exception DB_Expection { get; set; }

        public DataBase()
        {
            m_Lock = new object();
        }

        public bool Init(string ip, string sqlitefile)
        {
            bool bResult = true;
            try
            {
                Monitor.Enter(m_Lock);
                
                m_RemoteIP = ip;
                Trace.WriteLine(String.Format("{0} {1}",ip,sqlitefile));

                // SQLite is chosen only when the path is non-empty and the file exists; a missing
                // file falls back to MySQL without any error.
                if (!String.IsNullOrEmpty(sqlitefile)
               && File.Exists(sqlitefile))
                {
                    m_DB = new CQDB_SQLite(sqlitefile);
                }
                else
                {
                    m_DB = new CQDB_MySQL();
                }

                m_RemoteIP = ip;

              #region Judge system_config table exist column 'max_multipalyback_count' if not exist => add  

                // The check runs only for MySQL because ColumnExist reads information_schema. The
                // statement below becomes "ALTER TABLE system_config ADD max_multipalyback_count
                // int DEFAULT 4", so existing rows then read 4.
                if (m_DB is CQDB_MySQL
                && (!ColumnExist("max_multipalyback_count", "system_config", "avm600system")))
                {
                    String sql = String.Format("ALTER TABLE {0} ADD {1} int DEFAULT {2}", "system_config", "max_multipalyback_count", 4);
                    m_DB.UpdateInfoData(sql);
                }

                #endregion                
            }
            catch (Exception ex)
            {
                bResult = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return bResult;
        }

        /// <summary>
        /// Takes no lock of its own and relies on Init holding m_Lock. Returns true only when
        /// information_schema lists the column; any query error yields false, which makes Init
        /// attempt the ALTER.
        /// </summary>
        bool ColumnExist(string column_name, string table_name,string db_name = "avm600system")
        {
            bool result = false;
            try
            {
                String sql = String.Format("SELECT * FROM information_schema.columns WHERE column_name='{0}' and table_name = '{1}' and table_schema='{2}'", column_name, table_name, db_name);
                result = m_DB.GetInfoData(sql).Tables[0].Rows.Count > 0;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// data starts at 1 and stays 1 when system_config is empty or the query fails. A NULL
        /// value makes Convert.ToInt32 throw, so the method returns false with data still 1.
        /// Failures here are only traced and are not stored in DB_Expection.
        /// </summary>
        public bool GetMaxPlaybackCount(out int data)
        {
            bool bResult = true;   
            data = 1;
            try
            {
                Monitor.Enter(m_Lock);
                String sql = String.Format("select max_multipalyback_count from system_config");
                DataTable dt = m_DB.GetInfoData(sql).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    data = Convert.ToInt32(dt.Rows[0][0]);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                bResult = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return bResult;
        }

        /// <summary>
        /// Turns each record_remote row's ip and port columns into an IPEndPoint. An address that
        /// will not parse or a port out of range throws, so the method returns false while ips
        /// keeps the endpoints added before that row.
        /// </summary>
        public bool GetRecordRemote(out List<IPEndPoint> ips)
        {
            ips = new List<IPEndPoint>();
            bool bResult = true;
            try
            {
                Monitor.Enter(m_Lock);

                #region Get the RecordRemote head info
                String sql = String.Format("select * from record_remote");
                DataTable dt = m_DB.GetInfoData(sql).Tables[0];
                //Select the server
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string ip =  dt.Rows[i]["ip"].ToString();
                    int port =  Convert.ToInt32(dt.Rows[i]["port"]);
                    IPEndPoint data = new IPEndPoint(IPAddress.Parse( ip), port);
                    ips.Add(data);
                }
                #endregion 

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                bResult = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return bResult;
        }

        /// <summary>
        /// Builds the device list in three passes. privilege_device rows give the ID, name and
        /// group. An avmediaserver lookup by DeviceId then fills in the connection details.
        /// Finally, privilege_device_group sets the device type and model name.
        /// </summary>
        public bool GetAllDevice(out List<IPDevice> data)
        {
            data = new List<IPDevice>();
            bool bResult = true;
            try
            {
                Monitor.Enter(m_Lock);

                String sql = String.Format("select * from privilege_device");
                DataTable dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    IPDevice device = new IPDevice();
                    device.DeviceID = Convert.ToInt32(dt.Rows[i]["device_id"]);
                    device.DeviceName = dt.Rows[i]["device_name"].ToString();
                    device.GroupID = Convert.ToInt32(dt.Rows[i]["device_group_id"]);

                    data.Add(device);
                }

                dt.Dispose();

                // Devices with no avmediaserver row keep whatever connection values IPDevice
                // starts with.
                foreach (IPDevice device in data)
                {
                    sql = String.Format("select * from avmediaserver where DeviceId='{0}'", device.DeviceID);
                    dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        device.MappingCH = Convert.ToInt32(dt.Rows[0]["mapping_ch_id"]);
                        device.IP = dt.Rows[0]["SourceIp"].ToString();
                        device.Port = Convert.ToInt32(dt.Rows[0]["SourcePort"]);
                        device.Account = dt.Rows[0]["SourceUserId"].ToString();
                        device.Password = dt.Rows[0]["SourceUserPw"].ToString();

                        // The first three characters of SourceCh are dropped and the rest is
                        // parsed, so "xyz12" gives Channel 12. A value of three characters or
                        // fewer, or a non-numeric remainder, leaves Channel unchanged.
                        String source_ch = dt.Rows[0]["SourceCh"].ToString();
                        if (source_ch.Length > 3)
                        {
                            source_ch = source_ch.Remove(0, 3);
                            int channel = 0;
                            if (Int32.TryParse(source_ch, out channel))
                            {
                                device.Channel = channel;
                            }
                        }                       
                    }
                    dt.Dispose();

                    sql = String.Format("select * from privilege_device_group where device_group_id='{0}'", device.GroupID);
                    dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        // The flags are tested in the order NVR, DVR, CameraStorage and the first
                        // true one wins, so a group marked as both NVR and DVR becomes NVR. When
                        // no group row exists, DeviceType and ModelName are left unset.
                        if (Convert.ToBoolean(dt.Rows[0]["is_NVR"]))
                        {
                            device.DeviceType = IPDevice.DeviceTypes.NVR;
                        }
                        else if (Convert.ToBoolean(dt.Rows[0]["is_DVR"]))
                        {
                            device.DeviceType = IPDevice.DeviceTypes.DVR;
                        }
                        else if (Convert.ToBoolean(dt.Rows[0]["is_CameraStorage"]))
                        {
                            device.DeviceType = IPDevice.DeviceTypes.CameraStorage;
                        }
                        else
                        {
                            device.DeviceType = IPDevice.DeviceTypes.Unknow;
                        }
                        device.ModelName = dt.Rows[0]["device_group_name"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through returns false, and data then holds the devices read so
                // far, some of them only partly filled.
                bResult = false;
                DB_Expection = ex;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return bResult;
        }

        /// <summary>
        /// Only get backup and playback permission
        /// </summary>
        /// <param name="data">ipdevice not null and deviceID</param>
        public bool GetPermission(IPDevice data, int userid)
        {
            // data must be non-null; a null data throws inside the try and is reported as false.
            bool bResult = true;
            try
            {
                Monitor.Enter(m_Lock);

                //check the user permission
                String sql = String.Format("select playback,backup permission from privilege_user_device_permission where userId='{0}' and deviceId='{1}'", userid, data.DeviceID);
                DataTable dt = m_DB.GetRemoteInfoData(sql, m_RemoteIP, "3306").Tables[0];
                if (dt.Rows.Count > 0)
                {
                    // Values are read by position, column 0 into CanPlayback and column 1 into
                    // CanBackup. With no matching row, both flags keep their previous values.
                    data.CanPlayback = Convert.ToBoolean(dt.Rows[0][0]);
                    data.CanBackup = Convert.ToBoolean(dt.Rows[0][1]);
                }
                dt.Dispose();
            }
            catch (Exception ex)
            {
                DB_Expection = ex;
                bResult = false;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return bResult;
        }
    }
}
