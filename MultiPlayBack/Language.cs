/*
 * Builds the localized UI strings for the playback screens. Create reads the MultiPlayback page of
 * Language.inc from the application's directory and rewrites its entries into an in-memory XML
 * document whose element names match this class's property names. It then deserializes that
 * document with XmlSerializer. When the file is missing or any step throws, Create returns an
 * instance holding the English defaults set by the constructor. The protected constructor keeps
 * outside code from creating instances with new, so instances come through Create.
 */
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Diagnostics;
using System;

namespace MultiPlayBack
{
    /// <summary>
    /// A plain set of string properties that XmlSerializer fills through the public setters.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Errors are traced and swallowed, so callers get an instance rather than an exception.
        /// </summary>
        public  static Language Create()
        {
            try
            {
                // The file is looked up in the application's base directory; a missing file is not
                // an error and leads to the defaults.
                string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";
                if (File.Exists(path))
                {
                    // Selects the child elements of every languageSetting/page element whose id
                    // attribute is MultiPlayback.
                    var el = XDocument.Load(path).Elements("languageSetting").Elements("page").Where(el2 => (string)el2.Attribute("id") == "MultiPlayback").Elements();
                    using (MemoryStream m = new MemoryStream())
                    {
                        XmlWriterSettings s = new XmlWriterSettings();
                        s.Indent = true;
                        s.OmitXmlDeclaration = false;
                        using (XmlWriter w = XmlWriter.Create(m))
                        {
                            w.WriteStartElement("Language");
                            foreach (XElement e in el)
                            {
                                // Each child becomes an element named by its id attribute, with
                                // its value attribute as the text; for example, an entry with id X
                                // and value Y becomes <X>Y</X> under the Language root. A child
                                // with a missing id, or an id that is not a valid XML name,
                                // throws, and Create falls back to the defaults.
                                w.WriteElementString((string)e.Attribute("id"), (string)e.Attribute("value"));
                            }
                            w.WriteEndElement();
                        }
                        // The writer is disposed before this point, so its buffered output is
                        // already in the stream. CloseOutput defaults to false, so m is still
                        // open. Rewinding to 0 lets the reader start at the Language root.
                        m.Position = 0;
                        using (XmlReader r = XmlReader.Create(m))
                        {
                            // XmlSerializer maps each element to the property of the same name;
                            // elements with no matching property are ignored.
                            XmlSerializer xser = new XmlSerializer(typeof(Language));
                            // Returning here leaves both using blocks, which disposes the reader
                            // and the stream.
                            return (Language)xser.Deserialize(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            // Reached when the file is missing or when anything above threw.
            return new Language();
        }

        /// <summary>
        /// English defaults, used whenever Language.inc is absent or cannot be read.
        /// </summary>
        protected Language()
        {
            DeviceList_RadioButtonButton_Content_Device = "Device";
            DeviceList_RadioButtonButton_Content_Export = "Export";
            DeviceList_Button_Content_StartPlayback = "Start Playback";
            DeviceList_ListView_GridViewColumn_Header_CH = "CH";
            DeviceList_ListView_GridViewColumn_Header_DeviceName = "DeviceName";
            DeviceList_ListView_GridViewColumn_Header_IP = "IP";
            DeviceList_ListView_GridViewColumn_Header_Port = "Port";
            PlayControl_Button_Content_Rewind = "Rewind";
            PlayControl_Button_Content_Fast = "Fast";
            PlayControl_Button_Content_Stop = "Stop";
            PlayControl_Button_Content_Play = "Play";
            PlayControl_Button_Content_Pause = "Pause";
            PlayControl_Button_Content_Fast = "Fast";
            PlayControl_Button_Content_Slow = "Slow";
            WindowExport_Button_Content_Cancel = "Cancel";
            WindowExport_Button_Content_StartExport = "Start Export";
            WindowExport_TextBlock_Text_ExportFolderName = "Output Folder Name:";
            WindowExport_TextBlock_Text_ExportDirectory = "Output Directory:";
            WindowExport_TextBlock_Text_ExportFormat = "Output Format:";
            WindowExport_TextBlock_Text_ExportResolution = "Output Resolution:";
            WindowExport_TextBlock_Text_ExportDevices = "Device List";
            WindowExport_Devices_ListView_GridViewColumn_Header_CH = "CH";
            WindowExport_Devices_ListView_GridViewColumn_Header_DeviceName = "DeviceName";
            WindowExport_Devices_ListView_GridViewColumn_Header_IP = "IP";
            WindowExport_Devices_ListView_GridViewColumn_Header_Port = "Port";
            WindowExport_Devices_ListView_GridViewColumn_Header_Channel = "Channel";
            WindowExport_Devices_ListViewItemContainer_NoRecordData = "No record data at select range";
            WindowExport_Devices_ListViewItemContainer_NoPermission = "No premission can backup";
            MilestoneBar_MenuItem_GotoTime = "Go to time";
            MilestoneBar_MenuItem_PlaySelectRange = "Play Select";
            MilestoneBar_MenuItem_SelectTimeMode = "Show Select";
            MilestoneBar_MenuItem_ExportSelectRange = "Export Select";
            MilestoneBar_Device1 = "Totoal Device";
            MilestoneBar_Scale_5min = "5 min";
            MilestoneBar_Scale_10min = "10 min";
            MilestoneBar_Scale_30min = "30 min";
            MilestoneBar_Scale_1Hour = "1 Hour";
            MilestoneBar_Scale_2Hour = "2 Hour";
            MilestoneBar_Scale_4Hour = "4 Hour";
            MilestoneBar_SelectionBeginLeft = "Begin:";
            MilestoneBar_SelectionEndLeft = "End:";
            MilestoneBar_SelectionDurationLeft = "Duration:";
            MilestoneBar_SelectionBeginRight = "Begin:";
            MilestoneBar_SelectionEndRight = "End:";
            MilestoneBar_SelectionDurationRight = "Duration:";
        }

        /// <summary>
        /// Each property name must equal an id in the MultiPlayback page of Language.inc for that
        /// entry to replace its default; renaming a property breaks the match.
        /// </summary>
        public string DeviceList_RadioButtonButton_Content_Device { get; set; }

        public string DeviceList_RadioButtonButton_Content_Export { get; set; }

        public string DeviceList_Button_Content_StartPlayback { get; set; }

        public string DeviceList_ListView_GridViewColumn_Header_CH { get; set; }

        public string DeviceList_ListView_GridViewColumn_Header_DeviceName { get; set; }

        public string DeviceList_ListView_GridViewColumn_Header_IP { get; set; }

        public string DeviceList_ListView_GridViewColumn_Header_Port { get; set; }

        public string PlayControl_Button_Content_Rewind { get; set; }

        public string PlayControl_Button_Content_Slow { get; set; }

        public string PlayControl_Button_Content_Stop { get; set; }

        public string PlayControl_Button_Content_Play { get; set; }

        public string PlayControl_Button_Content_Pause { get; set; }

        public string PlayControl_Button_Content_Fast { get; set; }

        public string WindowExport_Button_Content_Cancel { get; set; }

        public string WindowExport_Button_Content_StartExport { get; set; }

        public string WindowExport_TextBlock_Text_ExportFolderName { get; set; }

        public string WindowExport_TextBlock_Text_ExportDirectory { get; set; }

        public string WindowExport_TextBlock_Text_ExportFormat { get; set; }

        public string WindowExport_TextBlock_Text_ExportResolution { get; set; }

        public string WindowExport_TextBlock_Text_ExportDevices { get; set; }

        public string WindowExport_Devices_ListView_GridViewColumn_Header_CH { get; set; }

        public string WindowExport_Devices_ListView_GridViewColumn_Header_DeviceName { get; set; }

        public string WindowExport_Devices_ListView_GridViewColumn_Header_IP { get; set; }

        public string WindowExport_Devices_ListView_GridViewColumn_Header_Port { get; set; }

        public string WindowExport_Devices_ListView_GridViewColumn_Header_Channel { get; set; }

        public string WindowExport_Devices_ListViewItemContainer_NoRecordData { get; set; }

        public string WindowExport_Devices_ListViewItemContainer_NoPermission { get; set; }

        public string MilestoneBar_MenuItem_GotoTime { get; set; }

        public string MilestoneBar_MenuItem_PlaySelectRange { get; set; }

        public string MilestoneBar_MenuItem_SelectTimeMode { get; set; }

        public string MilestoneBar_MenuItem_ExportSelectRange { get; set; }

        public string MilestoneBar_Device1 { get; set; }

        public string MilestoneBar_Scale_5min { get; set; }

        public string MilestoneBar_Scale_10min { get; set; }

        public string MilestoneBar_Scale_30min { get; set; }

        public string MilestoneBar_Scale_1Hour { get; set; }

        public string MilestoneBar_Scale_2Hour { get; set; }

        public string MilestoneBar_Scale_4Hour { get; set; }

        public string MilestoneBar_SelectionBeginLeft { get; set; }

        public string MilestoneBar_SelectionEndLeft { get; set; }

        public string MilestoneBar_SelectionDurationLeft { get; set; }

        public string MilestoneBar_SelectionBeginRight { get; set; }

        public string MilestoneBar_SelectionEndRight { get; set; }

        public string MilestoneBar_SelectionDurationRight { get; set; }
    }
}
