/*
 * Serializable device record for automatic updates that converts display text into stored codes.
 * Setting equip_type_str maps a type name to equip_type. Setting equip_number_str then uses that
 * equip_type to pad the dash-separated parts into a 10-character equip_number, so the type must be
 * set first. strequip_number turns the stored number back into dashed form.
 */
using System;

namespace VS802_Update.Cls
{
    /// <summary>
    /// 设备自动更新实体类
    /// </summary>
    [Serializable]
    public class EquipmentAuto
    {
        #region 属性
        private string _equip_number;
        private string _equip_type_str;
        private string _equip_number_str;
        //设备ID
        public int id { get; set; }
        //设备类型
        public string equip_type { get; set; }
        //设备号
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
        //设备添加时间
        public string addtime { get; set; }
        //设备搜索时间
        public string searchtime { get; set; }
        //升级约定时间
        public string time { get; set; }
        //是否自动升级
        public string success { get; set; }
        //升级最大次数
        public int updatecount { get; set; }
        //搜索到的版本号
        public string seacher_software_version { get; set; }
        //设备类型
        public string equip_type_str 
        {
            get
            {
                return _equip_type_str;
            }
            set
            {
                // The raw text is stored before it is checked, so an unknown name throws
                // ArgumentException but stays in _equip_type_str. A null value throws on Equals.
                _equip_type_str = value;
                //设备类型	61 室内机  32 门口机 13 围墙机
                if (_equip_type_str.Equals("室内机"))
                {
                    equip_type = "61";
                }
                else if (_equip_type_str.Equals("门口机"))
                {
                    equip_type = "32";
                }
                else if(_equip_type_str.Equals("围墙机"))
                {
                    equip_type = "13";
                }
                else
                {
                    throw new ArgumentException("未知设备类型");
                }
            }
        }
        //设备号
        public string equip_number_str 
        {
            get
            {
                return _equip_number_str;
            }
            set
            {
                _equip_number_str = value;
                // RemoveEmptyEntries drops empty segments, so "1--2-3" still yields three parts.
                // Types 61, 32 and 13 need three, two and one parts respectively, and fewer parts
                // throw IndexOutOfRangeException.
                string[] parts = _equip_number_str.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (equip_type == "61")
                {
                    // For example, "1-2-3" gives "0001" + "0002" + "03" = "0001000203". PadLeft
                    // never truncates, so a part longer than its width is kept whole and lengthens
                    // the result.
                    equip_number = parts[0].PadLeft(4, '0') + parts[1].PadLeft(4, '0') + parts[2].PadLeft(2, '0');
                }
                else if (equip_type == "32")
                {
                    // Only two parts are used and the last two digits are fixed to "00", so "12-5"
                    // gives "0012000500".
                    equip_number = parts[0].PadLeft(4, '0') + parts[1].PadLeft(4, '0') + "00";
                }
                else if (equip_type == "13")
                {
                    // Only the first part is used, so "7" gives "0007000000".
                    equip_number = parts[0].PadLeft(4, '0') + "000000";
                }
                else
                {
                    throw new ArgumentException("未知设备类型");
                }
            }
        }
        //显示用设备号
        public string strequip_number
        {
            get
            {
                // Has the same 10-character requirement as Equipment.strequip_number.
                return (_equip_number.Substring(0, 4) + "-" + _equip_number.Substring(4, 4) + "-" + _equip_number.Substring(8, 2));
            }
        }
        #endregion
    }
}
