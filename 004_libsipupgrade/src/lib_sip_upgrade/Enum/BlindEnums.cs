using System.ComponentModel;

namespace lib_sip_upgrade.Enum
{
    public enum EnumRequestResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,

        /// <summary>
        /// 未知错误
        /// </summary>
        Unknow = 1,
    }

    public enum EnumTransferResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,

        /// <summary>
        /// 错误
        /// </summary>
        Error = 1,

        /// <summary>
        /// 进行中
        /// </summary>
        Ongoing = 2,

        /// <summary>
        /// 失败: the names 005 reads are the library's own results, so its failure branch fires
        /// on Error and its countdown runs while the upgrade is Ongoing (also during the transfer).
        /// </summary>
        Failed = Error,
        /// <summary>
        /// These are aliases. Failed equals Error (1), and TFTP_TRANSFER_WIATING and Upgrading
        /// equal Ongoing (2). A switch cannot list two names of one value, and ToString may print
        /// either name.
        /// </summary>
        TFTP_TRANSFER_WIATING = Ongoing,
        Upgrading = Ongoing,
    }

    /// <summary>
    /// 帧格式类型
    /// </summary>
    public enum EnumFrameType
    {
        /// <summary>
        /// 请求帧
        /// </summary>
        Request = 0,

        /// <summary>
        /// 应答帧
        /// </summary>
        Reply = 1,

        /// <summary>
        /// 心跳帧
        /// </summary>
        HeartBeat = 2,
    }

    /// <summary>
    /// 响应码
    /// </summary>
    public enum EnumResultCode
    {
        Success = 200,
        Code_400 = 400,
        Code_401 = 401,
        Code_403 = 403,
        Code_404 = 404,
        Code_408 = 408,
        Code_413 = 413,
        Code_500 = 500,
    }

    /// <summary>
    /// Description holds a text key, not display text. Values 5 to 9 are unused.
    /// </summary>
    public enum SendTypeEnum
    {
        [Description("lang2023030159")]
        Program_APK = 1,  //应用程序(APK)

        [Description("lang2023030160")]
        Program_BIN = 2,  //应用程序(Bin)

        [Description("lang2023030161")]
        Program_IMG = 3,  //应用程序(image)

        [Description("lang2023092101")]
        Program_ZIP = 4,  //应用程序(zip)

        [Description("lang2023030162")]
        AddressBook = 10, //通讯录

        [Description("lang2023030163")]
        Logo = 11, //Logo

        [Description("lang2023030164")]
        BootLogo = 12, //启动Logo

        [Description("lang2023030165")]
        Screensaver = 13, //屏保

        [Description("lang2023030166")]
        Wallpaper = 14, //壁纸

        [Description("lang2023030167")]
        Ringtone = 15,  //铃声

        [Description("lang2023040601")]
        DevConfig = 16, //设备配置

        [Description("lang2023040602")]
        SmarthomeConfig = 17, //家居配置

        /// <summary>
        /// Theme reuses SmarthomeConfig's key, so both show the same text.
        /// </summary>
        [Description("lang2023040602")]
        Theme = 18,   //主题(zip, 和Program_ZIP合并)

        [Description("lang2023062601")]
        NameList = 19, //名单库文件(名单数据库、语音数据库、名单图片压缩包)

        /// <summary>
        /// Firmware has no Description, so an attribute lookup on it finds none.
        /// </summary>
        Firmware = 20, //固件
    }
}
