using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CMS.Utility
{
    /// <summary>
    /// Display texts of a page of Language.inc:
    /// &lt;languageSetting&gt;&lt;page id="PageName"&gt;&lt;item id="TextId" value="Text"/&gt;...
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Pages of Language.inc; the page id is the enum name.
        /// </summary>
        public enum Page
        {
            AlertDialog,
            LiveMonitor
        }

        public Language()
        {
        }

        /// <summary>
        /// LoadXML : text id → text of the page in folder\Language.inc. Empty when the file or
        /// the page is missing.
        /// </summary>
        public Hashtable LoadXML(string folder, Page page)
        {
            Hashtable ht = new Hashtable();
            try
            {
                string strFilename = Path.Combine(folder, "Language.inc");
                if (File.Exists(strFilename))
                {
                    var items = (from el in XDocument.Load(strFilename).Elements("languageSetting").Elements("page") where (string)el.Attribute("id") == page.ToString() select el).Elements();
                    foreach (var item in items)
                        ht[(string)item.Attribute("id")] = (string)item.Attribute("value");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return ht;
        }
    }
}
