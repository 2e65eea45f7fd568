// Stands in for an intercom device as 005 PrivaLor's config protocol sees it (UDP 10000: 4-byte cid,
// cmd, 2-byte length, data; the reply is cmd+1, the handshake 0x10 is echoed, the reply length field
// counts the data after the 7-byte head), and for a KC2153-OS device that answers the JSON search
// on UDP 23456. It binds 127.0.0.2 and the broadcast address to hear the searches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ConfigDevice
{
    public class ConfigDevice : IDisposable
    {
        public string Ip, DeviceId = "500102000301", Name = "VIIP-OS", Software = "VIIP-OS_V50_SP1_240101_120000_RELEASE", Hardware = "HW_V1.0", Commands = "ID(xx):;Mode(x :1=OS/2=GS):;Unlock2 timer(01-30s):;Call volume(0~2):;Ringback volume(0~2):";
        public byte[] Mac = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
        public List<string> Received = new List<string>();   // custom commands and hardware versions written
        readonly UdpClient udp, search, kc, kcSearch;

        public ConfigDevice(string ip = "127.0.0.2")
        {
            Ip = ip;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 10000));
            search = new UdpClient(new IPEndPoint(IPAddress.Broadcast, 10000));
            kc = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 23456));
            kcSearch = new UdpClient(new IPEndPoint(IPAddress.Broadcast, 23456));
            foreach (var c in new[] { udp, search }) new Thread(() => Listen(c, Answer)) { IsBackground = true }.Start();
            foreach (var c in new[] { kc, kcSearch }) new Thread(() => Listen(c, AnswerKc2153)) { IsBackground = true }.Start();
        }

        void Listen(UdpClient c, Action<byte[], IPEndPoint> answer)
        {
            try
            {
                while (true)
                {
                    var pc = new IPEndPoint(IPAddress.Any, 0);
                    answer(c.Receive(ref pc), pc);
                }
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException) { }
        }

        void Answer(byte[] b, IPEndPoint pc)
        {
            if (b.Length < 7) return;
            int cmd = b[4];
            Console.WriteLine($"{pc} -> 0x{cmd:X2}");
            byte[] data = { 1 };
            string text = Encoding.UTF8.GetString(b, 7, b.Length - 7).TrimEnd('\0');
            switch (cmd)
            {
                case 0x13: data = Encoding.UTF8.GetBytes(Name + "\r\n{\"software\":\"" + Software + "\",\"hardware\":\"" + Hardware + "\",\"deviceId\":\"" + DeviceId + "\",\"mac\":\"" + string.Join(":", Mac.Select(x => x.ToString("X2"))) + "\"}"); break;
                case 0x00: data = new[] { b[7] }; break;
                case 0x10: data = new byte[0]; break;
                case 0x06: data = Mac; break;
                case 0x04: Mac = b.Skip(7).Take(6).ToArray(); data = new byte[] { 1 }.Concat(Mac).ToArray(); break;
                case 0x08: data = Encoding.ASCII.GetBytes(Software + ";" + Hardware); break;
                case 0x02: Hardware = text; Received.Add(text); data = new byte[] { 1 }.Concat(Encoding.ASCII.GetBytes(text)).ToArray(); break;
                case 0x15: data = new byte[] { 0 }.Concat(Encoding.ASCII.GetBytes(Commands)).ToArray(); break;
                case 0x17: Received.Add(text); data = new[] { (byte)(Commands.Split(';').Contains(text.Substring(0, text.LastIndexOf(':') + 1)) ? 1 : 0) }; break;
            }
            var r = new byte[7 + data.Length];
            Array.Copy(b, r, 4);
            r[4] = (byte)(cmd == 0x10 ? cmd : cmd + 1);
            r[5] = (byte)data.Length;
            r[6] = (byte)(data.Length >> 8);
            data.CopyTo(r, 7);
            udp.Send(r, r.Length, pc);
        }

        // The reply's payload is hex: 7 bytes of service id, flag and length, then the JSON the tool reads as LightningUpgrade.DevInfo.
        void AnswerKc2153(byte[] b, IPEndPoint pc)
        {
            Console.WriteLine($"{pc} -> KC2153 search");
            string hex = "000186a0010000" + string.Concat(Encoding.UTF8.GetBytes("{\"ipAddress\":\"" + Ip + "\",\"deviceType\":\"KC2153-OS\",\"softwareVersion\":\"KC2153-OS_V55_4_7\",\"macAddress\":\"00:11:22:33:44:66\"}").Select(x => x.ToString("x2")));
            byte[] r = Encoding.UTF8.GetBytes("{\"dataFlow\":1,\"length\":" + hex.Length / 2 + ",\"payload\":\"" + hex + "\"}");
            kc.Send(r, r.Length, pc);
        }

        public void Dispose()
        {
            foreach (var c in new[] { udp, search, kc, kcSearch }) c.Close();
        }

        static void Main(string[] args)
        {
            var d = new ConfigDevice(args.Length > 0 ? args[0] : "127.0.0.2");
            Console.WriteLine($"config device {d.Ip}:10000 (and KC2153 search :23456); stop it by its pid");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
