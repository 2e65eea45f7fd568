namespace lib_sip_upgrade.Command
{
    /// <summary>
    /// 方法配置类
    /// </summary>
    public class FuncConfig
    {
        /// <summary>
        /// 获取设备在线状态
        /// </summary>
        public const string SearchDevices = "searchDevices";

        /// <summary>
        /// 访问认证
        /// </summary>
        public const string AccessPassword = "accessPassword";

        /// <summary> 
        /// 资源传输查询
        /// </summary>
        public const string ResourceQuery = "resourceQuery";

        /// <summary>
        /// 资源传输请求
        /// </summary>
        public const string ResourceRequest = "resourceRequest";

        /// <summary>
        /// 资源文件传输启动
        /// </summary>
        public const string ResourceFileStart = "resourceFileStart";

        /// <summary>
        /// 资源文件传输停止
        /// </summary>
        public const string ResourceFileStop = "resourceFileStop";

        /// <summary>
        /// 资源文件传输结束
        /// </summary>
        public const string ResourceStop = "resourceStop";

        /// <summary>
        /// 固件升级请求
        /// </summary>
        public const string UpdateRequest = "updateRequest";

        /// <summary>
        /// 固件升级传输启动
        /// </summary>
        public const string UpdateFileStart = "updateFileStart";

        /// <summary>
        /// 固件升级传输停止
        /// </summary>
        public const string UpdateFileStop = "updateFileStop";

        /// <summary>
        /// 固件升级文件传输完成
        /// </summary>
        public const string UpdateFileFinish = "updateFileFinish";

        /// <summary>
        /// 上报固件升级状态
        /// </summary>
        public const string ReportUpdateState = "reportUpdateState";

        /// <summary>
        /// 固件升级传输结束
        /// </summary>
        public const string UpdateStop = "updateStop";
    }
}
