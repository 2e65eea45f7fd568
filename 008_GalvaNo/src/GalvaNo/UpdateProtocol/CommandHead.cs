/*
 * Builds and parses the fixed-layout header of update packets. The fields come in this order:
 * public head, destination address, source address, random code, cipher, two-byte command and
 * two-byte data length. Reading udpHeadByte serializes them and regenerates the random code and
 * cipher each time. The byte-array constructor copies fields from received data in the same order.
 * The command is big-endian while the data length is little-endian. GetCipher recomputes a cipher
 * for any given random code without touching an instance.
 */
using System;
using System.Text;
using System.IO;

namespace GalvaNo.UpdateProtocol
{
    public class CommandHead
    {

        public int command
        {
            get
            {
                // Big-endian: commandCode {0x20, 0x10} reads as 0x2010, and setting 0x2090 stores
                // {0x20, 0x90}. Bits above 16 are dropped on set.
                return (commandCode[0] << 8) + commandCode[1];
            }
            set
            {
                commandCode[0] = (byte)(value >> 8);
                commandCode[1] = (byte)value;
            }
        }

        private Byte[] BulidRandomCode()
        {
            // Each byte is drawn from 0 to 49, since Next excludes its upper bound. The randomCode
            // field itself is overwritten, so every read of udpHeadByte changes this header's
            // random code.
            Random randomseed = new Random();

            for (int i = 0; i < randomCode.Length; i++)
            {
                randomCode[i] = (byte)randomseed.Next(0, 50);   //随机数
            }

            return randomCode;
        }


        public static string FactoryNum = "JALRATIX&DRAVEVIO\0"; //生产号
        private Byte[] BulidCipher()
        {
            byte[] factoryNum = new byte[8];//生产号
            factoryNum = Encoding.ASCII.GetBytes(FactoryNum);
           
            for (int i = 0; i < 8; i++)
            {
                // Each random byte is shifted left once and XORed with a FactoryNum byte in
                // reverse order: cipher[0] uses factoryNum[7] and cipher[7] uses factoryNum[0]. A
                // random byte of 5 becomes 10 before the XOR. At most 49 shifts to 98, so nothing
                // is lost in the byte cast.
                cipher[i] = (byte)((randomCode[i] << 1) ^ factoryNum[7 - i]);
            }

            return cipher;
        }

        /// <summary>
        /// The random code must have at least eight bytes, or indexing throws. The byte[8]
        /// allocation is replaced by the GetBytes result, which needs at least eight ASCII
        /// characters in FactoryNum.
        /// </summary>
        public static byte[] GetCipher(byte[] randomCode)
        {
            byte[] factoryNum = new byte[8];//生产号
            factoryNum = Encoding.ASCII.GetBytes(FactoryNum);
            byte[] cipher= new byte[8];
            for (int i = 0; i < 8; i++)
            {
                cipher[i] = (byte)((randomCode[i] << 1) ^ factoryNum[7 - i]);
            }

            return cipher;
        }

        public int dataLen
        {
            get
            {
                // Little-endian: datLen {0x34, 0x12} reads as 0x1234, which is 4660. Setting a
                // value above 65535 keeps only its low 16 bits.
                return (datLen[1] << 8) + datLen[0];
            }
            set
            {
                datLen[0] = (byte)value;
                datLen[1] = (byte)(value >> 8);
            }
        }

        public int headerLen
        {
            get
            {
                // With default field sizes this is 10+6+6+8+8+2+2 = 42. Because PublicHead is a
                // public field, assigning an array of another length changes the total.
                return PublicHead.Length + srcAddr.Length + dstAddr.Length + randomCode.Length + cipher.Length + commandCode.Length + datLen.Length;
            }
        }

        public byte[] udpHeadByte
        {
            get
            {
                byte[] buffer = new byte[headerLen];

                MemoryStream memoryStream = new MemoryStream();

                //是否生产程序二次利用
                if (true == isHeadBulidByDat)
                {
                    memoryStream.Write(PublicHead, 0, PublicHead.Length);     //public flag head

                }
                else
                {
                    memoryStream.Write(PublicHead, 0, PublicHead.Length);     //public flag head
                }

                // Destination is written before source; the byte-array constructor reads them in
                // the same order.
                memoryStream.Write(dstAddr, 0, dstAddr.Length);
                memoryStream.Write(srcAddr, 0, srcAddr.Length);
                memoryStream.Write(BulidRandomCode(), 0, randomCode.Length);
                memoryStream.Write(BulidCipher(), 0, cipher.Length);
                memoryStream.Write(commandCode, 0, commandCode.Length);
                memoryStream.Write(datLen, 0, datLen.Length);



                // GetBuffer returns the stream's internal array, which is usually longer than the
                // bytes written. Only the first headerLen bytes hold the header.
                return memoryStream.GetBuffer();
            }
        }
        
        //报文头属性
        public byte[] PublicHead = new byte[10] { 0x47, 0x56, 0x53, 0x47, 0x56, 0x53, 0xa5, 0xa5, 0xa5, 0xa5 };         //公共头

        /// <summary>
        /// Set to true only when the byte-array constructor has filled the fields from received
        /// data.
        /// </summary>
        public bool isHeadBulidByDat = false;
        public byte[] srcAddr = new byte[6];                    //源地址
        /// <summary>
        /// Defaults to six 0xFF bytes until a caller or received data replaces it.
        /// </summary>
        public byte[] dstAddr = new byte[6] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };                   //目的地址
        public byte[] commandCode = new byte[2];                //指令码
        public byte[] randomCode = new byte[8];                 //随机数
        public byte[] cipher = new byte[8];                     //加密后的随机数
        private byte[] datLen = new byte[2]; 
        public CommandHead(byte[] dat)
        {
            // Field initializers have run by this point, so headerLen is 42 with default sizes.
            // Shorter data leaves every field at its default and isHeadBulidByDat false, without
            // throwing.
            if (dat.Length >= headerLen)
            {
                int idx = 0;
                Array.Copy(dat, idx, PublicHead, 0, PublicHead.Length);
                idx += PublicHead.Length;
                Array.Copy(dat, idx, dstAddr, 0, dstAddr.Length);
                idx += dstAddr.Length;
                Array.Copy(dat, idx, srcAddr, 0, srcAddr.Length);
                idx += srcAddr.Length;
                Array.Copy(dat, idx, randomCode, 0, randomCode.Length);
                idx += randomCode.Length;
                Array.Copy(dat, idx, cipher, 0, cipher.Length);
                idx += cipher.Length;
                Array.Copy(dat, idx, commandCode, 0, commandCode.Length);
                idx += commandCode.Length;
                Array.Copy(dat, idx, datLen, 0, datLen.Length);
                idx += datLen.Length;

                isHeadBulidByDat = true;
            }
           

        }
        public CommandHead()
        {
        }
    }
}
