/*
 * Cached camera description used for copying and change detection: CQCameraInfoCache holds a video
 * type, a type name, a resolution list, per-stream video settings and a trigger block. The Copy
 * methods fill an existing target by clearing its lists and adding fresh copies of each element,
 * so list objects referenced elsewhere remain the same instances. Compare and the Equals overrides
 * check scalar fields first and then list elements by index, returning false at the first
 * difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QRecordUIDB.Define.Cache
{
    public class CQCameraInfoCache
    {
        /// <summary>
        /// None is 0 and the other members take 1 through 6 in declaration order, which is the
        /// value a cast to int yields.
        /// </summary>
        public enum VideoTypes { None=0, Melbetra_Resolution, Melbetra_Porfile, Dynacolor, Bricom,Melbetra_Stream,Melbetra_362_3 }
        public string CameraTypeName { get; set; }
        public VideoTypes VideoType { get; set; }
        public List<string> Resolutions_Camera { get; set; }
        public List<CQCameraVideoCacheData> Videos { get; set; }
        public CQCameraTriggerCache Trigger { get; set; }

        public CQCameraInfoCache()
        {
            CameraTypeName = "";
            Trigger = new CQCameraTriggerCache();
            Videos = new List<CQCameraVideoCacheData>();
            VideoType = VideoTypes.None;
            Resolutions_Camera = new List<string>();
        }
        /// <summary>
        /// Starts from the defaults of the parameterless constructor and copies from data only when
        /// it is not null, so a null argument yields a default instance.
        /// </summary>
        public CQCameraInfoCache(CQCameraInfoCache data):this()
        {
            if (data != null)
                Copy(this, data);
        }
        /// <summary>
        /// Fills dst in place instead of replacing its lists: Videos gets a new
        /// CQCameraVideoCacheData per source entry, Resolutions_Camera gets the same strings, and
        /// the trigger block is copied into dst's existing Trigger. Both arguments and their lists
        /// must be non-null.
        /// </summary>
        public static void Copy(CQCameraInfoCache dst, CQCameraInfoCache src)
        {
            dst.VideoType = src.VideoType;
            dst.Videos.Clear();
            foreach (var vv in src.Videos)
            {
                dst.Videos.Add(new CQCameraVideoCacheData(vv));
            }
            CQCameraTriggerCache.Copy(dst.Trigger, src.Trigger);

            dst.CameraTypeName = src.CameraTypeName;
            dst.Resolutions_Camera.Clear();
            foreach (var p in src.Resolutions_Camera)
            {
                dst.Resolutions_Camera.Add(p);
            }
        }
        /// <summary>
        /// True only when the scalar fields, the trigger block and both lists all match, and order
        /// counts: Videos [A,B] against [B,A] gives false. Counts are checked before the element
        /// loops, which keeps each index inside dst's lists.
        /// </summary>
        public static bool Compare(CQCameraInfoCache src, CQCameraInfoCache dst)
        {
            bool ret = true;
            if (src.VideoType != dst.VideoType)
                ret = false;
            else if (src.CameraTypeName != dst.CameraTypeName)
                ret = false;
            else if (!src.Trigger.Equals(dst.Trigger))
                ret = false;
            else if (src.Videos.Count != dst.Videos.Count)
                ret = false;
            else if (src.Resolutions_Camera.Count != dst.Resolutions_Camera.Count)
                ret = false;
            if (ret)
            {
                // Uses the CQCameraVideoCacheData Equals override, which does not look at the
                // Encodings list.
                for (int index = 0; index < src.Videos.Count; index++)
                {
                    if (!src.Videos[index].Equals(dst.Videos[index]))
                    {
                        ret = false;
                        break;
                    }
                }
            }
            if (ret)
            {
                for (int index = 0; index < src.Resolutions_Camera.Count; index++)
                {
                    // String != is ordinal and case-sensitive, so "HD" and "hd" count as different
                    // resolutions.
                    if (src.Resolutions_Camera[index] != dst.Resolutions_Camera[index])
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }
    }
    public class CQCameraVideoCacheData
    {
        public List<string> Encodings { get; set; }
        public string Encoding { get; set; }
        public string NickName { get; set; }
        public string Resolution { get; set; }
        public int BitRate { get; set; }
        public string Quality { get; set; }
        public int FrameRate { get; set; }

        public CQCameraVideoCacheData()
        {
            NickName = "";
            Encodings = new List<string>();
        }
        /// <summary>
        /// Copies each scalar field and gives the copy its own Encodings list holding the same
        /// strings, so later adds to either list do not touch the other; data must not be null.
        /// </summary>
        public CQCameraVideoCacheData(CQCameraVideoCacheData data) : this()
        {
            Encoding = data.Encoding;
            NickName = data.NickName;
            Resolution = data.Resolution;
            BitRate = data.BitRate;
            Quality = data.Quality;
            Resolution = data.Resolution;
            FrameRate = data.FrameRate;

            Encodings = new List<string>();
            Encodings.AddRange(data.Encodings);
        }
        /// <summary>
        /// Compares Encoding, NickName, FrameRate, BitRate, Quality and Resolution, stopping at the
        /// first mismatch; Encodings is not compared. An object of any other type falls back to
        /// reference equality, and null gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool ret = true;
            CQCameraVideoCacheData tmpData = obj as CQCameraVideoCacheData;
            if (tmpData == null)
                ret = base.Equals(obj);
            else
            {
                if (this.Encoding != tmpData.Encoding)
                    ret = false;
                else if (this.NickName != tmpData.NickName)
                    ret = false;
                else if (this.FrameRate != tmpData.FrameRate)
                    ret = false;
                else if (this.BitRate != tmpData.BitRate)
                    ret = false;
                else if (this.Quality != tmpData.Quality)
                    ret = false;
                else if (this.Resolution != tmpData.Resolution)
                    ret = false;
            }

            return ret;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    public class CQCameraTriggerCache
    {
        public int Duration { get; set; }
        public List<CQCameraTriggerCacheData> Triggers { get; set; }
        public CQCameraTriggerCache()
        {
            Duration = 10;
            Triggers = new List<CQCameraTriggerCacheData>();
        }
        /// <summary>
        /// Deep-copies data's triggers through the static Copy; data must not be null.
        /// </summary>
        public CQCameraTriggerCache(CQCameraTriggerCache data) : this()
        {
            Copy(this, data);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Equal when Duration and the trigger count match and each trigger equals its counterpart
        /// at the same index; any other object type, including null, falls back to reference
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool ret = true;
            if (obj is CQCameraTriggerCache)
            {
                var dst = obj as CQCameraTriggerCache;
                if (Duration != dst.Duration)
                    ret = false;
                else if (Triggers.Count != dst.Triggers.Count)
                    ret = false;
                if (ret)
                {
                    for (int index = 0; index < dst.Triggers.Count; index++)
                    {
                        if (!Triggers[index].Equals(dst.Triggers[index]))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }
            else
                ret = base.Equals(obj);

            return ret;
        }
        /// <summary>
        /// Clears dst's list first, so dst ends with exactly src's triggers, held as new instances
        /// rather than shared ones.
        /// </summary>
        public static void Copy(CQCameraTriggerCache dst, CQCameraTriggerCache src)
        {
            dst.Triggers.Clear();
            dst.Duration = src.Duration;
            foreach (var trigger in src.Triggers)
            {
                dst.Triggers.Add(new CQCameraTriggerCacheData(trigger));
            }
        }

    }
    public class CQCameraTriggerCacheData
    {
        public string Name { get; set; }
        public bool Value { get; set; }
        public CQCameraTriggerCacheData()
        {
            Name = "";
            Value = false;
        }
        /// <summary>
        /// Does not chain to the parameterless constructor; Name and Value come straight from data,
        /// which must not be null.
        /// </summary>
        public CQCameraTriggerCacheData(CQCameraTriggerCacheData data)
        {
            Name = data.Name;
            Value = data.Value;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Matches on Value, then Name; any other object type, including null, falls back to
        /// reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool ret = true;
            if (obj is CQCameraTriggerCacheData)
            {
                var dst = obj as CQCameraTriggerCacheData;
                if (Value != dst.Value)
                    ret = false;
                else if (Name != dst.Name)
                    ret = false;
            }
            else
                ret = base.Equals(obj);

            return ret;
        }
    }

}
