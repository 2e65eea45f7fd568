// Stand-in for an intercom device (VIIP-PE7T_ panel) as 005 PrivaLor talks to it; no device can be had here.
// UDP 8300, 42-byte head (public head, dst, src, random, cipher, cmd 38/39, body length 40/41), reply = cmd | 0x80:
//   0x04/0x04 clear cards; 0x04/REGISTER register cards (reply: seq, type, count, one code per card, 1 = ok);
//   0x04/0x10 read cards (13-byte records), 0x04/0x13 read name list (zip of name_list/), 0x20/0x15 read IP camera list:
//   after the reply the device pushes the file: 0x20/0x02 start (sequence, length, count, file name; "2002" in
//   UpMulCardLoadByNet), then 0x20/0x03 data (chunk count, chunk number from 1, up to 1024 bytes), little-endian;
//   0x20/0x04 resource ask (seq, type, JSON): fetches each URL from the tool's HTTP server (port 8903).
// TFTP 6973: stores an upload (WRQ, RFC 1350); name_list.cnf is decoded (005's TftpFile) and unzipped into name_list/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IntercomDevice
{
    public class Device : IDisposable
    {
        public const byte REGISTER = 0x01; // CmdMain.CmdEnum.CMD_ADMIN_CARD_REGISTER
        public readonly List<long> Cards = new List<long>();
        public bool Mute;
        public int Fetched;
        public readonly string Store;
        readonly UdpClient udp, tftp;
        static readonly byte[] Factory = Encoding.ASCII.GetBytes("JALRATIX&DRAVEVIO\0");

        public Device(string ip, string store)
        {
            Store = Path.GetFullPath(store);
            Directory.CreateDirectory(Path.Combine(Store, "resources"));
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 8300));
            tftp = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 6973));
            Run(UdpLoop);
            Run(TftpLoop);
        }

        bool closed;
        public void Dispose() { closed = true; udp.Close(); tftp.Close(); }

        static void Log(string s) => Console.WriteLine("[device] " + s);

        static void Run(Action a) => new Thread(() => { try { a(); } catch (Exception e) { Log(e.Message); } }) { IsBackground = true }.Start();

        void UdpLoop()
        {
            var ep = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] b;
                try { b = udp.Receive(ref ep); } catch { if (closed) return; continue; }
                if (Mute || b.Length < 42 || Encoding.ASCII.GetString(b, 0, 6) != "GVSGVS"
                    || Enumerable.Range(0, 8).Any(i => b[30 + i] != (byte)((b[22 + i] << 1) ^ Factory[7 - i]))) continue;
                try { Handle(b, b.Skip(42).Take(b[40] | b[41] << 8).ToArray(), ep); } catch (Exception e) { Log(e.Message); }
            }
        }

        void Send(byte[] ask, IPEndPoint to, byte fun, byte cmd, byte[] body)
        {
            byte[] p = new byte[42 + body.Length];
            Array.Copy(ask, p, 38);
            Array.Copy(ask, 16, p, 10, 6);
            Array.Copy(ask, 10, p, 16, 6);
            p[38] = fun; p[39] = cmd; p[40] = (byte)body.Length; p[41] = (byte)(body.Length >> 8);
            body.CopyTo(p, 42);
            udp.Send(p, p.Length, to);
        }

        void Handle(byte[] b, byte[] body, IPEndPoint from)
        {
            byte fun = b[38], cmd = b[39];
            Log($"cmd 0x{fun:X2}/0x{cmd:X2}, {body.Length} bytes from {from}");
            if (fun == 0x04 && cmd == 0x04)
            {
                Log($"clear cards of type {body[2]}");
                Cards.Clear();
                Send(b, from, fun, 0x84, new byte[] { 1 });
            }
            else if (fun == 0x04 && cmd == REGISTER)
            {
                int size = body[3] == 0 ? 4 : 13, count = body[4];
                var codes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    long card = (uint)(body[5 + i * size] << 24 | body[6 + i * size] << 16 | body[7 + i * size] << 8 | body[8 + i * size]);
                    codes[i] = 1;
                    if (!Cards.Contains(card)) Cards.Add(card);
                }
                Log($"register {count} cards, codes {string.Join(",", codes)}, holding {Cards.Count}");
                Send(b, from, fun, (byte)(cmd | 0x80), body.Take(3).Concat(new[] { (byte)count }).Concat(codes).ToArray());
            }
            else if (fun == 0x04 && cmd == 0x10)
                Push(b, from, "cardlist.bin", Cards.Count, Cards.SelectMany(c => BitConverter.GetBytes((uint)c).Reverse().Concat(new byte[9])).ToArray());
            else if (fun == 0x04 && cmd == 0x13)
            {
                string dir = Path.Combine(Store, "name_list"), zip = Path.Combine(Store, "read.zip");
                File.Delete(zip);
                if (Directory.Exists(dir)) ZipFile.CreateFromDirectory(dir, zip, CompressionLevel.Optimal, true);
                Push(b, from, "name_list.zip", File.Exists(zip) ? JArray.Parse(File.ReadAllText(Path.Combine(dir, "conf.json"))).Count : 0,
                    File.Exists(zip) ? File.ReadAllBytes(zip) : new byte[0]);
            }
            else if (fun == 0x20 && cmd == 0x15)
            {
                string list = Path.Combine(Store, "ipcameralist.json");
                Push(b, from, "MonitorList.json", 1, File.Exists(list) ? File.ReadAllBytes(list) : Encoding.UTF8.GetBytes("[]"));
            }
            else if (fun == 0x20 && cmd == 0x04)
            {
                Send(b, from, fun, 0x84, body.Take(3).ToArray());
                var json = JObject.Parse(Encoding.UTF8.GetString(body, 3, body.Length - 3));
                var urls = json["resourcesList"] != null ? json["resourcesList"].Select(r => (string)r["fileName"])
                    : new[] { Encoding.UTF8.GetString(Convert.FromBase64String((string)json["fileName"])) };
                Run(() => Fetch(urls.ToList(), body[2]));
            }
            else Send(b, from, fun, (byte)(cmd | 0x80), new byte[0]);
        }

        void Fetch(List<string> urls, byte type)
        {
            foreach (string url in urls)
            {
                try
                {
                    byte[] data = new WebClient().DownloadData(url);
                    string name = Path.GetFileName(Uri.UnescapeDataString(new Uri(url).AbsolutePath));
                    File.WriteAllBytes(Path.Combine(Store, "resources", name), data);
                    if (type == 0x12) File.WriteAllBytes(Path.Combine(Store, "ipcameralist.json"), data);
                    Interlocked.Increment(ref Fetched);
                    Log($"fetched {url}: {data.Length} bytes");
                }
                catch (Exception e) { Log($"fetch {url} failed: {e.Message}"); }
            }
        }

        // Answers the ask, then pushes the file: start, then data chunks of 1024 bytes.
        void Push(byte[] ask, IPEndPoint to, string name, int count, byte[] file)
        {
            Send(ask, to, ask[38], (byte)(ask[39] | 0x80), new byte[] { 1 });
            Run(() =>
            {
                Thread.Sleep(300);
                Send(ask, to, 0x20, 0x02, BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(file.Length))
                    .Concat(BitConverter.GetBytes(count)).Concat(Encoding.UTF8.GetBytes(name)).ToArray());
                Thread.Sleep(300);
                int chunks = (file.Length + 1023) / 1024;
                for (int i = 0; i < chunks; i++, Thread.Sleep(2))
                    Send(ask, to, 0x20, 0x03, BitConverter.GetBytes((ushort)chunks).Concat(BitConverter.GetBytes((ushort)(i + 1)))
                        .Concat(file.Skip(i * 1024).Take(1024)).ToArray());
                Log($"sent {name}: {file.Length} bytes, {count} records");
            });
        }

        void TftpLoop()
        {
            var ep = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] rq;
                try { rq = tftp.Receive(ref ep); } catch { if (closed) return; continue; }
                if (rq.Length < 4 || rq[1] != 2) continue;
                string name = Encoding.ASCII.GetString(rq, 2, Array.IndexOf(rq, (byte)0, 2) - 2);
                var client = ep;
                Run(() => Receive(name, client));
            }
        }

        void Receive(string name, IPEndPoint client)
        {
            using (var s = new UdpClient(new IPEndPoint(((IPEndPoint)tftp.Client.LocalEndPoint).Address, 0)))
            using (var file = new MemoryStream())
            {
                s.Client.ReceiveTimeout = 5000;
                s.Send(new byte[] { 0, 4, 0, 0 }, 4, client);
                for (int block = 1; ; block++)
                {
                    byte[] d = s.Receive(ref client);
                    if (d[1] != 3 || (d[2] << 8 | d[3]) != (block & 0xFFFF)) { block--; continue; }
                    file.Write(d, 4, d.Length - 4);
                    if (d.Length < 516) { Keep(name, file.ToArray()); s.Send(new byte[] { 0, 4, d[2], d[3] }, 4, client); return; }
                    s.Send(new byte[] { 0, 4, d[2], d[3] }, 4, client);
                }
            }
        }

        // Stores the upload; name_list.cnf is decoded and unzipped into name_list/ before the last ACK goes out.
        void Keep(string name, byte[] file)
        {
            Log($"tftp {name}: {file.Length} bytes");
            File.WriteAllBytes(Path.Combine(Store, name), file);
            if (name != "name_list.cnf") return;
            string zip = Path.Combine(Store, "name_list.zip"), dir = Path.Combine(Store, "name_list"), tmp = Path.Combine(Store, "unzip");
            File.WriteAllBytes(zip, Decode(file));
            foreach (string d in new[] { dir, tmp }) if (Directory.Exists(d)) Directory.Delete(d, true);
            ZipFile.ExtractToDirectory(zip, tmp);
            Directory.Move(Directory.Exists(Path.Combine(tmp, "name_list")) ? Path.Combine(tmp, "name_list") : tmp, dir);
        }

        // Reverses TftpFile.Encrypt: 36-byte TftpDownFileModel head, 2-byte metadata length (big-endian), metadata
        // JSON (split list: startIdx, length), then the payload.
        static byte[] Decode(byte[] cnf)
        {
            int meta = cnf[36] << 8 | cnf[37];
            byte[] payload = cnf.Skip(38 + meta).ToArray();
            return JArray.Parse(Encoding.UTF8.GetString(cnf, 38, meta))
                .SelectMany(s => payload.Skip((int)s["startIdx"]).Take((int)s["length"])).ToArray();
        }

        static void Main(string[] args)
        {
            using (new Device(args.Length > 0 ? args[0] : "127.0.0.2", args.Length > 1 ? args[1] : "device"))
            {
                Log("UDP 8300 and TFTP 6973 ready");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
