namespace QSystemLog.DB.Define
{
    /// <summary>
    /// 系統記錄資料: one entry of the batch IQSystemLog.AddLog takes.
    /// </summary>
    public class CQSystemLogData
    {
    }
}
