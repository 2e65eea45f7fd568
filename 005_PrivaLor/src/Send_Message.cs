using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PrivaLor.Dravevio.Tool.Protocol;

namespace PrivaLor
{
    /// <summary>
    /// The UDP 8300 command channel: one UdpConfig_Connect bound to Header.localIp:8300, bound again when
    /// Header.localIp has changed since (cboLocalIP). A command is sent
    /// sendnum times, delayMs apart, until the device answers with the same function byte (38) and the
    /// sub-command byte (39) + 0x80; the answer goes to the success delegate, and the send delegate gets
    /// sendnum + 1 when all sends went unanswered.
    /// </summary>
    public class Send_Message
    {
        public class UdpBuffer
        {
            public string remoteHost;
            public string magic;
        }

        public delegate void Udp_Pack_Delegate(int sendCount);
        public delegate void Udp_Pack_ReceiveSuccess(UdpBuffer pack, string destip, byte[] buff, int len);

        public static bool isReadFinish;
        public static long fileAllLength;
        private static Send_Message instance;
        private static readonly object sync = new object();
        private readonly UdpConfig_Connect udp;
        private readonly string boundIp;

        private Send_Message()
        {
            udp = new UdpConfig_Connect(boundIp = Header.localIp, 8300);
            udp.udp_recv_delegate = Recv;
            udp.Start_recv();
        }

        public static Send_Message CreateInstance()
        {
            lock (sync)
            {
                if (instance != null && instance.boundIp != Header.localIp)
                {
                    instance.udp.Close();
                    instance = null;
                }
                return instance ?? (instance = new Send_Message());
            }
        }

        public static void CreatUdpBuff(byte[] buff, int len, string ip, int port, int sendnum, int delayMs, int seq = 0,
            Udp_Pack_Delegate fun = null, Udp_Pack_ReceiveSuccess fun_success = null)
        {
            string magic = Magic(buff[38], (byte)(buff[39] | 0x80));
            CreateInstance().udp.creat_udp_pack(ip, port, buff, len, sendnum + 1, 1, delayMs, n => fun?.Invoke(n), magic,
                (pack, destip, rbuff, rlen) => fun_success?.Invoke(new UdpBuffer { remoteHost = pack.destip, magic = pack.magic }, destip, rbuff, rlen));
        }

        private static string Magic(byte fun, byte cmd)
        {
            return fun.ToString("X2") + cmd.ToString("X2");
        }

        private void Recv(string ip, byte[] buff, int len)
        {
            if (len >= 42)
            {
                udp.remove_pack(ip, Magic(buff[38], buff[39]), ip, buff, len);
                if (buff[38] == 0x20 && (buff[39] == 0x02 || buff[39] == 0x03))
                {
                    ReceiveFile(buff, len);
                }
            }
        }

        private static string fileName;
        private static MemoryStream file;

        /// <summary>
        /// The file the device sends after a read (0x04/0x10 cards, 0x04/0x13 name list, 0x20/0x15 camera list):
        /// 0x20/0x02 start (file sequence, length, count, name), then 0x20/0x03 chunks (chunk count, chunk number,
        /// data), little-endian. The whole file goes to Resources\name; the read side hears of it off the receive
        /// thread, as UdpConfig_Connect runs the success delegates.
        /// </summary>
        private static void ReceiveFile(byte[] buff, int len)
        {
            // A chunk outside a transfer, or a start too short to hold its fields, is dropped.
            if (buff[39] == 0x02 ? len < 54 : file == null || len < 46)
                return;
            if (buff[39] == 0x02)
            {
                long sequence = BitConverter.ToInt32(buff, 42), length = BitConverter.ToInt32(buff, 46);
                int count = BitConverter.ToInt32(buff, 50);
                fileAllLength = length;
                fileName = Encoding.UTF8.GetString(buff, 54, len - 54);
                file = new MemoryStream();
                Task.Run(() => UpMulCardLoadByNet.CardCount(sequence, length, count));
            }
            else
            {
                int total = BitConverter.ToUInt16(buff, 42), num = BitConverter.ToUInt16(buff, 44);
                file.Write(buff, 46, len - 46);
                Task.Run(() => UpMulCardLoadByNet.PerformStep(total, num));
            }
            if (file.Length >= fileAllLength)
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Resources");
                File.WriteAllBytes(AppDomain.CurrentDomain.BaseDirectory + "Resources\\" + fileName, file.ToArray());
                file = null;
                isReadFinish = true;
                Task.Run(() => UpMulCardLoadByNet.ReadCard());
            }
        }
    }
}
