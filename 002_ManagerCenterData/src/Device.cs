/*
 * Describes a networked device by its kind: the nested Type enum names each kind, with several
 * aliases sharing one value, and a set of int constants repeats most of those values. A Device
 * instance holds one Type in its only field; itype and type read and write it as an int or as the
 * enum. IsUnitDevice splits kinds into unit and non-unit devices. str_Type and GetType turn a kind
 * into a display name through Lang.ReadResxBystrCommentOfCN. Two static helpers convert between
 * binary and BCD numbers.
 */
using System;
using ResxEdit;

namespace ManagerCenter.Data
{
    [Serializable]
    public class Device
    {
        /// <summary>
        /// Aliases share values with the DEV_ names: GU and DEV_GUARD are both 18, and likewise
        /// WALL is 19, NetHead 20, OS 50, UintHead 52, Lift 53, IS 97 and MiniOS 98. Enum.GetValues
        /// lists each alias as its own entry, and ToString of a shared value may give either name.
        /// The switches below name one form, which matches both.
        /// </summary>
        public enum Type
        {
            DEV_TEST = 1,
            DEV_PC = 17,
            DEV_GUARD = 18, //管理机
            GU=18,

            DEV_PERIMETERGATE = 19,//围墙机
            WALL = 19,

            DEV_CARD = 20,  //刷卡头
            NetHead = 20,
            DEV_IPCAMERA = 21,//Ip摄像头

            //Unit
            DEV_GUARDUNIT = 49, //单元管理机
            DEV_DOORSTATION = 50, //第一组门口机
            OS = 50,
            DEV_CARDUNIT = 52, //单元刷卡头
            UintHead = 52,
            DEV_ELEVOTAR = 53, //电梯联动模块
            Lift = 53,
            DEV_INDOORPHONE = 97, //室内机
            IS = 97,
            DEV_SECONDOORSTATION = 98,//远程门口机
            MiniOS = 98,
            DEV_POW = 22,//联网电源
            DEV_UNIT_POW = 54,//单元电源
            OS_EL = 66,//电梯门口机
        }

        /// <summary>
        /// These int constants repeat the Type values; OS_EL (66) has no constant, so comparisons
        /// against it need the enum.
        /// </summary>
        public const int DEV_TEST = 1;    

        public const int DEV_PC = 17;

        public const int DEV_GUARD = 18; //管理机

        public const int DEV_PERIMETERGATE = 19; //围墙机

        public const int DEV_CARD = 20;  //刷卡头

        public const int DEV_IPCAMERA = 21; //IP摄像头

        public const int DEV_GUARDUNIT = 49; //单元管理机
        public const int DEV_DOORSTATION = 50; //第一组门口机
        public const int DEV_CARDUNIT = 52; //单元刷卡头
        public const int DEV_ELEVOTAR = 53; //电梯联动模块
        public const int DEV_INDOORPHONE = 97; //室内机
        //小门口机
        public const int DEV_SECONDOORSTATION = 98;
        public const int DEV_POW = 22;//电源
        public const int DEV_UNIT_POW = 54;//单元电源

        /// <summary>
        /// Backing field of type; as the only instance field, it is what [Serializable] stores.
        /// </summary>
        Type a;


        /// <summary>
        /// Int view of type; the setter casts without checking, so itype = 23 stores a value that
        /// no Type member has.
        /// </summary>
        public int itype
        {
            set { type = (Type)value; }
            get { return (int)type; }

        }
        public Type type
        {
            set { a = value; }
            get { return a; }
        }

        public Device()
        {

        }
        /// <summary>
        /// Accepts only ints that some Type member has, e.g. 18 or 66; anything else, such as 23,
        /// throws ArgumentException.
        /// </summary>
        public Device(int itype)
        {
            bool bExit = false;
            foreach (Type type in Enum.GetValues(typeof(Type)))
            {
                if (itype == (int)type)
                {
                    this.itype = itype;
                    bExit =true;
                    break;
                }
            }
            if (!bExit)
            {
                throw new ArgumentException("Invalid parameter!");
            }
        }
        /// <summary>
        /// Unlike the int constructor, this one does not check the value, so (Type)23 is stored as
        /// given.
        /// </summary>
        public Device(Type type)
        {
            this.type = type;
        }
        public string typeName
        {
            get
            {
                return str_Type(type);
            }
        }


        /// <summary>
        /// Unit devices are 49, 50, 52, 53, 54, 66, 97 and 98; every other value, including
        /// undefined ones that reach the default case, gives false.
        /// </summary>
        public bool IsUnitDevice()
        {
            bool bUnitDevice;
            switch (type)
            {
                case Type.DEV_TEST:
                    {
                        bUnitDevice = false;
                        break;
                    }
                case Type.DEV_PC:
                    {
                        bUnitDevice = false;
                        break;
                    }
                case Type.DEV_GUARD:
                    {
                        bUnitDevice = false;
                        break;
                    }
                case Type.DEV_PERIMETERGATE:
                    {
                        bUnitDevice = false;
                        break;
                    }
                case Type.DEV_CARD:
                    {
                        bUnitDevice = false;
                        break;
                    }
                case Type.DEV_IPCAMERA:
                    {
                        bUnitDevice = false;
                        break;
                    }
                case Type.DEV_POW:
                    {
                        bUnitDevice = false;
                        break;
                    }
                //unit device
                case Type.DEV_GUARDUNIT:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.DEV_DOORSTATION:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.DEV_CARDUNIT:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.DEV_ELEVOTAR:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.DEV_INDOORPHONE:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.DEV_SECONDOORSTATION:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.DEV_UNIT_POW:
                    {
                        bUnitDevice = true;
                        break;
                    }
                case Type.OS_EL:
                    {
                        bUnitDevice = true;
                        break;
                    }
                default:
                    {
                        bUnitDevice = false;
                        break;
                    }
            }
            return bUnitDevice;
        }

        /// <summary>
        /// All three static overloads build a Device through the int constructor, so a value that
        /// no member has throws ArgumentException instead of returning false; e.g. IsUnitDevice(97)
        /// is true and IsUnitDevice(23) throws.
        /// </summary>
        public static bool IsUnitDevice(int itype)
        {
            return (new Device(itype).IsUnitDevice());
        }
        /// <summary>
        /// int.Parse throws on null, non-numeric or out-of-range text before any Device is made;
        /// "97" gives true.
        /// </summary>
        public static bool IsUnitDevice(string stype)
        {
            return new Device(int.Parse(stype)).IsUnitDevice();
        }
        public static bool IsUnitDevice(Type etype)
        {
            return new Device((int)etype).IsUnitDevice();
        }

        /// <summary>
        /// OS_EL (66) has no case and falls to the default 未知 text, although IsUnitDevice treats it
        /// as a unit device.
        /// </summary>
        public static string str_Type(Type type)
        {
            string strType = string.Empty;
            switch (type)
            {
                case Type.DEV_TEST:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("测试板");
                        break;
                    }
                case Type.DEV_PC:
                    {
                        strType = "PC" + Lang.ReadResxBystrCommentOfCN("") + Lang.ReadResxBystrCommentOfCN("管理机");
                        break;
                    }
                case Type.DEV_GUARD:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("管理机");
                        break;
                    }
                case Type.DEV_PERIMETERGATE:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("围墙机");
                        break;
                    }
                case Type.DEV_CARD:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("联网刷卡头");
                        break;
                    }
                case Type.DEV_IPCAMERA:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("IP摄像头");
                        break;
                    }
                case Type.DEV_POW:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("联网电源");
                        break;
                    }
                case Type.DEV_GUARDUNIT:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("单元管理机");
                        break;
                    }
                case Type.DEV_DOORSTATION:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("门口机");
                        break;
                    }
                case Type.DEV_CARDUNIT:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("单元刷卡头");
                        break;
                    }
                case Type.DEV_ELEVOTAR:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("电梯联动模块");
                        break;
                    }
                case Type.DEV_INDOORPHONE:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("室内机");
                        break;
                    }
                case Type.DEV_SECONDOORSTATION:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("小门口机");
                        break;
                    }
                case Type.DEV_UNIT_POW:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("单元电源");
                        break;
                    }
                default:
                    {
                        strType = Lang.ReadResxBystrCommentOfCN("未知");
                        break;
                    }
            }
            return strType;
        }

        /// <summary>
        /// Defined values go to str_Type, so GetType(66) still yields the 未知 text from its default
        /// case. Undefined values such as 23 yield that same text directly instead of throwing.
        /// This int overload is separate from object.GetType().
        /// </summary>
        public static string GetType(int type)
        {
            Type getType;
            foreach (int x in Enum.GetValues(typeof(Type)))
            {
                if (type == x)
                {
                    getType = (Type)type;
                    return str_Type(getType);
                }
            }
            return Lang.ReadResxBystrCommentOfCN("未知");
        }

        /// <summary>
        /// The byte is widened to int, so the 12- and 8-bit shifts always give 0 and only the two
        /// nibbles count, e.g. 0x47 → 4*10 + 7 = 47. Non-BCD nibbles are not rejected: 0xFF → 165.
        /// </summary>
        public static short BCDToInt(byte bcd)
        {
            return (short)(((bcd >> 12) & 0x0F) * 1000
                        + ((bcd >> 8) & 0x0F) * 100
                        + ((bcd >> 4) & 0x0F) * 10
                        + (bcd & 0x0F));
        }
        /// <summary>
        /// Packs four decimal digits, one per nibble, e.g. 1234 → 0x1234 (4660). From 8000 up the
        /// top nibble is 8 or 9, so the cast to short gives a negative value with the digit bits
        /// intact, e.g. 8000 → 0x8000 → -32768.
        /// </summary>
        public static short IntToBCD(short value)
        {
            return (short)(((value / 1000 << 12) & 0xF000)
                        + ((value % 1000 / 100 << 8) & 0x0F00)
                        + ((value % 100 / 10 << 4) & 0x00f0)
                        + (value % 10 & 0x000F));
        }
    }
}
