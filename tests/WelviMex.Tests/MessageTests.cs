/*
 * Checks that Json.NET serializes an event record and a request record with their property names
 * as JSON keys, and that deserializing then re-serializing reproduces the same JSON text.
 */
using System;
using Newtonsoft.Json;
using WelviMex.Define;
using Xunit;

namespace WelviMex.Tests
{
    public class MessageTests
    {
        [Fact]
        public void EventAndRequestKeepTheirKeysThroughJson()
        {
            // A fixed timestamp keeps every serialized string deterministic, so whole-string
            // comparisons below are stable.
            var time = new DateTime(2026, 12, 13, 8, 30, 0);
            var ev = new CQEventData
            {
                device_type = "IPCAM", DeviceID = "00:11:22:33:44:55", device_uri = "http://127.0.0.1/", need_release = true,
                event_type = "Motion", event_sub_type = "Area1", event_level = 2, event_timeout = 30, device_status = "online",
                card_no = "A1", event_detail = "door", islog = true, device_time = time, db_time = time.AddSeconds(1), RowID = 7
            };
            var req = new CQRequest
            {
                Account = "admin", Password = "pw", IP = "127.0.0.1", Port = "80", Channel = 3, Mode = "live", MAC = "00:11",
                EventPlayback_Time = time, EventPlayback_Duration = 10, Action = "play", ActionValue = "1", BAEvent_Time = time,
                BAEvent_Snapshot = true, BAEvent_Reason = "alarm", Datetime = time, Playtime = 5, BeginTime = time,
                EndTime = time.AddHours(1), Value = "v"
            };

            string evJson = JsonConvert.SerializeObject(ev);
            string reqJson = JsonConvert.SerializeObject(req);
            // Exact key spellings, including mixed styles like device_type and DeviceID, are
            // asserted, so renaming a property or adding a naming policy fails here.
            Assert.Contains("\"device_type\":\"IPCAM\"", evJson);
            Assert.Contains("\"DeviceID\":", evJson);
            Assert.Contains("\"BAEvent_Snapshot\":true", reqJson);

            // Comparing full strings catches any property that is lost or formatted differently on
            // the way back.
            Assert.Equal(evJson, JsonConvert.SerializeObject(JsonConvert.DeserializeObject<CQEventData>(evJson)));
            var back = JsonConvert.DeserializeObject<CQRequest>(reqJson);
            Assert.Equal(reqJson, JsonConvert.SerializeObject(back));
            // EndTime is one hour later than the other times, so this confirms the parsed value
            // was not taken from another date field.
            Assert.Equal(time.AddHours(1), back.EndTime);
        }
    }
}
