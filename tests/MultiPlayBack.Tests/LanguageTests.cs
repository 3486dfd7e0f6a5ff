/*
 * Checks Language.Create. With no Language.inc beside the application it gives the built-in
 * English texts. With the file present it takes items only from the page with id MultiPlayback,
 * and keys that page lacks stay English.
 */
using System;
using System.IO;
using Xunit;

namespace MultiPlayBack.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void TextsOfTheMultiPlaybackPageReplaceTheEnglishOnes()
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Language.inc";
            // Deleting first makes sure the English defaults are read, even if an earlier run left
            // a file behind.
            File.Delete(path);
            Language english = Language.Create();
            Assert.Equal("Play", english.PlayControl_Button_Content_Play);
            Assert.Equal("Start Playback", english.DeviceList_Button_Content_StartPlayback);

            // The LiveMonitor page sets the same key to "x"; the assert that expects "播放" shows
            // that only the MultiPlayback page is used.
            File.WriteAllText(path, "<languageSetting>"
                + "<page id=\"LiveMonitor\"><item id=\"PlayControl_Button_Content_Play\" value=\"x\"/></page>"
                + "<page id=\"MultiPlayback\"><item id=\"PlayControl_Button_Content_Play\" value=\"播放\"/>"
                + "<item id=\"MilestoneBar_Scale_1Hour\" value=\"1 小時\"/></page></languageSetting>");
            try
            {
                Language lang = Language.Create();
                Assert.Equal("播放", lang.PlayControl_Button_Content_Play);
                Assert.Equal("1 小時", lang.MilestoneBar_Scale_1Hour);
                Assert.Equal("Start Playback", lang.DeviceList_Button_Content_StartPlayback);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
