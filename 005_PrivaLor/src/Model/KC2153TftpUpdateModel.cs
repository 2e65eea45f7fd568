/*
 * Plain data classes exchanged as JSON: TftpNameModel fixes every property's JSON key through
 * JsonProperty, ButtonAddrInfo carries one button address, and OtherNameModel pairs a name with
 * its alias. In TftpNameModel only img is marked to be skipped when it is null or at its default
 * value, so an unset icon produces no "img" key in serialized output.
 */
using Newtonsoft.Json;

namespace PrivaLor.Model
{
    /// <summary>
    /// Because each JsonProperty names its key explicitly, renaming a C# property here leaves keys
    /// such as "devType" and "logicalAddress" unchanged; changing a PropertyName string changes the
    /// wire format instead.
    /// </summary>
    public class TftpNameModel
    {
        /// <summary>
        /// 序号 
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "index")]
        public int index { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "devType")]
        public string devType { get; set; }
        /// <summary>
        /// 别名  "各种别名的编码由服务或app进行编码，service进行透明传输"；详见以下
        /// 室内机，只对IP显示人名。详情查看>>室内机别名编码
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string name { get; set; }
        /// <summary>
        /// 描述 分区或组，详情查看>>楼层分区编码
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "room")]
        public string room { get; set; }
        /// <summary>
        /// 图标  图标编码需要与service服务端和client客户端进行约定，service进行透明传输
        /// 图标编码=图标组+图标序号。组目前分3组，后续会增加。
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "img",
            DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string img { get; set; }
        /// <summary>
        /// 呼叫地址
        /// littlecode编码+楼层编码+单位编码+房号编码 
        /// 客户端client中约定littlecode编码与呼叫地址的编码格式
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "logicalAddress")]
        public string logicalAddress { get; set; }
        /// <summary>
        /// TFTP管理员卡号
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "userCard")]
        public string userCard { get; set; }
        /// <summary>
        /// TFTP管理员密码
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "userPassword")]
        public string userPassword { get; set; }


    }
    /// <summary>
    /// The attribute maps the PascalCase property ButtonAddr to the lower-camel key "buttonAddr".
    /// </summary>
    public class ButtonAddrInfo
    {
        /// <summary>
        /// 按键号
        /// 保留位
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "buttonAddr")]
        public string ButtonAddr { get; set; }
    }

    /// <summary>
    /// Carries no JSON attributes, unlike the two classes above; Name is the key and OtherName the
    /// alias stored against it.
    /// </summary>
    public class OtherNameModel
    {
        /// <summary>
        /// 主键 同KC2153的Name字段
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 别名
        /// </summary>
        public string OtherName { get; set; }
    }
}
