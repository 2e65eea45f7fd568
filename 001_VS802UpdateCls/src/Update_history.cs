/*
 * One update-history row: device type and number, old and new version, time and outcome, all
 * stored as strings except id.
 */
using System;

namespace VS802_Update.Cls
{
    /// <summary>
    /// 升级记录实体类
    /// </summary>
    [Serializable]
    public class Update_history
    {
        public int id { get; set; }
        public string equip_type { get; set; }
        public string equip_number { get; set; }
        public string old_version { get; set; }
        public string new_version { get; set; }
        public string time { get; set; }
        public string success { get; set; }
    }
}
