/*
 * Defines a parser that turns RTP data into media frames. It carries the codec, the stream kind
 * and the framing style of its output, and it collects frames in a list with flags for whether a
 * frame is present and whether the last frame was a key frame. StartSuffixs names the three
 * framings: a four-byte start code, a four-byte length prefix, or the raw payload.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QNetwork.Protocol.RTP.Parse
{
    public enum StreamTypes
    {
        Video,
        Audio
    }
    public enum StartSuffixs
    {
        /// <summary>
        /// 00 00 00 01
        /// </summary>
        StartCode,
        /// <summary>
        /// 00 00 00 XX 其中'XX'为包的长度数据
        /// </summary>
        MP4,
        /// <summary>
        /// 这种就是原始数据包了
        /// </summary>
        Raw
    }

    public interface IQRTP_Parser : IDisposable
    {
        Codecs Codec { get; set; }
        List<byte[]> Frames { get; set; }
        bool HasFrame { get; set; }
        bool LastFrameIsKey { get; set; }
        StartSuffixs StartSuffix { get; set; }
        StreamTypes StreamType { get; set; }
        bool Parse(MemoryStream src);
        bool Parse(CQRTPPacket src, MemoryStream frame);
    }
}
