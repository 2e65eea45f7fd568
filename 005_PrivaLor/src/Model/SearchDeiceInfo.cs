/*
 * Describes one device found by a search, serialized with Newtonsoft.Json under the key given on
 * each property. Keys are mixed in case, "ip", "mac" and "software" being lower-camel while
 * "Lock1Time", "CompareVersion" and "TipVol" start upper-case, so a changed key must match the
 * other side's spelling exactly. Almost every value is a string, including flags and volumes
 * documented as numeric codes; AssociateMode alone is an int.
 */
using PrivaLor.ComEnum;
using System;

namespace PrivaLor.Model
{
    /// <summary>
    /// No value is range-checked: Relay1, Relay2 and SettingType hold their documented codes as
    /// text, and TipVol or TalkVol may carry any string, so callers parse and validate them.
    /// Lock2Time and DoorOpenTime2 share the same description but are separate JSON keys.
    /// </summary>
    public class SearchDeiceInfo
    {
        /// <summary>
        /// With no parameterless constructor, Newtonsoft.Json calls this one when deserializing and
        /// passes the value of the "software" key, matched to the parameter by name; code creating
        /// an instance directly must supply the software string.
        /// </summary>
        public SearchDeiceInfo(string software)
        {
            // Stores the argument as given, so a null software leaves the property null.
            this.Software = software;
        }
        /// <summary>
        /// 设备Ip地址
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ip")]
        public string ip { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "deviceId")]
        public string deviceId { get; set; }
        /// <summary>
        /// OS:支持20种以上不同型号室内机，xxxxx编码表示设备类型
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "software")]
        public string Software { get; set; }
        /// <summary>
        /// 模块
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "hardware")]
        public string Hardware { get; set; }
        /// <summary>
        /// 芯片
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "mcu")]
        public string Mcu { get; set; }
        /// <summary>
        /// 物理地址
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
        /// <summary>
        /// 应用版本
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "applicationId")]
        public string ApplicationId { get; set; }
        /// <summary>
        /// 构建版本
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "buildNum")]
        public string BuildNum { get; set; }
        /// <summary>
        /// 对讲功能
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "intercom")]
        public string Intercom { get; set; }
        /// <summary>
        /// 开锁时间1
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Lock1Time")]
        public string Lock1Time { get; set; }
        /// <summary>
        /// 开锁时间2
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Lock2Time")]
        public string Lock2Time { get; set; }


        /// <summary>
        /// 获取设备网关信息
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "gateway")]
        public string Gateway { get; set; }

        /// <summary>
        /// 获取设备子网掩码信息
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "netmask")]
        public string NetMask { get; set; }


        /// <summary>
        /// 版本比对
        /// 相同：1  不相同：0
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "CompareVersion")]
        public string CompareVersion { get; set; }

        /// <summary>
        /// 关联模式
        /// PRI(1)或NORMAL(0)场景
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "AssociateMode")]
        public int AssociateMode { get; set; }

        /// <summary>
        /// 从机|主机|单设备
        /// SLAVE(1)，MASTER(2)，OFF(0)
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "SettingType")]
        public string SettingType { get; set; }

        /// <summary>
        /// 继电器|门锁1
        /// ON(1)，OFF(0)
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Relay1")]
        public string Relay1 { get; set; }
        /// <summary>
        /// 继电器|门锁2
        /// ON(1)，OFF(0)
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Relay2")]
        public string Relay2 { get; set; }

        /// <summary>
        /// 提示音音量
        /// 0 - 100
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "TipVol")]
        public string TipVol { get; set; }

        /// <summary>
        /// 对讲音音量
        /// 0 - 100
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "TalkVol")]
        public string TalkVol { get; set; }


        /// <summary>
        /// 开锁时间2
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "DoorOpenTime2")]
        public string DoorOpenTime2 { get; set; }
    }
}
