namespace PrivaLor.Dravevio.Global
{
    using System;

    /// <summary>
    /// 设备通用指令
    /// </summary>
    public class WelnonorCMD
    {
        #region 固定长度

        /// <summary>
        /// 数据长度数
        /// </summary>
        public const int MSGLEN = 2;

        /// <summary>
        /// 命令字节
        /// </summary>
        public const int MSGCMD = 3;

        /// <summary>
        /// 目标地址
        /// </summary>
        public const int MSGDEST = 4;

        /// <summary>
        /// 源地址
        /// </summary>
        public const int MSGSRC = 7;

        /// <summary>
        /// 标识位ID
        /// </summary>
        public const int MSGID = 10;

        /// <summary>
        /// 数据（I） 地址（O）
        /// </summary>
        public const int MSGDATA = 11;

        /// <summary>
        /// 数据帧的头部长度
        /// </summary>
        public const int DATA_HEAD_LEN = 12;

        /// <summary>
        /// 串口最大重发次数
        /// </summary>
        public const int UART_FRAME_NO_ACK_COUT = 2;

        /// <summary>
        /// 串口等回复超时时间
        /// </summary>
        public const int UART_FRAME_WAIT_ACK_TIME = 3000;

        /// <summary>
        /// 进户门口机
        /// </summary>
        public const int DEV_IS = 1;

        /// <summary>
        /// 单元门口机
        /// </summary>
        public const int DEV_OS_SOS = 2;

        /// <summary>
        /// 安防转接
        /// </summary>
        public const int DEV_STPS = 3;

        /// <summary>
        /// 围墙机
        /// </summary>
        public const int DEV_DO_LS = 4;

        /// <summary>
        /// 扩展二
        /// </summary>
        public const int DEV_EXPS = 5;

        /// <summary>
        /// 总网关
        /// </summary>
        public const int DEV_BGW = 6;

        /// <summary>
        /// 交换机
        /// </summary>
        public const int DEV_SW = 7;

        /// <summary>
        /// 上位机
        /// </summary>
        public const int DEV_PC = 14;

        /// <summary>
        /// 区域网关
        /// </summary>
        public const int DEV_FGW = 15;

        /// <summary>
        /// 进户网关
        /// </summary>
        public const int DEV_AGW = 16;

        /// <summary>
        /// 无线手持机
        /// </summary>
        public const int DEV_GU = 17;

        /// <summary>
        /// 云对讲中继器或国标中继器
        /// </summary>
        public const int DEV_RA = 18;

        /// <summary>
        /// 云对讲适配器
        /// </summary>
        public const int DEV_ADAPTOR = 19;

        /// <summary>
        /// 4825
        /// </summary>
        public const int DEV_4825 = 0;

        /// <summary>
        /// JALRATIX RA is 7
        /// </summary>
        public const int DEV_JALRATIX_RA = 7;

        /// <summary>
        /// JALRATIX ACI is 8
        /// </summary>
        public const int DEV_JALRATIX_ACI = 8;
        #endregion

        #region 用户名最大长度
        /// <summary>
        /// 用户名最大长度
        /// </summary>
        public const int MAX_USERNAME_LEN = 42;
        #endregion

        #region 数据通信命令字节
        /// <summary>
        /// 键盘芯片升级
        /// </summary>
        public const int UART_CARD_REGISTER = 0x60;

        /// <summary>
        /// 键盘芯片升级ACK
        /// </summary>
        public const int UART_CARD_REGISTER_ACK = 0xE0;

        /// <summary>
        /// 键盘芯片升级的C5ACK
        /// </summary>
        public const int UART_CARD_REGISTER_C5 = 0x07;

        /// <summary>
        /// 键盘芯片升级的C5ACKACK
        /// </summary>
        public const int UART_CARD_REGISTER_C5ACK = 0x87;

        /// <summary>
        /// 系统配置
        /// </summary>
        public const int UART_CMD_SYS_CONFIG = 0x50;

        /// <summary>
        /// 系统配置回复
        /// </summary>
        public const int UART_CMD_SYS_CONFIG_ACK = 0xD0;

        /// <summary>
        /// 系统配置 EEPROM
        /// </summary>
        public const int UART_CMD_SYS_CONFIG_EEPROM = 0x51;

        /// <summary>
        /// 系统配置回复 EEPROM
        /// </summary>
        public const int UART_CMD_SYS_CONFIG_EEPROM_ACK = 0xD1;

        /// <summary>
        /// 系统握手
        /// </summary>
        public const int UART_CMD_SYS_HAND = 0x30;

        /// <summary>
        /// 系统握手回复
        /// </summary>
        public const int UART_CMD_SYS_HAND_ACK = 0xB0;

        /// <summary>
        /// 系统命令配置2
        /// </summary>
        public const int UART_CMD_SYS_CONFIG2 = 0x40;

        /// <summary>
        /// 系统命令配置2回复
        /// </summary>
        public const int UART_CMD_SYS_CONFIG2_ACK = 0xC0;
        #endregion

        #region 操作命令ID
        /// <summary>
        /// 写命令
        /// </summary>
        public const int OPERATEID_WRITE = 0x00;

        /// <summary>
        /// 读修改
        /// </summary>
        public const int OPERATEID_MODIFY = 0x01;

        /// <summary>
        /// 读删除
        /// </summary>
        public const int OPERATEID_DELETE = 0x02;

        /// <summary>
        /// 读命令
        /// </summary>
        public const int OPERATEID_READ = 0x03;

        /// <summary>
        /// 忙状态命令ID
        /// </summary>
        public const int OPERATEID_BUSY = 0x04;

        /// <summary>
        /// 读卡命令ID
        /// </summary>
        public const int OPERATEID_CARDREAD = 0x05;

        /// <summary>
        /// 读EEPROM
        /// </summary>
        public const int EEPROM_READ = 0x01;

        /// <summary>
        /// 写EEPROM
        /// </summary>
        public const int EEPROM_Write = 0x02;

        /// <summary>
        /// 写目标地址用户列表
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_USERLIST = 0x01;

        /// <summary>
        /// 写目标地址逻辑地址
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_LOGICADD = 0x02;

        /// <summary>
        /// 写目标地址密码
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_PWD = 0x03;

        /// <summary>
        /// 写目标地址音频EEPROM
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_AUDIOEEPROM = 0x04;

        /// <summary>
        /// 写目标地址键盘EEPROM
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_KEYPADEEPROM = 0x05;

        /// <summary>
        /// 写目标地址显示EEPROM
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DISPLYEPROM = 0x06;

        /// <summary>
        /// 写目标地址配置
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_CONFIG = 0x08;

        /// <summary>
        /// 写目标地址 下载用户列表
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_USERLIST = 0x10;

        /// <summary>
        /// 写目标地址 下载逻辑地址
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_LOGICADD = 0x11;

        /// <summary>
        /// 写目标地址 下载密码
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_PWD = 0x15;

        /// <summary>
        /// 写目标地址 下载卡片
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_CARD = 0x17;

        /// <summary>
        /// 单元门口机配置读头模式
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DISPLAY_CARD_READER_MODE = 0x1F;

        /// <summary>
        /// 写目标地址继电器属性
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_RELAY_ATTRIBUTE = 0x20;

        /// <summary>
        /// 写目标地址 下载继电器属性
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_RELAY_ATTRIBUTE = 0x21;

        /// <summary>
        /// 写目标地址继电器INIT
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_RELAY_IS = 0x22;

        /// <summary>
        /// 写目标地址 下载RELAY INIT
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_RELAY_IS = 0x23;

        /// <summary>
        /// 写目标地址继电器OS
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_RELAY_OS = 0x24;

        /// <summary>
        /// 写目标地址 下载RELAY OS
        /// </summary>
        public const int OPERATEID_WRITE_TARGETID_DOWNLOAD_RELAY_OS = 0x25;

        /// <summary>
        /// 读修改目标地址 用户列表
        /// </summary>
        public const int OPERATEID_MODIFY_TARGETID_USERLIST = 0x01;

        /// <summary>
        /// 读修改目标地址 逻辑地址
        /// </summary>
        public const int OPERATEID_MODIFY_TARGETID_LOGICADD = 0x02;

        /// <summary>
        /// 读删除目标地址 用户列表
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_USERLIST = 0x01;

        /// <summary>
        /// 读删除目标地址 逻辑地址
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_LOGICADD = 0x02;

        /// <summary>
        /// 读删除 目标地址 批量删除 用户列表
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_USERLIST = 0x10;

        /// <summary>
        /// 读删除 目标地址 批量删除 逻辑地址
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_LOGICADD = 0x11;

        /// <summary>
        /// 读删除 目标地址 批量删除 密码
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_PWD = 0x15;

        /// <summary>
        /// 读删除 目标地址 批量删除 卡片
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_CARD = 0x17;

        /// <summary>
        /// 读删除 目标地址 单元门口机配置读头模式
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_DISPLAY_CARD_READER_MODE = 0x1F;

        /// <summary>
        /// 读删除 目标地址 批量删除 继电器属性
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_RELAY_ATTRIBUTE = 0x20;

        /// <summary>
        /// 读删除 目标地址 批量删除 继电器IS
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_RELAY_IS = 0x21;

        /// <summary>
        /// 读删除 目标地址 批量删除 继电器OS
        /// </summary>
        public const int OPERATEID_DELETE_TARGETID_MULTI_RELAY_OS = 0x22;

        /// <summary>
        /// 读目标地址用户列表
        /// </summary>
        public const int OPERATEID_READ_TARGETID_USERLIST = 0x01;

        /// <summary>
        /// 读目标地址逻辑地址
        /// </summary>
        public const int OPERATEID_READ_TARGETID_LOGICADD = 0x02;

        /// <summary>
        /// 读目标地址音频EEPROM
        /// </summary>
        public const int OPERATEID_READ_TARGETID_AUDIOEEPROM = 0x04;

        /// <summary>
        /// 读目标地址键盘EEPROM
        /// </summary>
        public const int OPERATEID_READ_TARGETID_KEYPADEEPROM = 0x05;

        /// <summary>
        /// 读目标地址显示EEPROM
        /// </summary>
        public const int OPERATEID_READ_TARGETID_DISPLYEPROM = 0x06;

        /// <summary>
        /// 读目标地址物理地址
        /// </summary>
        public const int OPERATEID_READ_TARGETID_PHYADD = 0x07;

        /// <summary>
        /// 读目标地址配置
        /// </summary>
        public const int OPERATEID_READ_TARGETID_CONFIG = 0x08;

        /// <summary>
        /// 读目标地址 用户列表
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_USERLIST = 0x10;

        /// <summary>
        /// 读目标地址 逻辑地址
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_LOGICADD = 0x11;

        /// <summary>
        /// 读目标地址 逻辑地址 读用户列表数量
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_USERLIST_NUM = 0x12;

        /// <summary>
        /// 读目标地址 逻辑地址 读逻辑地址数量
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_LOGICADD_NUM = 0x13;

        /// <summary>
        /// 读目标地址 下载用户密码
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_PWD = 0x15;

        /// <summary>
        /// 读目标地址 下载卡片
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_CARD = 0x17;

        /// <summary>
        /// 读目标地址 读密码掩码
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_PWD_NUM = 0x14;

        /// <summary>
        /// 读目标地址 读卡掩码
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_CARD_NUM = 0x16;

        /// <summary>
        /// 单元门口机配置读头模式
        /// </summary>
        public const int OPERATEID_READ_TARGETID_DISPLAY_CARD_READER_MODE = 0x1F;

        /// <summary>
        /// 读目标地址 下载继电器属性
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_RELAY_ATTRIBUTE = 0x20;

        /// <summary>
        /// 读目标地址 下载继电器IS
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_RELAY_IS = 0x21;

        /// <summary>
        /// 读目标地址 下载继电器OS
        /// </summary>
        public const int OPERATEID_READ_TARGETID_UPLOAD_RELAY_OS = 0x22;

        /// <summary>
        /// 读目标地址 读继电器属性数量
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_RELAY_ATTRIBUTE_NUM = 0x23;

        /// <summary>
        /// 读目标地址 读继电器IS数量
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_RELAY_IS_NUM = 0x24;

        /// <summary>
        /// 读目标地址 读继电器OS数量
        /// </summary>
        public const int OPERATEID_READ_TARGETID_READ_RELAY_OS_NUM = 0x25;
        #endregion

        #region 数据类型
        /// <summary>
        /// 数据类型用户列表
        /// </summary>
        public const int DATA_TYPE_USERLIST = 0x00;

        /// <summary>
        /// 数据类型用户逻辑地址
        /// </summary>
        public const int DATA_TYPE_USERLOGICADD = 0x01;

        /// <summary>
        /// 数据用户 密码
        /// </summary>
        public const int DATA_TYPE_USERPWD = 0x02;

        /// <summary>
        /// 数据用户 卡片
        /// </summary>
        public const int DATA_TYPE_USERCARD = 0x03;

        /// <summary>
        /// 数据用户 继电器属性
        /// </summary>
        public const int DATA_TYPE_RELAY_ARTIBUTE = 0x04;

        /// <summary>
        /// 数据用户 继电器IS
        /// </summary>
        public const int DATA_TYPE_IS_RELAY = 0x05;

        /// <summary>
        /// 数据用户 继电器OS
        /// </summary>
        public const int DATA_TYPE_OS_RELAY = 0x06;

        /// <summary>
        /// 数据类型整个用户列表
        /// </summary>
        public const int DATA_TYPE_USERLISTALL = 0xff;
        #endregion

        /// <summary>
        /// 帧识别
        /// </summary>
        public int FameId = 0xAA;

        /// <summary>
        /// 目标地址
        /// </summary>
        public static byte[] DestAdd = { 0x00, 0x02, 0x01 };

        /// <summary>
        /// 源地址
        /// </summary>
        public static byte[] SorceAdd = { 0x00, 0x0e, 0x01 };

        /// <summary>
        /// 目标地址 for Hilink
        /// </summary>
        public static byte[] DestAdd_H = { 0x32, 0x00, 0x01, 0x00, 0x01, 0x00 };

        /// <summary>
        /// 源地址 for Hilink
        /// </summary>
        public static byte[] SorceAdd_H = { 0x32, 0x01, 0x01, 0x00, 0x01, 0x00 };

        /// <summary>
        /// 目标地址 ip for Hilink
        /// </summary>
        public static byte[] ipDestAdd_H = { 0x0a, 0x02, 0xc0, 0x00 };

        /// <summary>
        /// 源地址 ip for Hilink
        /// </summary>
        public static byte[] ipSorceAdd_H = { 0x0a, 0x02, 0xc0, 0x00 };

        /// <summary>
        /// 目标地址IP
        /// </summary>
        public static String DestIp = null;

        /// <summary>
        /// 当前工程
        /// </summary>
        public class Project
        {
            /// <summary>
            /// 选择了的工程
            /// </summary>
            public static string selectProject;
        }

        /// <summary>
        /// 协议头类
        /// </summary>
        public class ProtocolHead
        {
            /// <summary>
            /// 目标地址
            /// </summary>
            public string DstID;

            /// <summary>
            /// 源地址
            /// </summary>
            public string SrcID;

            /// <summary>
            /// 功能类型
            /// </summary>
            public int FunctionType;

            /// <summary>
            /// 操作类型
            /// </summary>
            public int OperationType;

            /// <summary>
            /// 回复类型 转发标记，默认不发送。
            /// </summary>
            public int ResponseType = 0;

            /// <summary>
            /// 是否多帧
            /// </summary>
            public bool MulPackTag;

            /// <summary>
            /// 帧序列
            /// </summary>
            public int MulPackNo;

            /// <summary>
            /// 帧内容的字节长度
            /// </summary>
            public int CommentLen;
        }

        /// <summary>
        /// 数据包
        /// </summary>
        public class DataFrame
        {
            /// <summary>
            /// 目标地址
            /// </summary>
            public string DstID;

            /// <summary>
            /// 源地址
            /// </summary>
            public string SrcID;

            /// <summary>
            /// 帧标示
            /// </summary>
            public static int FameId = 0xAA;

            /// <summary>
            /// 功能类型
            /// </summary>
            public int FunctionType;
        }
    }
}
