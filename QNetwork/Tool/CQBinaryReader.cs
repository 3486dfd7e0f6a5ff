/*
 * A BinaryReader that reads 16, 32 and 64-bit integers in big-endian network order. Each override
 * reads the exact byte count, reverses the bytes and converts them with BitConverter. This gives
 * big-endian results only on a little-endian host. Single-byte and floating-point reads are
 * inherited unchanged.
 */
using System;
using System.Linq;
using System.IO;

namespace QNetwork.Tool
{
    public class CQBinaryReader : BinaryReader
    {
        public CQBinaryReader(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Example: bytes 00 00 01 02 become 02 01 00 00 after the reverse, which gives 258. If the
        /// stream ends early, ReadBytes returns fewer bytes and BitConverter throws.
        /// </summary>
        public override int ReadInt32()
        {
            byte[] bytes = base.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        public override short ReadInt16()
        {
            byte[] bytes = base.ReadBytes(2);
            Array.Reverse(bytes);
            return BitConverter.ToInt16(bytes, 0);
        }

        public override ushort ReadUInt16()
        {
            byte[] bytes = base.ReadBytes(2);
            Array.Reverse(bytes);
            return BitConverter.ToUInt16(bytes, 0);
        }

        public override long ReadInt64()
        {
            byte[] bytes = base.ReadBytes(8);
            Array.Reverse(bytes);
            return BitConverter.ToInt64(bytes, 0);
        }

        public override uint ReadUInt32()
        {
            byte[] bytes = base.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        public override ulong ReadUInt64()
        {
            byte[] bytes = base.ReadBytes(8);
            Array.Reverse(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }
    }

}
