/*
 * Models an EBML element, with its offsets, a hyphen-separated ID and a payload size, and computes
 * its full encoded length as payload bytes plus ID bytes plus size-field bytes. CalculateSize
 * calls the virtual CalculateSizeCore, which subclasses override to supply their own payload
 * length. The string subclass holds a UTF-8 text value and converts it to and from bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QMediaFile.MKV.Define
{
    public class CQEbmlData
    {
        private static List<UInt64> m_SizeSelects;
        static CQEbmlData()
        {
            m_SizeSelects=new List<UInt64>();
            // Builds eight thresholds, 2^7-2 through 2^56-2, one for each extra byte the size
            // field may need.
            for (int i = 7; i <= 56; i+=7)
            {
                m_SizeSelects.Add((UInt64)Math.Pow(2,i)-2);
            }
        }

        public static int GetSizeCount(UInt64 data)
        {
            // Counts the thresholds the value exceeds, plus one: 126 exceeds none and gives 1
            // byte, 127 exceeds 126 and gives 2, and a value above all eight gives 9.
            return m_SizeSelects.Count(x => x < data) + 1;
        }

        public CQEbmlData()
        {
            
        }
        public CQEbmlData(string id)
        {
            ID = id;
        }
        public CQEbmlData(CQEbmlData data)
        {
            Offset = data.Offset;
            Offset1=data.Offset1;
            ID = data.ID;
            Size = data.Size;
        }
        /// <summary>
        /// 起始偏移
        /// </summary>
        public long  Offset { get; set; }
        /// <summary>
        /// ID后面起始偏移
        /// </summary>
        public long Offset1 { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 数据长度
        /// </summary>
        public UInt64 Size { get; set; }

        /// <summary>
        /// 设置数据
        /// </summary>
        public virtual void SetValue(byte[] data)
        {
            
        }

        public virtual byte[] GetValue(UInt64 count)
        {
            return null;
        }
        /// <summary>
        /// 整段长度
        /// </summary>
        public UInt64 RealSize { get; set; }
        /// <summary>
        /// ID must be set before calling; Size and RealSize change only when this runs.
        /// </summary>
        public void CalculateSize()
        {
            CalculateSizeCore(0);
        }
        public int ForceSizeCount { get; set; }
        protected virtual void CalculateSizeCore(UInt64 data)
        {
            Size = data;
            // Each hyphen-separated part counts as one ID byte, so "1A-45-DF-A3" adds 4.
            var idParts=  ID.Split(new string[] { "-" },
                                                         StringSplitOptions.RemoveEmptyEntries);
            // A positive ForceSizeCount replaces the computed size-field width.
            var count = ForceSizeCount > 0 ? ForceSizeCount : GetSizeCount(Size);
            // Payload 10, a four-part ID and a 1-byte size field give a RealSize of 15.
            RealSize = data + (UInt64)idParts.Length + (UInt64)count; }

        public override string ToString()
        {
            return string.Format("ID:{0} Size:{1} Offset:{2}", ID, Size, Offset);
        }
    }

    public class CQEbmlData_String:CQEbmlData
    {

        public CQEbmlData_String(string id):base(id)
        {
            Value = "";
        }
        public CQEbmlData_String(CQEbmlData data) : base(data)
        { 
            
        } 

        /// <summary>
        /// 数据内容
        /// </summary>
        public string Value { get; set; }

        #region Overrides of CQEbmlData

        public override void SetValue(byte[] data)
        {
            Value = Encoding.UTF8.GetString(data);
        }

        public override byte[] GetValue(ulong count)
        {
            return Encoding.UTF8.GetBytes(Value);
        }

        protected override void CalculateSizeCore(ulong data)
        {
            // The data argument is ignored; a null or empty Value gives a zero payload.
            if (!string.IsNullOrEmpty(Value))
            {
                base.CalculateSizeCore((UInt64)Encoding.UTF8.GetByteCount(Value));
            }
            else
            {
                base.CalculateSizeCore(0);
            }
           
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0} Value:{1}",base.ToString(),Value);
        }
    }
}
