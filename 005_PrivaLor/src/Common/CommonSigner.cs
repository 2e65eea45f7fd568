/*
 * Parses a signed upgrade package laid out as a 4-byte header, 4 bytes of timestamp text, a 4-byte
 * little-endian JSON length, that many bytes of signature JSON, and then the payload. Both readers
 * walk the file in that order with a running index. SignerUpgrade then checks the JSON's product
 * name and the SHA-256 of each firmware slice of the payload. LittleToInt decodes the length, and
 * ComputeSHA256Hex produces the lowercase hex that the JSON hashes are compared with.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static PrivaLor.Model.SignatureModel;

namespace PrivaLor.Common
{
    public class CommonSigner
    {
        /// <summary>
        /// Returns the deserialized signature model and hands back the payload after the JSON
        /// through bytes; on any failure it returns the model as far as it got, and bytes stays an
        /// empty array.
        /// </summary>
        private static Model.SignatureModel Signer(string path, out byte[] bytes)
        {

            Model.SignatureModel signatureModel = new Model.SignatureModel();
            bytes = new byte[0];
            try
            {
                byte[] packageBytes = File.ReadAllBytes(path);
                int index = 0;
                //文件头4个字节
                byte[] packageHeader = packageBytes.Skip(index).Take(4).ToArray();
                index = index + 4;
                //时间戳4个字节
                byte[] packageTimeBytes = packageBytes.Skip(index).Take(4).ToArray();

                string time = Encoding.UTF8.GetString(packageTimeBytes);

                index = index + 4;
                //JSON数据的长度4个字节
                byte[] jsonBytes = packageBytes.Skip(index).Take(4).ToArray();
                index = index + 4;
                // For example, length bytes {0x10, 0x00, 0x00, 0x00} give 16, so the next 16 bytes
                // are read as JSON.
                int len = LittleToInt(jsonBytes);

                //根据json数据长度读取json并获取signature数据中的签名部分
                byte[] signatureByte = packageBytes.Skip(index).Take(len).ToArray();
                string sigJson = Encoding.UTF8.GetString(signatureByte);
                signatureModel = JsonConvert.DeserializeObject<Model.SignatureModel>(sigJson);
                //读取到签名部分下标后移
                index = index + signatureByte.Length;
                Debug.WriteLine($"协议版本标志{packageHeader}\r\n时间戳：{time}\r\nJSON 数据的长度：{len}\r\n签名部分：{sigJson}");
                //得到真正数据
                byte[] contentBytes = packageBytes.Skip(index).ToArray();
                bytes = contentBytes;
                return signatureModel;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("文件签名解析失败");
                return signatureModel;
            }
        }



        /// <summary>
        /// Accepts a package that carries no SignatureRequest or FirmwareInfo; otherwise it
        /// requires ProductName to equal deviceType and every firmware slice to hash to its
        /// HashValue. Through hasFirmwareInfo, an exception thrown before FirmwareInfo is seen
        /// gives true, and one thrown after gives false.
        /// </summary>
        public static bool SignerUpgrade(string path, string deviceType)
        {
            bool hasFirmwareInfo = false;
            try
            {
                byte[] packageBytes = File.ReadAllBytes(path);
                int index = 0;
                //文件头4个字节
                byte[] packageHeader = packageBytes.Skip(index).Take(4).ToArray();
                index = index + 4;
                //时间戳4个字节
                byte[] packageTimeBytes = packageBytes.Skip(index).Take(4).ToArray();

                string time = Encoding.UTF8.GetString(packageTimeBytes);
                index = index + 4;
                //JSON数据的长度4个字节
                byte[] jsonBytes = packageBytes.Skip(index).Take(4).ToArray();
                index = index + 4;
                int len = LittleToInt(jsonBytes);

                //根据json数据长度读取json并获取signature数据中的签名部分
                byte[] signatureByte = packageBytes.Skip(index).Take(len).ToArray();
                string sigJson = Encoding.UTF8.GetString(signatureByte);
                Model.SignatureModel signatureModel = JsonConvert.DeserializeObject<Model.SignatureModel>(sigJson); ;
                //读取到签名部分下标后移
                index = index + signatureByte.Length;
                Debug.WriteLine($"协议版本标志{packageHeader}\r\n时间戳：{time}\r\nJSON 数据的长度：{len}\r\n签名部分：{sigJson}");
                //得到真正数据
                byte[] contentBytes = packageBytes.Skip(index).ToArray();
                if (signatureModel.SignatureRequest == null || signatureModel.SignatureRequest.FirmwareInfo == null)
                    return true;
                hasFirmwareInfo = true;
                if (signatureModel.SignatureRequest.ProductInfo == null)
                    return false;
                if (deviceType != signatureModel.SignatureRequest.ProductInfo.ProductName)
                    return false;
                foreach (FirmwareInfoModel item in signatureModel.SignatureRequest?.FirmwareInfo)
                {
                    // FileOffset is parsed as hexadecimal and FileSize as decimal; for example,
                    // offset "1A" with size "100" selects payload bytes 26 through 125.
                    int offset = Convert.ToInt32(item.FileOffset, 16);
                    long size = Convert.ToInt64(item.FileSize);
                    // Rejects a slice that starts or runs past the end of the payload; comparing
                    // size against length minus offset avoids overflowing offset plus size.
                    if (offset < 0 || size < 0 || offset > contentBytes.Length || size > contentBytes.Length - offset)
                        return false;
                    byte[] b = new byte[size];
                    Array.Copy(contentBytes, offset, b, 0, size);
                    string sha256 = ComputeSHA256Hex(b);
                    // This is an ordinal comparison against lowercase hex, so the JSON hash must
                    // be lowercase to match.
                    if (sha256 != item.HashValue)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("文件签名解析失败");
                return !hasFirmwareInfo;
            }
        }


        /// <summary>
        /// Byte 0 is the least significant, so {0x01, 0x02, 0x00, 0x00} gives 0x0201 = 513; exactly
        /// four bytes are read, and a shorter array throws.
        /// </summary>
        private static int LittleToInt(byte[] bytes)
        {
            return bytes[0]
                   | (bytes[1] << 8)
                   | (bytes[2] << 16)
                   | (bytes[3] << 24);
        }
        private static int BigToInt(byte[] bytes)
        {
            return bytes[3]
                   | (bytes[2] << 8)
                   | (bytes[1] << 16)
                   | (bytes[0] << 24);
        }
        public static string ComputeSHA256Hex(byte[] data)
        {
            // Null or empty input gives an empty string rather than the hash of no data.
            if (data == null || data.Length == 0) return "";

            byte[] hash;
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(data); // 返回 32 字节
            }

            // 转为小写十六进制字符串
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
