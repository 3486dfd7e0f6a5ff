/*
 * Scan hit: extends IPDevice with IsEnable and IsSupportModel flags that raise PropertyChanged
 * when set, plus a LoginStr that does not; both flags start false.
 */
namespace QRecordUIDB.Define
{
    public class ScanResultData : IPDevice
    {
        private bool m_IsEnable;
        public string LoginStr { get; set; }

        private bool m_IsSupportModel;
        public ScanResultData()
        {

        }

        public bool IsEnable { get { return m_IsEnable; } set { m_IsEnable = value; Update("IsEnable"); } }
        public bool IsSupportModel { get { return m_IsSupportModel; } set { m_IsSupportModel = value; Update("IsSupportModel"); } }

    }
}
