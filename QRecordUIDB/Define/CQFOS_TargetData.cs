/*
 * Plain data holder for a source's ID, address, port and name; none of these properties notifies.
 */
namespace QRecordUIDB.Define
{
    public class CQFOS_TargetData
    {
        public int SourceID { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Name { get; set; }
    }
}
