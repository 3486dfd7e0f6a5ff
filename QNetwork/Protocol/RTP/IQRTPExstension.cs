/*
 * Parses RTP extension data from a stream, given a time and a keyframe buffer, or builds that data
 * into a stream.
 */
using System;
using System.Net.Security;
using System.IO;

namespace QNetwork.Protocol.RTP
{
    public interface IQRTPExstension
    {
        bool Parse(DateTime time, System.IO.Stream data, System.IO.MemoryStream keyframe);
        bool Build(System.IO.Stream data);
    }
}
