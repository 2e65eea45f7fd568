// Stands in for a SIP intercom device (VI2F-PIT5WF) that 004 lib_sip_upgrade searches and upgrades:
// one JSON frame per UDP datagram on 8500; it answers searchDevices, updateRequest, updateFileStart and
// updateFileFinish, pulls the firmware from the fileUrl with the token header, checks its MD5 and size,
// and then sends updateFileStop, reportUpdateState and updateStop as the library expects.
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SipDevice
{
    public class SipDevice : IDisposable
    {
        public string Ip;
        public byte[] Received;   // the firmware bytes of the last transfer
        public bool Corrupt;      // damages the received bytes, as a bad transfer would
        bool ok;                  // the MD5 and size check of the last transfer
        readonly UdpClient udp, search;

        public SipDevice(string ip = "127.0.0.2")
        {
            Ip = ip;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 8500));
            search = new UdpClient(new IPEndPoint(IPAddress.Broadcast, 8500));
            foreach (var c in new[] { udp, search })
                new Thread(() => Listen(c)) { IsBackground = true }.Start();
        }

        void Listen(UdpClient c)
        {
            try
            {
                while (true)
                {
                    var pc = new IPEndPoint(IPAddress.Any, 0);
                    var f = JObject.Parse(Encoding.UTF8.GetString(c.Receive(ref pc)).TrimEnd('\0'));
                    Console.WriteLine($"{pc} -> {f["payload"]["cmd"]} ({f["type"]})");
                    if ((int)f["type"] == 0) Handle(f, (JObject)f["payload"]["data"] ?? new JObject(), pc);
                }
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException) { }
        }

        void Handle(JObject f, JObject d, IPEndPoint pc)
        {
            var ids = new JObject { ["deviceId"] = d["deviceId"], ["deviceName"] = d["deviceName"], ["updateId"] = d["updateId"] };
            switch ((string)f["payload"]["cmd"])
            {
                case "searchDevices":
                    Send(pc, f, new JObject { ["deviceId"] = "VI2F000000000001", ["deviceName"] = "VI2F-PIT5WF", ["deviceModel"] = "VI2F-PIT5WF",
                        ["softVersion"] = "V1.0.0", ["hardVersion"] = "V1.0", ["mac"] = "00:11:22:33:44:55", ["ip"] = Ip });
                    break;
                case "updateRequest":
                    Send(pc, f, ids);
                    break;
                case "updateFileStart":
                    Send(pc, f, ids);
                    ok = false;
                    try
                    {
                        var web = new WebClient { Proxy = null };
                        web.Headers["token"] = (string)d["protocol"]["parameter"]["token"];
                        Received = web.DownloadData((string)d["protocol"]["parameter"]["fileUrl"]);
                        if (Corrupt) Received[0] ^= 0xFF;
                        string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Received)).Replace("-", "").ToLower();
                        ok = md5 == (string)d["fileMD5"] && Received.Length == (int)d["fileSize"];
                        Console.WriteLine($"received {Received.Length} bytes, MD5 {md5}, {(ok ? "ok" : "mismatch")}");
                    }
                    catch (WebException e) { Console.WriteLine(e.Message); }
                    ids["transferResult"] = ok ? 0 : 1;
                    Send(pc, f, ids, "updateFileStop");
                    break;
                case "updateFileFinish":
                    Send(pc, f, ids);
                    Send(pc, f, new JObject { ["updateId"] = d["updateId"], ["spendTime"] = "5" }, "reportUpdateState");
                    ids["updateResult"] = ok ? 0 : 1;
                    Send(pc, f, ids, "updateStop");
                    break;
            }
        }

        // A reply to frame f, or with cmd a request of the device's own.
        void Send(IPEndPoint pc, JObject f, JObject data, string cmd = null)
        {
            var payload = new JObject { ["cmd"] = cmd ?? f["payload"]["cmd"], ["data"] = data };
            if (cmd == null) { payload["resultCode"] = 200; payload["message"] = "Success"; }
            var frame = new JObject { ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["type"] = cmd == null ? 1 : 0, ["payload"] = payload,
                ["version"] = "v1.0.0", ["head"] = f["head"], ["requestId"] = cmd == null ? f["requestId"] : Guid.NewGuid().ToString("N") };
            byte[] b = Encoding.UTF8.GetBytes(frame.ToString(Newtonsoft.Json.Formatting.None));
            udp.Send(b, b.Length, pc);
        }

        public void Dispose()
        {
            udp.Close();
            search.Close();
        }

        static void Main(string[] args)
        {
            new SipDevice(args.Length > 0 ? args[0] : "127.0.0.2");
            Console.WriteLine("SIP device stand-in on UDP 8500 until killed");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
