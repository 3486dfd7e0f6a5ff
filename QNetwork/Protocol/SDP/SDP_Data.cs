/*
 * Plain structs that hold parsed SDP rtpmap and fmtp attribute values for a payload type.
 */
namespace QNetwork.Protocol.SDP
{
    /// <summary>
    /// payload is the RTP payload type number that the encoding name, clock rate and channel count
    /// belong to.
    /// </summary>
    public struct rtpmap_data
    {
        public int payload;
        public string encode;
        public int clock_rate;
        public int channel;
    }

    /// <summary>
    /// One struct holds the H264, H265 and AAC fields together, so any string field that is never
    /// assigned keeps its default null.
    /// </summary>
    public struct fmtp_data
    {
        //公用
        public int payload;

        //H264
        public string profile_level_id;
        public string sprop_parameter_sets;
        public string packetization_mode;

        //H265
        public string parameters;
        //H265
        public string profile_space;
        public string profile_id;
        public string tier_flag;
        public string level_id;
        public string interop_constraints;
        public string sprop_vps;
        public string sprop_sps;
        public string sprop_pps;

        //AAC
        public string config;
    }
}
