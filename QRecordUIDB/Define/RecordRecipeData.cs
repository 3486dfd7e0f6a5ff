/*
 * Recording recipe that maps to an XML root named RecordRecipe and notifies bound views through
 * Update when its wrapped properties change. RecordMode, Key, Schedule and OverType are
 * auto-properties and raise no event. CopyFrom and the copy constructor write backing fields
 * directly, so copying into a bound instance does not notify. Compare checks the recording
 * settings but not Name or Key.
 */
using System.Xml.Serialization;

namespace QRecordUIDB.Define
{
    [XmlRoot("RecordRecipe")]
    public class RecordRecipeData : System.ComponentModel.INotifyPropertyChanged
    {
        public enum OverTypes { UDP = 0, TCP, Multicast };
        public enum RecordModes { Manual = 0, Timer, Event };
        public RecordModes RecordMode { get; set; }
        public int Key { get; set; }
        private string m_RecordDirectory;
        private int m_PostTime;
        private int m_PreTime;
        private string m_Name;
        private int m_VidoeRecvBufferSize;
        private int m_AudioRecvBufferSize;
        private int m_FileDuration;

        public string Schedule { get; set; }
        public OverTypes OverType { get; set; }

        /// <summary>
        /// AudioRecvBufferSize is not set here and stays 0; RecordDirectory is the only value
        /// assigned through its notifying setter.
        /// </summary>
        public RecordRecipeData()
        {
            m_FileDuration = 120;
            m_VidoeRecvBufferSize = 8000000;
            m_Name = "Default";
            RecordDirectory = "C:\\";
            m_PreTime = 10;
            m_PostTime = 10;
            // Builds Schedule as 7 * 48 = 336 comma-separated zeros: i = 0 writes "0", i = 1 makes
            // it "0,0", and the last pass leaves 336 values joined by 335 commas.
            for (int i = 0; i < 7 * 48; i++)
            {
                if (i == 0)
                {
                    Schedule = "0";
                }
                else
                {
                    Schedule += ",0";
                }
            }
        }
        /// <summary>
        /// Does not run the parameterless constructor; every field comes from data through
        /// CopyFrom, so data must not be null.
        /// </summary>
        public RecordRecipeData(RecordRecipeData data)
        {
            CopyFrom(data);
        }
        /// <summary>
        /// Copies every field including Key and reads the two buffer sizes through their getters.
        /// Schedule is an immutable string, so a later edit on either instance does not affect the
        /// other.
        /// </summary>
        public void CopyFrom(RecordRecipeData data)
        {
            Key = data.Key;
            m_Name = data.m_Name;
            m_PostTime = data.m_PostTime;
            m_PreTime = data.m_PreTime;
            m_RecordDirectory = data.m_RecordDirectory;
            RecordMode = data.RecordMode;
            Schedule = data.Schedule;
            m_FileDuration = data.m_FileDuration;
            OverType = data.OverType;
            m_VidoeRecvBufferSize = data.VidoeRecvBufferSize;
            m_AudioRecvBufferSize = data.AudioRecvBufferSize;
        }
        /// <summary>
        /// Returns false at the first differing setting, checked in the order listed. String fields
        /// compare ordinally, so a RecordDirectory that differs only in letter case counts as a
        /// change.
        /// </summary>
        public static bool Compare(RecordRecipeData src, RecordRecipeData dst)
        {
            bool ret = true;
            if (src.m_RecordDirectory != dst.m_RecordDirectory)
                ret = false;
            else if (src.m_PostTime != dst.m_PostTime)
                ret = false;
            else if (src.m_PreTime != dst.m_PreTime)
                ret = false;
            else if (src.RecordMode != dst.RecordMode)
                ret = false;
            else if (src.Schedule != dst.Schedule)
                ret = false;
            else if (src.PreTime != dst.PreTime)
                ret = false;
            else if (src.PostTime != dst.PostTime)
                ret = false;
            else if (src.OverType != dst.OverType)
                ret = false;
            else if (src.FileDuration != dst.FileDuration)
                ret = false;
            else if (src.VidoeRecvBufferSize != dst.VidoeRecvBufferSize)
                ret = false;
            else if (src.AudioRecvBufferSize != dst.AudioRecvBufferSize)
                ret = false;

            return ret;
        }

        public string Name { get { return m_Name; } set { m_Name = value; Update("Name"); } }
        public string RecordDirectory { get { return m_RecordDirectory; } set { m_RecordDirectory = value; Update("RecordDirectory"); } }
        public int PreTime { get { return m_PreTime; } set { m_PreTime = value; Update("PreTime"); } }
        public int PostTime { get { return m_PostTime; } set { m_PostTime = value; Update("PostTime"); } }
        public int VidoeRecvBufferSize { get { return m_VidoeRecvBufferSize; } set { m_VidoeRecvBufferSize = value; Update("VidoeRecvBufferSize"); } }
        public int AudioRecvBufferSize { get { return m_AudioRecvBufferSize; } set { m_AudioRecvBufferSize = value; Update("AudioRecvBufferSize"); } }
        public int FileDuration { get { return m_FileDuration; } set { m_FileDuration = value; Update("FileDuration"); } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
