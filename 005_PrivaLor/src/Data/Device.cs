/*
 * Models a device by its type code and offers type helpers: validation of raw codes, unit-device
 * classification, localized type names and BCD conversion. The nested Type enum holds the codes,
 * and several of them have alias names that share a number; the int constants mirror them for
 * callers that work with plain integers. The int constructor and the static IsUnitDevice overloads
 * accept only numbers the enum defines, and throw ArgumentException otherwise. Names come from
 * str_Type, which passes a Chinese label to Lang.ReadResxBystrCommentOfCN.
 */
using ManagerCenter.Data;
using System;

namespace PrivaLor.Data
{ 
    [Serializable]
    public class Device
    {
        #region 属性

        /// <summary>
        /// 设备类型转int类型值
        /// </summary>
        public int itype
        {
            // Unlike the int constructor, this setter casts without checking, so any integer can
            // be stored.
            get { return (int)this.type; }
            set { this.type = (Type)value; }
        }
        /// <summary>
        /// 设备类型
        /// </summary>
        public Device.Type type { get; set; }
        #region 设备类型常量
        /// <summary>
        /// 测试板
        /// </summary>
        public const int DEV_TEST = (int)Device.Type.DEV_TEST;
        /// <summary>
        /// PC
        /// </summary>
        public const int DEV_PC = (int)Device.Type.DEV_PC;
        /// <summary>
        /// 管理机
        /// </summary>
        public const int DEV_GUARD = (int)Device.Type.DEV_GUARD;
        /// <summary>
        /// 围墙机
        /// </summary>
        public const int DEV_PERIMETERGATE = (int)Device.Type.DEV_PERIMETERGATE;
        /// <summary>
        /// 联网刷卡头
        /// </summary>
        public const int DEV_CARD = (int)Device.Type.DEV_CARD;
        /// <summary>
        /// ip摄像头
        /// </summary>
        public const int DEV_IPCAMERA = (int)Device.Type.DEV_IPCAMERA;
        /// <summary>
        /// GUARD单元
        /// </summary>
        public const int DEV_GUARDUNIT = (int)Device.Type.DEV_GUARDUNIT;
        /// <summary>
        /// 门口机
        /// </summary>
        public const int DEV_DOORSTATION = (int)Device.Type.DEV_DOORSTATION;
        /// <summary>
        /// 单元刷卡头
        /// </summary>
        public const int DEV_CARDUNIT = (int)Device.Type.DEV_CARDUNIT;
        /// <summary>
        /// 电梯联动
        /// </summary>
        public const int DEV_ELEVOTAR = (int)Device.Type.DEV_ELEVOTAR;
        /// <summary>
        /// 室内机
        /// </summary>
        public const int DEV_INDOORPHONE = (int)Device.Type.DEV_INDOORPHONE;
        /// <summary>
        /// 小门口机
        /// </summary>
        public const int DEV_SECONDOORSTATION = (int)Device.Type.DEV_SECONDOORSTATION;
        /// <summary>
        /// 联网电源
        /// </summary>
        public const int DEV_POW = (int)Device.Type.DEV_POW;
        /// <summary>
        /// 单元电源
        /// </summary>
        public const int DEV_UNIT_POW = (int)Device.Type.DEV_UNIT_POW;
        #endregion
        #region enum类型
        /// <summary>
        /// 设备类型
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// GU, WALL, NetHead, OS, UintHead, Lift, IS and MiniOS share their target's value, and
            /// UMD_995 shares 0x14 with DEV_CARD; a switch case on one value therefore matches all
            /// of its names.
            /// </summary>
            DEV_TEST = 0x01, /**<  测试板 >@hideinitializer */
            DEV_PC = 0x11,     /**< PC 管理机 >@hideinitializer */
            DEV_GUARD = 0x12, /**<  管理机 >@hideinitializer */
            GU = DEV_GUARD, /**<  GUARD的简写 >@hideinitializer */
            DEV_PERIMETERGATE = 0x13,/**<  围墙机 >@hideinitializer */
            WALL = DEV_PERIMETERGATE, /**<  WALL的简写 >@hideinitializer */
            DEV_CARD = 0x14,  /**<  联网刷卡头>@hideinitializer */
            NetHead = DEV_CARD,
            DEV_IPCAMERA = 0x15,   /**<  IP摄像头 >@hideinitializer */
            DEV_GUARDUNIT = 0x31,    /**<  管理机(单元)>@hideinitializer */
            //plus by 20171113 for IP模块 >
            DEV_DOORSTATION = 0x32,   /**<  门口机(单元)>@hideinitializer */
            OS = Type.DEV_DOORSTATION,
            DEV_CARDUNIT = 0x34,   /**<  单元刷卡头 >@hideinitializer */
            UintHead = DEV_CARDUNIT,
            DEV_ELEVOTAR = 0x35,   /**< 电梯联动模块 >@hideinitializer */
            DEV_RELAY = 0x63,//继电器
            Lift = DEV_ELEVOTAR,
            DEV_INDOORPHONE = 0x61,  /**<  室内机 >@hideinitializer */
            IS = DEV_INDOORPHONE,
            DEV_SECONDOORSTATION = 0x62,  /**<  小门口机>@hideinitializer */
            MiniOS = DEV_SECONDOORSTATION,
            DEV_POW = 0x16, /**<  联网电源 >@hideinitializer */
            DEV_UNIT_POW = 0x36, /**<  单元电源>@hideinitializer */
            UMD_995 = 0x14, 
            OS_EL = 0x42,
        }
        #endregion
        #region 构造
        public Device()
        { }
        /// <summary>
        /// 在已有的设备类型中选择，比如初始化一个管理机需要写: new Device((int)Device.Type.DEV_GUARD); 或者new Device(DEVICE.DEV_GUARD);
        /// </summary>
        /// <param name="itype">设备类型的Enum</param>
        public Device(int itype)
        {
            bool found = false;
            // Enum.GetValues includes alias values, so 0x14 is found, while an undefined number
            // such as 0x17 matches nothing and throws.
            foreach(Device.Type t in Enum.GetValues(typeof(Device.Type)))
            {
                if(itype == (int) t)
                {
                    this.itype = itype;
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                throw new ArgumentException("Invalid parameter!");
            }
        }
        /// <summary>
        /// 在已有的设备类型中选择，比如初始化一个管理机需要写: new Device((int)Device.Type.DEV_GUARD); 或者new Device(DEVICE.DEV_GUARD);
        /// </summary>
        /// <param name="type">设备类型的Enum</param>
        public Device(Type type)
        {
            this.type = type;
        }
        #endregion
        #endregion
        /// <summary>
        /// 获得此类设备所对应的字符串名
        /// </summary>
        public string typeName { get { return str_Type(type); } }

        ///略去测试板和PC...
        public bool IsUnitDevice()
        {
            // DEV_RELAY and OS_EL count as unit devices along with the unit types; DEV_CARD,
            // DEV_POW, DEV_IPCAMERA and the other types fall through to false.
            switch (type)
            {
                case Type.DEV_GUARDUNIT:
                case Type.DEV_ELEVOTAR:
                case Type.DEV_INDOORPHONE:
                case Type.DEV_DOORSTATION:
                case Type.DEV_SECONDOORSTATION:
                case Type.DEV_UNIT_POW:
                case Type.OS_EL:
                case Type.DEV_CARDUNIT:
                case Type.DEV_RELAY:
                    return true;
            }
            return false;
        }
        #region 静态方法

        /// <summary>
        /// 检测设备是不是UNIT设备
        /// </summary>
        public static bool IsUnitDevice(int itype)
        {
            // Builds a temporary Device only to validate the code, so an undefined number throws
            // ArgumentException rather than returning false.
            return new Device(itype).IsUnitDevice();
        }
        public static bool IsUnitDevice(String stype)
        {
            // int.Parse throws FormatException on non-numeric text before validation happens.
            return new Device(int.Parse(stype)).IsUnitDevice();
        }
        public static bool IsUnitDevice(Device.Type etype)
        {
            // The round trip through int makes an undefined enum value throw, as in the int
            // overload.
            return new Device((int)etype).IsUnitDevice();
        }


        /// <summary>
        /// 得到某个类型的设备的名字
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string str_Type(Device.Type type)
        {
            string str = string.Empty;
            // DEV_RELAY and OS_EL have no case and get the "未知" label; alias names land on their
            // target's case.
            switch (type)
            {
                case Type.DEV_TEST:
                    str = Lang.ReadResxBystrCommentOfCN("测试板");
                    break;
                case Type.DEV_PC:
                    // Joins "PC" with two lookups, the second for the guard label.
                    str = "PC" + Lang.ReadResxBystrCommentOfCN("") + Lang.ReadResxBystrCommentOfCN("管理机");
                    break;
                case Type.DEV_GUARD:
                    str = Lang.ReadResxBystrCommentOfCN("管理机");
                    break;
                case Type.DEV_PERIMETERGATE:
                    str = Lang.ReadResxBystrCommentOfCN("围墙机");
                    break;
                case Type.DEV_CARD:
                    str = Lang.ReadResxBystrCommentOfCN("联网刷卡头");
                    break;

                case Type.DEV_IPCAMERA:
                    str = Lang.ReadResxBystrCommentOfCN("IP摄像头");
                    break;
                case Type.DEV_GUARDUNIT:
                    str = Lang.ReadResxBystrCommentOfCN("单元管理机");
                    break;
                case Type.DEV_DOORSTATION:

                    str = Lang.ReadResxBystrCommentOfCN("门口机");
                    break;
                case Type.DEV_CARDUNIT:
                    str = Lang.ReadResxBystrCommentOfCN("单元刷卡头");
                    break;
                case Type.DEV_ELEVOTAR:
                    str = Lang.ReadResxBystrCommentOfCN("电梯联动模块");
                    break;
                case Type.DEV_INDOORPHONE:
                    str = Lang.ReadResxBystrCommentOfCN("室内机");
                    break;
                case Type.DEV_SECONDOORSTATION:
                    str = Lang.ReadResxBystrCommentOfCN("小门口机");
                    break;
                case Type.DEV_POW:
                    str = Lang.ReadResxBystrCommentOfCN("联网电源");
                    break;
                case Type.DEV_UNIT_POW:
                    str = Lang.ReadResxBystrCommentOfCN("单元电源");
                    break;
                default:
                    str = Lang.ReadResxBystrCommentOfCN("未知");
                    break;
            }
            return str;
        }

        /// <summary>
        /// 根据设备的类型值获取，设备名
        /// </summary>
        /// <param name="type">设备类型</param>
        /// <returns></returns>
        public static string GetType(int type)
        {
            string typeStr = string.Empty;
            // Gives the same text as str_Type for defined codes, and the "未知" label for any other
            // number instead of throwing.
            foreach (int one in Enum.GetValues(typeof(Device.Type)))
            {
                if (type == one)
                {
                    Device.Type t = (Device.Type)type;
                    return Device.str_Type(t);
                }
            }
            return Lang.ReadResxBystrCommentOfCN("未知");

        }

        /// <summary>
        /// BCD转换十进制.index数量级
        /// </summary>
        /// <param name="bcd"></param>
        /// <returns></returns>
        public static Int16 BCDToInt(Byte bcd)
        {
            Int16 val;
            // With a byte argument, the shifts by 12 and 8 give zero, so only two digits count:
            // 0x47 becomes 4*10+7 = 47.
            val = (Int16)(((bcd >> 12) & 0x0F) * 1000 +
                ((bcd >> 8) & 0x0F) * 100 +
                ((bcd >> 4) & 0x0F) * 10 +
                (bcd & 0x0F));

            return val;
        }
        /// <summary>
        /// 十进制转BCD
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Int16 IntToBCD(Int16 value)
        {
            Int16 bcd;

            // Packs four decimal digits into nibbles, so 1234 becomes 0x1234, which is 4660.
            bcd = (Int16)((value / 1000 << 12) & 0xF000);
            bcd += (Int16)((value % 1000 / 100 << 8) & 0x0F00);
            bcd += (Int16)((value % 100 / 10 << 4) & 0x00F0);
            bcd += (Int16)((value % 10) & 0x000F);

            return bcd;
        }
        #endregion
    }
}
