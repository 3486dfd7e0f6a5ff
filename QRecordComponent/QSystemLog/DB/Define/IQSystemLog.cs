/*
 * Contract for writing a batch of system log entries in one call.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace QSystemLog.DB.Define
{
    public interface IQSystemLog
    {
        void AddLog(List<CQSystemLogData> data);
    }
}
