/*
 * Builds and unwraps the byte packets of an update protocol. Each Creat_*_Pack method fills a
 * fresh 1500-byte SEND_BUFF with a 4-byte cid, a function code, a command code and a 2-byte length
 * slot at offsets 6–7, then appends its own fields and finally writes the total length into that
 * slot. Most builders also add a random 8-byte token and its UDP_Encrypt code right after the
 * header. A function code with bit 0x80 set marks the V1.x variant, which check_protocol_version
 * picks from a protocol string. SEND_BUFF_Modify_V10 inserts an 8-byte Key_Encrypt block into such
 * packets, and RE_BUFF_Modify_V10 checks that block and strips it.
 */
using System;
using System.Text;


namespace VS802_Update
{
    public class Protocol
    {
        public const string SDP_HARDWARE = "Hardware";
        public const string SDP_SOFTWARE = "Software";
        public const string SDP_MCU = "MCU";
        public const string SDP_MAC = "MAC";

        public const string SDP_HARDWARE_V10 = "HARDWAREVER";
        public const string SDP_SOFTWARE_V10 = "SOFTWAREVER";
        public const string SDP_MCU_V10 = "MCUVER";
        public const string SDP_MAC_V10 = "MACADDR";
        public const string SDP_PROTOCOL_V10 = "PROTOCOL";
        public const string SDP_ANDROIDVER_V10 = "ANDROIDVER";

        /// <summary>
        /// Packet under construction: every builder allocates buff at 1500 bytes, and len counts
        /// the bytes written so far, which is the final packet length once a builder returns.
        /// </summary>
        public class SEND_BUFF
        {
            public byte[] buff;
            public ushort len;
        };

        /// <summary>
        /// Each V10 code is the plain code with bit 0x80 set, e.g. FUNC_UPDATE_MANAGE_V10 is 0x81
        /// and FUNC_FILE_TRANSFER_V10 is 0x84; the Modify_V10 methods test this bit at byte 4.
        /// </summary>
        public enum FUNC_CODE
        {
            FUNC_UPDATE_MANAGE = 1,
            FUNC_PROTOCOL_DETECT = 2,
            FUNC_FILE_MANAGE = 3,
            FUNC_FILE_TRANSFER = 4,

            FUNC_UPDATE_MANAGE_V10 = 0X80|FUNC_UPDATE_MANAGE,
            FUNC_PROTOCOL_DETECT_V10 = 0X80 | FUNC_PROTOCOL_DETECT,
            FUNC_FILE_TRANSFER_V10 = 0X80 | FUNC_FILE_TRANSFER,
        };

        //FUNC : FILE_MANAGE
        public enum FILE_MANAGE_COMMON
        {
            CMD_FILE_LIST_ASK = 0x01,
            CMD_FILE_DELETE_ASK = 0X02,
            CMD_FILE_NEW_ASK = 0X03,

            /// <summary>
            /// A reply command is its ask command with bit 0x80 set, so CMD_FILE_LIST_REPLY is
            /// 0x81; the other command enums pair asks and replies the same way.
            /// </summary>
            CMD_FILE_LIST_REPLY = 0x80 | CMD_FILE_LIST_ASK,
            CMD_FILE_DELETE_REPLY = 0x80 | CMD_FILE_DELETE_ASK,
            CMD_FILE_NEW_REPLY = 0x80 | CMD_FILE_NEW_ASK,
        };

        public enum FILE_TRANSFER_TYPE
        {
            TYPE_DOWMLOAD = 0x00,
            TYPE_UPLOAD = 0x01
        };

        //FUNC : FILE_TRANSFER
        public enum FILE_TRANSFER_COMMON
        {
            CMD_FILE_STAR_ASK = 0x01,
            CMD_FILE_END_ASK = 0X02,
            CMD_FILE_DATA_ASK = 0X03,

            CMD_FILE_STAR_REPLY = 0x80 | CMD_FILE_STAR_ASK,
            CMD_FILE_END_REPLY = 0x80 | CMD_FILE_END_ASK,
            CMD_FILE_DATA_REPLY = 0x80 | CMD_FILE_DATA_ASK,
        };

        /// <summary>
        /// Written as a single byte in the end packets, so TYPE_CRC32 goes out as 0x01.
        /// </summary>
        public enum FILE_CHECK_TYPE
        {
            TYPE_NONE = 0,
            TYPE_CRC32 = 0x00000001,
        };

        public enum FILE_FLAG
        {
            FILE_FLAG_ERRO = 0,
            FILE_FLAG_OK = 1
        };

        //FUNC: UPDATE_MANAGE
        public enum UPDATE_MANAGE_COMMON
        {
            CMD_SEARCH_ASK = 0x01,
            CMD_VERSION_ASK = 0x02,
            CMD_RELEASE_UPDATE = 0x03,
            /// <summary>
            /// These literals 04–07 are ordinary decimal ints, equal to 0x04–0x07.
            /// </summary>
            CMD_UPDATE_INFO_ASK = 04,
            CMD_UPDATE_START_ASK = 05,
            CMD_UPDATE_END_ASK = 06,
            CMD_UPDATE_DEVELOPER_ASK = 07,

            CMD_SEARCH_REPLY = 0x80 | CMD_SEARCH_ASK,
            CMD_VERSION_REPLY = 0x80 | CMD_VERSION_ASK,

            CMD_UPDATE_INFO_REPLY = 0x80 | CMD_UPDATE_INFO_ASK,
            CMD_UPDATE_START_REPLY = 0x80 | CMD_UPDATE_START_ASK,
            CMD_UPDATE_END_REPLY = 0x80 | CMD_UPDATE_END_ASK,
            CMD_UPDATE_DEVELOPER_REPLY = 0x80 | CMD_UPDATE_DEVELOPER_ASK,
        }

        /// <summary>
        /// UPDATE_FLAG_ERRO takes the next value, 0x01.
        /// </summary>
        public enum UPDATE_FLAG
        {
            UPDATE_FLAG_OK = 0x00,
            UPDATE_FLAG_ERRO
        };

        //FUNC: PROTCOL_DETECT
        public enum PROTOCOL_DETECT_COMMON
        {
            CMD_PROTOCOL_ASK = 0x01,
            CMD_PROTOCOL_REPLY = 0X80 | CMD_PROTOCOL_ASK,
        }

        public enum DEVELOPER_CONTROL
        {
            DEVELOPER_EXITS = 0,
            DEVELOPER_ENTER,
        }

        /// <summary>
        /// UDP_Encrypt reads only bytes 0–7 of FactoryNum, in reverse order.
        /// </summary>
        public static byte[] FactoryNum = Encoding.ASCII.GetBytes("GVS&DRAVEVIO\0");
        /// <summary>
        /// Key_Encrypt reads only the first six bytes of CipherCode.
        /// </summary>
        private static byte[] CipherCode = Encoding.Default.GetBytes("GVSGVS\0");

        /// <summary>
        /// Derives an 8-byte code from the first 8 bytes of RamdomNum: each byte is shifted left
        /// once and XORed with FactoryNum taken back to front, so byte 0 pairs with FactoryNum[7]
        /// and byte 7 with FactoryNum[0].
        /// </summary>
        public static byte[] UDP_Encrypt(byte[] RamdomNum)
        {
            byte[] DestBuff = new byte[8];

            for (byte i = 0; i < 8; i++)
            {
                // The shift can carry into bit 8 and the byte cast keeps only the low 8 bits: for
                // RamdomNum[i] = 0x81 the shifted value 0x102 contributes 0x02, so an input byte's
                // top bit never reaches the output.
                DestBuff[i] = (byte)((RamdomNum[i] << 1) ^ FactoryNum[7 - i]);
            }

            return DestBuff;
        }

        //Create Packet of Start file transfer
        public static SEND_BUFF Creat_FileStartAsk_Pack(byte[] cid, byte[] fid, FILE_TRANSFER_TYPE type, ushort port, uint file_len, string file_name, string protocol)
        {
            // Layout: cid(4), function(1), command(1), length(2), token(8), token code(8), fid(2),
            // type(1), port(2), file_len(4), then file_name with a NUL. For file_name "a.bin" the
            // total is 33 + 6 = 39 bytes. Multi-byte numbers come from BitConverter, so they are
            // in the host's byte order.
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            // Writes 0x84 when protocol contains "V1.", else 0x04, and advances len from 4 to 5.
            FUNC_FILE_TRANSFER_Modify_V10(protocol, sendBuff);
            sendBuff.buff[sendBuff.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_STAR_ASK;
            // Skips the two length bytes at offsets 6–7; they stay zero until the total is known
            // at the end.
            sendBuff.len += 2;

            // A GUID string has five hyphen-separated groups; joining groups 4 and 5 gives 4 + 12
            // = 16 hex digits, exactly 64 bits, so the parse into ulong cannot overflow.
            string[] array = Guid.NewGuid().ToString().Split('-');
            ulong token = ulong.Parse(array[3] + array[4], System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] temp = BitConverter.GetBytes(token);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            // The code is computed only from the token's 8 bytes and FactoryNum, and is placed
            // directly after the token.
            byte[] randCode = UDP_Encrypt(temp);
            Array.Copy(randCode, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;
            Array.Copy(fid, 0, sendBuff.buff, sendBuff.len, 2);
            sendBuff.len += 2;
            sendBuff.buff[sendBuff.len++] = (byte)type;

            temp = BitConverter.GetBytes(port);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 2);
            sendBuff.len += 2;

            temp = BitConverter.GetBytes(file_len);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 4);
            sendBuff.len += 4;

            // The NUL is appended before encoding so it is counted in temp.Length and in len;
            // Encoding.ASCII turns non-ASCII characters into '?'.
            file_name += "\0";
            temp = Encoding.ASCII.GetBytes(file_name);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += (ushort)temp.Length;

            // len now holds the whole packet size, header included; its low byte goes to offset 6
            // and its high byte to offset 7 on a little-endian host.
            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;

        }

        /// <summary>
        /// Unlike the other file-transfer builders this one takes no protocol and always writes the
        /// plain function code 0x04. Fixed size: 8 header + 8 token + 8 code + 2 fid + 1 flag + 1
        /// check type + 4 check code = 32 bytes; fid needs at least 2 bytes and check_code at least
        /// 4.
        /// </summary>
        public static SEND_BUFF Creat_FileEndAsk_Pack(byte[] cid, byte[] fid, FILE_FLAG flag, FILE_CHECK_TYPE check_type, byte[] check_code)
        {
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER;
            sendBuff.buff[sendBuff.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_END_ASK;
            sendBuff.len += 2;

            string[] array = Guid.NewGuid().ToString().Split('-');
            ulong token = ulong.Parse(array[3] + array[4], System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] temp = BitConverter.GetBytes(token);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            byte[] randCode = UDP_Encrypt(temp);
            Array.Copy(randCode, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            Array.Copy(fid, 0, sendBuff.buff, sendBuff.len, 2);
            sendBuff.len += 2;

            sendBuff.buff[sendBuff.len++] = (byte)flag;
            sendBuff.buff[sendBuff.len++] = (byte)check_type;

            Array.Copy(check_code, 0, sendBuff.buff, sendBuff.len, 4);
            sendBuff.len += 4;

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;
        }

        /// <summary>
        /// Same fields as the end ask plus a NUL-terminated info string, with command 0x82 and a
        /// function code chosen from protocol; with empty info the packet is 33 bytes.
        /// </summary>
        public static SEND_BUFF Creat_FileEndReply_Pack(byte[] cid, byte[] fid, FILE_FLAG flag, FILE_CHECK_TYPE check_type,
                                                                  byte[] check_code, string info, string protocol)
        {
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            FUNC_FILE_TRANSFER_Modify_V10(protocol, sendBuff);
            sendBuff.buff[sendBuff.len++] = (byte)(FILE_TRANSFER_COMMON.CMD_FILE_END_REPLY);
            sendBuff.len += 2;

            string[] array = Guid.NewGuid().ToString().Split('-');
            ulong token = ulong.Parse(array[3] + array[4], System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] temp = BitConverter.GetBytes(token);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            byte[] randCode = UDP_Encrypt(temp);
            Array.Copy(randCode, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            Array.Copy(fid, 0, sendBuff.buff, sendBuff.len, 2);
            sendBuff.len += 2;

            sendBuff.buff[sendBuff.len++] = (byte)flag;
            sendBuff.buff[sendBuff.len++] = (byte)check_type;

            Array.Copy(check_code, 0, sendBuff.buff, sendBuff.len, 4);
            sendBuff.len += 4;

            info += "\0";
            temp = Encoding.ASCII.GetBytes(info);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += (ushort)temp.Length;

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;
        }

        /// <summary>
        /// Carries file data without a token: 8 header + 2 fid + 1 flag + 4 file_offset + 4
        /// data_len = 19 bytes, then the data. data_len is written even when no data follows, and
        /// at most 1481 data bytes fit in the 1500-byte buffer.
        /// </summary>
        public static SEND_BUFF Creat_FileDataReply_Pack(byte[] cid, byte[] fid, FILE_FLAG flag, uint file_offset, uint data_len, byte[] data, string protocol)
        {
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            FUNC_FILE_TRANSFER_Modify_V10(protocol, sendBuff);
            sendBuff.buff[sendBuff.len++] = (byte)FILE_TRANSFER_COMMON.CMD_FILE_DATA_REPLY;
            sendBuff.len += 2;

            Array.Copy(fid, 0, sendBuff.buff, sendBuff.len, 2);
            sendBuff.len += 2;

            sendBuff.buff[sendBuff.len++] = (byte)flag;

            byte[] temp = BitConverter.GetBytes(file_offset);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 4);
            sendBuff.len += 4;

            temp = BitConverter.GetBytes(data_len);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 4);
            sendBuff.len += 4;

            // With null data or data_len 0 the packet stops at 19 bytes; otherwise the first
            // data_len bytes of data are copied, so data must be at least that long.
            if (data != null && data_len != 0)
            {
                Array.Copy(data, 0, sendBuff.buff, sendBuff.len, data_len);
                sendBuff.len += (ushort)(data_len);
            }

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;
        }

        /// <summary>
        /// Each of the three *_Modify_V10 helpers writes one function code at the current len and
        /// advances it, choosing the 0x80 variant when check_protocol_version accepts protocol.
        /// </summary>
        private static void FUNC_UPDATE_MANAGE_Modify_V10(string protocol, SEND_BUFF sendBuff)
        {
            if (check_protocol_version(protocol))
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE_V10;
            }
            else
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;
            }
        }

        private static void FUNC_PROTOCOL_DETECT_Modify_V10(string protocol, SEND_BUFF sendBuff)
        {
            if (check_protocol_version(protocol))
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_PROTOCOL_DETECT_V10;
            }
            else
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_PROTOCOL_DETECT;
            }
        }

        private static void FUNC_FILE_TRANSFER_Modify_V10(string protocol, SEND_BUFF sendBuff)
        {
            if (check_protocol_version(protocol))
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER_V10;
            }
            else
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_FILE_TRANSFER;
            }
        }

        /// <summary>
        /// True when str contains the substring "V1." anywhere, e.g. "V1.0" or "xV1.2"; "V10" or
        /// "V2.0" give false. str must not be null, because Contains is called on it.
        /// </summary>
        public static bool check_protocol_version(string str)
        {
            if (str.Contains("V1."))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Header plus a NUL-terminated sdp_info, with no token; index remembers the length slot,
        /// offset 6 as in the other builders. For an empty sdp_info the packet is 9 bytes.
        /// </summary>
        public static SEND_BUFF Creat_UpdateProtocolAsk_Pack(byte[] cid, string sdp_info, string protocol)
        {
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;
            FUNC_PROTOCOL_DETECT_Modify_V10(protocol, sendBuff);
            sendBuff.buff[sendBuff.len++] = (byte)PROTOCOL_DETECT_COMMON.CMD_PROTOCOL_ASK;

            int index = sendBuff.len;
            sendBuff.len += 2;

            sdp_info += "\0";
            byte[] temp = Encoding.ASCII.GetBytes(sdp_info);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += (ushort)temp.Length;

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[index++] = temp[0];
            sendBuff.buff[index++] = temp[1];

            return sendBuff;
        }

        /// <summary>
        /// Returns s itself when bit 0x80 of byte 4 is clear. Otherwise it returns a new array 8
        /// bytes longer: bytes 0–5 of s, then the Calculate_ciphertext result of those bytes, then
        /// the rest of s from offset 6. s needs at least 6 bytes, and the length stored at its
        /// offsets 6–7 moves to offsets 14–15 with its value unchanged.
        /// </summary>
        public static byte[] SEND_BUFF_Modify_V10(byte[] s)
        {
            byte[] obj;
            int index = 0;
            if ((s[4] & 0x80) != 0)
            {

                obj = new byte[s.Length + 8];
                Array.Copy(s, obj, 6);
                index += 6;

                // Only the first six bytes feed the key, so the block depends on cid, function
                // code and command.
                byte[] packet = new byte[6];
                Array.Copy(s, packet, 6);
                byte[] keyValue = Calculate_ciphertext(packet);
                Array.Copy(keyValue, 0, obj, index, keyValue.Length);
                index += keyValue.Length;

                // Example: a 20-byte s becomes 28 bytes, with s[6..19] landing at obj[14..27].
                Array.Copy(s, 6, obj, index, s.Length - 6);
                index += s.Length - 6;
            }
            else
            {
                obj = s;
            }

            return obj;
        }

        /// <summary>
        /// Reverses SEND_BUFF_Modify_V10 on the first length bytes of buffer. Returns null for 6
        /// bytes or fewer, for a V1.x packet of 14 bytes or fewer, or when bytes 6–13 differ from
        /// the value Key_Encrypt computes from bytes 0–5; otherwise returns a copy without that
        /// block.
        /// </summary>
        public static byte[] RE_BUFF_Modify_V10(byte[] buffer, int length)
        {
            if (length <= 6)
            {
                return null;
            }

            byte[] obj;

            if ((buffer[4] & 0x80) != 0)
            {
                if (length <= 14)
                {
                    return null;
                }

                //Verify packet validity
                byte[] keyValue = Calculate_ciphertext(buffer);
                // Compares all 8 computed bytes with buffer[6..13]; a single mismatch rejects the
                // packet.
                for (int i = 0; i < keyValue.Length; i++)
                {
                    if (keyValue[i] != buffer[i + 6])
                    {
                        return null;
                    }
                }

                // Example: length 30 gives a 22-byte result, bytes 0–5 followed by buffer[14..29].
                obj = new byte[length - 8];
                Array.Copy(buffer, obj, 6);
                Array.Copy(buffer, 14, obj, 6, (length - 6 - 8));

            }
            else
            {
                // Packets without the 0x80 bit are copied as received, trimmed to length.
                obj = new byte[length];
                Array.Copy(buffer, obj, length);

            }

            return obj;
        }

        /// <summary>
        /// Fills key[0..7] from value[0..5]: the first six bytes are value XOR CipherCode, key[6]
        /// is the sum of the six value bytes and key[7] the sum of key[0..6], both kept modulo 256
        /// by byte arithmetic. For example, value bytes summing to 0x2F0 give key[6] = 0xF0. key
        /// needs at least 8 bytes, and the return value is always 0.
        /// </summary>
        private static int Key_Encrypt(byte[] value, byte[] key)
        {
            int i = 0;

            for (; i < 6; i++)
            {
                key[i] = (byte)((value[i] ^ CipherCode[i]));
            }

            // key[6] is reset before summing, so earlier contents of key cannot leak into the sum.
            key[6] = 0;
            for (i = 0; i < 6; i++)
            {
                key[6] += value[i];
            }

            // key[7] covers the six XOR bytes and key[6].
            key[7] = 0;
            for (i = 0; i < 7; i++)
            {
                key[7] += key[i];
            }
            return 0;
        }
        /// <summary>
        /// Allocates a fresh 8-byte key on each call; only s[0..5] are read, which is why
        /// RE_BUFF_Modify_V10 can pass a whole received buffer.
        /// </summary>
        public static byte[] Calculate_ciphertext(byte[] s)
        {
            byte[] keyValue_1 = new byte[8];
            
            Key_Encrypt(s, keyValue_1);
            return keyValue_1;
        }

        //Create Packet of Start update
        public static SEND_BUFF Creat_UpdateStartAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, string version, string protocol)
        {
            // Layout after the 8-byte header: token(8), token code(8), dest_addr(6), a fixed
            // 50-byte dev_model field, then version with a NUL, so 80 bytes plus the version.
            // dev_model and its NUL must fit in 50 bytes; the unused rest of the field stays zero
            // from the new array.
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            FUNC_UPDATE_MANAGE_Modify_V10(protocol, sendBuff);
            sendBuff.buff[sendBuff.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_UPDATE_START_ASK;
            sendBuff.len += 2;

            string[] array = Guid.NewGuid().ToString().Split('-');
            ulong token = ulong.Parse(array[3] + array[4], System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] temp = BitConverter.GetBytes(token);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            byte[] randCode = UDP_Encrypt(temp);
            Array.Copy(randCode, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;
            Array.Copy(dest_addr, 0, sendBuff.buff, sendBuff.len, 6);
            sendBuff.len += 6;

            dev_model += "\0";
            temp = Encoding.ASCII.GetBytes(dev_model);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            // len moves by the full 50 bytes whatever the model length, so the version always
            // starts at offset 80.
            sendBuff.len += 50;

            version += "\0";
            temp = Encoding.ASCII.GetBytes(version);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            // For version "1.2" the packet is 84 bytes.
            sendBuff.len += (ushort)temp.Length;

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;
        }

        /// <summary>
        /// Same layout as the start ask, with command 0x06 and one flag byte after the 50-byte
        /// model field, so the version starts at offset 81.
        /// </summary>
        public static SEND_BUFF Creat_UpdateEndAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, UPDATE_FLAG flag,
                                                                    string version, string protocol)
        {
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            FUNC_UPDATE_MANAGE_Modify_V10(protocol, sendBuff);
            sendBuff.buff[sendBuff.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_UPDATE_END_ASK;
            sendBuff.len += 2;

            string[] array = Guid.NewGuid().ToString().Split('-');
            ulong token = ulong.Parse(array[3] + array[4], System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] temp = BitConverter.GetBytes(token);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            byte[] randCode = UDP_Encrypt(temp);
            Array.Copy(randCode, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;
            Array.Copy(dest_addr, 0, sendBuff.buff, sendBuff.len, 6);
            sendBuff.len += 6;

            dev_model += "\0";
            temp = Encoding.ASCII.GetBytes(dev_model);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += 50;

            // UPDATE_FLAG_OK goes out as 0x00 and UPDATE_FLAG_ERRO as 0x01.
            sendBuff.buff[sendBuff.len++] = (byte)(flag);

            version += "\0";
            temp = Encoding.ASCII.GetBytes(version);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += (ushort)temp.Length;

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;
        }

        /// <summary>
        /// Builds a search packet with no token: header, dest_addr(6), the 50-byte dev_model field
        /// and a NUL-terminated filter_string, 64 bytes plus the filter. The function code comes
        /// from search_version_num instead of a protocol string.
        /// </summary>
        public static SEND_BUFF Creat_DeviceSearch_Pack(byte[] cid, byte[] dest_addr, string dev_model, string filter_string, int search_version_num)
        {
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            // Only the value 1 selects 0x81; any other number, including 0 or 2, gives 0x01.
            if (search_version_num == 1)
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE_V10;
            }
            else
            {
                sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;
            }
    

            sendBuff.buff[sendBuff.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_SEARCH_ASK;

            int index = sendBuff.len;
            sendBuff.len += 2;

                Array.Copy(dest_addr, 0, sendBuff.buff, sendBuff.len, 6);
                sendBuff.len += 6;

            dev_model += "\0";
            byte[] temp = Encoding.ASCII.GetBytes(dev_model);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += 50;

            filter_string += "\0";
            temp = Encoding.ASCII.GetBytes(filter_string);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += (ushort)temp.Length;

            // index is 6 here, so the length lands at offsets 6 and 7; with an empty filter_string
            // the total is 65.
            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[index++] = temp[0];
            sendBuff.buff[index] = temp[1];

            return sendBuff;
        }

        //Create Packet of developer mode control
        public static SEND_BUFF Creat_UpdateDeveloperAsk_Pack(byte[] cid, byte[] dest_addr, string dev_model, DEVELOPER_CONTROL type, string sdp_info)
        {
            // Takes no protocol argument and always writes the plain function code 0x01 with
            // command 0x07. After header, token, code and dest_addr come the 50-byte dev_model
            // field, one byte for type, and sdp_info with a NUL, so 81 bytes plus sdp_info.
            SEND_BUFF sendBuff = new SEND_BUFF();
            sendBuff.buff = new byte[1500];
            sendBuff.len = 0;

            Array.Copy(cid, 0, sendBuff.buff, 0, 4);
            sendBuff.len += 4;

            sendBuff.buff[sendBuff.len++] = (byte)FUNC_CODE.FUNC_UPDATE_MANAGE;
            sendBuff.buff[sendBuff.len++] = (byte)UPDATE_MANAGE_COMMON.CMD_UPDATE_DEVELOPER_ASK;
            sendBuff.len += 2;

            string[] array = Guid.NewGuid().ToString().Split('-');
            ulong token = ulong.Parse(array[3] + array[4], System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] temp = BitConverter.GetBytes(token);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;

            byte[] randCode = UDP_Encrypt(temp);
            Array.Copy(randCode, 0, sendBuff.buff, sendBuff.len, 8);
            sendBuff.len += 8;
            Array.Copy(dest_addr, 0, sendBuff.buff, sendBuff.len, 6);
            sendBuff.len += 6;

            dev_model += "\0";
            temp = Encoding.ASCII.GetBytes(dev_model);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += 50;

            // Written at offset 80: DEVELOPER_EXITS goes out as 0 and DEVELOPER_ENTER as 1.
            sendBuff.buff[sendBuff.len++] = (byte)type;

            sdp_info += "\0";
            temp = Encoding.ASCII.GetBytes(sdp_info);
            Array.Copy(temp, 0, sendBuff.buff, sendBuff.len, temp.Length);
            sendBuff.len += (ushort)temp.Length;

            temp = BitConverter.GetBytes(sendBuff.len);
            sendBuff.buff[6] = temp[0];
            sendBuff.buff[7] = temp[1];

            return sendBuff;
        }
    }


}
