using Newtonsoft.Json;
using System;
using System.Text;

namespace PrivaLor.Model
{
    /// <summary>
    /// payload holds hex text, two characters per byte, and length counts those bytes.
    /// </summary>
    public class KC2153OSDeviceModel
    {
        static Int64 gobalId;
        /// <summary>
        /// 4000(16进制)	U0101	取值0x6F，透存码“o”	
        ///COMMON，OS设备基础配置请求信息；每条非盲报的数据信息开头都以’o’为标识
        /// </summary>
        public int dataFlow { get; set; }

        /// <summary>
        /// 用于唯一定位设备会话信息
        /// </summary>
        public Int64 sessionId { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 错误提示信息
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>
        public int tenantId { get; set; }
        /// <summary>
        /// 升级测试命令 0x60
        /// 版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 签名方式
        /// </summary>
        public string signMethod { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string signature { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public Int64 timestamp { get; set; }
        /// <summary>
        /// 数据ID
        /// </summary>
        public Int64 dataId { get; set; }
        /// <summary>
        /// 控制命令代号
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public Int64 deviceId { get; set; }
        /// <summary>
        /// 载荷数据长度
        /// </summary>
        public int length { get; set; }
        /// <summary>
        /// 载荷数据
        /// </summary>
        public string payload { get; set; }


        /// <summary>
        /// Skips the first 7 payload bytes and decodes the rest as UTF-8. For example, length 10
        /// yields 3 bytes taken from hex characters 14-19. A length of 7 or less returns null.
        /// </summary>
        public string GetPlayload()
        {
            if (length > 7)
            {
                var arr = GetPlayloadByte(7, length - 7);
                if (arr != null)
                {
                    return Encoding.UTF8.GetString(arr);
                }
            }
            return null;
        }


        /// <summary>
        /// 获取PlayloadByte
        /// </summary>
        /// <param name="start"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        private Byte[] GetPlayloadByte(int start, int len)
        {
            if (payload != null)
            {
                Byte[] data = new byte[len];

                // Byte j comes from hex characters 2j and 2j+1.
                for (int i = 0, j = start; j < payload.Length && i < len; j++)
                {
                    data[i++] = Convert.ToByte(payload[j * 2].ToString() +
                          payload[j * 2 + 1].ToString(), 16);
                }
                return data;
            }
            return null;
        }
    }
}
