/*
 * Tests QNetwork helpers. CQBinaryWriter and CQBinaryReader use big-endian network order for every
 * integer width, unlike BinaryWriter's little-endian order. CQEncoding parses a comma-separated
 * encoding list and copies it, and CQReqHeader renders its request line.
 */
using System.IO;
using QNetwork.Protocol.Http.Define;
using QNetwork.Tool;
using Xunit;

namespace QNetwork.Tests
{
    public class QNetworkTests
    {
        [Fact]
        public void IntegersGoOutAndComeBackInNetworkOrder()
        {
            var stream = new MemoryStream();
            var writer = new CQBinaryWriter(stream);
            // Each value is written most significant byte first: int 1 as 00 00 00 01, short -2 as
            // FF FE in two's complement, and 0x0102 as 01 02. That makes 28 bytes in all.
            writer.Write(1);
            writer.Write(1UL);
            writer.Write((short)-2);
            writer.Write((ushort)0x0102);
            writer.Write(0x01020304U);
            writer.Write(-2L);
            writer.Flush();
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0xFF, 0xFE, 1, 2, 1, 2, 3, 4,
                                      0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFE }, stream.ToArray());

            // Reads back in the same order and widths as written.
            var reader = new CQBinaryReader(new MemoryStream(stream.ToArray()));
            Assert.Equal(1, reader.ReadInt32());
            Assert.Equal(1UL, reader.ReadUInt64());
            Assert.Equal((short)-2, reader.ReadInt16());
            Assert.Equal((ushort)0x0102, reader.ReadUInt16());
            Assert.Equal(0x01020304U, reader.ReadUInt32());
            Assert.Equal(-2L, reader.ReadInt64());
        }

        [Fact]
        public void EncodingHeaderListsEachTypeAndCopiesOver()
        {
            var accept = new CQEncoding();
            accept.Parse("gzip, deflate");
            Assert.Equal(new[] { "gzip", "deflate" }, accept.EncodingTypes);
            // ToString gives only the first type, gzip, although both are listed.
            Assert.Equal("gzip", accept.ToString());
            Assert.True(accept.CanEncoding);

            var other = new CQEncoding();
            other.Parse("br");
            // Copy replaces the parsed "br" with accept's list rather than adding to it.
            other.Copy(accept);
            Assert.Equal(new[] { "gzip", "deflate" }, other.EncodingTypes);
            // An unparsed header prints as empty and reports CanEncoding false.
            Assert.Equal("", new CQEncoding().ToString());
            Assert.False(new CQEncoding().CanEncoding);
        }

        [Fact]
        public void RequestLineDefaultsToGetRoot()
        {
            // Method, Query and Protocol default to GET, / and HTTP/1.1, and the line ends with
            // CRLF.
            Assert.Equal("GET / HTTP/1.1\r\n", new CQReqHeader().ToString());
            Assert.Equal("POST /cgi-bin/a.cgi HTTP/1.0\r\n",
                new CQReqHeader { Method = "POST", Query = "/cgi-bin/a.cgi", Protocol = "HTTP/1.0" }.ToString());
        }
    }
}
