namespace PrivaLor.Data
{
    /// <summary>
    /// Device model identifiers compared against names reported by devices; the values must match
    /// the device text exactly.
    /// </summary>
    public class DeviceType
    {
        /// <summary>
        /// 阳台机
        /// </summary>
        public const string ViipRelay = "VIIP-RELAY";
        /// <summary>
        /// 小门口机
        /// </summary>
        public const string ViipPe = "VIIP-PE";
        /// <summary>
        /// 小门口机 7T
        /// </summary>
        public const string ViipPe7t = "VIIP-PE7T";
        /// <summary>
        /// 室内机 4B
        /// </summary>
        public const string ViipPit4b = "VIIP-PIT4B";
        /// <summary>
        /// 字符lcd 的pit机
        /// </summary>
        public const string ViipPicab = "VIIP-PICAB";

        /// <summary>
        /// TS-SMART七寸室内机
        /// </summary>
        public const string TsSmart7 = "TS-SMART7";
        /// <summary>
        /// TS-SMART十寸室内机
        /// </summary>
        public const string TsSmart10 = "TS-SMART10";
        /// <summary>
        /// TS-SMART十八寸室内机
        /// </summary>
        public const string TsSmart18 = "TS-SMART18";
        /// <summary>
        /// VI2F-PE1类型机器
        /// </summary>
        public const string Vi2fPe1 = "VI2F-PE1";
        /// <summary>
        /// Usb
        /// </summary>
        public const string Usb = "USB";
        /// <summary>
        /// 网口
        /// </summary>
        public const string NetWork = "Network";
        /// <summary>
        /// RC800-T 室内机
        /// </summary>
        public const string Vi2fpit7wf = "VI2F-PIT7WF";
        /// <summary>
        /// UP713W
        /// </summary>
        public const string VIIPGUARD = "VIIP-GUARD";
        /// <summary>
        /// RC500 -T 室内机
        /// </summary>
        public const string Vi2fpit5wf = "VI2F-PIT5WF";
    }
}
