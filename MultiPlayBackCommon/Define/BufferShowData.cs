using System;
namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// One recorded range on a timeline. Lists of ranges sort by Begin.
    /// </summary>
    public class BufferShowData : IComparable
    {
        public BufferShowData(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;
        }

        public DateTime Begin { get; set; }

        public DateTime End { get; set; }

        public int CompareTo(object obj)
        {
            return Begin.CompareTo(((BufferShowData)obj).Begin);
        }

        public override string ToString()
        {
            return String.Format("{0:yyyy/MM/dd HH:mm:ss} - {1:yyyy/MM/dd HH:mm:ss}", Begin, End);
        }
    }
}
