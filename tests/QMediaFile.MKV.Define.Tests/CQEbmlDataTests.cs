/*
 * Tests CQEbmlData's size arithmetic: how many bytes a size field takes, and how Size and RealSize
 * come out. Size is the payload and RealSize adds the ID bytes and the size field, shown for an
 * empty element and for a UTF-8 string element.
 */
using System.Text;
using QMediaFile.MKV.Define;
using Xunit;

namespace QMediaFile.MKV.Define.Tests
{
    public class CQEbmlDataTests
    {
        [Theory]
        [InlineData(126UL, 1)]
        [InlineData(127UL, 2)]
        [InlineData(16382UL, 2)]
        [InlineData(16383UL, 3)]
        [InlineData(72057594037927934UL, 8)]
        public void SizeWidthChangesAtEachBoundary(ulong size, int count)
        {
            Assert.Equal(count, CQEbmlData.GetSizeCount(size));
        }

        [Fact]
        public void ElementSizeCountsIdBytesAndWidth()
        {
            // Four ID bytes, a 1-byte size field and no payload give 5. Forcing an 8-byte size
            // field gives 4 + 8 = 12.
            var data = new CQEbmlData("1A-45-DF-A3");
            data.CalculateSize();
            Assert.Equal(0UL, data.Size);
            Assert.Equal(5UL, data.RealSize);

            data.ForceSizeCount = 8;
            data.CalculateSize();
            Assert.Equal(12UL, data.RealSize);
        }

        [Fact]
        public void StringElementCountsUtf8Bytes()
        {
            // Two ID bytes, one size byte and the 8 bytes of "matroska" give 11.
            var title = new CQEbmlData_String("42-82") { Value = "matroska" };
            title.CalculateSize();
            Assert.Equal(8UL, title.Size);
            Assert.Equal(11UL, title.RealSize);

            // Each of the two CJK characters takes 3 UTF-8 bytes, so Size is 6 rather than the
            // string length 2.
            var bytes = Encoding.UTF8.GetBytes("影片");
            title.SetValue(bytes);
            title.CalculateSize();
            Assert.Equal("影片", title.Value);
            Assert.Equal(6UL, title.Size);
            Assert.Equal(bytes, title.GetValue(0));
        }
    }
}
