/*
 * Reads and changes a camera's video stream settings and fetches snapshots. CheckType probes
 * Capability.cgi and sets the cache's VideoType to one of three key layouts, Melbetra_Porfile,
 * Melbetra_Resolution or Melbetra_362_3, or to None when the probe fails. GetData runs CheckType
 * and then GetConfig(cache). GetConfig queries the category that matches the layout and fills the
 * cache's resolution list and per-stream entries. SetConfig writes settings back using the layout
 * named by its type argument, so it should receive the VideoType the cache reported. GetSanpshot
 * reads the guest Video.cgi image, and CanGetSnapshot and SetConfigCanSnapshot check or switch
 * profile encodings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;


namespace QRecordUIDB.CGI
{
    /// <summary>
    /// Each public method builds its own URLs from IP and Port, and the methods share no state
    /// beyond the base class properties and Error.
    /// </summary>
    public class VideoCGI : CGI
    {
        public VideoCGI() { }
        public VideoCGI(QRecordUIDB.Define.IPDevice data)
            : base(data)
        {
        }


        /// <summary>
        /// 取得快照
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetSanpshot(MemoryStream data)
        {
            data.SetLength(0);
            bool ret = true;
            WebResponse response = null;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri("http://" + IP + ":" + Port + "/cgi-bin/guest/Video.cgi"));
                request.Timeout = request.ReadWriteTimeout = 10000;
                request.Credentials = new NetworkCredential(Account, Password);
                response = request.GetResponse();
                var s = response.GetResponseStream();

                byte[] buffer = new byte[4096];
                int bytesRead = 0;

                do
                {
                    // Read returns 0 only at the end of the stream. Writing that last zero-length
                    // chunk adds nothing, and then the loop stops.
                    bytesRead = s.Read(buffer, 0, buffer.Length);
                    //last frame stream
                    data.Write(buffer, 0, bytesRead);

                } while (bytesRead != 0);
                // Rewound so the caller can read the image from the start without seeking.
                data.Position = 0;


            }
            catch (Exception ex)
            {
                // Failures are only traced, and Error is not set. data may hold a partial image
                // when the read fails midway.
                ret = false;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return ret;
        }
        /// <summary>
        /// Builds one set command in the layout that type selects and posts it to Config.cgi. The
        /// result is discarded because the method returns nothing, so a failure shows only in
        /// Error. profileindex picks the "Media.Profiles.Profile{n}" keys and is used only by the
        /// Melbetra_Porfile layout.
        /// </summary>
        public void SetConfig(string encoding, string resolution, int maxbitrate, int framerate, string quality, QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes type, int profileindex = 1)
        {
            switch (type)
            {
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Porfile:
                    {
                        //quality
                        double fquality = 1.0;
                        // Quality names become fractions; for example "HIGH" becomes 0.6. Any
                        // other name keeps 1.0. The invariant culture makes the value go out as
                        // "0.6" and not "0,6".
                        switch (quality)
                        {
                            case "BEST":
                                fquality = 1.0;
                                break;
                            case "HIGH":
                                fquality = 0.6;
                                break;
                            case "NORMAL":
                                fquality = 0.4;
                                break;
                            case "BASIC":
                                fquality = 0.1;
                                break;
                        }
                        string returnstr = "";
                        // Resolution is expected as "WidthxHeight"; for example "1920x1080" gives
                        // width "1920" and height "1080" for the two Resolution keys.
                        var resolutions = resolution.Split(new string[] { "x" }, StringSplitOptions.None);
                        if (resolutions.Length != 2)
                        {
                            Trace.WriteLine("");
                        }
                        HTTP_Post("http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi", "action=set&Media.Profiles.Profile" + profileindex + ".VideoEncoderConfiguration.Encoding=" + encoding + "&Media.Profiles.Profile" + profileindex + ".VideoEncoderConfiguration.Resolution.Width=" + resolutions[0] + "&Media.Profiles.Profile" + profileindex + ".VideoEncoderConfiguration.Resolution.Height=" + resolutions[1] + "&Media.Profiles.Profile" + profileindex + ".VideoEncoderConfiguration.Quality=" + fquality.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&Media.Profiles.Profile" + profileindex + ".VideoEncoderConfiguration.RateControl.FrameRateLimit=" + framerate.ToString() + "&Media.Profiles.Profile" + profileindex + ".VideoEncoderConfiguration.RateControl.BitrateLimit=" + maxbitrate.ToString(), ref returnstr);
                    }
                    break;
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution:
                    {
                        var returnstr = "";
                        var temp = resolution;
                        // This layout keys settings by resolution name, as
                        // "Video.I0.H264.{name}.*", and "SXGA" is written to the HD720P keys.
                        // quality is sent as the given name, not as a fraction.
                        if (resolution == "SXGA")
                        {
                            temp = "HD720P";
                        }
                        HTTP_Post("http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi", "action=set&Video.I0.H264." + temp + ".Quality=" + quality + "&Video.I0.H264." + temp + ".Framerate=" + framerate.ToString() + "&Video.I0.H264." + temp + ".MaxBitrate=" + maxbitrate.ToString(), ref returnstr);
                    }
                    break;
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_362_3:
                    {
                        var returnstr = "";
                        // The frame rate is sent as its index in this descending list; a rate not
                        // in it sends 0 (30 fps).
                        int index = Array.IndexOf(new int[] { 30, 15, 10, 7, 6, 3, 2 }, framerate);
                        
                        // The system and format are fixed to NTSC and H264 whatever the arguments.
                        var setstring = string.Format("action=set&Video.I0.Framerate={0}&Video.I0.H264.Resolution={1}&Video.I0.System=NTSC&Video.I0.StreamFormat=H264", Math.Max(index, 0), resolution);
                        HTTP_Post("http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi", setstring, ref returnstr);
                    }
                    break;
                // None or any other type sends nothing.
                default:
                    Trace.WriteLine("");
                    break;
            }

        }
        /// <summary>
        /// Sets the given profile's encoding to JPEG. The parameters are in the URL, and an empty
        /// form body is posted. Returns HTTP_Post's result.
        /// </summary>
        public bool SetConfigCanSnapshot(int index)
        {
            var returnstr = "";
            var url = string.Format("http://{0}:{1}/cgi-bin/user/Config.cgi?action=set&Media.Profiles.Profile{2}.VideoEncoderConfiguration.Encoding=JPEG", IP, Port, index);

            return HTTP_Post(url, "", ref returnstr);
        }

        /// <summary>
        /// Probes the layout with CheckType on a throwaway cache. Melbetra_Resolution counts as
        /// snapshot-capable with no further request. Otherwise profiles 1 to 4 are queried in turn,
        /// and the method stops at the first whose reply reports MJPG encoding. This makes up to
        /// five requests.
        /// </summary>
        public bool CanGetSnapshot()
        {

            var ret = false;
            var cache = new QRecordUIDB.Define.Cache.CQCameraInfoCache();
            ret = CheckType(cache);

            ret = false;

            if (cache.VideoType == QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution)
            {
                ret = true;
            }
            else
            {
                ret = false;
                for (int i = 1; i <= 4; i++)
                {
                    var returnstr = "";
                    var url = string.Format("http://{0}:{1}/cgi-bin/user/Config.cgi?action=get&category=Media.Profiles.Profile{2}.VideoEncoderConfiguration.Encoding", IP, Port, i);
                    HTTP_Get(url, "", ref returnstr);
                    // Searches the whole reply text. HTTP_Get fills returnstr even for a non-OK
                    // reply, and leaves it empty after an exception, which then simply fails to
                    // match.
                    if (returnstr.Contains(string.Format("Media.Profiles.Profile{0}.VideoEncoderConfiguration.Encoding=MJPG",i)))
                    {
                        ret = true;
                        break;
                    }
                    returnstr = "";
                }
            }
            return ret;
        }
        /// <summary>
        /// Fetches the raw configuration text for a layout into data and returns false only for
        /// None. The request's own result is not checked, so data may be empty or a non-OK reply.
        /// </summary>
        bool GetConfig(QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes type, out string data)
        {
            var ret = true;

            data = "";
            switch (type)
            {
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Porfile:
                    HTTP_Post("http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi", "action=get&category=Media.*", ref data);
                    break;
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution:
                    {
                        var url = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi?action=get&category=Video.I0.H264.*";
                        HTTP_Get(url, "", ref data);
                    }
                    break;
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_362_3:
                    {
                        //http://<ip>:<port>/cgi-bin/nobody/Capability.cgi?action=get

                        var url = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/nobody/Capability.cgi?action=get";
                        HTTP_Get(url, "", ref data);
                    }
                    break;
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.None:
                    ret = false;
                    break;
                default:
                    break;
            }
            return ret;

        }
        /// <summary>
        /// Fills cache from the device according to cache.VideoType, which CheckType must have set
        /// first. Entries are appended to Videos and Resolutions_Camera, so calling it twice on one
        /// cache duplicates them.
        /// </summary>
        private void GetConfig(QRecordUIDB.Define.Cache.CQCameraInfoCache cache)
        {
            var returnstr = "";

            var type = cache.VideoType;
            switch (type)
            {
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution:
                    {
                        cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution;
                        var strURL = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi?action=get&category=Video.I0.H264.*";
                        HTTP_Get(strURL, "", ref returnstr);
                        // The list is one field with semicolon-separated names. For example,
                        // "ResolutionList=HD1080P;HD720P" creates two video entries. A list
                        // containing commas would not be a single value and would create none.
                        var resolutions1 = GetItemValue(returnstr, "Video.I0.H264.ResolutionList=");
                        if (resolutions1.Length == 1)
                        {
                            var resolutions = resolutions1[0].Split(new string[] { ";" }, StringSplitOptions.None);
                            foreach (var item in resolutions)
                            {
                                var data = new QRecordUIDB.Define.Cache.CQCameraVideoCacheData();
                                data.Resolution = item;
                                cache.Videos.Add(data);
                            }
                        }
                        {

                            foreach (var item in cache.Videos)
                            {
                                //Quality
                                var quality = "";
                                // quality starts empty for each entry, so a missing or
                                // multi-valued Quality field sets Quality to "".
                                GetItemValue(returnstr, "Video.I0.H264." + item.Resolution + ".Quality=", ref quality);
                                item.Quality = quality;
                                    
                                // Bit rate: a single numeric value is used as is and a non-numeric
                                // one gives 3000. A missing field leaves BitRate at its default
                                // and writes only an empty trace line. The frame rate below
                                // follows the same rule with a fallback of 30.
                                var values = GetItemValue(returnstr, "Video.I0.H264." + item.Resolution + ".MaxBitrate=");
                                if (values.Count() == 1)
                                {
                                    int i = 0;
                                    if (Int32.TryParse(values[0], out i))
                                    {
                                        item.BitRate = i;
                                    }
                                    else
                                    {
                                        item.BitRate = 3000;
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine("");
                                }
                                
                                {
                                    values = GetItemValue(returnstr, "Video.I0.H264." + item.Resolution+ ".Framerate=");
                                    if (values.Count() == 1)
                                    {
                                        int i = 0;
                                        if (Int32.TryParse(values[0], out i))
                                        {
                                            item.FrameRate = i;
                                        }
                                        else
                                        {
                                            item.FrameRate = 30;
                                        }
                                    }
                                }
                              
                            }
                             


                        }



                    }

                    break;

                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Porfile:
                    {
                        cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Porfile;

                        // This layout reads the whole Media.* category through POST.
                        // VideoResolution.Value supplies the resolutions the camera offers.
                        HTTP_Post("http://" + IP + ":" + Port.ToString() + "/cgi-bin/user/Config.cgi", "action=get&category=Media.*", ref returnstr);
                        Trace.WriteLine("GetConfig: " + returnstr);

                        var resolutions = GetItemValue(returnstr, "Media.Profiles.VideoResolution.Value=");
                        cache.Resolutions_Camera.AddRange(resolutions);
                        // Only profiles 1 to 4 are examined. Only those encoded as H264 or H265
                        // (in any case) become entries, and JPEG or MJPG profiles are skipped.
                        // NickName records the profile number, for example "profile2".
                        for (int i = 1; i <= 4; i++)
                        {
                            var id = "Media.Profiles.Profile" + i;
                            var encoding = "";
                            GetItemValue(returnstr, id + ".VideoEncoderConfiguration.Encoding=", ref encoding);
                            //取得MAIN
                            if (encoding.ToUpperInvariant() == "H264" || encoding.ToUpperInvariant() == "H265")
                            {
                                var data = new QRecordUIDB.Define.Cache.CQCameraVideoCacheData();

                                //encodings
                                var values = GetItemValue(returnstr, string.Format("Media.Profiles.Profile{0}.VideoEncoderConfiguration.EncodingList=", i));
                                data.Encodings.AddRange(values);

                                data.Encoding = encoding;
                                data.NickName = string.Format("profile{0}", i);

                                // The encoding variable is reused here to receive the quality
                                // field.
                                GetItemValue(returnstr, id + ".VideoEncoderConfiguration.Quality=", ref encoding);
                                data.Quality = encoding ;
                                
                                //bitratelimit
                                values = GetItemValue(returnstr, id + ".VideoEncoderConfiguration.RateControl.BitrateLimit=");
                                if (values.Count() == 1)
                                {
                                    int j = 0;
                                    if (Int32.TryParse(values[0], out j))
                                    {
                                        data.BitRate = j;
                                    }
                                    else
                                    {
                                        data.BitRate= 3000;
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine("");
                                }
                                //framelimit
                                {
                                    values = GetItemValue(returnstr, id + ".VideoEncoderConfiguration.RateControl.FrameRateLimit=");
                                    if (values.Count() == 1)
                                    {
                                        int j = 0;
                                        if (Int32.TryParse(values[0], out j))
                                        {
                                            data.FrameRate = j;
                                        }
                                        else
                                        {
                                            data.FrameRate = 30;
                                        }
                                    }
                                }
                                {
                                    var width = "";
                                    var height = "";
                                    GetItemValue(returnstr, id + ".VideoEncoderConfiguration.Resolution.Width=", ref width);
                                    GetItemValue(returnstr, id + ".VideoEncoderConfiguration.Resolution.Height=", ref height);
                                    // Stored in the same "WidthxHeight" form that SetConfig splits
                                    // on 'x'; for example "1920x1080". A missing part leaves that
                                    // side empty, as in "x1080".
                                    data.Resolution = string.Format("{0}x{1}", width, height);
                                }
                                cache.Videos.Add(data);
                            }
                        }
                    }
                    break;
                // This layout exposes no stream list. It reads Capability.Video.Resolution as the
                // offered resolutions and adds a single "H264" entry set to the first of them, or
                // with no resolution when the list is empty.
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_362_3:
                    {
                        cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_362_3;
                        //http://<ip>:<port>/cgi-bin/nobody/Capability.cgi?action=get
                        var returnstr1 = "";
                        {
                            var url_362_3 = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/nobody/Capability.cgi";
                            HTTP_Post(url_362_3, "action=get", ref returnstr1);

                        }
                        var resolutions = GetItemValue(returnstr1, "Capability.Video.Resolution=");
                        cache.Resolutions_Camera.AddRange(resolutions);

                        var data = new QRecordUIDB.Define.Cache.CQCameraVideoCacheData();
                        data.NickName = "H264";
                        if (cache.Resolutions_Camera.Count > 0)
                        {
                            data.Resolution = cache.Resolutions_Camera[0];
                        }
                        cache.Videos.Add(data);
                    }


                    break;
            }
        }
        /// <summary>
        /// Posts to Capability.cgi and reads the Capability.Function line. "Profile" without
        /// "ResolutionIndependent" gives Melbetra_Porfile, "ResolutionIndependent" without
        /// "Profile" gives Melbetra_Resolution, and neither gives Melbetra_362_3. A failed request
        /// gives None. When both appear, VideoType is left unchanged and the case is only traced.
        /// The return value reports whether the request succeeded, not whether a layout was chosen.
        /// </summary>
        public bool CheckType(QRecordUIDB.Define.Cache.CQCameraInfoCache cache)
        {
            var url = "http://" + IP + ":" + Port.ToString() + "/cgi-bin/nobody/Capability.cgi?action=get";
            string returnstr = "";
            bool CanCmdGet = HTTP_Post(url, "action=get", ref returnstr);

            Trace.WriteLine("CheckType: " + returnstr);
            

            if (CanCmdGet)
            {
                // These are substring tests on one line, so "Capability.Function=Profile,PTZ" sets
                // Profile true and resolution false. "ResolutionIndependent" does not contain
                // "Profile", so the two tests do not overlap.
                bool resolution = ItemHasValue(returnstr, "Capability.Function", "ResolutionIndependent");
                bool Profile = ItemHasValue(returnstr, "Capability.Function", "Profile");
                if (Profile && (!resolution))
                {
                    cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Porfile;
                    return CanCmdGet;
                }
                if ((!Profile))
                {
                    if (resolution)
                    {
                        cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution;
                        return CanCmdGet;
                    }

                }

                if (Profile)
                {
                    if (resolution)
                    {
                        Trace.WriteLine("(profile == true) && (resolution == true)");
                        return CanCmdGet;
                    }
                    
                }

                if ((!Profile) && (!resolution))
                {
                    cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_362_3;
                    return CanCmdGet;
                }

            }
            else
            {
                cache.VideoType = QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.None;
                return CanCmdGet;
            }
            return CanCmdGet;


        }
        /// <summary>
        /// Always returns true. Callers should read cache.VideoType: None means the capability
        /// request failed. When both capability flags were present, VideoType keeps the new cache's
        /// initial value and GetConfig runs only if that value is one of the three layouts.
        /// </summary>
        public bool GetData(out QRecordUIDB.Define.Cache.CQCameraInfoCache cache)
        {
            cache = new QRecordUIDB.Define.Cache.CQCameraInfoCache();
            var ret = true;
 

            CheckType(cache );

            switch (cache.VideoType)
            {
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_362_3:
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Porfile:
                case QRecordUIDB.Define.Cache.CQCameraInfoCache.VideoTypes.Melbetra_Resolution:
                    GetConfig(cache);
                    break;
                default:
                    break;
            }
            return ret;


        }
        public enum Types
        {
            None = 0,
            Resolution = 1,
            Profile = 2,

        }
    }
}
