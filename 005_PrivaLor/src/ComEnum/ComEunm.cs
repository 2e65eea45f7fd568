using System;
using System.ComponentModel;

namespace PrivaLor.ComEnum
{
    /// <summary>
    /// 连接类型
    /// </summary>
    public enum ConnectTypeEnum
    {
        /// <summary>
        /// 有线
        /// </summary>
        [Description("2022081701")]
        Wire = 1,
        /// <summary>
        /// USB
        /// </summary>
        [Description("2022081702")]
        USB = 2
    }

    /// <summary>
    /// 房屋类型
    /// </summary>
    public enum HouseTypeEnum
    {
        /// <summary>
        /// 普通房屋类型（楼房）
        /// </summary>
        [Description("lblDeviceInfoBuilding")]
        Nomal = 1,
        /// <summary>
        /// 别墅类型
        /// </summary>
        [Description("2022081704")]
        Villa = 2
    }

    //设备类型
    public enum DeviceTypeEnum
    {
        //实验设备
        DEV_TEST = 0x01
        //PC
        , DEV_PC = 0x11, GU = 0x12, DEV_GUARD = 0x12, WALL = 0x13, DEV_PERIMETERGATE = 0x13
        , DEV_CARD = 0x14
        , DEV_IPCAMERA = 0x15
        //UNIT
        , UintHead = 0x34
        , OS = 0x32, DEV_DOORSTATION = 0x32
        , DEV_CARDUNIT = 0x34, DEV_GUARDUNIT = 0x31
        , NetHead = 0x14
        , Lift = 0x35, DEV_ELEVOTAR = 0x35
        //IS OS
        , DEV_RELAY = 0x63, MiniOS = 0x62, DEV_INDOORPHONE = 0x61, IS = 0x61, DEV_SECONDOORSTATION = 0x62
        , DEV_POW = 0x16
        , DEV_UNIT_POW = 0x36
        //小门口机
        , UMD_995 = 0x014
        //梯口机
        , OS_EL = 0x42
    }

    /// <summary>
    /// 机型类型
    /// </summary>
    public enum AssociateModeEnum
    {
        /// <summary>
        /// 室内机
        /// </summary>
        Indoor = 1,
        /// <summary>
        /// 室外机
        /// </summary>
        Outdoor = 2,
        /// <summary>
        /// 继电器
        /// </summary>
        Relay = 3
    }

    /// <summary>
    /// 继电器的格式类型
    /// </summary>
    public enum RelayTypeEnum
    {
        /// <summary>
        /// 楼栋
        /// </summary>
        Building = 1,
        /// <summary>
        /// 別墅
        /// </summary>
        Villa = 2,
        /// <summary>
        /// 室外机
        /// </summary>
        OutDoor = 3,
        /// <summary>
        /// 梯口机
        /// </summary>
        GateStation = 4
    }

    /// <summary>
    /// enum Call Volume Type 呼叫音量类型
    /// </summary>
    public enum CallVolumeTypeEnum
    {
        /// <summary>
        /// 低
        /// </summary>
        [Description("2022081708")]
        Low = 0,
        /// <summary>
        /// 中
        /// </summary>
        [Description("2022081709")]
        Medium = 1,
        /// <summary>
        /// 高
        /// </summary>
        [Description("2022081710")]
        High = 2
    }

    /// <summary>
    /// enum Ringing Volume Type 振铃音量类型
    /// </summary>
    public enum RingingVolumeTypeEnum
    {
        /// <summary>
        /// 静音
        /// </summary>
        [Description("2023100901")]
        Mute = 0,
        /// <summary>
        /// 低
        /// </summary>
        [Description("2022081708")]
        Low,
        /// <summary>
        /// 中
        /// </summary>
        [Description("2022081709")]
        Medium,
        /// <summary>
        /// 高
        /// </summary>
        [Description("2022081710")]
        High,
    }

    /// <summary>
    /// enum Unlock Time Type
    /// </summary>
    public enum UnlockTimeTypeEnum
    {
        /// <summary>
        /// Each member's value equals the seconds in its Description, so casting 1 to 30 gives the
        /// matching member. Any other number has no named member and no Description. The
        /// Description here is literal text such as "1 s", while most other enums in this file
        /// carry identifier-like strings.
        /// </summary>
        [Description("1 s")]
        Time_01s = 1,
        [Description("2 s")]
        Time_02s = 2,
        [Description("3 s")]
        Time_03s = 3,
        [Description("4 s")]
        Time_04s = 4,
        [Description("5 s")]
        Time_05s = 5,
        [Description("6 s")]
        Time_06s = 6,
        [Description("7 s")]
        Time_07s = 7,
        [Description("8 s")]
        Time_08s = 8,
        [Description("9 s")]
        Time_09s = 9,
        [Description("10 s")]
        Time_10s = 10,
        [Description("11 s")]
        Time_11s = 11,
        [Description("12 s")]
        Time_12s = 12,
        [Description("13 s")]
        Time_13s = 13,
        [Description("14 s")]
        Time_14s = 14,
        [Description("15 s")]
        Time_15s = 15,
        [Description("16 s")]
        Time_16s = 16,
        [Description("17 s")]
        Time_17s = 17,
        [Description("18 s")]
        Time_18s = 18,
        [Description("19 s")]
        Time_19s = 19,
        [Description("20 s")]
        Time_20s = 20,
        [Description("21 s")]
        Time_21s = 21,
        [Description("22 s")]
        Time_22s = 22,
        [Description("23 s")]
        Time_23s = 23,
        [Description("24 s")]
        Time_24s = 24,
        [Description("25 s")]
        Time_25s = 25,
        [Description("26 s")]
        Time_26s = 26,
        [Description("27 s")]
        Time_27s = 27,
        [Description("28 s")]
        Time_28s = 28,
        [Description("29 s")]
        Time_29s = 29,
        [Description("30 s")]
        Time_30s = 30
    }

    /// <summary>
    /// enum Write DeviceType
    /// </summary>
    public enum WriteDeviceTypeEnum
    {
        /// <summary>
        /// These values, 1 and 2, are separate from DeviceTypeEnum, where OS is 0x32 and WALL is
        /// 0x13. Casting between the two enums therefore gives the wrong device. OS uses the
        /// columns2 string and WALL uses columns1, the reverse of their numeric order.
        /// </summary>
        [Description("RemoteManage_devicetypecomboB_columns2")]
        OS = 1,
        /// <summary>
        /// WALL is 2 here, not 0x13, so anything stored or sent from this enum must keep this
        /// numbering.
        /// </summary>
        [Description("RemoteManage_devicetypecomboB_columns1")]
        WALL = 2
    }

    /// <summary>
    /// enum Language 语言类型
    /// </summary>
    public enum LanguageTypeEnum
    {
        /// <summary>
        /// 英语
        /// </summary>
        [Description("English")]
        EN_US = 0,
        /// <summary>
        /// 意大利语
        /// </summary>
        [Description("Italiano")]
        IT_IT = 2,
        /// <summary>
        /// 中文
        /// </summary>
        [Description("简体中文")]
        ZH_CN = 1
    }
}
