// Namespaces that only a using names (the three files beside this one); no type of theirs is used.
namespace QCommon.WebService { }
namespace QRecordDefine { }
namespace QRecordService.Service { }
