/*
 * Defines the payload carried inside a BaseModel<T> frame: a result code, a message, a command
 * name and typed data. It also defines SearchDeviceModel, a flat record of device identity,
 * version and network fields.
 */
using Newtonsoft.Json;
using lib_sip_upgrade.Enum;

namespace lib_sip_upgrade.Model
{
    /// <summary>
    /// resultCode and message are dropped from the JSON when they hold their default, which is the
    /// zero enum value or null. cmd and data have no attribute and are always written, as null if
    /// unset.
    /// </summary>
    public class PayloadModel<T>
    {
        /// <summary>
        /// 响应码
        /// </summary>
        [JsonProperty(PropertyName = "resultCode", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public EnumResultCode resultCode { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        [JsonProperty(PropertyName = "message", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string message { get; set; }

        /// <summary>
        /// 命令
        /// </summary>
        public string cmd { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T data { get; set; }
    }
    /// <summary>
    /// OptIn serialization writes only members marked JsonProperty. Every property here carries
    /// one, and each is omitted when null, so a partly filled record gives a shorter object. A
    /// property added without the attribute stays out of the JSON entirely.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SearchDeviceModel
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string deviceId { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string deviceName { get; set; }
        /// <summary>
        /// 设备型号
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string deviceModel { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string softVersion { get; set; }
        /// <summary>
        /// 硬件版本
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string hardVersion { get; set; }
        /// <summary>
        /// MAC地址
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]

        public string mac { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string ip { get; set; }
    }
}
