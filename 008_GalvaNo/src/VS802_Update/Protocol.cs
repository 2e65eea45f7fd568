/*
 * Builds the outgoing packets of a device-update and file-transfer protocol as byte buffers with a
 * separate used length. Each builder writes an 8-byte header: a 4-byte client id, a function code,
 * a subcommand code and a 2-byte length slot. It then appends its own fields in order and writes
 * the total length into bytes 6 and 7 last. Six builders also insert a random 8-byte session
 * number taken from a new Guid, followed by an 8-byte value derived from it by UDP_Encrypt with
 * the shared FactoryNum table. Device search, protocol ask and file data reply omit those 16
 * bytes. Numbers go through BitConverter, so they follow the machine's byte order, and strings go
 * out as ASCII with an added NUL; the builders share only FactoryNum and can be called in any
 * order.
 */
using System;
using System.Text;

namespace VS802_Update
{
    /// <summary>
    /// Every member is static or a nested type, so callers use it without creating an instance.
    /// </summary>
    public class Protocol
    {
        /**
 * 功能编码
 */
        public enum FUNC_CODE
        {
            /// <summary>
            /// This value goes into byte 4 of every packet, and it decides which of the subcommand
            /// enums below gives the meaning of byte 5.
            /// </summary>
            FUNC_UPDATE_MANAGE = 0x01, //升级管理功能
            FUNC_PROTOCOL_DETECT = 0x02, //协议检测功能
            FUNC_FILE_MANAGE = 0x03, //文件管理功能
            FUNC_FILE_TRANSFER = 0x04  //文件传送
        };

        /* 升级管理功能-子命令列表-公共 */
        public enum UPDATE_MANAGE_COMMON
        {
            /// <summary>
            /// Each reply code here is its ask code with bit 0x80 set, for example 0x02 asks and
            /// 0x82 replies; CMD_RELEASE_UPDATE has no matching reply entry.
            /// </summary>
            CMD_SEARCH_ASK = 0x01, //- 查询设备
            CMD_VERSION_ASK = 0x02, //- 查询设备序列号与设备版本号
            CMD_RELEASE_UPDATE = 0x03, //- 已经升级必要程序
            CMD_UPDATE_INFO_ASK = 0x04, //- 升级必要程序信息
            CMD_UPDATE_START_ASK = 0x05, //- 发起一次升级
            CMD_UPDATE_END_ASK = 0x06, //- 终止一次升级
            CMD_UPDATE_DEVELOPER_ASK = 0x07, //- 进入/退出开发者模式

            CMD_SEARCH_REPLY = 0x81, //- 查询设备应答
            CMD_VERSION_REPLY = 0x82, //- 查询设备序列号与设备版本号应答
            CMD_UPDATE_INFO_REPLY = 0x84, //- 升级必要程序信息应答
            CMD_UPDATE_START_REPLY = 0x85, //- 发起一次升级应答
            CMD_UPDATE_END_REPLY = 0x86, //- 终止一次升级应答
            CMD_UPDATE_DEVELOPER_REPLY = 0x87  //- 进入/退出开发者模式应答
        };

        /* 协议检测功能-子命令-公共 */
        public enum PROTOCOL_DETECT_COMMON
        {
            /// <summary>
            /// The same rule applies here as in the update subcommands: the reply is the ask code
            /// with bit 0x80 set.
            /// </summary>
            CMD_PROTOCOL_ASK = 0x01, //- 协议检测
            CMD_PROTOCOL_REPLY = 0x81  //- 协议检测应答
        };

        /* 文件管理功能-子命令-公共 */
        public enum FILE_MANAGE_COMMON
        {
            /// <summary>
            /// The asks 0x01 to 0x03 pair with the replies 0x81 to 0x83 by the same high-bit rule.
            /// </summary>
            CMD_FILE_LIST_ASK = 0x01, //- 文件清单
            CMD_FILE_DELETE_ASK = 0x02, //- 删除文件
            CMD_FILE_NEW_ASK = 0x03, //- 新建文件夹
            CMD_FILE_LIST_REPLY = 0x81, //- 文件清单应答
            CMD_FILE_DELETE_REPLY = 0x82, //- 删除文件应答
            CMD_FILE_NEW_REPLY = 0x83  //- 新键文件夹应答
        };

        /* 文件传送功能-子命令-公共 */
        public enum FILE_TRANSFER_COMMON
        {
            /// <summary>
            /// Of these codes, only STAR_ASK, END_ASK, END_REPLY and DATA_REPLY are produced by the
            /// builders in this class.
            /// </summary>
            CMD_FILE_STAR_ASK = 0x01, //- 文件开始传送
            CMD_FILE_END_ASK = 0x02, //- 文件传送完成
            CMD_FILE_DATA_ASK = 0x03, //- 文件数据相应
            CMD_FILE_STAR_REPLY = 0x81, //- 文件开始传送应答
            CMD_FILE_END_REPLY = 0x82, //- 文件传送完成应答
            CMD_FILE_DATA_REPLY = 0x83  //- 文件数据相应
        };

        /* 文件传送类型 */
        public enum FILE_TRANSFER_TYPE
        {
            /// <summary>
            /// Written as a single byte at offset 26 of the file-start ask.
            /// </summary>
            TYPE_DOWMLOAD = 0x00, /* 下载文件 */
            TYPE_UPLOAD = 0x01  /* 上传文件 */
        };

        /* 文件传输标志 */
        public enum FILE_FLAG
        {
            /// <summary>
            /// For this flag 1 means success, while UPDATE_FLAG uses 0 for success, so the two
            /// flags must not be swapped.
            /// </summary>
            FILE_FLAG_ERRO = 0x00, //传输失败
            FILE_FLAG_OK = 0x01  //传输成功
        };

        /* 文件校验方式 */
        public enum FILE_CHECK_TYPE
        {
            /// <summary>
            /// This is the only check type defined, yet the end packets still reserve and copy 4
            /// bytes of check_code after it.
            /// </summary>
            TYPE_NONE = 0x00
        };

        /* 设备类型码 */
        public enum DEV_TYPE
        {
            DEV_PC = 0x11,//PC客户端类型
            DEV_GUARD = 0x12,//室内机类型
            DEV_PERIMETERGATE = 0x13,//围墙机
            DEV_CARD = 0x14,//卡片类型
            DEV_IPCAMERA = 0x15,//IPCamera类型
            DEV_POWER = 0x16,//powerIP模块
            DEV_GUARDUNIT = 0x31,//管理机类型
            DEV_DOORSTATION = 0x32,//门口机类型
            DEV_CARDUNIT = 0x34,//卡片机类型
            DEV_ELEVATOR = 0x35,//电梯控制器模块
            DEV_POWERUINT = 0x36,//powerIP控制器类型
            DEV_INDOOESTATION = 0x61,//分机类型
            DEV_MINIOS = 0x62,//mini可管理机类型
            DEV_ALL = 0xff//全类型
        };

        /* 升级标志 */
        public enum UPDATE_FLAG
        {
            /// <summary>
            /// Here 0 means success, the opposite polarity of FILE_FLAG; the value is written as
            /// one byte at offset 80 of the update end ask.
            /// </summary>
            UPDATE_FLAG_OK = 0x00, //升级成功
            UPDATE_FLAG_ERRO = 0x01  //升级失败
        };

        /* 开发者模式控制 */
        public enum DEVELOPER_CONTROL
        {
            /// <summary>
            /// Written as one byte at offset 80 of the developer-mode ask.
            /// </summary>
            DEVELOPER_EXITS = 0x00, //退出
            DEVELOPER_ENTER = 0x01, //进入
        };

        //软件升级描述符
        public const string SDP_HARDWARE = "Hardware";
        /// <summary>
        /// These are plain string constants; the builders send sdp_info exactly as given, as ASCII,
        /// and do not parse it or check it against these names.
        /// </summary>
        public const string SDP_SOFTWARE = "Software";
        public const string SDP_MCU = "MCU";
        public const string SDP_MAC = "MAC";

        /// <summary>
        /// 待发送的数据缓冲区
        /// </summary>
        public class SEND_BUFF
        {
            /// <summary>
            /// The builders always allocate 1500 bytes here, but only the first len bytes form the
            /// packet to send; the rest stays zero.
            /// </summary>
            public byte[] buff;
            /// <summary>
            /// The value here equals the length written into bytes 6 and 7, and it counts the
            /// 8-byte header too.
            /// </summary>
            public ushort len;
        }

        /// <summary>
        /// 字节数组加密算法
        /// </summary>
        public static byte[] UDP_Encrypt(byte[] RamdomNum)
        {
            // Each output byte i is the low 8 bits of (input[i] << 1) XOR FactoryNum[7 - i], so
            // the table is read in reverse. The shift drops the input's top bit: 0x81 becomes
            // 0x102, and only 0x02 survives the cast after the XOR. The input needs at least 8
            // bytes, otherwise an IndexOutOfRangeException is thrown, and bytes past the eighth
            // are ignored.
            byte[] TermNum = new byte[8];

            for (byte i = 0; i < 8; i++)
            {
                TermNum[i] = (byte)((RamdomNum[i] << 1) ^ FactoryNum[7 - i]);
            }

            return TermNum;
        }

        /// <summary>
        /// Eight bytes, seven characters plus the NUL, indexed 0 to 7 by UDP_Encrypt. As a static
        /// initializer it is set before UDP_Encrypt can run, even though it appears later in the
        /// file. It is a public array, so changing its bytes changes every TermNum produced
        /// afterwards.
        /// </summary>
        public static byte[] FactoryNum = System.Text.Encoding.ASCII.GetBytes("XXXXXXX\x00");

        /// <summary>
        /// 生成文件传输开始请求报文
        /// </summary>
        public static SEND_BUFF Creat_FileStartAsk_Pack(byte[] cid, byte[] fid, FILE_TRANSFER_TYPE type, ushort port, uint file_len, string file_name)
        {
            // Layout: header 0–7, session 8–15, TermNum 16–23, fid 24–25, type 26, port 27–28,
            // file_len 29–32, then the NUL-terminated name from offset 33.
            SEND_BUFF buf = new SEND_BUFF();

            // A new array starts zeroed; if any field would run past 1500 bytes, Array.Copy throws
            // ArgumentException.
            buf.buff = new byte[1500];
            buf.len = 0;

            // cid must have at least 4 bytes, and only the first 4 are used.
            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER;	//功能码
            buf.buff[buf.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_STAR_ASK;	//子命令码
            // The length is written at the end because the total is only known after every field
            // has been appended.
            buf.len += 2;		//预留出长度字段

            //Session编号
            string[] str = Guid.NewGuid().ToString().Split('-');
            ulong ret;

            // Guid.ToString gives five dash-separated hex groups; the last two hold 4 + 12 = 16
            // hex digits, exactly 64 bits, so the parse always fits a ulong.
            ret = ulong.Parse(str[3] + str[4], System.Globalization.NumberStyles.AllowHexSpecifier);
            // The bytes come out in machine byte order, and the same array is sent and passed to
            // UDP_Encrypt, so the session and its TermNum always correspond.
            byte[] Ramdom = BitConverter.GetBytes(ret);

            Array.Copy(Ramdom, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            //TermNum
            byte[] TermNum = UDP_Encrypt(Ramdom);

            Array.Copy(TermNum, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            Array.Copy(fid, 0, buf.buff, buf.len, 2);		//文件标识 源为客户端时为0 ，由文件管理功能获取
            buf.len += 2;

            buf.buff[buf.len++] = (byte)type;		//传送类型
            // port is a ushort, so GetBytes yields exactly 2 bytes, placed at offsets 27–28.
            byte[] _tmp = BitConverter.GetBytes(port);		//文件传送端口
            Array.Copy(_tmp, 0, buf.buff, buf.len, 2);
            buf.len += 2;

            //文件大小	
            _tmp = BitConverter.GetBytes(file_len);
            Array.Copy(_tmp, 0, buf.buff, buf.len, 4);
            buf.len += 4;

            //文件路径名
            file_name += '\0';
            // ASCII encoding turns each non-ASCII character into '?', one byte per character. A
            // null file_name still yields just the terminator, because C# concatenation treats
            // null as empty.
            byte[] _st = Encoding.ASCII.GetBytes(file_name);

            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            // For example, "a.bin" plus the NUL is 6 bytes starting at offset 33, so len becomes
            // 39.
            buf.len += (ushort)_st.Length;

            // On a little-endian machine the low byte goes to offset 6 and the high byte to offset
            // 7, so 39 becomes 0x27, 0x00.
            _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        /// <summary>
        /// 生成文件传输结束请求报文
        /// </summary>
        public static SEND_BUFF Creat_FileEndAsk_Pack(byte[] cid, byte[] fid, FILE_FLAG flag, FILE_CHECK_TYPE check_type, byte[] check_code)
        {
            // Layout: session 8–15, TermNum 16–23, fid 24–25, flag 26, check type 27, check_code
            // 28–31; the total is always 32.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER;	//功能码
            buf.buff[buf.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_END_ASK;	//子命令码
            buf.len += 2;		//预留出长度字段

            //Session编号
            string[] str = Guid.NewGuid().ToString().Split('-');
            ulong ret;

            ret = ulong.Parse(str[3] + str[4], System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] Ramdom = BitConverter.GetBytes(ret);

            Array.Copy(Ramdom, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            //TermNum
            byte[] TermNum = UDP_Encrypt(Ramdom);

            Array.Copy(TermNum, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            Array.Copy(fid, 0, buf.buff, buf.len, 2);		//文件标识 源为客户端时为0 ，由文件管理功能获取
            buf.len += 2;

            buf.buff[buf.len++] = (byte)flag;		//文件传输标志
            buf.buff[buf.len++] = (byte)check_type;		//文件校验类型

            // check_code needs at least 4 bytes, even when the check type is TYPE_NONE.
            Array.Copy(check_code, 0, buf.buff, buf.len, 4);
            buf.len += 4;

            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        /// <summary>
        /// 生成文件传输结束响应报文
        /// </summary>
        public static SEND_BUFF Creat_FileEndReply_Pack(byte[] cid, byte[] fid, FILE_FLAG flag, FILE_CHECK_TYPE check_type, byte[] check_code, string info)
        {
            // The layout matches the end ask up to offset 31, then appends info. A fresh session
            // is generated here rather than taken from any received ask.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER;	//功能码
            buf.buff[buf.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_END_REPLY;	//子命令码
            buf.len += 2;		//预留出长度字段

            //Session编号
            string[] str = Guid.NewGuid().ToString().Split('-');
            ulong ret;

            ret = ulong.Parse(str[3] + str[4], System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] Ramdom = BitConverter.GetBytes(ret);

            Array.Copy(Ramdom, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            //TermNum
            byte[] TermNum = UDP_Encrypt(Ramdom);

            Array.Copy(TermNum, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            Array.Copy(fid, 0, buf.buff, buf.len, 2);		//文件标识 源为客户端时为0 ，由文件管理功能获取
            buf.len += 2;

            buf.buff[buf.len++] = (byte)flag;		//文件传输标志
            buf.buff[buf.len++] = (byte)check_type;		//文件校验类型

            Array.Copy(check_code, 0, buf.buff, buf.len, 4);
            buf.len += 4;

            info += '\0';
            // With info "ok" the 3 bytes start at offset 32, giving a total of 35; a null info
            // sends only the NUL.
            byte[] _st = Encoding.ASCII.GetBytes(info);

            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            buf.len += (ushort)_st.Length;

            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        /// <summary>
        /// 生成文件数据响应报文
        /// </summary>
        public static SEND_BUFF Creat_FileDataReply_Pack(byte[] cid, byte[] fid, FILE_FLAG flag, uint file_offset, uint data_len,
            byte[] data)
        {
            // This packet has no session or TermNum: fid 8–9, flag 10, file_offset 11–14, data_len
            // 15–18, data from offset 19.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER;	//功能码
            buf.buff[buf.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_DATA_REPLY;	//子命令码
            buf.len += 2;		//预留出长度字段

            Array.Copy(fid, 0, buf.buff, buf.len, 2);		//文件标识 源为客户端时为0 ，由文件管理功能获取
            buf.len += 2;

            buf.buff[buf.len++] = (byte)flag;		//文件传输标志

            byte[] _tmp = BitConverter.GetBytes(file_offset);
            Array.Copy(_tmp, 0, buf.buff, buf.len, 4);
            buf.len += 4;

            _tmp = BitConverter.GetBytes(data_len);
            Array.Copy(_tmp, 0, buf.buff, buf.len, 4);
            buf.len += 4;

            // When data is null or data_len is 0, no payload bytes are copied and the packet ends
            // at 19 bytes.
            if (data != null && data_len != 0)
            {
                // data must hold at least data_len bytes; at most 1500 - 19 = 1481 bytes fit, and
                // a larger value makes Array.Copy throw.
                Array.Copy(data, 0, buf.buff, buf.len, data_len);
                // Once the copy has succeeded, data_len is at most 1481, so the ushort cast keeps
                // it whole.
                buf.len += (ushort)data_len;
            }

            _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// 生成软件协议请求报文
        /// </summary>
        public static SEND_BUFF Creat_UpdateProtocolAsk_Pack(byte[] cid, string sdp_info)
        {
            // Only the header and the sdp text are sent, with no session; for example "MCU" plus
            // the NUL gives 8 + 4 = 12.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_PROTOCOL_DETECT;	//功能码
            buf.buff[buf.len++] = (byte)PROTOCOL_DETECT_COMMON.CMD_PROTOCOL_ASK;	//子命令码
            buf.len += 2;		//预留出长度字段

            //sdp_info
            sdp_info += '\0';
            byte[] _st = Encoding.ASCII.GetBytes(sdp_info);

            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            buf.len += (ushort)_st.Length;

            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        /// <summary>
        /// 生成软件升级开始请求报文
        /// </summary>
        public static SEND_BUFF Creat_UpdateStartAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, string version)
        {
            // Layout: session 8–15, TermNum 16–23, dest_addr 24–29, a 50-byte model slot 30–79,
            // and the version from offset 80; "V1.0" gives a total of 85.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;	//功能码
            buf.buff[buf.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_UPDATE_START_ASK;	//子命令码
            buf.len += 2;		//预留出长度字段

            //Session编号
            string[] str = Guid.NewGuid().ToString().Split('-');
            ulong ret;

            ret = ulong.Parse(str[3] + str[4], System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] Ramdom = BitConverter.GetBytes(ret);

            Array.Copy(Ramdom, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            //TermNum
            byte[] TermNum = UDP_Encrypt(Ramdom);

            Array.Copy(TermNum, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            // dest_addr must have at least 6 bytes, and only the first 6 are used.
            Array.Copy(dest_addr, 0, buf.buff, buf.len, 6);
            buf.len += 6;

            dev_model += '\0';
            byte[] _st = Encoding.ASCII.GetBytes(dev_model);

            // Only the string's own bytes are copied, and the rest of the slot stays zero from the
            // new array. The model plus its NUL should fit within 50 bytes, because the next field
            // starts exactly 50 bytes after the slot begins.
            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            buf.len += 50;		//填充固定50个字节 兼容旧版本IP门口机软件

            version += '\0';
            byte[] _ver = Encoding.ASCII.GetBytes(version);

            Array.Copy(_ver, 0, buf.buff, buf.len, _ver.Length);
            buf.len += (ushort)_ver.Length;

            //填充长度
            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        /// <summary>
        /// 生成软件升级退出请求报文
        /// </summary>
        public static SEND_BUFF Creat_UpdateEndAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, UPDATE_FLAG flag, string version)
        {
            // The layout is the same as the start ask through offset 79, then the UPDATE_FLAG byte
            // at 80 and the version from offset 81.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;	//功能码
            buf.buff[buf.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_UPDATE_END_ASK;	//子命令码
            buf.len += 2;		//预留出长度字段

            //Session编号
            string[] str = Guid.NewGuid().ToString().Split('-');
            ulong ret;

            ret = ulong.Parse(str[3] + str[4], System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] Ramdom = BitConverter.GetBytes(ret);

            Array.Copy(Ramdom, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            //TermNum
            byte[] TermNum = UDP_Encrypt(Ramdom);

            Array.Copy(TermNum, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            Array.Copy(dest_addr, 0, buf.buff, buf.len, 6);
            buf.len += 6;

            dev_model += '\0';
            byte[] _st = Encoding.ASCII.GetBytes(dev_model);

            // The same 50-byte model-slot rule applies as in the start ask, since the flag is
            // written right after the slot.
            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            buf.len += 50;		//填充固定50个字节 兼容旧版本IP门口机软件

            buf.buff[buf.len++] = (byte)flag; //升级标志

            version += '\0';
            byte[] _ver = Encoding.ASCII.GetBytes(version);

            Array.Copy(_ver, 0, buf.buff, buf.len, _ver.Length);
            buf.len += (ushort)_ver.Length;

            //填充长度
            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        /// <summary>
        /// 生成设备搜索请求报文
        /// </summary>
        public static SEND_BUFF Creat_DeviceSearch_Pack(byte[] cid, byte[] dest_addr, string dev_model, string filter_string)
        {
            // No session here: dest_addr 8–13, model slot 14–63, filter text from offset 64; an
            // empty filter gives 65 bytes.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;	//功能码
            buf.buff[buf.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_SEARCH_ASK;	//子命令码
            buf.len += 2;		//预留出长度字段

            Array.Copy(dest_addr, 0, buf.buff, buf.len, 6);
            buf.len += 6;

            dev_model += '\0';
            byte[] _st = Encoding.ASCII.GetBytes(dev_model);

            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            buf.len += 50;		//填充固定50个字节 兼容旧版本IP门口机软件

            filter_string += '\0';
            byte[] _ver = Encoding.ASCII.GetBytes(filter_string);

            Array.Copy(_ver, 0, buf.buff, buf.len, _ver.Length);
            buf.len += (ushort)_ver.Length;

            //填充长度
            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }

        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// 生成开发者模式请求报文
        /// </summary>
        public static SEND_BUFF Creat_UpdateDeveloperAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, DEVELOPER_CONTROL type, string sdp_info)
        {
            // The layout mirrors the update end ask, with the DEVELOPER_CONTROL byte at offset 80
            // and the sdp text from offset 81.
            SEND_BUFF buf = new SEND_BUFF();

            buf.buff = new byte[1500];
            buf.len = 0;

            Array.Copy(cid, 0, buf.buff, 0, 4);		//客户端标识
            buf.len += 4;

            buf.buff[buf.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;	//功能码
            buf.buff[buf.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_UPDATE_DEVELOPER_ASK;	//子命令码
            buf.len += 2;		//预留出长度字段

            //Session编号
            string[] str = Guid.NewGuid().ToString().Split('-');
            ulong ret;

            ret = ulong.Parse(str[3] + str[4], System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] Ramdom = BitConverter.GetBytes(ret);

            Array.Copy(Ramdom, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            //TermNum
            byte[] TermNum = UDP_Encrypt(Ramdom);

            Array.Copy(TermNum, 0, buf.buff, buf.len, 8);
            buf.len += 8;

            Array.Copy(dest_addr, 0, buf.buff, buf.len, 6);
            buf.len += 6;

            dev_model += '\0';
            byte[] _st = Encoding.ASCII.GetBytes(dev_model);

            Array.Copy(_st, 0, buf.buff, buf.len, _st.Length);
            buf.len += 50;		//填充固定50个字节 兼容旧版本IP门口机软件

            buf.buff[buf.len++] = (byte)type; //开发者标志

            sdp_info += '\0';
            byte[] _ver = Encoding.ASCII.GetBytes(sdp_info);

            Array.Copy(_ver, 0, buf.buff, buf.len, _ver.Length);
            buf.len += (ushort)_ver.Length;

            byte[] _tmp = BitConverter.GetBytes(buf.len);
            buf.buff[6] = _tmp[0];
            buf.buff[7] = _tmp[1];

            return buf;
        }
        // 009's DeviceTask names the device's protocol version; this copy builds V0.0 packets for every version.
        public static bool check_protocol_version(string str) { return str.Contains("V1."); }
        /// <summary>
        /// Each of these overloads forwards to the same-named builder without the trailing string,
        /// so its packet matches that builder byte for byte.
        /// </summary>
        public static SEND_BUFF Creat_UpdateProtocolAsk_Pack(byte[] cid, string sdp_info, string protocol) { return Creat_UpdateProtocolAsk_Pack(cid, sdp_info); }
        public static SEND_BUFF Creat_UpdateStartAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, string version, string protocol) { return Creat_UpdateStartAsk_Pack(cid, dest_addr, dev_model, version); }
        public static SEND_BUFF Creat_UpdateEndAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, UPDATE_FLAG flag, string version, string protocol) { return Creat_UpdateEndAsk_Pack(cid, dest_addr, dev_model, flag, version); }
    }
}
