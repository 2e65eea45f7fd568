/*
 * Builds byte packets for a UDP device protocol. Every packet starts with a seven-byte header: a
 * 32-bit id in little-endian order, one command byte, and the total packet length as a 16-bit
 * little-endian value. The connect request adds an eighth header byte. Single-device packets take
 * their id from the caller's cid. Search and batch packets take a fresh value from get_random,
 * whose static seed is shared by all instances under one lock. creat_batch_code_pack fills the
 * instance's batch_code, which later batch packets copy after the header, so it must run first on
 * the same instance.
 */
using System;
using System.Text;

namespace PrivaLor.Service
{
    public class UdpCommanService
    {
        /// <summary>
        /// Size of the common header: four id bytes, one command byte and two length bytes.
        /// Payloads are copied in starting at this offset.
        /// </summary>
        public const int COMMON_HEAD_LENGTH = 7;

        /// <summary>
        /// Eight-byte batch code shared by every batch packet built on this instance. Only
        /// creat_batch_code_pack writes it, so later batch packets send whatever the last call on
        /// this instance produced.
        /// </summary>
        private byte[] batch_code   = new byte[8];
        private static readonly object randomLock = new object();

        /// <summary>
        /// Shared across all instances and threads. Each get_random call replaces it with its own
        /// result, so the sequence of ids is fixed by the starting value.
        /// </summary>
        public  static int seed;
        /// <summary>
        /// Returns the next id in the shared sequence. The lock keeps two threads from reading the
        /// same seed and returning the same id.
        /// </summary>
        public static int get_random()
        {
            Int32 ret;
            lock (randomLock)
            {
                // A new Random is seeded from the previous result on every call, so equal seeds
                // always give equal ids. Random.Next returns a non-negative int, so byte 3 of an
                // id built from it is never above 0x7F.
                Random ro = new Random(seed);
                ret = ro.Next();

                seed = ret;
                return ret;
            }
        }
        /// <summary>
        /// Fills the first len bytes of buff from a Random seeded with the current seed. It reads
        /// seed but does not change it, so two calls with no get_random between them produce the
        /// same bytes. buff must hold at least len bytes.
        /// </summary>
        public void get_random_num(byte[] buff ,int len)
        {
            lock (randomLock)
            {
                Random ro = new Random(seed);
                for (int i = 0; i < len; i++)
                    buff[i]=(byte)ro.Next();
                return;
            }
        }
        /// <summary>
        /// Search request with a random id and the sync code as payload. For example, code "ABC"
        /// gives Length 10, so byte 5 is 0x0A and byte 6 is 0x00.
        /// </summary>
        public byte[] creat_search_ask(string synchcode)
        {
            Int32 tid = get_random();
            // ASCII encoding replaces each non-ASCII character with '?', so the payload has
            // exactly one byte per character.
            byte[] code = System.Text.Encoding.ASCII.GetBytes(synchcode);
            
            int Length = UdpCommanService.COMMON_HEAD_LENGTH + code.Length;
            byte[] senddata = new byte[Length];
            // The id is split little-endian: for 0x12345678, bytes 0 to 3 are 0x78, 0x56, 0x34,
            // 0x12. Every builder below uses the same split.
            senddata[0] = (byte)(tid & 0xFF);
            senddata[1] = (byte)(tid >> 8 & 0xFF);
            senddata[2] = (byte)(tid >> 16 & 0xFF);
            senddata[3] = (byte)(tid >> 24 & 0xFF);
            senddata[4] = 0x13;
            // Only the low 16 bits of the length are written, so the header can describe packets
            // of up to 65535 bytes.
            senddata[5] = (byte)(Length & 0xFF);
            senddata[6] = (byte)(Length >> 8 & 0xFF);
            Array.Copy(code, 0, senddata, UdpCommanService.COMMON_HEAD_LENGTH, code.Length);
            return senddata;
        }
        /// <summary>
        /// Connect request. Its header is eight bytes: command byte 0, the caller's flag at byte 7,
        /// and the sync code from offset 8. For example, a six-character code gives length 14.
        /// </summary>
        public byte[] creat_connect_ask(byte flag,int cid,string synch_code)
        {
            byte[] bArr = Encoding.ASCII.GetBytes(synch_code);
            int length = 8 + bArr.Length;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] =(byte) (0);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            sendBuf[7] = flag;
            System.Array.Copy(bArr, 0, sendBuf, 8, bArr.Length);

            return sendBuf;
        }

        /// <summary>
        /// Header-only packet: the stored length is always 7, and only the id and command byte
        /// vary. The read, reboot, reset, preset, custom info, key and id packets share this shape.
        /// </summary>
        public byte[] creat_hand_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x10);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            
            return sendBuf;
        }
        public byte[] creat_read_mac_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x6);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            
            return sendBuf;
        }
        /// <summary>
        /// The payload is exactly six bytes taken from mac. Array.Copy throws if mac is shorter,
        /// and bytes past the sixth are ignored. The total length is 13.
        /// </summary>
        public byte[] creat_write_mac_pack(int cid,byte[] mac)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH + 6;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x4);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(mac, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 6);

            return sendBuf;
        }
        public byte[] creat_read_version_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x8);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            
            return sendBuf;
        }
        /// <summary>
        /// The version string is sent as ASCII followed by one zero byte, which counts in the
        /// length. For example, "V1.2" gives 4 payload bytes, length 12, and the zero at index 11.
        /// </summary>
        public byte[] creat_write_hwversion_pack(int cid,string hw_version)
        {
            byte[] code = System.Text.Encoding.ASCII.GetBytes(hw_version);

            int length = UdpCommanService.COMMON_HEAD_LENGTH + code.Length + 1;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x2);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, code.Length);
            // new byte[] already zero-fills, so this store only makes the terminator explicit.
            sendBuf[length - 1] = 0;
            return sendBuf;
        }
        /// <summary>
        /// This builder and the next three differ only in the command byte at index 4.
        /// </summary>
        public byte[] creat_reboot_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x0c);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);

            return sendBuf;
        }
        public byte[] creat_reset_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x0a);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);

            return sendBuf;
        }
        public byte[] creat_preset_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x11);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);

            return sendBuf;
        }
        public byte[] creat_custom_info_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x15);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);

            return sendBuf;
        }
        /// <summary>
        /// custom_common_encode selects the text encoding: 0 ASCII, 1 GBK, 2 Encoding.Unicode
        /// (UTF-16 little-endian, two bytes per basic character), 3 UTF-8, and any other value the
        /// platform default. The batch hw and batch custom command builders repeat the same table.
        /// </summary>
        public byte[] creat_custom_pack(int cid,string common,int custom_common_encode)
        {
            byte[] code;
            switch (custom_common_encode)
            {
                case 0:
                    code = System.Text.Encoding.ASCII.GetBytes(common);
                    break;
                case 1:
                    // Encodes the text directly as GBK, whatever the default code page is.
                    code = Encoding.GetEncoding("GBK").GetBytes(common);
                    break;
                case 2:
                    code = Encoding.Unicode.GetBytes(common);
                    break;
                case 3:
                    code = Encoding.UTF8.GetBytes(common);
                    break;
                default:
                    code = System.Text.Encoding.Default.GetBytes(common);
                    break;
            }
            // The length covers the payload plus one trailing zero byte. For example, "AB" with
            // encode 2 is four bytes, so the length is 12 and the terminator sits at index 11.
            int length = UdpCommanService.COMMON_HEAD_LENGTH + code.Length+1;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x17);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, code.Length);
            sendBuf[length-1] = 0;
            return sendBuf;
        }
        /// <summary>
        /// Starts a batch: draws the id, fills batch_code, then sends the batch code followed by
        /// the ASCII sync code.
        /// </summary>
        public byte[] creat_batch_code_pack(string synchcode)
        {
            Int32 tid = get_random();
            // Runs after get_random, so the seed it reads is the one just advanced by the id.
            // Swapping these two calls changes which batch code a given seed produces.
            get_random_num(batch_code, 8);   
            byte[] code = System.Text.Encoding.ASCII.GetBytes(synchcode);
            
            // Layout: header, eight batch-code bytes at indexes 7 to 14, then the sync code from
            // index 15. For example, a four-character code gives length 19.
            int Length = UdpCommanService.COMMON_HEAD_LENGTH + code.Length + 8;
            byte[] senddata = new byte[Length];
            senddata[0] = (byte)(tid & 0xFF);
            senddata[1] = (byte)(tid >> 8 & 0xFF);
            senddata[2] = (byte)(tid >> 16 & 0xFF);
            senddata[3] = (byte)(tid >> 24 & 0xFF);
            senddata[4] = 0x80;
            senddata[5] = (byte)(Length & 0xFF);
            senddata[6] = (byte)(Length >> 8 & 0xFF);
            Array.Copy(batch_code, 0, senddata, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            Array.Copy(code, 0, senddata, UdpCommanService.COMMON_HEAD_LENGTH + 8, code.Length);
            return senddata;
        }
        /// <summary>
        /// Carries only the stored batch code after the header, so the length is 15. The batch
        /// reset, preset and reboot builders share this layout with their own command bytes.
        /// </summary>
        public byte[] creat_batch_set_num_pack()
        {
            Int32 tid = get_random();
            int length = UdpCommanService.COMMON_HEAD_LENGTH + 8;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(tid & 0xFF);
            sendBuf[1] = (byte)(tid >> 8 & 0xFF);
            sendBuf[2] = (byte)(tid >> 16 & 0xFF);
            sendBuf[3] = (byte)(tid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x81);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            // Copies batch_code as it stands, so creat_batch_code_pack must already have run on
            // this same instance for the code to match.
            Array.Copy(batch_code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            return sendBuf;
        }
        public byte[] creat_batch_reset_pack()
        {
            Int32 tid = get_random();
            int length = UdpCommanService.COMMON_HEAD_LENGTH + 8;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(tid & 0xFF);
            sendBuf[1] = (byte)(tid >> 8 & 0xFF);
            sendBuf[2] = (byte)(tid >> 16 & 0xFF);
            sendBuf[3] = (byte)(tid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x82);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(batch_code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            return sendBuf;
        }
        public byte[] creat_batch_preset_pack()
        {
            Int32 tid = get_random();
            int length = UdpCommanService.COMMON_HEAD_LENGTH + 8;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(tid & 0xFF);
            sendBuf[1] = (byte)(tid >> 8 & 0xFF);
            sendBuf[2] = (byte)(tid >> 16 & 0xFF);
            sendBuf[3] = (byte)(tid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x83);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(batch_code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            return sendBuf;
        }
        public byte[] creat_batch_reboot_pack()
        {
            Int32 tid = get_random();
            int length = UdpCommanService.COMMON_HEAD_LENGTH + 8;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(tid & 0xFF);
            sendBuf[1] = (byte)(tid >> 8 & 0xFF);
            sendBuf[2] = (byte)(tid >> 16 & 0xFF);
            sendBuf[3] = (byte)(tid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x84);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(batch_code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            return sendBuf;
        }
        /// <summary>
        /// Batch form of the text packet: header, eight batch-code bytes, the encoded text, then a
        /// zero byte. For example, "HW1" with encode 0 gives 3 payload bytes and length 19.
        /// </summary>
        public byte[] creat_batch_hw_pack(string hw_str,int custom_common_encode)
        {
            Int32 tid = get_random();
            byte[] code;
            switch (custom_common_encode)
            {
                case 0:
                    code = System.Text.Encoding.ASCII.GetBytes(hw_str);
                    break;
                case 1:
                    code = Encoding.GetEncoding("GBK").GetBytes(hw_str);
                    break;
                case 2:
                    code = Encoding.Unicode.GetBytes(hw_str);
                    break;
                case 3:
                    code = Encoding.UTF8.GetBytes(hw_str);
                    break;
                default:
                    code = System.Text.Encoding.Default.GetBytes(hw_str);
                    break;
            }
            int length = UdpCommanService.COMMON_HEAD_LENGTH + code.Length + 8 + 1;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(tid & 0xFF);
            sendBuf[1] = (byte)(tid >> 8 & 0xFF);
            sendBuf[2] = (byte)(tid >> 16 & 0xFF);
            sendBuf[3] = (byte)(tid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x85);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(batch_code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            Array.Copy(code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH + 8, code.Length);
            sendBuf[length - 1] = 0;
            return sendBuf;
        }
        /// <summary>
        /// Same layout and encoding table as the batch hw packet; only the command byte differs,
        /// and the closing zero byte is counted in the length.
        /// </summary>
        public byte[] creat_batch_custom_cmd_pack(string cmd_str,int custom_common_encode)
        {
            Int32 tid = get_random();
            byte[] code;
            switch (custom_common_encode)
            {
                case 0:
                    code = System.Text.Encoding.ASCII.GetBytes(cmd_str);
                    break;
                case 1:
                    code = Encoding.GetEncoding("GBK").GetBytes(cmd_str);
                    break;
                case 2:
                    code = Encoding.Unicode.GetBytes(cmd_str);
                    break;
                case 3:
                    code = Encoding.UTF8.GetBytes(cmd_str);
                    break;
                default:
                    code = System.Text.Encoding.Default.GetBytes(cmd_str);
                    break;
            }
            int length = UdpCommanService.COMMON_HEAD_LENGTH + code.Length + 8 + 1;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(tid & 0xFF);
            sendBuf[1] = (byte)(tid >> 8 & 0xFF);
            sendBuf[2] = (byte)(tid >> 16 & 0xFF);
            sendBuf[3] = (byte)(tid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x86);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);
            Array.Copy(batch_code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH, 8);
            Array.Copy(code, 0, sendBuf, UdpCommanService.COMMON_HEAD_LENGTH + 8, code.Length);
            sendBuf[length - 1] = 0;
            return sendBuf;
        }
        /// <summary>
        /// Header-only request with its command byte written in decimal. Like the id request below,
        /// it uses the caller's cid, not a random id.
        /// </summary>
        public byte[] creat_read_key_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(142);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);

            return sendBuf;
        }
        public byte[] creat_read_id_pack(int cid)
        {
            int length = UdpCommanService.COMMON_HEAD_LENGTH;
            byte[] sendBuf = new byte[length];
            sendBuf[0] = (byte)(cid & 0xFF);
            sendBuf[1] = (byte)(cid >> 8 & 0xFF);
            sendBuf[2] = (byte)(cid >> 16 & 0xFF);
            sendBuf[3] = (byte)(cid >> 24 & 0xFF);
            sendBuf[4] = (byte)(0x8a);
            sendBuf[5] = (byte)(length & 0xFF);
            sendBuf[6] = (byte)(length >> 8 & 0xFF);

            return sendBuf;
        }
    }
}
