using System;
namespace MultiPlayBackCommon.Define
{
    /// <summary>
    /// What a MilestoneBar reads from its DataContext and writes back while the user drags it.
    /// </summary>
    public interface IMilestoneData
    {
        DateTime CurrentDateTime { get; set; }

        DateTime SelectBegin { get; set; }

        DateTime SelectEnd { get; set; }

        bool IsDrag { get; set; }

        TimeSpan ShowDuration { get; }

        bool IsShowSelectRange { get; }

        CQRangeDictionary TotalDeviceData { get; }
    }
}
