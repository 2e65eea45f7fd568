/*
 * Sends and receives framed datagrams through a UdpClient obtained from UdpService for a local
 * port. Each frame is a 42-byte header (10-byte common head, 6-byte destination and source
 * addresses, an 8-byte random code, an 8-byte cipher derived from it, a 2-byte command and a
 * 2-byte little-endian data length) followed by the data. SendUdp transmits a frame at once and,
 * when more than one transmission is requested, queues it in sendList; a 50 ms timer pulses
 * sendList so the sender thread can resend whatever is due. Receive parses and checks incoming
 * frames and drops queued packages once a matching answer arrives. SetLocalAddr must be called
 * before Send or SendOne.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using ManagerCenter.IO;

namespace ZalraTec
{
    /// <summary>
    /// command功能码协议客户端
    /// </summary>
    public class CommandClient
    {
        #region private变量
        //发送定时器
        private Timer sendTimer;
        //发送线程
        private Thread threadSender;
        // 单播UDP客户端对象
        private UdpClient udpClinet = null;
        // 本端套接字Endpoint
        private IPEndPoint ipEndPoint = null;
        // 公共协议头
        private byte[] publicHead = new byte[10];
        // 本机MAC地址 
        private byte[] localAddr = null;
        // 是否关闭客户端
        private bool IsClientClose = false;
        // 发送队列
        private List<SendPackage> sendList = new List<SendPackage>();
        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="port">本端监听端口</param>
        /// <param name="publicHead">公共协议头</param>
        public CommandClient(int port, byte[] publicHead)
        {
            if (publicHead == null)
            {
                throw new ArgumentNullException("CommandClient publicHead", "publicHead is null");
            }

            if (publicHead.Length != 10)
            {
                throw new ProtocalException("new CommandClient ,publicHead length error");
            }
            // The same endpoint object is passed to every UdpService call and also serves as the
            // lock and wait object for Receive and Close.
            IPEndPoint point = new IPEndPoint(IPAddress.Any, port);
            try
            {
                udpClinet = UdpService.AddUdpClient(point);
                ipEndPoint = point;
                // The head is copied, so later changes to the caller's array affect neither
                // outgoing frames nor the check of incoming ones.
                Array.Copy(publicHead, this.publicHead, 10);
                //启动发送定时器
                sendTimer = new Timer(CommandSendTimer);
                // Fires at once and then every 50 ms; each callback pulses sendList, and that
                // pulse is what wakes CommandSendThread to look for due resends.
                sendTimer.Change(0, 50);
                threadSender = new Thread(CommandSendThread);
                threadSender.Start();
            }
            catch (SocketException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// After the timer is stopped, IsClientClose is set and sendList is pulsed under its lock,
        /// so the sender thread leaves its wait and exits its loop.
        /// </summary>
        public void Close()
        {
            lock (ipEndPoint)
            {
                UdpService.RemoveUdpClient(ipEndPoint);
            }
            sendTimer.Dispose();
            lock (sendList)
            {
                IsClientClose = true;
                Monitor.Pulse(sendList);
            }
        }

        /// <summary>
        /// command协议命令数据包
        /// </summary>
        public class Package
        {
            private int funCode;
            private int commandCode;
            private byte[] data;
            public byte[] SrcAddr;
            public byte[] DstAddr;


            /// <summary>
            /// command command
            /// </summary>
            public int Command
            {
                // Recombines the two codes into one value with the function code in the high byte;
                // for example, 0x20 and 0x90 give 0x2090.
                get { return (funCode << 8) + commandCode; }
            }

            /// <summary>
            /// command的功能码
            /// </summary>
            public int FunCode
            {
                get { return funCode; }
            }

            /// <summary>
            /// command的命令码
            /// </summary>
            public int CommandCode
            {
                get { return commandCode; }
            }

            /// <summary>
            /// 应用层数据
            /// </summary>
            public byte[] Data
            {
                get { return data; }
            }

            /// <summary>
            /// 构造方法
            /// </summary>
            /// <param name="data">应用层数据</param>
            /// <param name="funCode">command的功能码</param>
            /// <param name="commandCode">command的命令码</param>
            public Package(byte[] data, int funCode, int commandCode)
            {
                this.funCode = funCode;
                this.commandCode = commandCode;
                this.data = data;
            }
        }

        /// <summary>
        /// Adds resend bookkeeping to a package. reSendCount counts transmissions already made,
        /// reSendSpanTicks is the gap between them in 100 ns ticks, ticks records when the first
        /// send happened, and packBuffer, when set, is the ready frame reused for every resend.
        /// </summary>
        private class SendPackage : Package
        {
            public IPEndPoint dstPoint;
            public int reSendTimes;
            public int reSendCount;
            public int reSendSpanTicks;
            public bool autoStop;
            public byte[] packBuffer;
            public long ticks;
            public SendPackage(byte[] data, int funCode, int commandCode) :
                base(data, funCode, commandCode) { }
        }

        //command协议数据头实体
        private class CommandHead
        {
            /// <summary>
            /// Only its first 8 ASCII bytes take part in the cipher, and they are read in reverse
            /// order.
            /// </summary>
            public static string FactoryNum = "JALRATIX&DRAVEVIO"+'\0';
            public int command
            {
                // The command bytes are big-endian: commandCode[0] is the function code and
                // commandCode[1] is the command code.
                get { return (commandCode[0] << 8) + commandCode[1]; }
                set
                {
                    commandCode[0] = (byte)(value >> 8);
                    commandCode[1] = (byte)value;
                }
            }

            /// <summary>
            /// Fills randomCode in place with values from 0 to 49 and returns that same array.
            /// </summary>
            private byte[] BulidRandomCode()
            {
                Random rd = new Random();
                for (int i = 0; i < randomCode.Length; i++)
                {
                    randomCode[i] = (byte)rd.Next(0, 50);
                }

                return randomCode;
            }

            /// <summary>
            /// Each cipher byte is the random byte shifted left by one, XORed with factory byte 7 -
            /// i and truncated to a byte; for example, random 0x30 becomes 0x60 before the XOR. It
            /// writes into the cipher field and reads randomCode, so it must run after
            /// BulidRandomCode.
            /// </summary>
            private byte[] BulidCipher()
            {
                byte[] bFactory = new byte[8];
                bFactory = Encoding.ASCII.GetBytes(FactoryNum);
                for (int i = 0; i < 8; i++)
                {
                    cipher[i] = (byte)((randomCode[i] << 1) ^ bFactory[7 - i]);
                }
                return cipher;
            }

            /// <summary>
            /// Applies the same rule as BulidCipher, but to a given random code and into a new
            /// array, so Receive can recompute the expected cipher of an incoming header and
            /// compare it.
            /// </summary>
            public static byte[] GetCipher(byte[] randomCode)
            {
                byte[] bFactory = new byte[8];
                bFactory = Encoding.ASCII.GetBytes(FactoryNum);
                byte[] aa = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    aa[i] = (byte)((randomCode[i] << 1) ^ bFactory[7 - i]);
                }

                return aa;
            }

            /// <summary>
            /// Unlike command, the length is stored little-endian: 300 is stored as 0x2C, 0x01.
            /// </summary>
            public int dataLen
            {
                get { return (datLen[1] << 8) + datLen[0]; }
                set
                {
                    datLen[0] = (byte)value;
                    datLen[1] = (byte)(value >> 8);
                }
            }

            /// <summary>
            /// The sum of the field array lengths. With the default sizes this is 10 + 6 + 6 + 8 +
            /// 8 + 2 + 2 = 42 bytes, which is also the offset where the data starts.
            /// </summary>
            public int headerLen
            {
                get
                {
                    return PublicHead.Length + srcAddr.Length +
                        dstAddr.Length + randomCode.Length +
                        cipher.Length + commandCode.Length +
                        datLen.Length;
                }
            }

            /// <summary>
            /// 获取协议头的二进制数据
            /// </summary>
            public byte[] udpHeadByte
            {
                // Writes the fields in wire order and generates a fresh random code and cipher on
                // every read. GetBuffer returns the stream's internal array, which may be longer
                // than headerLen, so callers copy only headerLen bytes.
                get
                {
                    byte[] udpHead = new byte[headerLen];
                    MemoryStream ms = new MemoryStream();

                    if (isHeadBulidByDat)
                    {
                        ms.Write(PublicHead, 0, PublicHead.Length);
                    }
                    else
                    {
                        ms.Write(PublicHead, 0, PublicHead.Length);
                    }

                    // The destination address precedes the source address, and the parsing
                    // constructor reads them in the same order.
                    ms.Write(dstAddr, 0, dstAddr.Length);
                    ms.Write(srcAddr, 0, srcAddr.Length);
                    ms.Write(BulidRandomCode(), 0, randomCode.Length);
                    ms.Write(BulidCipher(), 0, cipher.Length);
                    ms.Write(commandCode, 0, commandCode.Length);
                    ms.Write(datLen, 0, datLen.Length);

                    return ms.GetBuffer();
                }
            }

            public byte[] PublicHead = new byte[10]
            {
			    0x47,0x56,0x53,0x47,0x56,0x53,
			    0xA5,0xA5,0xA5,0xA5
            };
            public bool isHeadBulidByDat = false;
            public byte[] srcAddr = new byte[6];
            public byte[] dstAddr = new byte[6]
            {
			    0xFF,0xFF,0xFF,0xFF,0xFF,0xFF
            };
            public byte[] commandCode = new byte[2];
            public byte[] randomCode = new byte[8];
            public byte[] cipher = new byte[8];
            private byte[] datLen = new byte[2];

            /// <summary>
            /// Parses a received frame. If the frame is shorter than the header, every field keeps
            /// its default and isHeadBulidByDat stays false, which Receive treats as an invalid
            /// frame.
            /// </summary>
            public CommandHead(byte[] dat)
            {
                if (dat.Length < headerLen)
                    return;

                int index = 0;
                Array.Copy(dat, index, PublicHead, 0, PublicHead.Length);
                index += PublicHead.Length;

                Array.Copy(dat, index, dstAddr, 0, dstAddr.Length);
                index += dstAddr.Length;

                Array.Copy(dat, index, srcAddr, 0, srcAddr.Length);
                index += srcAddr.Length;

                Array.Copy(dat, index, randomCode, 0, randomCode.Length);
                index += randomCode.Length;

                Array.Copy(dat, index, cipher, 0, cipher.Length);
                index += cipher.Length;

                Array.Copy(dat, index, commandCode, 0, commandCode.Length);
                index += commandCode.Length;

                Array.Copy(dat, index, datLen, 0, datLen.Length);
                index += datLen.Length;

                // Set only after every field has been copied, marking the header as parsed from
                // received data.
                isHeadBulidByDat = true;
            }

            public CommandHead() { }
        }

        /// <summary>
        /// 接收command协议数据包
        /// </summary>
        /// <returns>command协议数据包</returns>
        public Package Receive(ref IPEndPoint point)
        {
            UdpService.UdpClientRecv recv;
            bool flag;
            CommandHead commandHead;
            Package package;
            while (true)
            {
                flag = false;
                // StartReceive is called and the thread then waits on ipEndPoint's monitor. It
                // resumes only after that monitor is pulsed, and recv is inspected afterwards.
                lock (ipEndPoint)
                {
                    recv = UdpService.StartReceive(ipEndPoint);
                    Monitor.Wait(ipEndPoint);
                }

                // Every path returns on the first wakeup: the package when all checks pass,
                // otherwise null. Callers must therefore expect null for malformed or foreign
                // frames as well as for a wakeup without data.
                if (recv != null && recv.data != null)
                {
                    commandHead = new CommandHead(recv.data);
                    if (!commandHead.isHeadBulidByDat)
                    {
                        flag = true;
                    }

                    package = null;

                    if (!flag)
                    {

                        // A frame whose common head differs from this client's head is rejected.
                        for (int i = 0; i < publicHead.Length; i++)
                        {
                            if (commandHead.PublicHead[i] != publicHead[i])
                            {
                                flag = true;
                                break;
                            }
                        }

                        /************************新的正常校验******************************/

                        byte[] cipher = CommandHead.GetCipher(commandHead.randomCode);
                        // The frame's cipher must equal the one recomputed from its own random
                        // code.
                        for (int i = 0; i < 8; i++)
                        {
                            if (commandHead.cipher[i] != cipher[i])
                            {
                                flag = true;
                                break;
                            }
                        }

                        // This step runs whether or not the head and cipher checks passed. An
                        // answer stops resends of the first queued autoStop package whose function
                        // code matches and whose command code plus 0x80 equals the received one;
                        // for example, a package sent as 0x2010 is removed by an answer 0x2090.
                        // The removal inside foreach is followed straight away by break, so the
                        // enumeration does not continue.
                        lock (sendList)
                        {
                            foreach (SendPackage p in sendList)
                            {
                                if (p.FunCode == commandHead.commandCode[0] && p.CommandCode + 0x80 == commandHead.commandCode[1] && p.autoStop)
                                {
                                    sendList.Remove(p);
                                    break;
                                }
                            }
                        }

                        // The declared length must fit in the bytes after the header: a 50-byte
                        // datagram with a 42-byte header allows dataLen up to 8. Trailing bytes
                        // beyond dataLen are ignored.
                        if (commandHead.dataLen > recv.data.Length - commandHead.headerLen)
                        {
                            flag = true;
                        }
                        else
                        {
                            byte[] commandData = new byte[commandHead.dataLen];
                            Array.Copy(recv.data, commandHead.headerLen, commandData, 0, commandHead.dataLen);

                            package = new Package(commandData, commandHead.commandCode[0], commandHead.commandCode[1]);
                            package.DstAddr = commandHead.dstAddr;
                            package.SrcAddr = commandHead.srcAddr;

                            // point is updated whenever the length check passes, even when an
                            // earlier check already set flag and null is returned.
                            point = recv.ipEndPoint;
                        }
                    }

                    if (!flag)
                    {
                        return package;
                    }
                    return null;
                }
                else
                {
                    // A wakeup without data is logged and also yields null.
                    LogWrite.Add_log_unusual("异常：if (recv != null && recv.data != null)不成立造成返回为null");
                    return null;
                }
            }
        }

        /// <summary>
        /// 发送线程发送方法
        /// </summary>
        private void CommandSendThread()
        {
            // Loops until IsClientClose is set. Each pass waits on sendList until it is pulsed by
            // the timer every 50 ms or by Close, then sends every due package while still holding
            // the lock.
            while (!IsClientClose)
            {
                lock (sendList)
                {
                    if (IsClientClose)
                    {
                        break;
                    }
                    Monitor.Wait(sendList);

                    for (int i = 0; i < sendList.Count; i++)
                    {
                        // A package is due once elapsed ticks divided by the span reach
                        // reSendCount. With reSendSpan 300 ms (3,000,000 ticks) and reSendCount
                        // starting at 1, the second send happens at 300 ms or later and the third
                        // at 600 ms or later, checked at the timer's 50 ms granularity.
                        if ((DateTime.UtcNow.Ticks - sendList[i].ticks) / sendList[i].reSendSpanTicks < sendList[i].reSendCount)
                        {//未到指定的发送周期
                            continue;
                        }
                        // A cached frame is resent unchanged; without a cache the frame is
                        // rebuilt, which gives it a new random code and cipher.
                        if (sendList[i].packBuffer != null)
                        {
                            UdpService.StartSend(ipEndPoint, sendList[i].dstPoint, sendList[i].packBuffer);
                        }
                        else
                        {
                            //将command数据包转换为二进制Buffer
                            byte[] buffer = GetUdpPackArray(sendList[i]);
                            UdpService.StartSend(ipEndPoint, sendList[i].dstPoint, buffer);
                        }
                        sendList[i].reSendCount++;
                        // After reSendTimes transmissions in total, counting the first one made by
                        // SendUdp, the package leaves the queue. The i-- keeps the index on the
                        // element that moved into the removed slot.
                        if (sendList[i].reSendCount >= sendList[i].reSendTimes)
                        {//发送次数完成
                            sendList.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 定时器回调方法
        /// </summary>
        /// <param name="state">状态</param>
        private void CommandSendTimer(Object state)
        {
            // Only wakes the sender thread; the decision about what is due is made there.
            lock (sendList)
            {
                Monitor.Pulse(sendList);
            }
            return;
        }

        /// <summary>
        /// 将command数据包转换为二进制Buffer
        /// </summary>
        /// <param name="sendPackage">command数据包</param>
        /// <returns>二进制Buffer</returns>
        private byte[] GetUdpPackArray(SendPackage sendPackage)
        {
            // Starts from a default header and overwrites the head, both addresses and the command
            // bytes with this client's head and the package's values. The arrays are assigned by
            // reference, not copied.
            CommandHead commandHead = new CommandHead();

            commandHead.PublicHead = publicHead;
            commandHead.srcAddr = sendPackage.SrcAddr;
            commandHead.dstAddr = sendPackage.DstAddr;
            commandHead.commandCode[0] = (byte)sendPackage.FunCode;
            commandHead.commandCode[1] = (byte)sendPackage.CommandCode;

            // A null Data is sent as an empty body with length 0.
            if (sendPackage.Data == null)
            {
                commandHead.dataLen = 0;
            }
            else
            {
                commandHead.dataLen = sendPackage.Data.Length;
            }

            byte[] udphead = commandHead.udpHeadByte;

            // The frame is the header followed by the data; for 10 data bytes and the default
            // sizes that is 52 bytes.
            byte[] packBulider = new byte[commandHead.headerLen + commandHead.dataLen];
            Array.Copy(udphead, 0, packBulider, 0, commandHead.headerLen);

            if (sendPackage.Data != null)
            {
                Array.Copy(sendPackage.Data, 0, packBulider, commandHead.headerLen, sendPackage.Data.Length);
            }

            return packBulider;
        }

        /// <summary>
        /// 发送command数据包
        /// </summary>
        /// <param name="dstPoint">目的端点</param>
        /// <param name="srcAddr">源物理地址</param>
        /// <param name="dstAddr">目的物理地址</param>
        /// <param name="command">command编码</param>
        /// <param name="data">应用层数据</param>
        /// <param name="reSendTimes">重发次数</param>
        /// <param name="reSendSpan">重发周期(毫秒)</param>
        /// <param name="bufferEnable">重发是否支持二进制数据缓存，非内容改变命令使用可提高效率，但内部有一定的延时，数据更改无法立即反应到发送中。</param>
        /// <param name="autoStop">是否在收到应答包后自动停止发送重发包</param>
        private void SendUdp(IPEndPoint dstPoint, byte[] srcAddr, byte[] dstAddr, int command, byte[] data,
            int reSendTimes, int reSendSpan, bool autoStop, bool bufferEnable)
        {
            // After the argument checks, the package is sent once immediately. reSendTimes counts
            // that first send, so a value of 1 or less never queues the package.
            if (dstPoint == null || srcAddr == null || dstAddr == null)
            {
                throw new ArgumentNullException("SendUdp", "arg is null");
            }

            // The 16-bit command is split into a function code (high byte) and a command code (low
            // byte): 0x2010 gives 0x20 and 0x10.
            SendPackage sendPackage = new SendPackage(data, command >> 8, command & 0xFF);
            sendPackage.SrcAddr = srcAddr;
            sendPackage.DstAddr = dstAddr;
            sendPackage.dstPoint = dstPoint;
            sendPackage.reSendTimes = reSendTimes;
            sendPackage.reSendCount = 1;
            // Converts milliseconds to 100 ns ticks: 300 ms becomes 3,000,000.
            sendPackage.reSendSpanTicks = reSendSpan * 1000 * 10;
            sendPackage.autoStop = autoStop;

            byte[] buffer = GetUdpPackArray(sendPackage);
            UdpService.StartSend(ipEndPoint, dstPoint, buffer);
            if (reSendTimes > 1)
            {
                // The resend clock starts after the first send, and later sends are timed from
                // this value.
                sendPackage.ticks = DateTime.UtcNow.Ticks;
                if (bufferEnable)
                {
                    // With bufferEnable, the first frame, including its random code and cipher, is
                    // reused for every resend.
                    sendPackage.packBuffer = buffer;
                }
                lock (sendList)
                {
                    sendList.Add(sendPackage);
                }
            }
        }

        /// <summary>
        /// 发送带应答的command数据包
        /// </summary>
        /// <param name="dstPoint">目的端点</param>
        /// <param name="dstAddr">目的物理地址</param>
        /// <param name="command">command编码</param>
        /// <param name="data">应用层数据</param>
        public void Send(IPEndPoint dstPoint, byte[] dstAddr, int command, byte[] data)
        {
            if (localAddr == null)
            {
                throw new ArgumentNullException("Send localAddr", "localAddr is null");
            }

            if (localAddr.Length != 6)
            {
                throw new ProtocalException("Send ,localAddr length error");
            }
            // Three transmissions 300 ms apart with the frame cached, stopped early by a matching
            // answer.
            SendUdp(dstPoint, localAddr, dstAddr, command, data, 3, 300, true, true);
        }

        public void SendOne(IPEndPoint dstPoint, byte[] dstAddr, int command, byte[] data)
        {
            if (localAddr == null)
            {
                throw new ArgumentNullException("Send localAddr", "localAddr is null");
            }

            if (localAddr.Length != 6)
            {
                throw new ProtocalException("Send ,localAddr length error");
            }
            // A single transmission. Because reSendTimes is 1 the package is never queued, so
            // autoStop has no effect.
            SendUdp(dstPoint, localAddr, dstAddr, command, data, 1, 300, true, true);
        }

        /// <summary>
        /// 设置源物理地址
        /// </summary>
        /// <param name="localAddr">物理地址</param>
        public void SetLocalAddr(byte[] localAddr)
        {
            if (localAddr == null)
            {
                throw new ArgumentNullException("SetLocalAddr localAddr", "localAddr is null");
            }

            if (localAddr.Length != 6)
            {
                throw new ProtocalException("SetLocalAddr ,localAddr length error");
            }

            // The array is kept by reference and used as the source address of every later frame.
            this.localAddr = localAddr;
        }
    }
}
