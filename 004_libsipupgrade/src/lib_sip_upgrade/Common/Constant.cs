namespace lib_sip_upgrade.Common
{
    /// <summary>
    /// LocalIp and RemoteIp are mutable statics. LocalIp must hold this host's address before the
    /// first CreateCommon, because both UDP sockets bind to it once and keep that address.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// udp帧超时时间
        /// </summary>
        public const int UdpFrameTimeout = 500;

        /// <summary>
        /// ab_udp端口
        /// </summary>
        public const int UdpPort = 8500;

        /// <summary>
        /// 资源端口
        /// </summary>
        public const int UdpPortResource = 8600;

        /// <summary>
        /// http端口
        /// </summary>
        public const string HttpPort = "8501";

        /// <summary>
        /// 下载方式 http
        /// </summary>
        public const string UploadMethed = "http";

        /// <summary>
        /// 本地IP
        /// </summary>
        public static string LocalIp = "10.168.1.100";

        /// <summary>
        /// 远程IP
        /// </summary>
        public static string RemoteIp = "10.168.1.101";

        public static string Head = "801801";
    }
}
