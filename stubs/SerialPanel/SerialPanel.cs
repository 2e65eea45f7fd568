// Stands in for the USB keypad panel that 005 PrivaLor talks to over a serial port (19200 8N1; frame
// 55 AA len cmd dst3 src3 id data crc8, CRC-8 poly 0x81 reflected, inverted). It answers the
// handshake 0x30 with 0xB0 and the data command 0x50 with 0xD0 from address 00 02 01: erase (01 02 area),
// write a record (01 00 area L ...), count (01 03 table) and read one record (01 03 table 03 idH idL 40).
// Tests (and README runs) give it one end of a socat pty pair.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SerialPanel
{
    public class SerialPanel : IDisposable
    {
        public Dictionary<int, List<byte[]>> Areas = new Dictionary<int, List<byte[]>>();   // area -> records (L and L bytes)
        public bool BadCrc;   // sends every reply with a damaged checksum
        static readonly byte[] Addr = { 0x00, 0x02, 0x01 };
        static readonly byte[] Table = Enumerable.Range(0, 256).Select(i => { int c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? (c >> 1) ^ 0x81 : c >> 1; return (byte)c; }).ToArray();
        readonly SerialPort port;

        public SerialPanel(string path)
        {
            port = new SerialPort(path, 19200, Parity.None, 8, StopBits.One) { ReadTimeout = 500 };
            port.Open();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        static byte Crc(byte[] f)
        {
            int c = 0;
            for (int i = 0; i < f.Length - 1; i++) c = Table[c ^ f[i]];
            return (byte)(c ^ 0xFF);
        }

        byte[] Read(int n)
        {
            var b = new byte[n];
            for (int i = 0; i < n;)
                try { i += port.Read(b, i, n - i); } catch (TimeoutException) { }
            return b;
        }

        void Listen()
        {
            try
            {
                while (true)
                {
                    if (Read(1)[0] != 0x55 || Read(1)[0] != 0xAA) continue;
                    int len = Read(1)[0] & 0x7F;
                    var f = new byte[] { 0x55, 0xAA, (byte)len }.Concat(Read(len + 9)).ToArray();
                    Console.WriteLine("<- " + BitConverter.ToString(f));
                    if (Crc(f) == f[f.Length - 1]) Answer(f[3], f.Skip(7).Take(3).ToArray(), f.Skip(11).Take(len).ToArray());
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        void Answer(int cmd, byte[] to, byte[] c)
        {
            byte[] data = c;
            if (cmd == 0x50 && c.Length >= 3 && c[1] == 0x02) Areas[c[2]] = new List<byte[]>();
            else if (cmd == 0x50 && c.Length > 4 && c[1] == 0x00 && c[3] == 4 && c[4] == 0xFF) return;   // end of the list: the tool waits for no answer
            else if (cmd == 0x50 && c.Length > 3 && c[1] == 0x00) Store(c[2]).Add(c.Skip(3).ToArray());
            else if (cmd == 0x50 && c.Length == 3 && c[1] == 0x03) { int n = Store(c[2] == 18 ? 16 : c[2] + 1).Count; data = new byte[] { 1, 3, c[2], 0, (byte)(n >> 8), (byte)n }; }
            else if (cmd == 0x50 && c.Length == 7 && c[1] == 0x03) { var r = Store(c[2]).ElementAtOrDefault((c[4] << 8 | c[5]) - 1) ?? new byte[0]; data = new byte[] { 1, 3, c[2] }.Concat(r).ToArray(); }
            if (cmd == 0x50 && data == c) data = new byte[] { 1, c[1], c.Length > 2 ? c[2] : (byte)0, 0, 0, 0, 0 };   // ack; byte 6 (frame byte 17) 0x04 would mean storage full
            var f = new byte[12 + data.Length];
            f[0] = 0x55; f[1] = 0xAA; f[2] = (byte)data.Length; f[3] = (byte)(cmd | 0x80);
            to.CopyTo(f, 4); Addr.CopyTo(f, 7); f[10] = 0xAA; data.CopyTo(f, 11);
            f[f.Length - 1] = (byte)(Crc(f) ^ (BadCrc ? 0x5A : 0));
            port.Write(f, 0, f.Length);
        }

        List<byte[]> Store(int area) => Areas.TryGetValue(area, out var l) ? l : Areas[area] = new List<byte[]>();

        public void Dispose() => port.Close();

        static void Main(string[] args)
        {
            new SerialPanel(args[0]);
            Console.WriteLine($"keypad panel on {args[0]}; stop it by its pid");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
