using System.Collections.Generic;

namespace HealthCheck
{
    /// <summary>
    /// What one Block shows: a recorder of the CMS database, or a record server (IsCMS).
    /// Stat is Normal, Backup, Error or Offline.
    /// </summary>
    public class MainBlockData
    {
        public bool IsCMS;
        public int Id;
        public string Stat      = "Offline";
        public string Name      = "";
        public string Ip        = "";
        public string Hdd       = "";
        public string HddStat   = "";
        public string PwrStat   = "";
        public string FanStat   = "";
        public List<MainChannelData> ListChannel = new List<MainChannelData>();
    }

    /// <summary>
    /// One channel cell of a Block. Light is the cell's colour text; a Stat of Offline shows an
    /// empty cell.
    /// </summary>
    public class MainChannelData
    {
        public int Ch;
        public string Stat  = "Offline";
        public string Name  = "";
        public string Light = "#FF808080";
    }
}
