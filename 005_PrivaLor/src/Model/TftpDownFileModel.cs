/*
 * Builds and parses the binary header and the JSON metadata block of a file transfer.
 * CreateHeaders and CreatePayloadmetadata fill models with fixed values, each Model2Data turns a
 * model into big-endian bytes, and each Data2Model reads the same layout back from a buffer at a
 * given index. Header and metadata are encoded separately; nothing here joins the two byte arrays.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace PrivaLor.Model
{
    public class TftpDownFileModel
    {
        public Headers header { get; set; }  //头部参数

        public Payloadmetadata payloadmetadata { get; set; }  //负载参数

        
        /// <summary>
        /// Returns a new Headers without storing it in the header property; arrLen is left 0 and
        /// sign is 20 zero bytes, so a caller needing a length or signature sets them before
        /// Model2Data.
        /// </summary>
        public Headers CreateHeaders()
        {
            Headers header = new Headers();
            header.arrName = new byte[] { 0xD4, 0xDA };
            header.arrVersion = new byte[] { 0x01, 0x00, 0x00 };
            header.signType = 0x01;
            header.sign = new byte[20];
            header.ts=new Util.TimeSpanHelper().GetTimeSpanReturnInt64();
            return header;
}
        /// <summary>
        /// Builds metadata with one split entry covering the given length from index 0, with cmd 1
        /// and reduceMethod "N".
        /// </summary>
        public Payloadmetadata CreatePayloadmetadata(int length)
        {
            Payloadmetadata payloadmetadata = new Payloadmetadata();
            payloadmetadata.SplitMetadataList = new List<Payloadmetadata.SplitMetadatas>();
            Payloadmetadata.SplitMetadatas SplitMetadatas = new Payloadmetadata.SplitMetadatas
            {
                cmd = 0x01,
                length = length,
                startIdx = 0,
                reduceMethod = "N"
            };
            payloadmetadata.SplitMetadataList.Add(SplitMetadatas);
            payloadmetadata.Json = JsonConvert.SerializeObject(payloadmetadata.SplitMetadataList);
            // length is the character count of the JSON; for this list of numbers and "N" it
            // equals the UTF-8 byte count that Data2Model uses to read the text back.
            payloadmetadata.length= payloadmetadata.Json.Length;
            return payloadmetadata;
        }


        #region 子类型
        public class Headers   //头部变量
        {
            public byte[] arrName { get; set; }
            public byte[] arrVersion { get; set; }
            public int arrLen { get; set; }
            public byte signType { get; set; }
            public byte[] sign { get; set; }
            public long ts { get; set; }

            /// <summary>
            /// Reads 36 bytes from startIndex: 2 name, 3 version, 4 arrLen, 1 signType, 20 sign and
            /// 6 ts, so data must hold at least startIndex + 36 bytes or indexing throws.
            /// </summary>
            public static Headers Data2Model(byte[] data, int startIndex)
            {
                var index = startIndex;
                Headers header = new Headers();
                header.arrName = new byte[2];
                header.arrName[0] = data[index++];
                header.arrName[1] = data[index++];

                header.arrVersion = new byte[3];
                header.arrVersion[0] = data[index++];
                header.arrVersion[1] = data[index++];
                header.arrVersion[2] = data[index++];
                // C# evaluates operands left to right, so the first byte read is the most
                // significant; bytes 00 00 01 2C give arrLen 300.
                header.arrLen = data[index++] << 24 | data[index++] << 16 | data[index++] << 8 | data[index++];
                header.signType = data[index++];
                header.sign = new byte[20];
                for (int i = 0; i < 20; i++)
                {
                    header.sign[i] = data[index++];
                }
                // Each byte is cast to long before shifting, so shifts of 32 and 40 are not taken
                // modulo 32 as they would be on an int.
                header.ts = ((long)data[index++] << 40) | ((long)data[index++] << 32) | ((long)data[index++] << 24) | ((long)data[index++] << 16) | ((long)data[index++] << 8) | data[index++];
                return header;
            }

            /// <summary>
            /// Writes fields in the same order Data2Model reads them; arrName needs 2 bytes,
            /// arrVersion 3 and sign 20, or indexing throws.
            /// </summary>
            public static byte[] Model2Data(Headers headers )
            {
                byte[] vs = new byte[4 + 2 + 3 + 1 + 20 + 6];//头部变量：4   arrName：2  arrVersion：3  signType：1  sign：20  ts：6

                int index = 0;
                vs[index++] = headers.arrName[0];
                vs[index++] = headers.arrName[1];

                vs[index++] = headers.arrVersion[0];
                vs[index++] = headers.arrVersion[1];
                vs[index++] = headers.arrVersion[2];
                vs[index++] = (byte)((headers.arrLen >> 24) & 0xff);
                vs[index++] = (byte)((headers.arrLen >> 16) & 0xff);
                vs[index++] = (byte)((headers.arrLen >> 8) & 0xff);
                vs[index++] = (byte)((headers.arrLen) & 0xff);


                vs[index++] = headers.signType;
                for (int i = 0; i < 20; i++)
                {
                    vs[index++] = headers.sign[i];
                }
                // Only six bytes of ts are written; for ts 0x010203040506 they are 01 02 03 04 05
                // 06, and any bits above 48 are dropped.
                vs[index++] = (byte)((headers.ts >> 40) & 0xff);
                vs[index++] = (byte)((headers.ts >> 32) & 0xff);
                vs[index++] = (byte)((headers.ts >> 24) & 0xff);
                vs[index++] = (byte)((headers.ts >> 16) & 0xff);
                vs[index++] = (byte)((headers.ts >> 8) & 0xff);
                vs[index++] = (byte)((headers.ts) & 0xff);
                return vs;
            }
        }




        #endregion
        public struct Payloadmetadata   //负载参数
        {
            public int length { get; set; }
            public string Json { get; set; }

            public List<SplitMetadatas> SplitMetadataList { get; set; }
            /// <summary>
            /// Returns only the deserialized split list, not a Payloadmetadata; a 2-byte big-endian
            /// length such as 00 40 means the next 64 bytes are decoded as UTF-8 JSON.
            /// </summary>
            public static List<SplitMetadatas> Data2Model(byte[] data, int startIndex)
            {
                var index = startIndex;
                Payloadmetadata payloadmetadata = new Payloadmetadata();
                payloadmetadata.length = data[index++] << 8 | data[index++];
                string str = Encoding.UTF8.GetString(data, index, payloadmetadata.length);
                List<SplitMetadatas> splitMetadatases = JsonConvert.DeserializeObject<List<SplitMetadatas>>(str);
                return splitMetadatases;
            }
            public static byte[] Model2Data(Payloadmetadata payloadmetadata)
            {
                // One byte per Json character follows the 2-byte length, so Json is expected to be
                // single-byte UTF-8 text; the length field keeps only the low 16 bits of length.
                byte[] vs = new byte[2
                    + payloadmetadata.Json.Length];//负载参数：2   json文件长度
                int index = 0;
                vs[index++] = (byte)((payloadmetadata.length >> 8) & 0xff);
                vs[index++] = (byte)((payloadmetadata.length) & 0xff);

                byte[] byteP = Encoding.UTF8.GetBytes(payloadmetadata.Json);
                Array.Copy(byteP, 0, vs, 2, byteP.Length);
                return vs;
            }

            public class SplitMetadatas   
            {
                public int cmd { get; set; }
                public int startIdx { get; set; }
                public int length { get; set; }
                public string reduceMethod { get; set; }
            }
        }

    }
}
