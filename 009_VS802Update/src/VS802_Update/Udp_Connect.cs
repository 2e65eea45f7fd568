using System;

namespace VS802_Update
{
    /// <summary>
    /// The shared Udp_Connect with the 8-byte key of protocol V1.x put into each packet before it is
    /// queued (Protocol.SEND_BUFF_Modify_V10 leaves other packets as they are). DeviceTask and
    /// FileTask of this namespace send through it.
    /// </summary>
    public class Udp_Connect : global::Udp_Connect
    {
        public Udp_Connect(string ip, int port) : base(ip, port) { }

        static byte[] Key(byte[] buff, int len)
        {
            byte[] s = new byte[len];
            Array.Copy(buff, s, len);
            return Protocol.SEND_BUFF_Modify_V10(s);
        }

        public new int creat_udp_pack(string destip, int port, byte[] buff, int len)
        {
            byte[] s = Key(buff, len);
            return base.creat_udp_pack(destip, port, s, s.Length);
        }

        public int creat_udp_pack(string destip, int port, byte[] buff, int len, int sendtime, int timemap, int timemap_val, Udp_Pack_Delegate fun, string magic)
        {
            byte[] s = Key(buff, len);
            return base.creat_udp_pack(destip, port, s, s.Length, sendtime, timemap, timemap_val, fun, magic);
        }
    }
}
