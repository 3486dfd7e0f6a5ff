using MultiPlayBackCommon.Define;
using MultiPlayBack.UIData;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// A device row of the export window: only OK rows can be ticked and exported.
    /// </summary>
    public class IPDeviceItemExport : IPDevice
    {
        public enum StateTypes
        {
            OK,
            NeedSize,
            NoPermessionBuckup
        }

        public IPDeviceItemExport(IPDevice data, StateTypes state)
            : base(data)
        {
            StateType = state;
        }

        protected bool m_IsSelect;
        public bool IsSelect { get { return m_IsSelect; } set { m_IsSelect = value; Update("IsSelect"); } }

        public StateTypes StateType { get; set; }

        public MultiPlayBackUIData.SelectModes PlaybackMode { get; set; }
    }
}
