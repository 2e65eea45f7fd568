using PrivaLor.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Intercom.Tests.PrivaLorDevice
{
    // MainFrame (WPF) binds UdpConfig_Connect on the local IP:10000, builds each request with UdpCommanService and
    // sends it as a pack with a magic (4 tries 500 ms apart, 3 s wait); Udp_Recv_Deal removes the pack by the reply's
    // command. Tool does what Udp_Recv_Deal does, against the stand-in device on 127.0.0.2.
    public class ConfigProtocolTests
    {
        class Tool : IDisposable
        {
            public readonly UdpConfig_Connect Udp = new UdpConfig_Connect("127.0.0.1", 10000);
            public readonly UdpCommanService Svc = new UdpCommanService();
            public readonly List<string> Found = new List<string>();
            public int Cid = UdpCommanService.get_random();
            static readonly Dictionary<int, string> Magic = new Dictionary<int, string>
                { [1] = "connect", [5] = "write_mac", [7] = "read_mac", [9] = "read_version", [22] = "get_coustom_cmd", [24] = "coustom_cmd" };

            public Tool()
            {
                Udp.udp_recv_delegate = (ip, b, len) =>
                {
                    if (b[4] == 20) lock (Found) Found.Add(ip + " " + Encoding.UTF8.GetString(b, 7, len - 7));
                    else if (Magic.TryGetValue(b[4], out var m)) Udp.remove_pack(ip, m, ip, b, len);
                };
                Udp.Start_recv();
            }

            public byte[] Ask(byte[] pkt, string magic)
            {
                byte[] reply = null;
                using (var done = new ManualResetEvent(false))
                {
                    Udp.creat_udp_pack("127.0.0.2", 10000, pkt, pkt.Length, 4, 1, 500, null, magic, (p, d, b, l) => { reply = b; done.Set(); });
                    done.WaitOne(3000);
                }
                return reply;
            }

            public List<string> Search()
            {
                byte[] s = Svc.creat_search_ask("ALL");
                Udp.creat_udp_pack("255.255.255.255", 10000, s, s.Length, 4, 1, 500, null, "search", null);
                Thread.Sleep(2000);
                return Found;
            }

            public void Dispose() => Udp.Close();
        }

        [Fact]
        public void SearchFindsTheDeviceAndConnectReadsCommandsVersionAndMac()
        {
            using (var dev = new ConfigDevice.ConfigDevice())
            using (var t = new Tool())
            {
                Assert.Contains(t.Search(), f => f.StartsWith("127.0.0.2 VIIP-OS\r\n{") && f.Contains("\"deviceId\":\"500102000301\""));
                Assert.Equal(1, t.Ask(t.Svc.creat_connect_ask(1, t.Cid, "ALL"), "connect")[7]);
                Assert.Equal(dev.Commands, Encoding.ASCII.GetString(t.Ask(t.Svc.creat_custom_info_pack(t.Cid), "get_coustom_cmd").Skip(8).ToArray()));
                byte[] v = t.Ask(t.Svc.creat_read_version_pack(t.Cid), "read_version");
                Assert.Equal(new[] { dev.Software, dev.Hardware }, Encoding.ASCII.GetString(v, 7, v[6] << 8 | v[5]).Split(';'));
                byte[] m = t.Ask(t.Svc.creat_read_mac_pack(t.Cid), "read_mac");
                Assert.Equal("00:11:22:33:44:55", string.Join(":", m.Skip(7).Take(6).Select(x => x.ToString("X2"))));
            }
        }

        [Fact]
        public void MacWriteAndCustomCommandReachTheDevice()
        {
            using (var dev = new ConfigDevice.ConfigDevice())
            using (var t = new Tool())
            {
                t.Ask(t.Svc.creat_connect_ask(1, t.Cid, "ALL"), "connect");
                byte[] mac = { 0x02, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE };
                byte[] w = t.Ask(t.Svc.creat_write_mac_pack(t.Cid, mac), "write_mac");
                Assert.Equal(new byte[] { 1 }.Concat(mac), w.Skip(7));   // result and the echo Udp_Recv_Deal compares with mymac
                Assert.Equal(mac, dev.Mac);
                // do_custom_cmdAsync always encodes with 1 and counts buff[7] == 1 as done; a label the device does not list is not
                Assert.Equal(1, t.Ask(t.Svc.creat_custom_pack(t.Cid, "ID(xx):05", 1), "coustom_cmd")[7]);
                Assert.Equal(0, t.Ask(t.Svc.creat_custom_pack(t.Cid, "Lock1Time(1~600s):100", 1), "coustom_cmd")[7]);
                Assert.Equal(new[] { "ID(xx):05", "Lock1Time(1~600s):100" }, dev.Received);
                // encoding 1 is GBK whatever the system code page (here UTF-8)
                Assert.Equal(Encoding.GetEncoding("GBK").GetBytes("开门"), t.Svc.creat_custom_pack(t.Cid, "开门", 1).Skip(7).Take(4));
            }
        }

        [Fact]
        public void PacketToAHostNameIsDroppedAndTheRestGoOn()
        {
            using (var t = new Tool())
            using (var dev = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 10000)))
            using (var last = new ManualResetEvent(false))
            {
                dev.Client.ReceiveTimeout = 3000;
                t.Udp.creat_udp_pack("localhost", 10000, new byte[] { 1 }, 1);
                t.Udp.creat_udp_pack("127.0.0.2", 10000, new byte[] { 2 }, 1);
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(new byte[] { 2 }, dev.Receive(ref from));
                // a timed pack still reports its last tick, which its sender takes as the timeout
                t.Udp.creat_udp_pack("localhost", 10000, new byte[] { 3 }, 1, 2, 1, 100, n => { if (n == 2) last.Set(); }, "x");
                Assert.True(last.WaitOne(2000));
            }
        }

        [Fact]
        public void NoDeviceAnswersSearchNorConnect()
        {
            using (var t = new Tool())
            {
                Assert.Empty(t.Search());
                Assert.Null(t.Ask(t.Svc.creat_connect_ask(1, t.Cid, "ALL"), "connect"));
            }
        }
    }
}
