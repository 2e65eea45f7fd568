namespace PrivaLor
{
    /// <summary>
    /// upd通用的command
    /// </summary>
    public enum UdpCommanEnum
    {
        /// <summary>
        ///Ping Test Cmd
        /// </summary>
        TEST_CONNECT = 0,

        /// <summary>
        ///Ping Test Reply Cmd
        /// </summary>
        TEST_CONNECT_R = 1,

        /// <summary>
        ///Hardware type and software version test Cmd.
        /// </summary>
        TEST_HW_VERSION = 2,

        /// <summary>
        ///Reply Hardware type and software version ,MAC address Cmd.
        /// </summary>
        TEST_HW_VERSION_R = 3,

        /// <summary>
        ///Modify server MAC address Cmd.
        /// </summary>
        TEST_MAC_CONFIG = 4,

        /// <summary>
        ///Reply Modify server MAC address Cmd. 
        /// </summary>
        TEST_MAC_CONFIG_R = 5,

        /// <summary>
        ///Read server MAC address Cmd.
        /// </summary>
        TEST_MAC_READ = 6,

        /// <summary>
        ///Reply Read server MAC address Cmd.
        /// </summary>
        TEST_MAC_READ_R = 7,

        /// <summary>
        /// From 0 to 15, each request is even and its reply is the request plus one. This pair
        /// follows that rule with 8 and 9.
        /// </summary>
        TEST_PCB_VERSION = 8,

        /// <summary>
        /// The reply value must stay one above TEST_PCB_VERSION to keep the pairing.
        /// </summary>
        TEST_PCB_VERSION_R = 9,

        /// <summary>
        /// Server reset Cmd.
        /// </summary>
        TEST_PCB_RESET = 10,

        /// <summary>
        /// Reply Server reset Cmd.
        /// </summary>
        TEST_PCB_RESET_R = 11,

        /// <summary>
        /// Server reboot Cmd.
        /// </summary>
        TEST_PCB_REBOOT = 12,

        /// <summary>
        /// Reply Server reboot Cmd.
        /// </summary>
        TEST_PCB_REBOOT_R = 13,

        /// <summary>
        /// 控制指令
        /// </summary>
        TEST_CONTROL = 14,

        /// <summary>
        /// 控制指令回复
        /// </summary>
        TEST_CONTROL_R = 15,

        /// <summary>
        /// 握手指令
        /// </summary>
        TEST_HAND = 16,

        /// <summary>
        /// TEST_HAND at 16 has no reply member, so from here each request is odd and its reply is
        /// the next value (17/18, 19/20, 21/22, 23/24). Matching a reply by even/odd value would
        /// misread these. The batch commands 0x80 to 0x86 have no reply members, and pairs from
        /// 0x88 start on even values again.
        /// </summary>
        TEST_PRE_CONFIG = 17,

        /// <summary>
        /// This reply is 18, one above its request. Renumbering either member breaks that pairing.
        /// </summary>
        TEST_PRE_CONFIG_R = 18,

        /// <summary>
        /// search device
        /// </summary>
        TEST_DEV_SEARCH = 19,

        /// <summary>
        /// search device
        /// </summary>
        TEST_DEV_SEARCH_R = 20,

        /// <summary>
        /// report custom info
        /// </summary>
        TEST_CUSTOM_INFO = 21,

        /// <summary>
        /// ask report every custom info
        /// </summary>
        TEST_CUSTOM_INFO_R = 22,

        /// <summary>
        /// send custom common data
        /// </summary>
        TEST_CUSTOM_COMMON = 23,

        /// <summary>
        /// reply custom common data
        /// </summary>
        TEST_CUSTOM_REPLY = 24,

        /// <summary>
        /// set common timeout cmd
        /// </summary>
        TEST_SET_COMMON_TIMEOUT = 25,

        /// <summary>
        /// 读取批次号
        /// </summary>
        TEST_BATCH_CODE = 0x80,

        /// <summary>
        /// 批量设置修改装置號 TEST_PCB_BATCH
        /// </summary>
        TEST_BATCH_SET_NUM = 0x81,

        /// <summary>
        /// 批量复位
        /// </summary>
        TEST_BATCH_RESET = 0x82,

        /// <summary>
        /// 批量恢复出厂设置
        /// </summary>
        TEST_BATCH_PRESET = 0x83,

        /// <summary>
        /// 批量重启
        /// </summary>
        TEST_BATCH_REBOOT = 0x84,

        /// <summary>
        /// 获取硬件信息
        /// </summary>
        TEST_BATCH_HW = 0x85,

        /// <summary>
        /// send custom common data
        /// </summary>
        TEST_BATCH_CUSTOM_CMD = 0x86,

        /// <summary>
        /// 门口机号码配置
        /// </summary>
        TEST_ID_CONFIG = 0x88,

        /// <summary>
        /// 读取门口机号码
        /// </summary>
        TEST_ID_CONFIG_R = 0x89,

        /// <summary>
        /// 门口机讀取號碼
        /// </summary>
        TEST_ID_READ = 0x8A,

        /// <summary>
        /// 门口机讀取號碼回复
        /// </summary>
        TEST_ID_READ_R = 0x8B,

        /// <summary>
        /// 更改门口秘钥 TEST_KEY_CONFIG
        /// </summary>
        TEST_KEY_CONFIG = 0x8C,

        /// <summary>
        /// 下发门口机秘钥回复 TEST_KEY_CONFIG_R
        /// </summary>
        TEST_KEY_CONFIG_R = 0x8D,

        /// <summary>
        /// 下发门口机秘钥 TEST_KEY_READ
        /// </summary>
        TEST_KEY_READ = 0x8E,

        /// <summary>
        /// 下发门口机秘钥回复 TEST_KEY_READ_R
        /// </summary>
        TEST_KEY_READ_R = 0x8F
    }
}
