namespace PrivaLor
{
    /// <summary>Reply commands of the config protocol (UDP 10000) that Udp_Recv_Deal handles: request + 1, as in UdpCommanEnum.</summary>
    public enum UDP_CMD : byte
    {
        CONNECT = 1, WRITE_HW_VERSION = 3, WRITE_MAC = 5, READ_MAC = 7, GET_VERSION = 9, PRODUCT = 11, REBOOT = 13,
        HAND = 16, PRESET = 18, SEARCH = 20, GET_COUSTOM_CMD = 22, INPUT_COUSTOM_CMD = 24, ASK_USLEEPTIME = 25,
        WRITE_ID = 0x89, READ_ID = 0x8B, WRITE_KEY = 0x8D, READ_KEY = 0x8F, ERROR = 0xFF
    }

    /// <summary>Keys of the language box (LanguageTypeEnum values, = Lang.languageflag).</summary>
    public enum LanEnum { English = 0, Chinese = 1, Italy = 2 }

    /// <summary>Lang.languageflag values as the upgrade programs take them.</summary>
    public enum UpgradeLanguage { English = 0, Chinese = 1, Italian = 2 }
}

namespace PrivaLor.ComEnum
{
    /// <summary>Results of the IP-camera list jobs; the names are resx keys.</summary>
    public enum CameraListCodeEnum { CAMERA_ADD_SUCCESS, SysUpLoadNoAnswer }
}
