// Stand-in for the public Tftp.Net library, which the registry here does not serve: a small working
// RFC 1350 client with the members 005's DowMulNameLoadByNet calls. Upload(name).Start(stream) sends a
// write request (octet mode), then the stream in 512-byte DATA blocks, each resent up to 5 times until its
// ACK comes from the server's transfer port; progress, finish and error are reported through the events.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tftp.Net
{
    public delegate void TftpProgressHandler(ITftpTransfer transfer, TftpTransferProgress progress);
    public delegate void TftpEventHandler(ITftpTransfer transfer);
    public delegate void TftpErrorHandler(ITftpTransfer transfer, TftpTransferError error);

    public class TftpTransferProgress
    {
        public long TransferredBytes { get; set; }
        public long TotalBytes { get; set; }
        public override string ToString() { return TransferredBytes + "/" + TotalBytes + " bytes"; }
    }

    public class TftpTransferError
    {
        public string Message { get; set; }
        public override string ToString() { return Message; }
    }

    public interface ITftpTransfer
    {
        event TftpProgressHandler OnProgress;
        event TftpEventHandler OnFinished;
        event TftpErrorHandler OnError;
        string Filename { get; }
        void Start(Stream data);
    }

    public class TftpClient
    {
        private readonly IPEndPoint server;

        public TftpClient(IPAddress ip, int port) { server = new IPEndPoint(ip, port); }

        public ITftpTransfer Upload(string filename) { return new Transfer(server, filename); }

        private class Transfer : ITftpTransfer
        {
            public event TftpProgressHandler OnProgress;
            public event TftpEventHandler OnFinished;
            public event TftpErrorHandler OnError;
            public string Filename { get; }
            private readonly IPEndPoint server;

            public Transfer(IPEndPoint server, string filename) { this.server = server; Filename = filename; }

            public void Start(Stream data) { Task.Run(() => Run(data)); }

            private void Run(Stream data)
            {
                try
                {
                    using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                    {
                        udp.Client.ReceiveTimeout = 2000;
                        byte[] name = Encoding.ASCII.GetBytes(Filename + "\0octet\0");
                        byte[] packet = new byte[2 + name.Length];
                        packet[1] = 2;
                        Array.Copy(name, 0, packet, 2, name.Length);
                        IPEndPoint peer = server;
                        long sent = 0, total = data.Length;
                        int len = 512;
                        for (ushort block = 0; ; block++)
                        {
                            peer = SendUntilAck(udp, packet, peer, block);
                            if (block > 0)
                            {
                                sent += len;
                                OnProgress?.Invoke(this, new TftpTransferProgress { TransferredBytes = sent, TotalBytes = total });
                                if (len < 512) break;
                            }
                            byte[] buf = new byte[512];
                            len = data.Read(buf, 0, 512);
                            packet = new byte[4 + len];
                            packet[1] = 3;
                            packet[2] = (byte)((block + 1) >> 8);
                            packet[3] = (byte)(block + 1);
                            Array.Copy(buf, 0, packet, 4, len);
                        }
                    }
                    OnFinished?.Invoke(this);
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(this, new TftpTransferError { Message = ex.Message });
                }
            }

            private static IPEndPoint SendUntilAck(UdpClient udp, byte[] packet, IPEndPoint peer, ushort block)
            {
                for (int tries = 0; tries < 5; tries++)
                {
                    udp.Send(packet, packet.Length, peer);
                    try
                    {
                        while (true)
                        {
                            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] r = udp.Receive(ref from);
                            if (r.Length >= 4 && r[1] == 5)
                                throw new IOException("TFTP error " + r[3] + ": " + Encoding.ASCII.GetString(r, 4, r.Length - 4).TrimEnd('\0'));
                            if (r.Length >= 4 && r[1] == 4 && ((r[2] << 8) | r[3]) == block)
                                return from;
                        }
                    }
                    catch (SocketException) { }
                }
                throw new TimeoutException("TFTP: no ACK for block " + block);
            }
        }
    }
}
