/*
 * Pairs a content type with a raw byte payload; Content stays null until it is assigned.
 */
using System;

namespace QNetwork.Protocol.Http.Define
{
    public class CQHttpPushPacket
    {
        public CQContentType Type { get; set; }
        public byte[] Content { get; set; }

        public CQHttpPushPacket()
        {
            this.Type = new CQContentType();
        }
    }
}
