/*
 * Holds the defaults for adding a device by hand. It extends IPDevice with Model, ProductID,
 * Record and RecordAudio strings whose setters raise PropertyChanged through the inherited Update.
 * After the base constructor runs, its own constructor overwrites the address, port and
 * credentials through the notifying setters, and sets the four new fields directly, so they raise
 * no event.
 */
namespace QRecordUIDB.Define
{
    public class AddNewDevice : IPDevice
    {
        public AddNewDevice()
        {
            IP = "10.1.1.121";
            Port = 80;
            Account = Password = "admin";
            m_RecordAudio = m_Record = "/live/h264";
            m_Model = m_ProductID = "";
        }

        private string m_ProductID;
        public string Model { get { return m_Model; } set { m_Model = value; Update("Model"); } }
        public string ProductID { get { return m_ProductID; } set { m_ProductID = value; Update("ProductID"); } }

        private string m_Record;
        public string Record { get { return m_Record; } set { m_Record = value; Update("Record"); } }
        private string m_RecordAudio;
        public string RecordAudio { get { return m_RecordAudio; } set { m_RecordAudio = value; Update("RecordAudio"); } }
        private string m_Model;
    }
}
