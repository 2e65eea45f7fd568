// Stand-in for an intercom device as 008 GalvaNo updates it (the device's firmware is not here). It answers the
// search (broadcast to UDP 16802), developer mode, the protocol ask, update start/end and file start; it pulls each
// file by data requests and keeps it in Files; on UDP 8300 it answers the resource ask and takes the Start answer.
// Packet layouts as 008's Protocol.cs and CommandHead.cs build them and UpdateManage/DeviceTask/FileTask read them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class UpdaterDevice : IDisposable
{
    public byte[] Addr = { 0x0A, 0x01, 0x02, 0x03, 0x04, 0x05 };
    public bool AcceptUpdate = true;
    public bool DeveloperMode, Updated, ResourceStarted;
    public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    private UdpClient main, search, resource;

    public UpdaterDevice(string ip = "127.0.0.2")
    {
        main = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 16802));
        search = new UdpClient(new IPEndPoint(IPAddress.Broadcast, 16802));
        resource = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 8300));
        foreach (UdpClient c in new[] { main, search, resource })
            new Thread(() => Receive(c)) { IsBackground = true }.Start();
    }

    public void Dispose() { main.Close(); search.Close(); resource.Close(); }

    private void Receive(UdpClient c)
    {
        try
        {
            while (true)
            {
                IPEndPoint pc = null;
                byte[] b = c.Receive(ref pc);
                if (c == resource) Resource(b, pc); else Deal(b, pc);
            }
        }
        catch (Exception) { } // closed
    }

    private void Reply(byte[] ask, int fun, int cmd, IPEndPoint pc, int keep, string sdp = "", params (int at, byte val)[] set)
    {
        byte[] r = ask.Take(keep).Concat(new byte[Math.Max(0, keep - ask.Length)]).Concat(Encoding.ASCII.GetBytes(sdp)).ToArray();
        r[4] = (byte)fun; r[5] = (byte)cmd; r[6] = (byte)r.Length; r[7] = (byte)(r.Length >> 8);
        foreach (var s in set) r[s.at] = s.val;
        main.Send(r, r.Length, pc);
    }

    private void Deal(byte[] b, IPEndPoint pc)
    {
        switch (b[4] << 8 | b[5])
        {
            case 0x0101: // search: address at 8, SDP from 64
                Array.Copy(Addr, 0, b, 8, 6);
                Reply(b, 1, 0x81, pc, 64, "Hardware=HW1.0\nSoftware=SW1.0\nMCU=MCU1.0\nMAC=1C:00:00:00:00:02\n\0");
                break;
            case 0x0107: // developer mode: 1 enter, 0 exit, in byte 80
                DeveloperMode = b[80] == 1;
                Reply(b, 1, 0x87, pc, 81, "", (80, 1));
                break;
            case 0x0201:
                Reply(b, 2, 0x81, pc, 8, "\nMode=UDP\nPack_Size=1024\n\0");
                break;
            case 0x0105: // update start: byte 80 is 1 when the device takes the update
                Reply(b, 1, 0x85, pc, 81, "", (80, (byte)(AcceptUpdate ? 1 : 0)));
                break;
            case 0x0106: // update end: byte 80 of the ask is the PC's result (0 = ok)
                Updated = AcceptUpdate && b[80] == 0;
                Console.WriteLine("device: update end, updated=" + Updated);
                Reply(b, 1, 0x86, pc, 81, "", (80, 1));
                break;
            case 0x0401: // file start: fid 24, length 29, name from 33; answer with the data port at 26
                UdpClient data = new UdpClient(new IPEndPoint(((IPEndPoint)main.Client.LocalEndPoint).Address, 0));
                int port = ((IPEndPoint)data.Client.LocalEndPoint).Port;
                Reply(b, 4, 0x81, pc, 29, "", (26, (byte)port), (27, (byte)(port >> 8)), (28, 1));
                new Thread(() => Pull(b, pc, data)) { IsBackground = true }.Start();
                break;
        }
    }

    // Asks the PC for the file block by block (4/3: fid 8, offset 10) and reads its replies (fid 8, flag 10,
    // offset 11, length 15, data 19), then ends the transfer (4/2: fid 24, ok 26).
    private void Pull(byte[] start, IPEndPoint pc, UdpClient data)
    {
        int len = BitConverter.ToInt32(start, 29);
        string name = Encoding.ASCII.GetString(start, 33, Array.IndexOf(start, (byte)0, 33) - 33);
        MemoryStream file = new MemoryStream();
        data.Client.ReceiveTimeout = 1000;
        for (int tries = 0; file.Length < len && tries < 5; tries++)
        {
            byte[] ask = start.Take(14).ToArray();
            ask[4] = 4; ask[5] = 3; ask[6] = 14; ask[7] = 0;
            Array.Copy(start, 24, ask, 8, 2);
            Array.Copy(BitConverter.GetBytes((int)file.Length), 0, ask, 10, 4);
            data.Send(ask, ask.Length, pc);
            try
            {
                IPEndPoint from = null;
                byte[] r = data.Receive(ref from);
                if (r[10] == 1 && BitConverter.ToInt32(r, 11) == file.Length) { file.Write(r, 19, BitConverter.ToInt32(r, 15)); tries = -1; }
            }
            catch (SocketException) { }
        }
        data.Close();
        lock (Files) Files[name] = file.ToArray();
        Console.WriteLine("device: received " + name + ", " + file.Length + " bytes");
        Reply(start, 4, 2, pc, 27, "", (26, (byte)(file.Length == len ? 1 : 0)));
    }

    // UDP 8300: 42-byte head (public head 10, dst 6, src 6, random 8, cipher 8, command 2, data length 2), then text.
    private void Resource(byte[] b, IPEndPoint pc)
    {
        string text = Encoding.UTF8.GetString(b, 42, b.Length - 42).TrimEnd('\0');
        string cid = text.Split(' ')[0];
        if (b[38] == 0x20 && b[39] == 0x11) ResourceStarted = text.EndsWith("Answer:Start");
        if (b[38] != 0x20 || b[39] != 0x10) return;
        byte[] body = Encoding.ASCII.GetBytes(cid + " FILEID:1 FILEPATH:res/logo.jpg FORMAT:JPEG;YUV422 RESOLUTION:320;240 SIZEMAX:20000 ");
        byte[] head = b.Take(42).ToArray();
        Array.Copy(b, 16, head, 10, 6); // to the sender
        Array.Copy(Addr, 0, head, 16, 6);
        byte[] key = Encoding.ASCII.GetBytes("JALRATIX");
        for (int i = 0; i < 8; i++) { head[22 + i] = (byte)i; head[30 + i] = (byte)((i << 1) ^ key[7 - i]); }
        head[38] = 0x20; head[39] = 0x90; head[40] = (byte)body.Length; head[41] = (byte)(body.Length >> 8);
        byte[] r = head.Concat(body).ToArray();
        resource.Send(r, r.Length, pc);
    }

    public static void Main(string[] args)
    {
        new UpdaterDevice(args.Length > 0 ? args[0] : "127.0.0.2");
        Console.WriteLine("updater device listening on UDP 16802 and 8300; stop it with kill");
        Thread.Sleep(Timeout.Infinite);
    }
}
