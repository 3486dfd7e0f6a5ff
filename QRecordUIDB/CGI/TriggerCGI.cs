/*
 * Reads and changes a camera's event-trigger notification settings. GetTirgger first asks
 * Capability.cgi which trigger methods the camera supports, building one cache entry per name. It
 * then reads the Notification.* configuration to fill each entry's enabled flag and the shared
 * duration. SetTrigger and SetTriggerDuration each send one set command as the query of a GET and
 * return whether the reply was OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QRecordUIDB.CGI
{
    /// <summary>
    /// 觸發警報: 對應相機Web的Setup-->System-->Event Trigger Setting
    /// </summary>
    public class TriggerCGI : CGI
    {
        public TriggerCGI() { }
        public TriggerCGI(QRecordUIDB.Define.IPDevice data)
            : base(data)
        {
        }

        /// <summary>
        /// 取現有的觸發
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetTirgger(out QRecordUIDB.Define.Cache.CQCameraTriggerCache data)
        {
            var ret = true;
            data = new QRecordUIDB.Define.Cache.CQCameraTriggerCache();

            {
                //先取得現有相機支援的Trigger
                var url = string.Format("http://{0}:{1}/cgi-bin//nobody/Capability.cgi?action=get", IP, Port);
                var returnstr = "";
                if (HTTP_Get(url, "", ref returnstr))
                {
                    // The methods come as one comma-separated line; for example "MOTION,ALARM"
                    // gives two items.
                    var methods = GetItemValue(returnstr, "Capability.Remote.Event.Trigger.Method=");
                    foreach (var item in methods)
                    {
                        // Skips any item that contains the name of a trigger already added, in any
                        // case, so repeated or overlapping names are added once.
                        if (!data.Triggers.Any(x => item.ToUpperInvariant().Contains(x.Name.ToUpperInvariant())))
                        {
                            var trigger = new QRecordUIDB.Define.Cache.CQCameraTriggerCacheData();
                            // "MOTION" and "ALARM" in any case are normalized to "Motion" and
                            // "Alarm"; other names are kept as given. These names form the
                            // "Notification.Trigger.{Name}=" keys below, and that match is
                            // case-sensitive.
                            if (item.ToUpperInvariant() == "MOTION")
                            {
                                trigger.Name = item.ToLower();
                                char first = trigger.Name[0];
                                trigger.Name = trigger.Name .Remove(0, 1);
                                trigger.Name = first.ToString().ToUpperInvariant() + trigger.Name;
                            }
                            else if (item.ToUpperInvariant() == "ALARM")
                            {
                                trigger.Name = item.ToLower();
                                char first = trigger.Name[0];
                                trigger.Name = trigger.Name.Remove(0, 1);
                                trigger.Name = first.ToString().ToUpperInvariant() + trigger.Name;
                               
                            }
                            else
                            {
                                trigger.Name = item;
                            }
                            data.Triggers.Add(trigger);
                        }
                    }

                }
                else
                {
                    ret = false;
                }
            }

            {
                // The configuration is fetched only when at least one supported trigger was found.
                if (data.Triggers.Count > 0)
                {
                    var url = string.Format("http://{0}:{1}/cgi-bin/user/Config.cgi?action=get&category=Notification.*", IP, Port);
                    var returnstr = "";
                    if (HTTP_Get(url, "", ref returnstr))
                    {
                        foreach (var item in data.Triggers)
                        {
                            var value = "";
                            if (GetItemValue(returnstr, string.Format("Notification.Trigger.{0}=", item.Name), ref value))
                            {
                                // Only the exact text "ENABLE" counts as enabled. A trigger whose
                                // key is missing or has several values keeps its default Value.
                                item.Value = (value == "ENABLE");
                            }
                            
                        }
                        var temp = "";
                        int duration;
                        // Duration is updated only when the field is a single value that parses as
                        // an integer.
                        if (GetItemValue(returnstr, "Notification.Trigger.Duration=",ref temp) && int.TryParse(temp,out duration))
                        {
                            data.Duration = duration;
                        }

                    }
                    else
                    {
                        ret = false;
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// name goes into the key unchanged, so it should be a Name produced by GetTirgger. For
        /// example, "Motion" with true sends "Notification.Trigger.Motion=ENABLE".
        /// </summary>
        public bool SetTrigger(string name,bool value)
        {
            var url = string.Format("http://{0}:{1}/cgi-bin/user/Config.cgi?action=set&Notification.Trigger.{2}={3}", IP, Port,name,value?"ENABLE":"DISABLE");
            var returnstr = "";
            return HTTP_Get(url, "", ref returnstr);
        }
        /// <summary>
        /// Writes the same Notification.Trigger.Duration key that GetTirgger reads back into
        /// Duration.
        /// </summary>
        public bool SetTriggerDuration(int duration)
        {
            var url = string.Format("http://{0}:{1}/cgi-bin/user/Config.cgi?action=set&Notification.Trigger.Duration={2}", IP, Port,duration);
            var returnstr = "";
            return HTTP_Get(url, "", ref returnstr);
        }
    }
}
