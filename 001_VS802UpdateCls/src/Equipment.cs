/*
 * Serializable device record that exposes its fields as properties for binding. It adds a
 * read-only display form of the device number.
 */
using System;

namespace VS802_Update.Cls
{
    /// <summary>
    /// 设备类进行属性绑定
    /// </summary>
    [Serializable]
    public class Equipment
    {
        #region 属性
        //设备ID
        public int id { get; set; }
        //设备类型
        public string equip_type { get; set; }
        //设备号
        private string _equip_number;
        /// <summary>
        /// Backed by _equip_number so that strequip_number can read the raw string.
        /// </summary>
        public string equip_number 
        {
            get 
            {
                return _equip_number;
            }
            set 
            {
                _equip_number = value;
            }
        }
        //设备型号
        public string equip_xinghao { get; set; }
        //硬件版本
        public string hardware_version { get; set; }
        //软件版本
        public string software_version { get; set; }
        //MCU版本
        public string MCU_version { get; set; }
        //IP
        public string IP { get; set; }
        //MAC
        public string MAC { get; set; }
        //备注
        public string comments { get; set; }
        //密钥
        public string sec_code { get; set; }
        //版本协议
        public string protocol { get; set; }
        //显示用设备号
        public string strequip_number
        {
            get
            {
                // equip_number must be non-null and at least 10 characters long, or Substring
                // throws. For example, "0001000203" displays as "0001-0002-03", and any characters
                // past the tenth are dropped.
                return (_equip_number.Substring(0, 4) + "-" + _equip_number.Substring(4, 4) + "-" + _equip_number.Substring(8, 2));
            }
        }
        #endregion
    }
}
