using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;

namespace ib_sip_upgrade.Model
{
    /// <summary>
    /// Holds one device's connection state. Both Stream and ClienSslStream are present, so callers
    /// must pick the one that matches how the session was opened. Nothing here sets LastHeartbeat
    /// or Status automatically.
    /// </summary>
    public class ClientSession
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// TCP客户端
        /// </summary>
        public TcpClient TcpClient { get; set; }

        /// <summary>
        /// 网络流（用于发送和接收数据）
        /// </summary>
        public NetworkStream Stream { get; set; }

        /// <summary>
        /// 客户端IP+端口
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; set; }

        /// <summary>
        /// 连接时间
        /// </summary>
        public DateTime ConnectedTime { get; set; }

        /// <summary>
        /// 最后心跳时间
        /// </summary>
        public DateTime LastHeartbeat { get; set; }

        /// <summary>
        /// 设备状态
        /// </summary>
        public ClientStatus Status { get; set; }

        /// <summary>
        /// 客户端SSL流
        /// </summary>
        public SslStream ClienSslStream { get; set; }
    }
}
