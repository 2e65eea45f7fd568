/*
 * Owns one process-wide serial link to a panel device and the framing used on it. A setup method
 * (setSerialPort, ResetSerialPort, or getTruePort, which tries each COM name from getPortList)
 * first closes any earlier link. It then opens the shared static port at 19200 baud 8N1, raises
 * the shared m_Cango flag, starts a reader thread on run, sends a handshake through sendMsg and
 * waits for the matching reply through AssignProtocol_M. The reader thread rebuilds incoming
 * frames byte by byte, checks their CRC and hands good ones to putCode, where callers look up
 * replies by code. Every send goes through the static sendMsg overloads, which build 0x55 0xAA
 * frames with the shared SrcAddr and a trailing CRC. closePort clears the flag that ends the
 * reader loop, waits 100 ms and then closes the port.
 */
using System;
using System.Collections.Generic;
using PrivaLor.Dravevio.Global;
using PrivaLor.Dravevio.Tool.Common;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using PrivaLor.Model;
using System.Security.Cryptography;
using System.Linq;
using System.Management;
namespace PrivaLor.Dravevio.Tool.Protocol
{
    public class SerialOperate
    {
        /// <summary>
        /// Reader thread from the latest start(). It is only a handle: the loop in run ends when
        /// m_Cango goes false, not when this field is cleared.
        /// </summary>
        private static Thread mythread;
        /// <summary>
        /// Receives each CRC-checked frame that run assembles, through putCode.
        /// </summary>
        private AssignProtocol_M aProtocol = new AssignProtocol_M();
        /// <summary>
        /// WMI query over all Plug and Play devices; getPortList uses it to find device names that
        /// contain a COM port.
        /// </summary>
        private ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
        public static SerialOperate Comm = new SerialOperate();
        /// <summary>
        /// One port shared by every instance and every static send. Each setup method reconfigures
        /// this object in place rather than replacing it.
        /// </summary>
        public static SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Name of the port last set up; the send logs use it as a prefix.
        /// </summary>
        public static String str_Com = "";
        /// <summary>
        /// Run flag of the reader loop. It is set true before start() and cleared by closePort or
        /// by a read failure.
        /// </summary>
        private static bool m_Cango = false;
        #region Constructors

        public SerialOperate()
        {
        }
        /// <summary>
        /// Opens and handshakes right away; the result code from setSerialPort is discarded here.
        /// </summary>
        public SerialOperate(string comm)
        {
            setSerialPort(comm);
        }
        #region ObjectOperate

        /// <summary>
        /// Each call creates a new reader thread and does not join an earlier one. The flag must
        /// already be true, otherwise run leaves its loop at once.
        /// </summary>
        public void start()
        {
            mythread = new Thread(run);
            mythread.Priority = ThreadPriority.Highest;
            mythread.Start();
        }
        /// <summary>
        /// Only drops the thread reference; it does not interrupt or wait for the thread.
        /// </summary>
        public static void Stop()
        {
            if (mythread != null)
            {
                mythread = null;
            }
        }
        public string getPortList()
        {
            List<string> portList = new List<string>();

            // Enumerates every PnP device on each call; only those whose Name contains "(COM" are
            // kept.
            var collection = mos.Get();
            foreach (var device in collection)
            {
                if (device.Properties["Name"].Value != null && device.Properties["Name"].Value.ToString().Contains("(COM"))
                {
                    var attr = device.Properties["Name"].Value.ToString();
                    int index = attr.LastIndexOf('(');
                    // Takes the text between the last '(' and the final character, assuming the
                    // name ends with ')'. Example: "USB Serial Port (COM3)" has length 22 and its
                    // last '(' at 16, so Substring(17, 4) gives "COM3".
                    var comName = attr.Substring(index + 1, attr.Length - index - 2);
                    portList.Add(comName);
                }
            }
            // Comma-joined. With no ports this is the empty string, which getTruePort skips after
            // splitting.
            return String.Join(",", portList);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="PortName">
        ///  0 串口遗失
        /// -1 未知
        /// -2 串口正被其他程序使用
        /// -3 配置失败
        /// 1  成功
        /// </param>
        /// <returns></returns>
        public int setSerialPort(string PortName)
        {
            // Stops any running reader and closes the shared port before it is reconfigured,
            // because SerialPort does not allow PortName to change while the port is open.
            closePort();
            byte[] SendMsg;
            CodeStruct aCode;
            try
            {
                string originalPortName = PortName;
                serialPort.PortName = originalPortName;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.One;
                serialPort.BaudRate = 19200;
                serialPort.DataBits = 8;
                serialPort.RtsEnable = false;
                serialPort.Encoding = System.Text.Encoding.ASCII;
                serialPort.DiscardNull = false;
                serialPort.ReceivedBytesThreshold = 1;
                // Infinite timeouts make ReadByte in run block until a byte arrives, and make
                // Write wait as long as needed.
                serialPort.ReadTimeout = int.MaxValue;
                serialPort.ReadBufferSize = 1024 * 4;
                serialPort.WriteBufferSize = 1024 * 2;
                serialPort.WriteTimeout = int.MaxValue;
                serialPort.Open();
                serialPort.Open();
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();     
            }
            catch (UnauthorizedAccessException e)
            {
                // -2 means the port is held by another process (UnauthorizedAccessException).
                return -2;
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so its catch must
                // stay above that one. Both return -1 for an invalid setting or port name.
                return -1;
            }
            catch (System.ArgumentException e)
            {
                return -1;
            }
            catch (System.IO.IOException exc)
            {
                // -1 also covers an I/O error while opening.
                return -1;
            }
            catch (InvalidOperationException e)//串口已经被使用
            {
            }
            catch (Exception e)
            {
                // 0  串口遗失，配置呼出的时候一般会发生
                closePort();
                // Any other failure closes the port again and returns 0.
                return 0;
            }

            // Reached after a clean open and also after the empty InvalidOperationException catch,
            // so setup goes on to the handshake in both cases. The flag is raised before start()
            // so that the new reader loop runs.
            setM_Cango(true);
            setStr_Com(PortName);
            start();
            // Handshake payload of eight fixed bytes, sent as command 0x30 to the current
            // WelnonorCMD.DestAdd.
            SendMsg = new byte[8];
            SendMsg[0] = 0x55;
            SendMsg[1] = 0x41;
            SendMsg[2] = 0x52;
            SendMsg[3] = 0x54;
            SendMsg[4] = 0x54;
            SendMsg[5] = 0x45;
            SendMsg[6] = 0x53;
            SendMsg[7] = 0x54;
            sendMsg(0x30, WelnonorCMD.DestAdd, SendMsg);
            // Waits for a frame with code 0xB0 (0x30 with the top bit set), passing 600 and the
            // current timestamp. Null means no matching reply arrived.
            aCode = AssignProtocol_M.getKeyValue(0xB0, 600, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
            if (aCode == null)
            {
                //  串口连接到键口面板上了，但是没有配置成功,串口号存在
                closePort();
                setM_Cango(false);
                // -3 means the port opened but nothing answered the handshake; the port is closed
                // and the reader stopped.
                return -3;
            }
            // On 1 the port stays open and the reader thread keeps running for later exchanges.
            return 1;
        }

        /// <summary>
        /// Same as setSerialPort(string) except that the handshake goes to the given address
        /// instead of WelnonorCMD.DestAdd.
        /// </summary>
        public int setSerialPort(string PortName, byte[] DestAdd)
        {
            closePort();
            byte[] SendMsg;
            CodeStruct aCode;
            try
            {
                string originalPortName = PortName;
                serialPort.PortName = originalPortName;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.One;
                serialPort.BaudRate = 19200;
                serialPort.DataBits = 8;
                serialPort.RtsEnable = false;
                serialPort.Encoding = System.Text.Encoding.ASCII;
                serialPort.DiscardNull = false;
                serialPort.ReceivedBytesThreshold = 1;
                serialPort.ReadTimeout = int.MaxValue;
                serialPort.ReadBufferSize = 1024 * 4;
                serialPort.WriteBufferSize = 1024 * 2;
                serialPort.WriteTimeout = int.MaxValue;
                serialPort.Open();
                serialPort.Open();
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }

            catch (UnauthorizedAccessException e)
            {
                //  串口正被其他程序使又(SerialPort...)
                return -2;
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                // 输入路的值无效
                return -1;
            }
            catch (System.ArgumentException e)
            {
                //  端口的值无效
                return -1;
            }
            catch (System.IO.IOException exc)
            {
                // 端口处于无效状态
                return -1;
            }
            catch (InvalidOperationException e)//串口已经被使用
            {
            }
            catch (Exception e)
            {
                // 0  串口遗失，配置呼出的时候一般会发生
                closePort();
                return 0;
            }

            setM_Cango(true);
            setStr_Com(PortName);
            start();
            SendMsg = new byte[8];
            SendMsg[0] = 0x55;
            SendMsg[1] = 0x41;
            SendMsg[2] = 0x52;
            SendMsg[3] = 0x54;
            SendMsg[4] = 0x54;
            SendMsg[5] = 0x45;
            SendMsg[6] = 0x53;
            SendMsg[7] = 0x54;
            // DestAdd is copied into bytes 4..6 of the frame, so it is expected to hold three
            // bytes.
            sendMsg(0x30, DestAdd, SendMsg);
            aCode = AssignProtocol_M.getKeyValue(0xB0, 600, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
            if (aCode == null)
            {
                closePort();
                setM_Cango(false);
                return -3;
            }
            return 1;
        }
        /// <summary>
        /// 2013-6-26用于配置页面进入界面时判断COM端口号自动匹配成功并且返回端口号函数
        /// </summary>
        /// <returns></returns>
        public string getTruePort()
        {
            string ComPort = "";
            // Tries ports in WMI order. Each attempt begins by closing the previous one, so only a
            // port that answers is left open.
            string[] portList = getPortList().Split(',');
            for (int i = 0; i < portList.Length; i++)
            {
                if (portList[i] == null || portList[i].Equals(""))
                {
                    continue;
                }
                else
                {
                    // A full open and handshake for each candidate, so a port that never answers
                    // still costs the whole reply wait.
                    int result = setSerialPort(portList[i]);
                    if (result == 1)
                    {
                        ComPort = portList[i];
                        return ComPort;
                    }
                }
            }
            // Empty string when no port returned 1.
            return ComPort;
        }
        #region close

        /// <summary>
        /// Order matters: the flag is cleared first so the reader loop will not go on, and 100 ms
        /// pass before Close. It can be called when nothing is open, since it only closes a port
        /// that is open.
        /// </summary>
        public static void closePort()
        {
            try
            {
                Stop();
                setM_Cango(false);
                try
                {
                    Thread.Sleep(100);
                }
                catch (Exception e)
                {
                }
                if (serialPort != null)
                {
                    try
                    {
                    }
                    catch (Exception e)
                    {
                    }
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; closePort never throws to its caller.
                LogWrite.Add_log_unusual(e.StackTrace);
            }
        }

        #endregion

        #region 校验函数

        /// <summary>
        /// One table step of the running CRC used by run: new value = crcdata[(crc XOR byte) &amp;
        /// 0xFF]. Starting from 0 and feeding every byte except the last gives the same value as
        /// the array overload has before its final XOR.
        /// </summary>
        public static int getcrc8(int crcValue, int rbyte)
        {
            int value = 0;
            value = crcValue ^ rbyte;
            value &= 0xff;
            return crcdata[value] & 0xff;
        }

        /// <summary>
        /// Frame CRC: runs the table over every byte except the last (the slot the result goes
        /// into), then XORs with 255. Example: for a one-byte array the loop body never runs and
        /// the result is 0 ^ 255 = 255.
        /// </summary>
        public static byte getcrc8(byte[] crcstr)
        {
            int i;
            int crcValue = 0;
            for (i = 0; i < crcstr.Length - 1; i++)
            {
                crcValue ^= (crcstr[i] & 0xff);
                crcValue = crcdata[crcValue];
            }
            crcValue ^= 255;
            return (byte)crcValue;
        }

        /// <summary>
        /// 256-entry lookup table indexed by (crc XOR byte); the sending side and the parser in run
        /// both step through it.
        /// </summary>
        private static readonly int[] crcdata = new int[]{
        0,  254,  255,  1,    253,  3,    2,    252,  249,  7,    6,    248,  4, 
        250,  251,  5,    241,  15,   14,   240,  12,   242,  243,  13,   8,    246, 
        247,  9,    245,  11,   10,   244,  225,  31,   30,   224,  28,   226,  227, 
        29,   24,   230,  231,  25,   229,  27,   26,   228,  16,   238,  239,  17, 
        237,  19,   18,   236,  233,  23,   22,   232,  20,   234,  235,  21,   193, 
        63,   62,   192,  60,   194,  195,  61,   56,   198,  199,  57,   197,  59, 
        58,   196,  48,   206,  207,  49,   205,  51,   50,   204,  201,  55,   54, 
        200,  52,   202,  203,  53,   32,   222,  223,  33,   221,  35,   34,   220, 
        217,  39,   38,   216,  36,   218,  219,  37,   209,  47,   46,   208,  44, 
        210,  211,  45,   40,   214,  215,  41,   213,  43,   42,   212,  129,  127, 
        126,  128,  124,  130,  131,  125,  120,  134,  135,  121,  133,  123,  122, 
        132,  112,  142,  143,  113,  141,  115,  114,  140,  137,  119,  118,  136, 
        116,  138,  139,  117,  96,   158,  159,  97,   157,  99,   98,   156,  153, 
        103,  102,  152,  100,  154,  155,  101,  145,  111,  110,  144,  108,  146, 
        147,  109,  104,  150,  151,  105,  149,  107,  106,  148,  64,   190,  191, 
        65,   189,  67,   66,   188,  185,  71,   70,   184,  68,   186,  187,  69,   177, 
        79,   78,   176,  76,   178,  179,  77,   72,   182,  183,  73,   181,  75, 
        74,   180,  161,  95,   94,   160,  92,   162,  163,  93,   88,   166,  167, 
        89,   165,  91,   90,   164,  80,   174,  175,  81,   173,  83,   82,   172, 
        169,  87,   86,   168,  84,   170,  171,  85,
    };

        #endregion

        //处理获得的数据，当获得一帧完整的数据后为此帧数据的内容设置键名，键值；并放入缓存中等待取走
        public void run()
        {
            // Parser state: index is the expected frame length (-1 until the length byte is read),
            // ii is the 1-based count of bytes in the current frame, and getcrc is the running
            // CRC. is0155 records that a 0x55 start byte was seen, isFlagCode that the second
            // header byte was accepted, and iscodestart that the frame began 0x55 0xFF.
            int index = -1;
            int ii = 0;
            int getcrc = 0;
            bool is0155 = false;
            bool iscodestart = false;
            bool isFlagCode = false;
            // Initial buffer only. The first length byte replaces it with a buffer of exactly the
            // frame size, and 0x55 0xFF frames write into whatever buffer is current.
            byte[] codebuffer = new byte[271];
            // DateTime ticks are 100 ns, so Ticks * 100 is in nanoseconds.
            long lasttime = DateTime.Now.Ticks * 100;
            while (getM_Cango())
            {
                try
                {
                    #region 从串口循环读取每个字节
                    // Blocks until a byte arrives, because the read timeout is infinite; a -1
                    // result is skipped.
                    int bye = serialPort.ReadByte();
                    if (bye == -1) continue;
                   #endregion
                    #region 计算上一个字节到当前字节之间的时间差
                    long nowtime = DateTime.Now.Ticks * 100;
                    long diff = nowtime - lasttime;
                    lasttime = nowtime;
                    // diff / 1000000 is in milliseconds. A pause longer than 250 ms between bytes
                    // drops any partial frame and restarts the header search. Example: a 300 ms
                    // gap is 300,000,000 ns, which divides to 300 > 250.
                    if (diff / 1000000 > 250)
                    {
                        isFlagCode = false;
                        index = -1;
                        ii = 0;
                        getcrc = 0;
                        is0155 = false;
                    }
                    #endregion

                    // ii now counts the current byte, so a complete frame ends when ii equals
                    // index.
                    ii++;
                    if (!isFlagCode)
                    {
                        if (!is0155)
                        {
                            // 0x55 starts a candidate frame and resets the CRC, which covers the
                            // header bytes too.
                            if (0x55 == bye)
                            {
                                is0155 = true;
                                getcrc = 0;
                            }
                            else
                            {
                                ii = 0;
                            }

                        }
                        else
                        {
                            // 0x55 0xAA marks a data frame whose length comes in the next byte.
                            if (0xaa == bye)
                            {
                                isFlagCode = true;
                                index = -1;
                            }
                            else if (0xff == bye)
                            {
                                // 0x55 0xFF marks a fixed five-byte frame: index is 5 and the
                                // following bytes go straight into codebuffer from position 2.
                                isFlagCode = true;
                                iscodestart = true;
                                index = 5;
                            }
                            else if (0x55 == bye)
                            {
                                // A repeated 0x55 is taken as a new first byte, so ii restarts at
                                // 1.
                                is0155 = true;
                                getcrc = 0;
                                ii = 1;
                            }
                            else
                            {
                                is0155 = false;
                                ii = 0;
                            }
                        }
                        // Header bytes are folded into the CRC after they have been checked.
                        getcrc = getcrc8(getcrc, bye);
                    }
                    else
                    {
                        
                        if (-1 == index)
                        {
                            // Frame length is the low 7 bits of the length byte plus 12 (11 header
                            // bytes and 1 CRC byte, as sendMsg builds them). Example: length byte
                            // 0x04 (or 0x84) gives index 16, so bytes 4 to 16 land in
                            // codebuffer[3..15], and codebuffer[15] is the CRC.
                            index = (bye & 127) + 12;
                            codebuffer = new byte[index];
                            codebuffer[0] = 0x55;
                            codebuffer[1] = 0xaa;
                            codebuffer[2] = (byte)bye;
                            getcrc = getcrc8(getcrc, bye);
                        }
                        else
                        {
                            codebuffer[ii - 1] = (byte)bye;
                            if (ii == index)
                            {
                                // Here getcrc covers every byte before the last, because this byte
                                // is only folded in below. The received CRC is compared XORed with
                                // 0xFF, matching how getcrc8(byte[]) writes it, and a mismatch
                                // drops the frame without notice.
                                if ((byte)getcrc == (byte)(codebuffer[index - 1] ^ (byte)0xff))
                                {
                                    // Frames opened with 0x55 0xFF pass the same CRC check but are
                                    // never handed to putCode.
                                    if (!iscodestart)//判断是否是错误码
                                        aProtocol.putCode(codebuffer);
                                }
                                // Resets for the next frame whether or not the CRC matched.
                                index = -1;
                                ii = 0;
                                is0155 = false;
                                isFlagCode = false;
                                iscodestart = false;
                            }
                            // Also runs after a completed frame; the next 0x55 resets getcrc, so
                            // this does not affect the following frame.
                            getcrc = getcrc8(getcrc, bye);
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    // An I/O error ends the loop without closing the port.
                    setM_Cango(false);
                    break;
                }
                catch (Exception e)
                {
                    // Other errors are logged, the flag is cleared and the port is closed, so the
                    // loop ends at its next check.
                    LogWrite.Add_log_unusual(e.StackTrace);
                    setM_Cango(false);
                    closePort();
                    string strCom = "-----is inputStream IOException Error--------" + new Util.TimeSpanHelper().GetTimeSpanReturnInt64() + "\r\n";
                    LogWrite.Add_log_common(strCom);
                }
            }
            codebuffer = null;
        }       

        /// <summary>
        /// 串口中控定位专用 sendMsgCom
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool sendMsgCom(byte[] msg)
        {
            // Writes the raw bytes with no framing. It returns false for null or when Write
            // throws, and the exception is logged.
            bool isSend = false;
            if (msg != null)
            {
                try
                {

                    serialPort.Write(msg, 0, msg.Length);
                    isSend = true;
                }
                catch (Exception e)
                {
                    LogWrite.Add_log_unusual(e.StackTrace);
                }
            }
            return isSend;
        }
        /// <summary>
        ///  结果返回值，-1表示操作失败or连接异常；1表示正常操作
        /// </summary>
        /// <param name="code">指令位。例：70，84，209</param>
        /// <param name="TagAddr">目的地址。</param>
        /// <param name="msg">数据帧所内容</param>
        public static int sendMsg(int code, byte[] TagAddr, byte[] msg)
        {
            // Frame layout: 0x55 0xAA, data length, command code, destination at 4..6, SrcAddr at
            // 7..9, frame id at 10, data from 11 and the CRC last, for a total of 12 + data
            // length.
            byte[] sendMsg = null;
               
                if (msg == null)
                {
                    // A null msg sends a 12-byte frame with length 0.
                    sendMsg = new byte[12];
                    sendMsg[0] = 0x55;
                    sendMsg[1] = 0xAA;
                    sendMsg[2] = 0x00;
                    sendMsg[3] = (byte)code;
                    // TagAddr is copied at offset 4 and SrcAddr at 7, so TagAddr is expected to be
                    // three bytes.
                    Array.Copy(TagAddr, 0, sendMsg, 4, TagAddr.Length);
                    Array.Copy(SrcAddr, 0, sendMsg, 7, SrcAddr.Length);
                    sendMsg[10] = (byte)WelnonorCMD.DataFrame.FameId;
                }
                else
                {
                    sendMsg = new byte[12 + msg.Length];
                    sendMsg[0] = 0x55;
                    sendMsg[1] = 0xAA;
                    // (byte) keeps the low 8 bits of the length, while run reads only the low 7
                    // bits of this byte when a frame comes in.
                    sendMsg[2] = (byte)msg.Length;
                    sendMsg[3] = (byte)code;
                    Array.Copy(TagAddr, 0, sendMsg, 4, TagAddr.Length);
                    Array.Copy(SrcAddr, 0, sendMsg, 7, SrcAddr.Length);
                    sendMsg[10] = (byte)WelnonorCMD.DataFrame.FameId;
                    Array.Copy(msg, 0, sendMsg, 11, msg.Length);
                }
                // The CRC covers everything before the last byte, which getcrc8 leaves as its own
                // slot.
                sendMsg[sendMsg.Length - 1] = getcrc8(sendMsg);
                
                // The log records the port name and millisecond timestamps around the write; the
                // hex dump is added only when the write succeeded.
                String logstr = getStr_Com() + "-----is Send START--------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + string.Format(".{0}", DateTime.Now.Millisecond) + "\r\n";
                if (sendMsgCom(sendMsg))
                {
                    logstr += GlobalUtil.bytes2HexString(sendMsg) + "\r\n";
                    logstr += getStr_Com() + "-----is Send END--------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + string.Format(".{0}", DateTime.Now.Millisecond) + "\r\n";
                    LogWrite.Add_log_common(logstr);
                    // Returns 1 after a successful write and -1 when sendMsgCom failed. No reply
                    // is awaited here; callers wait through AssignProtocol_M.
                    return 1;
                }
                else
                {
                    logstr += getStr_Com() + "-----is Send ERROR--------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + string.Format(".{0}", DateTime.Now.Millisecond) + "\r\n";
                    LogWrite.Add_log_common(logstr);
                    return -1;
                }
        }

        /// <summary>
        /// 2013-10-15 用于琥珀写入首次写入数据使用
        /// </summary>
        /// <param name="code"></param>
        /// <param name="tagAddr"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static int sendMsg(int code, byte[] tagAddr, byte[] msg, int msgId)
        {
            byte[] sendMsg = null;
                
                // Same frame as sendMsg(int, byte[], byte[]) but with msgId in byte 10. msg must
                // not be null here, because its length is read at once.
                sendMsg = new byte[12 + msg.Length];
                sendMsg[0] = 0x55;
                sendMsg[1] = 0xAA;
                sendMsg[2] = (byte)msg.Length;
                sendMsg[3] = (byte)code;
                Array.Copy(tagAddr, 0, sendMsg, 4, tagAddr.Length);
                Array.Copy(SrcAddr, 0, sendMsg, 7, SrcAddr.Length);
                // msgId takes the place of WelnonorCMD.DataFrame.FameId; only its low 8 bits are
                // sent.
                sendMsg[10] = (byte)msgId;
                Array.Copy(msg, 0, sendMsg, 11, msg.Length);
                sendMsg[sendMsg.Length - 1] = getcrc8(sendMsg);
                
                String logstr = getStr_Com() + "-----is Send START--------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + string.Format(".{0}", DateTime.Now.Millisecond) + "\r\n";
                if (sendMsgCom(sendMsg))
                {
                    logstr += GlobalUtil.bytes2HexString(sendMsg) + "\r\n";
                    logstr += getStr_Com() + "-----is Send END--------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + string.Format(".{0}", DateTime.Now.Millisecond) + "\r\n";
                    LogWrite.Add_log_common(logstr);
                    return 1;
                }
               
                else
                {
                    logstr += getStr_Com() + "-----is Send ERROR--------" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + string.Format(".{0}", DateTime.Now.Millisecond) + "\r\n";
                    LogWrite.Add_log_common(logstr);
                    return -1;
                }

        }

        #region 配置串口延长时间
        /// <summary>
        /// Opens the port, then tries to find the panel address. It first tries the handshake, then
        /// command 0x40 in mode 3 and then mode 4 to address 0,2,0. The replying address is stored
        /// in WelnonorCMD.DestAdd for all later sends.
        /// </summary>
        public int ResetSerialPort(string PortName)
        {
            #region 配置串口code
            // Unlike setSerialPort, any failure while opening returns 0.
            closePort();
            byte[] SendMsg;
            CodeStruct aCode;
            try
            {
                string originalPortName = PortName;
                serialPort.PortName = originalPortName;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.One;
                serialPort.BaudRate = 19200;
                serialPort.DataBits = 8;
                serialPort.RtsEnable = false;
                serialPort.Encoding = System.Text.Encoding.ASCII;
                serialPort.DiscardNull = false;
                serialPort.ReceivedBytesThreshold = 1;
                serialPort.ReadTimeout = int.MaxValue;
                serialPort.ReadBufferSize = 1024 * 4;
                serialPort.WriteBufferSize = 1024 * 2;
                serialPort.WriteTimeout = int.MaxValue;
                serialPort.Open();
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }
            catch (Exception e)
            {
                // 0  串口遗失，配置呼出的时候一般会发生
                closePort();
                return 0;
            }

            setM_Cango(true);
            setStr_Com(PortName);
            start();
            SendMsg = new byte[8];
            SendMsg[0] = 0x55;
            SendMsg[1] = 0x41;
            SendMsg[2] = 0x52;
            SendMsg[3] = 0x54;
            SendMsg[4] = 0x54;
            SendMsg[5] = 0x45;
            SendMsg[6] = 0x53;
            SendMsg[7] = 0x54;
            sendMsg(0x30, WelnonorCMD.DestAdd, SendMsg);
            // Waits for code 0x30 itself rather than 0xB0, passing 200 instead of 600.
            aCode = AssignProtocol_M.getKeyValue(0x30, 200, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
            if (aCode == null)
            {

                byte[] m_data = new byte[4];
                // Fallback probe with command 0x40 to the fixed address 0,2,0; the reply is looked
                // for under code 0xC0.
                m_data[0] = 3;//模式
                m_data[1] = 0x01;//分区
                m_data[2] = 0;//保留
                m_data[3] = 0;//时间--计算
                byte[] pTagAdd = new byte[] { 0, 2, 0 };
                sendMsg(0x40, pTagAdd, m_data);
                aCode = AssignProtocol_M.getKeyValue(0xc0, 200, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                if (aCode == null)
                {

                    // Second try with mode 4 if mode 3 got no reply.
                    m_data = new byte[4];
                    m_data[0] = 4;//模式
                    m_data[1] = 0x01;//分区
                    m_data[2] = 0;//保留
                    m_data[3] = 0;//时间--计算

                    sendMsg(0x40, pTagAdd, m_data);
                    aCode = AssignProtocol_M.getKeyValue(0xc0, 200, new Util.TimeSpanHelper().GetTimeSpanReturnInt64());
                    if (aCode == null)
                    {
                        // -3 when neither the handshake nor either probe got a reply; the reader
                        // is stopped and the port closed.
                        setM_Cango(false);
                        closePort();
                        return -3;
                    }
                }
                // Bytes 7..9 of the probe reply's Data become the destination for later sends,
                // including those from SysDownButtonLoad.
                WelnonorCMD.DestAdd[0] = aCode.Data[7];
                WelnonorCMD.DestAdd[1] = aCode.Data[8];
                WelnonorCMD.DestAdd[2] = aCode.Data[9];
            }
            else
            {
                // For a handshake reply only Data[7] is copied. The second byte becomes 0x13 when
                // Data[8] is 19 (0x13) and 0x11 otherwise, and the third byte is 0.
                if (19 == aCode.Data[8])
                {
                    WelnonorCMD.DestAdd[0] = aCode.Data[7];
                    WelnonorCMD.DestAdd[1] = 0x13;
                    WelnonorCMD.DestAdd[2] = 0x00;
                }
                else
                {
                    WelnonorCMD.DestAdd[0] = aCode.Data[7];
                    WelnonorCMD.DestAdd[1] = 0x11;
                    WelnonorCMD.DestAdd[2] = 0x00;
                }
            }
        
            // Returns 1 on any reply; the port stays open with the reader running.
            return 1;
            #endregion
        }
        #endregion

        #region 消息读写


        /// <summary>
        /// Source address written at offsets 7..9 of every frame that is sent.
        /// </summary>
        private static byte[] SrcAddr = new byte[] { 0, 14, 1 };

        #endregion

        #region 属性
        public static void setStr_Com(string com)
        {
            str_Com = com;
        }
        public static string getStr_Com()
        {
            return str_Com;
        }
        public static void setM_Cango(bool cango)
        {
            m_Cango = cango;
        }
        public static bool getM_Cango()
        {
            return m_Cango;
        }
        #endregion

        #endregion
        #endregion
    }
}
