namespace lib_sip_upgrade.Model
{
    /// <summary>
    /// 信令发送缓存: the frame bytes and their parsed copy, with resend settings (CommBase, BaseCommBuff).
    /// </summary>
    public class UdpBufferModel
    {
        public int sendNum, port, nLength, sendNumMax, timemap, timemapcount;
        public string remoteHost, bufStr, magic;
        public byte[] buf;
        public BaseModel<object> bufObj;
        public UdpDelegate udpDelegate;
        public UdpReceiveSuccess successDelegate;
    }

    /// <summary>
    /// 接收到的一帧: sender address and port, the JSON text and its parsed envelope.
    /// </summary>
    public class MyObjectModel
    {
        public string myIP, mybuff;
        public int port;
        public BaseModel<object> data;
    }
}
