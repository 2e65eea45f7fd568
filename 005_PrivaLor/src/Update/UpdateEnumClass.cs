using ManagerCenter.Data;

namespace PrivaLor.Update
{
    /// <summary>
    /// 升级类型
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// 程序升级
        /// </summary>
        [Mark("程序升级")]
        Update = 0x00,
        /// <summary>
        /// 推送Logo
        /// </summary>
        [Mark("推送Logo")]
        Logo = 0x01,
        /// <summary>
        /// 推送背景图片
        /// </summary>
        [Mark("推送背景图片")]
        MainPage = 0x02,
        /// <summary>
        /// 设置屏保
        /// </summary>
        [Mark("设置屏保")]
        Fliqlo = 0x03,
        /// <summary>
        /// 推送广告
        /// </summary>
        [Mark("推送广告")]
        GuangGao = 0x04,
        /// <summary>
        /// HttpFile方式文件推送
        /// </summary>
        [Mark("HttpFile方式文件推送")]
        HttpFile = 0x05,
        /// <summary>
        /// UdpFile方式文件推送
        /// </summary>
        [Mark("UdpFile方式文件推送")]
        UdpFile_Logo = 0x15,
        /// <summary>
        /// UdpFile方式文件推送
        /// </summary>
        [Mark("UdpFile方式文件推送")]
        UdpFile_Back = 0x16,
        /// <summary>
        /// UdpFile方式文件推送
        /// </summary>
        [Mark("UdpFile方式文件推送")]
        UdpFile_Fliq = 0x17,
        /// <summary>
        /// UdpFile方式文件推送
        /// </summary>
        [Mark("UdpFile方式文件推送")]
        UdpFile_DeviceAreaConfig = 0x1B
    }

    /// <summary>
    /// 按照远程指令术语以及文件类型效果总结如下：
    /// </summary>
    public enum RemoteFileType
    {
        /// <summary>
        /// 程序升级（APP）
        /// </summary>
        [Mark("程序文件")]
        Programma = 0x00,
        /// <summary>
        /// Spi Update
        /// </summary>
        Type1 = 0x01,
        /// <summary>
        /// 推送Logo（Logo）
        /// </summary>
        [Mark("Logo文件")]
        Logo = 0x03,
        /// <summary>
        /// 推送背景图片（BackGround）
        /// </summary>
        [Mark("背景图片")]
        BackPic = 0x05,
        /// <summary>
        /// 推送广告（-）(替代以前直接推送的msg_Notice文件)
        /// </summary>
        [Mark("推送广告")]
        GG = 0x06,
        /// <summary>
        /// 推送广告（-）(适用于只有图片（或者没有图片）的情况)
        /// </summary>
        GuangGaoNoPic = 0x08,
        /// <summary>
        /// 推送广告（-）(适用于只有图片（有图片的情况）)
        /// </summary>
        [Mark("信息携带的图片文件")]
        GuangGaoWithPic = 0x09,
        /// <summary>
        /// 短码文件
        /// </summary>
        [Mark("短码文件")]
        Cornet = 0x10,
        /// <summary>
        /// 户型图
        /// </summary>
        [Mark("户型图")]
        Floor = 0x11,
        /// <summary>
        /// IP摄像头列表
        /// </summary>
        [Mark("IP摄像头列表")]
        IpCamera = 0x12,
        /// <summary>
        /// KNX下面的三个背景图
        /// </summary>
        [Mark("KNX下面的三个背景图,")]
        KnxBackgroundPic = 0x13,
        /// <summary>
        /// 房间1背景图片
        /// </summary>
        [Mark("房间1背景图片")]
        Room01BackgroundPic = 0x11,
        /// <summary>
        /// 房间2背景图片
        /// </summary>
        [Mark("房间2背景图片")]
        Room02BackgroundPic = 0x12,
        /// <summary>
        /// 房间3背景图片
        /// </summary>
        [Mark("房间3背景图片")]
        Room03BackgroundPic = 0x13,
        /// <summary>
        /// 房间4背景图片
        /// </summary>
        [Mark("房间4背景图片")]
        Room04BackgroundPic = 0x14,
        /// <summary>
        /// 房间5背景图片
        /// </summary>
        [Mark("房间5背景图片")]
        Room05BackgroundPic = 0x15,
        /// <summary>
        /// 房间6背景图片
        /// </summary>
        [Mark("房间6背景图片")]
        Room06BackgroundPic = 0x16,
        /// <summary>
        /// 房间7背景图片
        /// </summary>
        [Mark("房间7背景图片")]
        Room07BackgroundPic = 0x17,
        /// <summary>
        /// 房间8背景图片
        /// </summary>
        [Mark("房间8背景图片")]
        Room08BackgroundPic = 0x18,
        /// <summary>
        /// 程序文件（Http方式）
        /// </summary>
        [Mark("Http方式程序文件")]
        HttpProgramma = 0x30,
        /// <summary>
        /// 推送Logo（Http方式）
        /// </summary>
        [Mark("Http方式Logo")]
        HttpLogo = 0x31,
        /// <summary>
        /// 推送背景图片（Http方式）
        /// </summary>
        [Mark("Http方式BackPic")]
        HttpBackPic = 0x35,
        /// <summary>
        /// 推送铃声
        /// </summary>
        [Mark("Http方式铃声")]
        HttpBell = 0x36,
    }
}
