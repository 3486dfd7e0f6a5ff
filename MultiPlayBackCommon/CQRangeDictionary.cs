using System;
using System.Collections.Generic;
using System.Linq;
using MultiPlayBackCommon.Define;

namespace MultiPlayBackCommon
{
    /// <summary>
    /// Recorded ranges of a timeline, one list per channel key.
    /// </summary>
    public class CQRangeDictionary : Dictionary<int, List<BufferShowData>>
    {
        public void Add(int key)
        {
            Add(key, new List<BufferShowData>());
        }

        /// <summary>
        /// The latest End over every channel, or DateTime.MinValue when no range is held.
        /// </summary>
        public DateTime Max()
        {
            DateTime max = DateTime.MinValue;
            foreach (var list in Values)
            {
                if (list.Count > 0 && list.Last().End > max)
                {
                    max = list.Last().End;
                }
            }
            return max;
        }
    }
}
