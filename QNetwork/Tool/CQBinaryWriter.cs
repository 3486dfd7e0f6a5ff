/*
 * A BinaryWriter that writes 16, 32 and 64-bit integers most significant byte first, so the values
 * round-trip with CQBinaryReader. Each override takes the host bytes from BitConverter, reverses
 * them and writes the array through the base byte[] overload. Bytes, strings and floating-point
 * types keep the base BinaryWriter encoding.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;


namespace QNetwork.Tool
{
    public class CQBinaryWriter : BinaryWriter
    {
        public CQBinaryWriter(Stream stream) : base(stream)
        {
        }
        public override void Write(short value)
        {
            byte[] value_bytes = BitConverter.GetBytes(value);
            Array.Reverse(value_bytes);
            // Calling the byte[] overload rather than another integer overload keeps the call from
            // running back into these overrides.
            base.Write(value_bytes);
        }

        public override void Write(ushort value)
        {
            byte[] value_bytes = BitConverter.GetBytes(value);
            Array.Reverse(value_bytes);
            base.Write(value_bytes);
        }

        /// <summary>
        /// Example: on a little-endian host, BitConverter gives 02 01 00 00 for 258, and the
        /// reversed bytes 00 00 01 02 are what reach the stream.
        /// </summary>
        public override void Write(int value)
        {
            byte[] value_bytes = BitConverter.GetBytes(value);
            Array.Reverse(value_bytes);
            base.Write(value_bytes);
        }

        public override void Write(uint value)
        {
            byte[] value_bytes = BitConverter.GetBytes(value);
            Array.Reverse(value_bytes);
            base.Write(value_bytes);
        }

        public override void Write(long value)
        {
            byte[] value_bytes = BitConverter.GetBytes(value);
            Array.Reverse(value_bytes);
            base.Write(value_bytes);
        }

        public override void Write(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            base.Write(bytes);
        }
    }
}
