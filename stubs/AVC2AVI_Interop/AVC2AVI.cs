// Stand-in for the .avc to .avi converter wrapper (AVC2AVI_Interop), written from MultiPlayback's
// export. It does no video transcoding: it joins the .avc parts into OutputAVI in order and
// reports progress increments that add up to 100.
using System;
using System.Collections.Generic;
using System.IO;

namespace AVC2AVI_Interop
{
    public class CQAVITestODS
    {
        public CQAVITestODS()
        {
            AVCs = new List<string>();
        }

        public List<string> AVCs { get; set; }

        public string OutputAVI { get; set; }
    }

    public class AVC2AVI
    {
        /// <summary>
        /// progress: percent done so far; inc: percent added by this step. Returning false stops
        /// the conversion.
        /// </summary>
        public delegate bool Progress1Delegate(double progress, double inc);

        public event Progress1Delegate OnProgress1;

        /// <summary>
        /// card names a caption file; no caption is written here, and timeout is not needed for a
        /// plain join.
        /// </summary>
        public bool TransfomeAVI_NoOSD(CQAVITestODS data, string card, TimeSpan timeout)
        {
            double progress = 0;
            double inc = data.AVCs.Count > 0 ? 100.0 / data.AVCs.Count : 100;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(data.OutputAVI)));
            using (var output = File.Create(data.OutputAVI))
            {
                foreach (var avc in data.AVCs)
                {
                    using (var input = File.OpenRead(avc))
                    {
                        input.CopyTo(output);
                    }
                    progress += inc;
                    if (OnProgress1 != null && !OnProgress1(progress, inc))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
