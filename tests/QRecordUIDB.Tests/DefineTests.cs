/*
 * Checks two behaviours of the record definitions. The first is how a timer schedule string
 * decides recording at a given time. The second is that recipe and proxy-list objects survive an
 * XmlSerializer round trip. The schedule test edits two characters of the default schedule and
 * probes three times. The XML test compares the recipe with RecordRecipeData.Compare and checks
 * the proxy list field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QRecordUIDB.Define;
using Xunit;

namespace QRecordUIDB.Tests
{
    public class DefineTests
    {
        [Fact]
        public void TimerScheduleDecidesRecordingPerHalfHour()
        {
            var stream = new CameraStreamData();
            stream.RecordRecipe.RecordMode = RecordRecipeData.RecordModes.Timer;
            // Indexing 234 and 236 needs the default Schedule string to be at least 237 characters
            // long; every other character keeps its default.
            var schedule = stream.RecordRecipe.Schedule.ToCharArray();
            schedule[234] = '2';
            schedule[236] = '1';
            stream.RecordRecipe.Schedule = new string(schedule);

            bool isevent;
            // The assertions tie 10:45 to event recording and 11:00 to recording without an event.
            // They tie 11:30, which has no edited cell, to no recording.
            Assert.True(stream.CheckTimerRecord(new DateTime(2026, 12, 15, 10, 45, 0), out isevent));
            Assert.True(isevent);
            Assert.True(stream.CheckTimerRecord(new DateTime(2026, 12, 15, 11, 0, 0), out isevent));
            Assert.False(isevent);
            Assert.False(stream.CheckTimerRecord(new DateTime(2026, 12, 15, 11, 30, 0), out isevent));
        }

        [Fact]
        public void RecipeAndProxyListRoundTripThroughXml()
        {
            var recipe = new RecordRecipeData { Name = "Night", RecordMode = RecordRecipeData.RecordModes.Event, OverType = RecordRecipeData.OverTypes.TCP, PreTime = 5, RecordDirectory = "D:\\Rec\\" };
            var recipe2 = RoundTrip(recipe);
            Assert.True(RecordRecipeData.Compare(recipe, recipe2));
            Assert.Equal("Night", recipe2.Name);

            var proxy = new CQProxyServer { IsEnable = true, Proxys = new List<CQProxyServerData> {
                new CQProxyServerData { Key = 3, DeviceID = 7, IP = "127.0.0.1", Port = 554, Subs = { new CQProxyServerData_Sub { Stuffix = "/live/h264", Account = "a", Password = "p", Resolution = 2 } } } } };
            var text = new StringWriter();
            new XmlSerializer(typeof(CQProxyServer)).Serialize(text, proxy);
            Assert.Contains("<Proxys>", text.ToString());
            var proxy2 = (CQProxyServer)new XmlSerializer(typeof(CQProxyServer)).Deserialize(new StringReader(text.ToString()));
            var data = proxy2.Proxys[0];
            Assert.True(proxy2.IsEnable);
            // Key was 3 before serialization but the expected text starts with 0, so Key does not
            // survive the round trip while the other fields do.
            Assert.Equal("0|7|127.0.0.1|554|/live/h264|a|p|2", string.Join("|", data.Key, data.DeviceID, data.IP, data.Port, data.Subs[0].Stuffix, data.Subs[0].Account, data.Subs[0].Password, data.Subs[0].Resolution));
        }

        /// <summary>
        /// Serializes with one XmlSerializer and reads back with a fresh one, so the result is a
        /// separate object built only from the XML text.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            var text = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(text, value);
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(text.ToString()));
        }
    }
}
