using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VS802_Update;
using Xunit;

namespace Intercom.Tests.VS802Update
{
    /// <summary>A V1.4 file transfer from FileTask to an in-test device on 127.0.0.2 (control 16802, data 16803).</summary>
    public class FileTaskTests
    {
        static readonly IPEndPoint Pc = new IPEndPoint(IPAddress.Loopback, 16802);

        static void Send(UdpClient from, byte[] cid, byte cmd, byte[] body)
        {
            byte[] p = cid.Concat(new byte[] { 0x84, cmd, 0, 0 }).Concat(body).ToArray();
            p[6] = (byte)p.Length;
            p = Protocol.SEND_BUFF_Modify_V10(p);
            from.Send(p, p.Length, Pc);
        }

        static byte[] Receive(UdpClient on)
        {
            IPEndPoint any = null;
            byte[] b = on.Receive(ref any);
            return Protocol.RE_BUFF_Modify_V10(b, b.Length);
        }

        [Fact]
        public void FileIsServedBlockByBlockToTheDevice()
        {
            string file = Path.GetTempFileName();
            byte[] content = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, content);
            Fs_agency.CreateInstance().creat_file_buff_list(new[] { file }.ToList());
            var done = new ManualResetEvent(false);
            Protocol.FILE_FLAG result = Protocol.FILE_FLAG.FILE_FLAG_ERRO;
            var desc = new FileTask.FILE_TASK_DESC
            {
                cid = new byte[] { 1, 2, 3, 4 }, fid = new byte[] { 7, 8 }, dest_ip = "127.0.0.2", dest_port = 16802, local_port = 16802,
                local_file_name = file, file_name = "0:app.bin", file_len = (uint)content.Length, block_size = 1024, protocol = "V1.4"
            };
            var udp = new VS802_Update.Udp_Connect("127.0.0.1", 16802);
            var device = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 16802)) { Client = { ReceiveTimeout = 5000 } };
            var data = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 16803)) { Client = { ReceiveTimeout = 5000 } };
            try
            {
                FileTask task = new FileTask(desc, udp, false, (d, r) => { result = r; done.Set(); }, (d, p) => { });
                udp.udp_recv_delegate = (ip, buff, len, port) =>
                {
                    byte[] b = Protocol.RE_BUFF_Modify_V10(buff, len);
                    var msg = b[5] == 0x81 ? FileTask.FILE_TASK_MSG_VAL.MSG_FILE_START_REPLY : b[5] == 0x03 ? FileTask.FILE_TASK_MSG_VAL.MSG_FILE_DATA_ASK : FileTask.FILE_TASK_MSG_VAL.MSG_FILE_END_ASK;
                    task.send_msg(new FileTask.FILE_TASK_MSG { msg = msg, argc = b, dest_ip = ip });
                };
                udp.start_recv();
                task.File_Task_Start();

                byte[] start = Receive(device);
                Assert.Equal(new byte[] { 0x84, 0x01 }, start.Skip(4).Take(2));
                Assert.Equal("0:app.bin", System.Text.Encoding.ASCII.GetString(start, 33, 9));
                Send(device, desc.cid, 0x81, new byte[16].Concat(desc.fid).Concat(new byte[] { 0xA3, 0x41, 1 }).ToArray());
                byte[] got = new byte[0];
                while (got.Length < content.Length)
                {
                    Send(data, desc.cid, 0x03, desc.fid.Concat(BitConverter.GetBytes(got.Length)).ToArray());
                    byte[] reply = Receive(data);
                    Assert.Equal(1, reply[10]);
                    got = got.Concat(reply.Skip(19).Take(BitConverter.ToInt32(reply, 15))).ToArray();
                }
                Send(device, desc.cid, 0x02, new byte[16].Concat(desc.fid).Concat(new byte[] { 1 }).ToArray());
                Assert.True(done.WaitOne(5000));
                Assert.Equal(content, got);
                Assert.Equal(Protocol.FILE_FLAG.FILE_FLAG_OK, result);
                Assert.Equal(0x82, Receive(device)[5]);
            }
            finally
            {
                udp.close();
                device.Close();
                data.Close();
                File.Delete(file);
            }
        }
    }
}
