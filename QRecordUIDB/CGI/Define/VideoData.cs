/*
 * Wraps one video entry of a camera's cached info so a settings screen can bind to it. FromCache
 * turns a CQCameraInfoCache into one VideoData per entry in its Videos list, and the cache's
 * VideoType decides which flag is set and which option lists are filled. The value properties read
 * and write straight through to the wrapped entry in m_Data, and each raises PropertyChanged under
 * its own name. Suffix combines the flags with the entry's NickName or Resolution to form the
 * stream path, and Quality turns the stored quality text into one of four labels.
 */
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using QRecordUIDB.Define.Cache;


namespace QRecordUIDB.CGI.Define
{
    public class VideoData : INotifyPropertyChanged
    {
        /// <summary>
        /// Selects the nickname-based path in Suffix. FromCache sets it for the profile-type cache.
        /// </summary>
        bool m_IsProfile;
        /// <summary>
        /// When set, Suffix returns a fixed path that ignores nickname and resolution. It is
        /// checked before IsProfile, so it wins if both are set.
        /// </summary>
        bool m_IsAVM362_3;
        /// <summary>
        /// The wrapped cache entry. The parameterless constructor leaves it null, so the value
        /// properties need the other constructor before they are read.
        /// </summary>
        CQCameraVideoCacheData m_Data;

        /// <summary>
        /// Returns an empty list when VideoType matches none of the four cases. The profile case
        /// and the case that sets IsAVM362_3 both copy the camera-wide Resolutions_Camera into
        /// every item, so every item offers the same resolution choices. Only the profile case also
        /// copies the entry's own Encodings.
        /// </summary>
        public static List<VideoData> FromCache(CQCameraInfoCache data)
        {
            List<VideoData> ret = new List<VideoData>();

            switch (data.VideoType)
            {
                case CQCameraInfoCache.VideoTypes.Melbetra_Resolution:
                    foreach(var d in data.Videos) {
                        VideoData vd = new VideoData(d);
                        // Explicit, although the field already starts false.
                        vd.IsProfile = false;
                        ret.Add(vd);
                    }
                    break;

                case CQCameraInfoCache.VideoTypes.Melbetra_Porfile:
                    foreach (var d in data.Videos)
                    {
                        VideoData vd = new VideoData(d);
                        vd.IsProfile = true;
                        foreach (var r in data.Resolutions_Camera)
                            vd.ResolutionList.Add(r);
                        vd.Encodings.AddRange(d.Encodings);
                        ret.Add(vd);
                    }
                    break;

                case CQCameraInfoCache.VideoTypes.Melbetra_Stream:
                    foreach (var d in data.Videos)
                    {
                        // Neither flag is set here, so Suffix uses the resolution-based path, and
                        // the lists keep only their constructor contents.
                        VideoData vd = new VideoData(d);
                        ret.Add(vd);
                    }
                    break;

                case CQCameraInfoCache.VideoTypes.Melbetra_362_3:
                    foreach (var d in data.Videos)
                    {
                        VideoData vd = new VideoData(d);
                        vd.IsAVM362_3 = true;
                        foreach (var r in data.Resolutions_Camera)
                            vd.ResolutionList.Add(r);
                        ret.Add(vd);
                    }
                    break;
            }

            return ret;
        }

        //----------------------------

        public List<string> Encodings
        {
            get;
            set;
        }

        public List<string> QualityList
        {
            get;
            set;
        }

        public List<string> ResolutionList
        {
            get;
            set;
        }

        /// <summary>
        /// The order of these labels matters because the Quality getter maps stored values to them
        /// by index, from 0 for BEST to 3 for BASIC. ResolutionList and Encodings start empty and
        /// are filled by FromCache.
        /// </summary>
        public VideoData()
        {
            QualityList = new List<string>();
            QualityList.Add("BEST");
            QualityList.Add("HIGH");
            QualityList.Add("NORMAL");
            QualityList.Add("BASIC");

            ResolutionList = new List<string>();

            Encodings = new List<string>();
        }

        public VideoData(CQCameraVideoCacheData data)
            : this()
        {
            m_Data = data;
        }

        /// <summary>
        /// The fixed-path flag wins over IsProfile. Example: with only IsProfile set and NickName
        /// "main", the result is "/live/video/h264/main". With neither flag and Resolution
        /// "1280x720", it is "/live/h264/1280x720". The value is computed on every read, and no
        /// change event is raised for it.
        /// </summary>
        public string Suffix
        {
            get {
                string ret = "";
                if (IsAVM362_3) {
                    ret = string.Format("/live/h264");
                }
                else if(IsProfile)
                    ret = string.Format("/live/video/h264/{0}", m_Data.NickName);
                else
                    ret = string.Format("/live/h264/{0}", Resolution);
                return ret;
            }
        }

        public bool IsProfile
        {
            get
            {
                return m_IsProfile;
            }
            set
            {
                m_IsProfile = value;
                Update("IsProfile");
            }
        }

        public bool IsAVM362_3
        {
            get
            {
                return m_IsAVM362_3;
            }
            set
            {
                m_IsAVM362_3 = value;
                Update("IsAVM362_3");
            }
        }

        

        public string Quality
        {
            get
            {
                // Matching is on exact text: "1" gives BEST, "0.70" or "0.6" give HIGH, "0.4"
                // gives NORMAL and "0.1" gives BASIC. A stored label is returned as it is. Any
                // other text, such as "0.7" or "0.60", or a null value, falls to the default and
                // reads as BEST.
                string ret = m_Data.Quality;

                switch (ret)
                {
                    case "1":
                        ret = QualityList[0];
                        break;
                    case "0.70":
                    case "0.6":
                        ret = QualityList[1];
                        break;
                    case "0.4":
                        ret = QualityList[2];
                        break;
                    case "0.1":
                        ret = QualityList[3];
                        break;
                    case "BEST":
                    case "HIGH":
                    case "NORMAL":
                    case "BASIC":
                        break;

                    default:
                        ret = QualityList[0];
                        break;
                }
                return ret;
            }
            set
            {
                // Stores the given text unchanged. After the screen sets a label such as "HIGH",
                // the entry holds the label rather than a number, and the getter passes labels
                // straight through.
                m_Data.Quality = value;
                Update("Quality");
            }
        }

        public string Encoding
        {
            get
            {
                return m_Data.Encoding;
            }
            set
            {
                m_Data.Encoding = value;
                Update("Encoding");
            }
        }

        public string Resolution
        {
            get
            {
                return m_Data.Resolution;
            }
            set
            {
                m_Data.Resolution = value;
                Update("Resolution");
            }
        }

        public int FrameRate
        {
            get {
                return m_Data.FrameRate;
            }
            set {
                m_Data.FrameRate = value;
                Update("FrameRate");
            }
        }

        public int MaxBitRate
        {
            get
            {
                // Exposed as MaxBitRate but stored in the entry's BitRate. The change event uses
                // the MaxBitRate name so that bindings to this property refresh.
                return m_Data.BitRate;
            }
            set
            {
                m_Data.BitRate = value;
                Update("MaxBitRate");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
