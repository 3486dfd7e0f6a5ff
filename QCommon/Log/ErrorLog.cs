using System;
using System.Diagnostics;

namespace QCommon.Log
{
    /// <summary>
    /// 錯誤記錄
    /// </summary>
    public static class ErrorLog
    {
        /// <summary>
        /// 寫入錯誤記錄: the tag of the catching method and the exception go to the trace
        /// listeners, as the catch blocks beside its callers write theirs.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="where"></param>
        public static void WriteErrorLog(Exception ex, string where)
        {
            Trace.WriteLine(String.Format("{0} {1}: {2}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), where, ex));
        }
    }
}
