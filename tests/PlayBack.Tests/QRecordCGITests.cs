/*
 * Tests QRecordCGI's requests and XML replies against RecordServerStandIn. Each test fills the
 * server's Devices, Records and login, points a QRecordCGI at its port, and checks both the
 * returned objects and the exact paths recorded in Requests. xUnit builds a new class instance per
 * test, so each test gets its own listener, which Dispose closes. The last test covers
 * CQRangeDictionary, whose Max is the latest End over all of its lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MultiPlayBackCommon;
using MultiPlayBackCommon.Define;
using QRecordService.Define;
using Xunit;

namespace PlayBack.Tests
{
    public class QRecordCGITests : IDisposable
    {
        private RecordServerStandIn m_Server = new RecordServerStandIn();

        public void Dispose()
        {
            m_Server.Dispose();
        }

        [Fact]
        public void DeviceListIsReadWithTheDefaultLogin()
        {
            m_Server.Devices.Add(new CQRecordDevice { ID = 7, Name = "Gate", IP = "127.0.0.1", Port = 8081 });
            m_Server.Devices.Add(new CQRecordDevice { ID = 9, Name = "Hall", IP = "127.0.0.1", Port = 8082 });

            // As MultiPlayback does: only the address is set.
            var cgi = new QRecordCGI { IP = "127.0.0.1", Port = m_Server.Port };
            List<CQRecordDevice> devices;

            // The server keeps its admin/admin login, so this passes only if QRecordCGI sends that
            // login when none is set.
            Assert.True(cgi.GetDeviceList(out devices));
            // Requests holds path and query, so the single entry shows the list is fetched in one
            // request with no query string.
            Assert.Equal(new[] { "/QRecordService/GetDeviceList" }, m_Server.Requests);
            Assert.Equal(new[] { 7, 9 }, devices.Select(d => d.ID));
            Assert.Equal("Hall", devices[1].Name);
            Assert.Equal(8082, devices[1].Port);
        }

        [Fact]
        public void DaySearchAsksForTheKeyAndDayAndReturnsThatDaysRanges()
        {
            var day = new DateTime(2024, 3, 5);
            m_Server.Account = "op";
            m_Server.Password = "pw";
            // The first range ends an hour before 5 March begins, so the server's overlap filter
            // drops it. Only the 08:00 and 13:00 ranges come back.
            m_Server.Records[7] = new List<CQRecordRange>
            {
                new CQRecordRange { Begin = day.AddHours(-2), End = day.AddHours(-1) },
                new CQRecordRange { Begin = day.AddHours(8), End = day.AddHours(9.5) },
                new CQRecordRange { Begin = day.AddHours(13), End = day.AddHours(13).AddMinutes(20) },
            };

            var cgi = new QRecordCGI { IP = "127.0.0.1", Port = m_Server.Port, Key = 7, Account = "op", Password = "pw" };
            CQSearchRecordResult result;

            // A time of day in the argument does not change the day asked for.
            Assert.True(cgi.SearchRecordByDay(day.AddHours(15), out result));
            // Day carries only the date part: 15:00 on 5 March still asks for 2024-03-05.
            Assert.Equal(new[] { "/QRecordService/SearchRecordByDay?Key=7&Day=2024-03-05" }, m_Server.Requests);
            Assert.Equal(7, result.Datas.Single().Key);
            Assert.Equal(new[] { day.AddHours(8), day.AddHours(13) }, result.Datas[0].Records.Select(r => r.Begin));
            Assert.Equal(day.AddHours(9.5), result.Datas[0].Records[0].End);
        }

        [Fact]
        public void FailuresReturnFalseAndEmptyResults()
        {
            // Wrong login: the server answers 401.
            m_Server.Account = "op";
            // The server expects op with its default password, while the client sends its own
            // default login, so the headers differ and the reply is 401.
            var cgi = new QRecordCGI { IP = "127.0.0.1", Port = m_Server.Port, Key = 7 };
            List<CQRecordDevice> devices;
            CQSearchRecordResult result;
            Assert.False(cgi.GetDeviceList(out devices));
            // On failure the out list is empty rather than null, since Assert.Empty throws on
            // null.
            Assert.Empty(devices);

            // No server at all.
            m_Server.Dispose();
            // After Dispose the listener is closed and connecting fails; both calls still return
            // false with empty results.
            Assert.False(cgi.SearchRecordByDay(DateTime.Today, out result));
            Assert.Empty(result.Datas);
            Assert.False(cgi.GetDeviceList(out devices));
            Assert.Empty(devices);
        }

        [Fact]
        public void SearchedRangesSortByBeginAndTheLatestEndIsTheMax()
        {
            var day = new DateTime(2024, 3, 5);
            var ranges = new CQRangeDictionary();
            // With no lists at all, Max gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, ranges.Max());

            ranges.Add(0);
            ranges.Add(1);
            // Empty lists contribute nothing, so Max stays at MinValue.
            Assert.Equal(DateTime.MinValue, ranges.Max());

            ranges[0].Add(new BufferShowData(day.AddHours(13), day.AddHours(14)));
            ranges[0].Add(new BufferShowData(day.AddHours(8), day.AddHours(9)));
            // Sort orders by Begin, so 08:00 comes first although it was added second.
            ranges[0].Sort();
            ranges[1].Add(new BufferShowData(day.AddHours(10), day.AddHours(16)));

            Assert.Equal(new[] { day.AddHours(8), day.AddHours(13) }, ranges[0].Select(r => r.Begin));
            // Max takes the latest End of any list: list 1 ends at 16:00, after list 0's 14:00.
            Assert.Equal(day.AddHours(16), ranges.Max());
        }
    }
}
