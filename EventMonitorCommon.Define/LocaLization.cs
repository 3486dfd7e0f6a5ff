/*
 * Supplies the display strings for the event monitor's event cells and playback controls, with
 * English defaults set by the constructor. Create can override them from a language file. It pulls
 * one page of entries, rewrites them as a flat XML document whose element names are the property
 * names, and lets XmlSerializer read that document back into a new instance. Any failure leaves
 * the caller with the defaults.
 */
using DataAccessLibrary;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace EventMonitorCommon.Define
{
    public class LocaLization
    {
        /// <summary>
        /// Returns a default instance unless the language file exists and the whole
        /// rewrite-and-deserialize round trip succeeds; exceptions are only traced, never rethrown.
        /// </summary>
        public static LocaLization Create()
        {
            LocaLization retVal = new LocaLization();
            try
            {
                string strFilename = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Language.inc";
                if (System.IO.File.Exists(strFilename))
                {
                    // Takes the child elements of every page element whose id is EventMonitor
                    // under languageSetting. An entry with id X_Text and value Y becomes an
                    // element X_Text containing Y.
                    var entries = (from el in XDocument.Load(strFilename).Elements("languageSetting").Elements("page") where (string)el.Attribute("id") == "EventMonitor" select el).Elements();
                    XmlWriterSettings xmlSettings = new System.Xml.XmlWriterSettings();
                    xmlSettings.Indent = true;
                    xmlSettings.OmitXmlDeclaration = false;

                    // The relative path resolves against the current working directory. The root
                    // name LocaLization matches the class name, which XmlSerializer expects as the
                    // default root element.
                    using (XmlWriter writer = XmlWriter.Create("EventMonitor.xml", xmlSettings))
                    {
                        writer.WriteStartElement("LocaLization");

                        foreach (var entry in entries)
                            writer.WriteElementString((string)entry.Attribute("id"), (string)entry.Attribute("value"));

                        writer.WriteEndElement();
                    }

                    var serializer = new XmlSerializer(typeof(LocaLization));
                    using (var reader = new System.IO.StreamReader("EventMonitor.xml"))
                    {
                        // XmlSerializer builds the object through the parameterless constructor
                        // and then sets only the properties whose elements appear, so strings
                        // missing from the language file keep their defaults.
                        retVal = (LocaLization)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.Message);
            }
            return retVal;
        }

        public LocaLization()
        {
            EventMonitor_EventCell_TextBock_BuildName_Text = "Build";
            EventMonitor_EventCell_TextBock_FloorName_Text = "Floor";
            EventMonitor_EventCell_TextBock_AreaName_Text = "Area";
            EventMonitor_EventCell_TextBock_EventName_Text = "Name";
            EventMonitor_EventCell_TextBock_DeviceName_Text = "Camera";
            EventMonitor_EventCell_TextBock_Time_Text = "Time";
            EventMonitor_EventCell_TextBock_Description_Text = "DESC";
            EventMonitor_EventCell_TextBock_NoSnapshot_Text = "No snapshot";

            EventMonitor_Playback_TextBlock_Speed_Text = "Speed";
            EventMonitor_Playback_QImageButton_Rewind_Tooltip = "Rewind";
            EventMonitor_Playback_QImageButton_PlayPause_Tooltip = "Play or Pause";
            EventMonitor_Playback_QImageButton_Forward_Tooltip = "Forward";
            EventMonitor_Playback_QImageButton_Close_Tooltip = "Close";
        }

        public string EventMonitor_EventCell_TextBock_BuildName_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_FloorName_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_AreaName_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_EventName_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_DeviceName_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_Time_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_NoSnapshot_Text { get; set; }

        public string EventMonitor_EventCell_TextBock_Description_Text { get; set; }

        public string EventMonitor_Playback_QImageButton_Rewind_Tooltip { get; set; }

        public string EventMonitor_Playback_QImageButton_PlayPause_Tooltip { get; set; }

        public string EventMonitor_Playback_QImageButton_Forward_Tooltip { get; set; }

        public string EventMonitor_Playback_TextBlock_Speed_Text { get; set; }

        public string EventMonitor_Playback_QImageButton_Close_Tooltip { get; set; }
    }
}
