using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

namespace QSQLite
{
    /// <summary>
    /// SQLite 資料庫檔案的基底: holds the connection that the derived tables open, use and close.
    /// </summary>
    public class CQSQLite
    {
        #region Member
        /// <summary>
        /// 資料庫連線
        /// </summary>
        protected SQLiteConnection m_DB;
        #endregion

        #region Method
        /// <summary>
        /// 開啟資料庫檔案: the file is created when missing, and the connection stays open so the
        /// override can create its tables on it.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual bool Open(string filename)
        {
            m_DB = new SQLiteConnection("Data Source=" + filename);
            m_DB.Open();

            return true;
        }
        /// <summary>
        /// 開啟連線
        /// </summary>
        /// <param name="open">true = open the connection when it is closed</param>
        protected void Internal_Open(bool open)
        {
            if (open && m_DB.State != ConnectionState.Open)
            {
                m_DB.Open();
            }
        }
        /// <summary>
        /// 關閉連線: runs in finally blocks, so a database never opened is left as it is.
        /// </summary>
        /// <param name="close">true = close the connection</param>
        protected void Internal_Close(bool close)
        {
            if (close && m_DB != null)
            {
                m_DB.Close();
            }
        }
        /// <summary>
        /// 時間欄位值: SQLite datetime text, in quotes when it goes straight into the SQL.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="quote"></param>
        /// <returns></returns>
        protected string BuildFleid(DateTime time, bool quote)
        {
            string strTime = time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            return quote ? "'" + strTime + "'" : strTime;
        }
        #endregion
    }
}
