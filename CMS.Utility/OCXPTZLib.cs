using System.Data;

namespace CMS.Utility
{
    /// <summary>
    /// Device commands for PTZ cameras, sent with the address and credentials of the device row.
    /// </summary>
    public class OCXPTZLib
    {
        private DataTrigger dtr = new DataTrigger();

        public OCXPTZLib()
        {
        }

        /// <summary>
        /// ExecDeviceCmd : moves the camera of dr (SourceIp, SourcePort, SourceUserId,
        /// SourceUserPw) to the given preset.
        /// </summary>
        public void ExecDeviceCmd(DataRow dr, string preset)
        {
            dtr.GetResultFromConfigCGI(dr["SourceIp"].ToString(), dr["SourcePort"].ToString(), dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString(),
                                       "cgi-bin/user/PTZ.cgi", "set", "Preset.Go=" + preset);
        }
    }
}
