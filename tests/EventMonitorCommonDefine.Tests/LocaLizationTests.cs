/*
 * Tests LocaLization.Create, which reads Language.inc from the application base directory. Texts
 * come only from the page whose id is EventMonitor, and items it lacks keep their English
 * defaults. With no file at all, every text checked is English. The file is shared by both tests,
 * so each one writes or deletes it itself.
 */
using System;
using System.IO;
using EventMonitorCommon.Define;
using Xunit;

public class LocaLizationTests
{
    private static readonly string strLanguageFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";

    [Fact]
    public void Create_TakesTextsOfPageEventMonitor_KeepsEnglishForTheRest()
    {
        // The LiveMonitor page also carries the Time item with another value; the test expects it
        // to be ignored, so Time stays English.
        File.WriteAllText(strLanguageFile,
            "<languageSetting>" +
            "<page id=\"LiveMonitor\"><item id=\"EventMonitor_EventCell_TextBock_Time_Text\" value=\"other page\" /></page>" +
            "<page id=\"EventMonitor\">" +
            "<item id=\"EventMonitor_EventCell_TextBock_BuildName_Text\" value=\"Gebäude\" />" +
            "<item id=\"EventMonitor_Playback_QImageButton_Close_Tooltip\" value=\"Schließen\" />" +
            "</page></languageSetting>");
        try
        {
            LocaLization loc = LocaLization.Create();
            Assert.Equal("Gebäude", loc.EventMonitor_EventCell_TextBock_BuildName_Text);
            Assert.Equal("Schließen", loc.EventMonitor_Playback_QImageButton_Close_Tooltip);
            Assert.Equal("Time", loc.EventMonitor_EventCell_TextBock_Time_Text);
            Assert.Equal("Play or Pause", loc.EventMonitor_Playback_QImageButton_PlayPause_Tooltip);
        }
        finally
        {
            // Removed in finally so the file cannot leak into the other test, whatever the test
            // order.
            File.Delete(strLanguageFile);
        }
    }

    [Fact]
    public void Create_WithoutLanguageFile_GivesEnglish()
    {
        // Deleting first makes the test independent of order; File.Delete does nothing when the
        // file is absent.
        File.Delete(strLanguageFile);
        LocaLization loc = LocaLization.Create();
        Assert.Equal("Build", loc.EventMonitor_EventCell_TextBock_BuildName_Text);
        Assert.Equal("Close", loc.EventMonitor_Playback_QImageButton_Close_Tooltip);
    }
}
