/// <summary>
/// The UDP engine of 005 (UdpConfig_Connect) under the name the updaters (008 UpdateManage,
/// PushResource, FileTask; 009 DeviceTask, FileTask) call it by: their receive delegate also gets
/// the local port, so one handler can serve several connections.
/// </summary>
public class Udp_Connect : UdpConfig_Connect
{
    public new delegate void Udp_Recv_Delegate(string ip, byte[] buff, int len, int port);
    public new Udp_Recv_Delegate udp_recv_delegate;

    public Udp_Connect(string ip, int port) : base(ip, port)
    {
        base.udp_recv_delegate = (destip, buff, len) => udp_recv_delegate(destip, buff, len, port);
    }

    public void start_recv()
    {
        Start_recv();
    }

    public void close()
    {
        Close();
    }

    public int creat_udp_pack_new1115(string destip, byte[] dest_addr, int port, byte[] buff, int len)
    {
        return creat_udp_pack(destip, port, buff, len);
    }

    public int creat_udp_pack_new1115(string destip, byte[] dest_addr, int port, byte[] buff, int len, int sendtime, int timemap, int timemap_val, Udp_Pack_Delegate fun, string magic)
    {
        return creat_udp_pack(destip, port, buff, len, sendtime, timemap, timemap_val, fun, magic);
    }
}

/// <summary>Arguments of creat_udp_pack as 008's FileTask names them: four sends (the 4th is the timeout), the first after 10 ms.</summary>
public enum Udp_Pack_Type { REASEE_MSG = 4 }
public enum Udp_Pack_Flag { NEED_RELY = 10 }
