using MultiPlayBackCommon.Define;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// A device in the list, ticked (IsSelect) or not, and how it is selected.
    /// </summary>
    public class IPDeviceItem : IPDevice
    {
        public enum SelectTypes
        {
            None,
            ListViewSelect,
            OCXSelect
        }

        public IPDeviceItem(IPDevice data)
            : base(data)
        {
        }

        protected bool m_IsSelect;
        public bool IsSelect { get { return m_IsSelect; } set { m_IsSelect = value; Update("IsSelect"); } }

        protected SelectTypes m_SelectType;
        public SelectTypes SelectType { get { return m_SelectType; } set { m_SelectType = value; Update("SelectType"); } }
    }
}
