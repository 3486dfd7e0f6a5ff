// Namespaces that only a using names (ChannelData.cs, CQFTPServerData.cs); no type of theirs is used.
namespace QRecordUIDB.Patterns.Commnad { }
namespace QRecordUIDB.Define.GB28181 { }
namespace QRecordUIDB.ManualProgressCmd { }
namespace QRecordUIDB.Define.FTP { }
