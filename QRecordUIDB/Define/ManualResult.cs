/*
 * Manually entered device: adds a notifying DeviceName to IPDevice and, after the base
 * constructor, overwrites the name, address, port and credentials with its own defaults.
 */
namespace QRecordUIDB.Define
{
    public class ManualResult : IPDevice
    {
        public ManualResult()
        {
            DeviceName = "Unknow";
            IP = "10.1.1.121";
            Port = 554;
            Account = Password = "admin";
        }
        private string m_DeviceName;
        public string DeviceName { get { return m_DeviceName; } set { m_DeviceName = value; Update("DeviceName"); } }
    }
}
