namespace QRecordUIDB.FOS
{
    /// <summary>
    /// FOS 檢查: the check state a CQFos_Source holds and reports through PropertyChanged.
    /// </summary>
    public class CQFOS_Check
    {
    }
}
