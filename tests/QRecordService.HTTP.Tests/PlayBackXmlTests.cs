/*
 * Pins the XML form of the playback messages exchanged over HTTP. A client command is read from
 * attributes and a nested PlaybackRanges list, and push data written by XmlSerializer reads back
 * with the same values. A range built in code from a Base64 id exposes the decoded file path,
 * while a range read from XML leaves FileName null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using QRecordService.Define;
using Xunit;

namespace QRecordService.HTTP.Tests
{
    public class PlayBackXmlTests
    {
        [Fact]
        public void ClientCommandIsReadFromXml()
        {
            string xml = "<PlayBackCommand ID=\"5\" SubID=\"2\" CommandType=\"Seek\" Orientation=\"Rewind\" SeekTime=\"2026/12/13 10:00:00.000\" IsOnlyKeyFrame=\"true\">" +
                         "<PlaybackRanges><Range ID=\"QzpcYS5ta3Y=\" Begin=\"2026/12/13 09:00:00.000\" End=\"2026/12/13 09:30:00.000\" /></PlaybackRanges></PlayBackCommand>";
            var cmd = (CQPlayBackCommand)new XmlSerializer(typeof(CQPlayBackCommand)).Deserialize(new StringReader(xml));

            // GOPCount is absent from the XML yet reads 1, and the bool attribute "true" reads as
            // True.
            Assert.Equal("5|2|Seek|Rewind|2026/12/13 10:00:00.000|True|1", string.Join("|", cmd.ID, cmd.SubID, cmd.CommandType, cmd.Orientation, cmd.SeekTime, cmd.IsOnlyKeyFrame, cmd.GOPCount));
            var range = cmd.PlaybackRanges[0];
            Assert.Equal("QzpcYS5ta3Y=|2026/12/13 09:00:00.000|2026/12/13 09:30:00.000", string.Join("|", range.ID, range.Begin, range.End));
            // Reading from XML fills only the ID, so FileName stays null.
            Assert.Null(range.FileName);

            // The constructor decodes the Base64 id as UTF-8 into FileName, non-ASCII characters
            // included, and writes the times as yyyy/MM/dd HH:mm:ss.fff, so 250 ms becomes .250.
            var made = new CQPlaybackRange(Convert.ToBase64String(Encoding.UTF8.GetBytes("C:\\錄影\\a.mkv")), new DateTime(2026, 12, 13, 9, 0, 0, 250), new DateTime(2026, 12, 13, 9, 30, 0));
            Assert.Equal("C:\\錄影\\a.mkv|2026/12/13 09:00:00.250|2026/12/13 09:30:00.000", string.Join("|", made.FileName, made.Begin, made.End));
        }

        [Fact]
        public void PushDataRoundTripsThroughXml()
        {
            var push = new CQPlayBackPushData { MediaDatas = new List<CQPlaybackMediaData> { new CQPlaybackMediaData() } };
            push.Message.ID = (int)CQPlayBackMessgae.MessageIDs.NoRecord;
            push.Message.Info = "no record";
            push.Message.Orientation = CQPlayBackCommand.Orientations.Rewind;

            var text = new StringWriter();
            new XmlSerializer(typeof(CQPlayBackPushData)).Serialize(text, push);
            // Push data has the root element PlayBackPushData1. Message is written with ID as a
            // number, NoRecord being 2, and Orientation by name.
            Assert.Contains("<PlayBackPushData1", text.ToString());
            Assert.Contains("<Message ID=\"2\" Info=\"no record\" Orientation=\"Rewind\"", text.ToString());

            var back = (CQPlayBackPushData)new XmlSerializer(typeof(CQPlayBackPushData)).Deserialize(new StringReader(text.ToString()));
            // The single empty media entry survives the round trip, so the list is written even
            // when its entry holds no data.
            Assert.Equal("2|no record|Rewind|1", string.Join("|", back.Message.ID, back.Message.Info, back.Message.Orientation, back.MediaDatas.Count));
        }
    }
}
