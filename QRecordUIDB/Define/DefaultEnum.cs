/*
 * Declares three status enums; the first member of each (None, Connect, Stop) is 0.
 */
namespace QRecordUIDB.Define
{
    public enum EdgeStatuss { None, Connect, WaitData, Download, Complete, Fail }
    public enum FOSBackupStates { Connect, Init, Normal, Error }
    public enum RecordStatuss { Stop, Standby, Connect, Record, Error, HDDFull }
}
